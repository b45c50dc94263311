/*
 * Shows the player's rank after a change: Init sets the rank image, point text and starting stars,
 * and Start plays an upgrade effect. After 0.6 s the particle effect appears, and 0.6 s later the
 * stars are redrawn at the result count and one star label shows the point progress.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;

public class DialogRankChange : MonoBehaviour {

	public UISprite imgRank;
	public UILabel lblRankPoints;
	public UISprite[] imgStarArr;
	public UILabel[] lblStarArr;
	
	public ParticleSystem psUpgradeEffect;
	
	Player player = null;
	/// <summary>
	/// Star count that PlayEffect draws after the delay; set only by Init.
	/// </summary>
	int resultRankStarCount;
	
	void Start() {
		// Render queue 4000 is the overlay range, so the particles draw after geometry and
		// transparent objects; the change is made on the shared material, so it reaches every
		// renderer using it.
		psUpgradeEffect.GetComponent<Renderer>().sharedMaterial.renderQueue = 4000;
		for (int i=0; i<lblStarArr.Length; i++) {
			lblStarArr[i].gameObject.SetActive(false);	
		}
		StartCoroutine(PlayEffect());
	}
	
	IEnumerator PlayEffect() {
		yield return new WaitForSeconds(0.6f);
		psUpgradeEffect.gameObject.SetActive(true);
		
		// Init has to run within the first 0.6 s, or the stars stay at their initial count and no
		// label appears.
		if (player != null) {
			yield return new WaitForSeconds(0.6f);
			player.SetRankStars(imgStarArr, resultRankStarCount);
			SetRankStarLabels(resultRankStarCount, player);
		}
	}
	
	public void Init(Player me, bool isToAddRankPoint, int initialRankStarCount, 
	                 int _resultRankStarCount, string rankPointStr) {
		player = me;
		if (me != null) {
			imgRank.spriteName = me.GetRankImageName();
			lblRankPoints.text = rankPointStr;

			me.SetRankStars(imgStarArr, initialRankStarCount);
			resultRankStarCount = _resultRankStarCount;
		}
	}

	void SetRankStarLabels(int rankStarCount, Player player) {
		if (player == null) {
			return;
		}

		UILabel lbl = null;
		// Each label covers two star counts: 8 or more uses index 4, 6–7 index 3, 4–5 index 2, 2–3
		// index 1, and 1 or fewer index 0; for example 5 stars shows the third label.
		if (rankStarCount > 7) {
			lbl = lblStarArr[4];
		}
		else if (rankStarCount > 5) {
			lbl = lblStarArr[3];
		}
		else if (rankStarCount > 3) {
			lbl = lblStarArr[2];
		}
		else if (rankStarCount > 1) {
			lbl = lblStarArr[1];
		}
		else {
			lbl = lblStarArr[0];
		}
		lbl.gameObject.SetActive(true);
		// The label reads points for the last star over points per star.
		lbl.text = player.GetRankPointForLastStar().ToString() + "/" + 
			player.GetRankPointPerStar().ToString();
	}

	public void BtnBackClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnBackClickedCoroutine());
	}

	IEnumerator BtnBackClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		gameObject.SetActive(false);
	}
}
