/*
 * Shows the king-killed banner. PlayNow scales the background in, fades the dragon from alpha 0 to
 * 1 over one second, and starts a slow 60-second spin. It also drops both spears into place after
 * a 0.3 second delay. Hide waits 1.5 seconds, then snaps the background and spears back to their
 * starting values and deactivates the object. As in the explosion effect, Start handles the first
 * activation and Play handles later ones.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class KingKilledEffect : MonoBehaviour
{
	public Transform imgBG;
	public Transform spearLeft;
	public Transform spearRight;
	public UISprite imgDragon;
	private bool hasStarted = false;
	
	void Start ()
	{
		PlayNow();
		hasStarted = true;
	}
	
	public void Play ()
	{
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive (true);
		}
		
		if (hasStarted) {
			PlayNow ();
		}
	}
	
	private void PlayNow()
	{
		this.imgBG.DOScale (new Vector3(1, 1, 1), 0.5f).SetEase(Ease.InOutElastic);

		DOTween.Sequence ().Append (DOTween.To (delegate(float x) {
			this.imgDragon.alpha = x;
		}, 0f, 1.0f, 1.0f).SetEase (Ease.Linear));

		DOTween.Sequence ().Append (this.imgDragon.transform.DORotate (new Vector3 (0, 0, 180), 60.0f, RotateMode.Fast).SetEase (Ease.Linear));
		this.spearLeft.DOLocalMove(new Vector3(-68, -36, spearLeft.localPosition.z), 0.5f).SetEase(Ease.OutBounce).SetDelay(0.3f);
		this.spearRight.DOLocalMove(new Vector3(68, -36, spearRight.localPosition.z), 0.5f).SetEase(Ease.OutBounce).SetDelay(0.3f);

		StartCoroutine (Hide ());
	}
	
	private IEnumerator Hide ()
	{
		yield return new WaitForSeconds(1.5f);
		// Zero scale on x and y hides the background until the next PlayNow scales it back to 1.
		this.imgBG.localScale = new Vector3 (0.0f, 0.0f, 1.0f);
		// The spears are reset to their starting offsets here so that the next DOLocalMove drops
		// them in from the same place.
		this.spearLeft.localPosition = new Vector3 (729.380005f, -705.080872f, spearLeft.localPosition.z);
		this.spearRight.localPosition = new Vector3 (-730.392334f, -705.930481f, spearRight.localPosition.z);
		gameObject.SetActive (false);
	}
}
