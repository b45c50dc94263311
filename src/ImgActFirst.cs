/*
 * Shows an image that grows to 1.3 scale over 0.3 s, waits 1 s, shrinks to near zero over 0.3 s,
 * then deactivates its object, each step chained by OnComplete.
 */
using UnityEngine;
using DG.Tweening;

public class ImgActFirst : MonoBehaviour {
	public void Display() {
		gameObject.SetActive(true);
		transform.DOScale(new Vector3(1.3f, 1.3f, 1), .3f).SetEase(Ease.Linear).OnComplete(FadeMe);
	}
	private void FadeMe() {
		transform.DOScale(new Vector3(.01f, .01f, 1), .3f).SetEase(Ease.Linear).OnComplete(DeactivateMe).SetDelay(1);
	}
	private void DeactivateMe() {
		gameObject.SetActive(false);
	}
}
