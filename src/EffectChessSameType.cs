/*
 * Each time the object is enabled, it is placed at its parent's centre and scaled up with an
 * overshoot. It holds for 1.3 seconds, then shrinks to zero, moves down to y -700 and deactivates
 * itself.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class EffectChessSameType : MonoBehaviour
{
	private void OnEnable()
	{
		StartCoroutine (Display());
	}
	
	private IEnumerator Display()
	{
		transform.localPosition = new Vector3( 0, 0, transform.localPosition.z);
		transform.DOScale( new Vector3( 1, 1, 1), 0.4f).SetEase(Ease.OutBack);
		yield return new WaitForSeconds(1.3f);
		
		// The shrink, and the Hide callback that comes with it, starts only if the object is still
		// active after the wait.
		if (gameObject != null && gameObject.activeInHierarchy) {
			transform.DOScale (Vector3.zero, 0.3f).SetEase (Ease.InBack).OnComplete (Hide);
		}
	}
	
	private void Hide()
	{
		if (this.gameObject != null) {
			// The y -700 position is only a resting place, because the next OnEnable puts the
			// object back at the centre.
			this.transform.localPosition = new Vector3 (0, -700, this.transform.localPosition.z);
			gameObject.SetActive (false);
		}
	}
}
