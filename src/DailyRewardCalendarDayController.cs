/*
 * One calendar cell: it shows its day number, dims days after today, and toggles a tick sticker
 * and a re-sign sticker. A re-sign tap goes, after a short delay, to the DialogDailyReward found
 * in the scene. ReSignedIn later swaps the re-sign sticker for an animated tick.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class DailyRewardCalendarDayController : MonoBehaviour {

	public GameObject goTickSticker;
	public GameObject goResigninSticker;
	public UILabel lblDay;

	private DialogDailyReward dialogDailyReward;

	private int day;

	public void Init(int _day, int currentDayOfMonth, Vector3 dayPosition) {
		day = _day;
		lblDay.text = day.ToString();

		this.transform.localPosition = dayPosition;

		// Future days are drawn at half alpha, while today and earlier days are set back to full
		// alpha, so a cell dimmed by an earlier Init is restored.
		if(_day > currentDayOfMonth) {
			lblDay.alpha = 0.5F;
		}
		else {
			if(lblDay.alpha < 1f) {
				lblDay.alpha = 1f;
			}
		}

		if(!lblDay.enabled) {
			lblDay.enabled = true;
		}
	}

	public void ShowTick() {
		goTickSticker.SetActive(true);
	}

	public void HideTick() {
		if(goTickSticker.activeSelf) {
			goTickSticker.SetActive(false);
		}
	}

	public void ShowReSigninSticker() {
		goResigninSticker.SetActive(true);
	}

	public void HideReSigninSticker() {
		if(goResigninSticker.activeSelf) {
			goResigninSticker.SetActive(false);
		}
	}

	public void SignNow() {
		goTickSticker.SetActive(true);

		// The tick pops from 0.1 to full scale with an elastic ease over 0.7 s, but only while the
		// cell is active in the hierarchy; otherwise it just turns on at its current scale.
		if(this.gameObject != null && this.gameObject.activeInHierarchy) {	
			goTickSticker.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
			goTickSticker.transform.DOScale(new Vector3(1f, 1f, 1f), 0.7f).SetEase(Ease.OutElastic);
		}
	}

	/// <summary>
	/// Signed state is read from the tick's visibility in the hierarchy, so it is false whenever
	/// the cell or any parent is inactive.
	/// </summary>
	public bool IsSigned() {
		return goTickSticker.activeInHierarchy;
	}

	public void OnResignInClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(OnResignInClickedCoroutine());
	}

	IEnumerator OnResignInClickedCoroutine() {
		yield return new WaitForSeconds(0.1F);

		// The dialog is looked up once by the object name "DialogDailyReward" and cached; if none
		// is found, the tap is dropped.
		if(dialogDailyReward == null) {
			GameObject go = GameObject.Find("DialogDailyReward");
			if(go != null) {
				dialogDailyReward = go.GetComponent<DialogDailyReward>();
			}
		}

		if(dialogDailyReward != null) {
			dialogDailyReward.OnResignInClicked(day);
		}
	}

	public void ReSignedIn() {
		goResigninSticker.SetActive(false);
		SignNow();
	}
}
