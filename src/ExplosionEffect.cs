/*
 * Plays a staggered explosion at a given local position. Play hides every sprite, raises the point
 * by 10 units and activates the object; once Start has run, it also restarts PlayNow. PlayNow
 * resets each explosion sprite to its first frame and shows them 0.02 seconds apart. Half a second
 * later, Hide moves the object to y -500 and deactivates it. On the first activation, hasStarted
 * keeps Play from starting the coroutine, because Start starts it.
 */
using UnityEngine;
using System.Collections;

public class ExplosionEffect : MonoBehaviour
{
	public GameController gameController;
	public UISprite sprite;
	public UISprite ImgCannonball;
	public UISprite[] ImgExplosion;
	private Vector3 playPosition;
	private bool hasStarted = false;

	void Start ()
	{
		StartCoroutine (PlayNow ());
		hasStarted = true;
	}
	
	public void OnEnable()
	{
		PlayNow();
	}

	public void Play (Vector3 _playPosition, Vector3 _startPosition)
	{
		// The 10-unit rise is applied here, so a call with (100, 50, 0) plays at (100, 60, 0).
		this.playPosition = new Vector3 (_playPosition.x, _playPosition.y + 10, _playPosition.z);
		this.transform.localPosition = this.playPosition;
		this.sprite.gameObject.SetActive (false);

		for (int i = 0; i < ImgExplosion.Length; i ++) {
			ImgExplosion [i].gameObject.SetActive (false);
		}

		this.ImgCannonball.gameObject.SetActive (false);

		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive (true);
		}

		if (hasStarted) {
			StartCoroutine (PlayNow ());
		}
	}

	private IEnumerator PlayNow ()
	{
		for (int u = 0; u < ImgExplosion.Length; u ++) {
			(ImgExplosion[u]).spriteName = "explode_1";
			UISpriteAnimation anim = ImgExplosion [u].GetComponent < UISpriteAnimation > ();

			if (anim != null) {
				anim.ResetToBeginning();
			}

			ImgExplosion [u].gameObject.SetActive (true);
			yield return new WaitForSeconds (0.02f);

		}

		yield return new WaitForSeconds (0.5f);
		Hide ();
	}

	private void Hide ()
	{
		this.transform.localPosition = new Vector3 (this.transform.localPosition.x, -500, this.transform.localPosition.z);

		for (int i = 0; i < this.ImgExplosion.Length; i ++) {
			ImgExplosion [i].gameObject.SetActive (false);
		}

		gameObject.SetActive (false);
	}

	private void HideCannonball ()
	{
		this.ImgCannonball.gameObject.SetActive (false);
	}
}
