/*
 * Spins a loading image forever while the dialog is enabled, and kills the tween by its id when it
 * is disabled.
 */
using UnityEngine;
using DG.Tweening;

public class DialogLoading2 : MonoBehaviour {
	public Transform imgLoading;

	void OnEnable(){
		// This rotates a full turn clockwise on z every 3 seconds at constant speed, with -1
		// meaning endless loops.
		Tweener tweener = imgLoading.DORotate(new Vector3(0, 0, -360f), 3f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
		tweener.SetId("loading_cir2");
	}

	void OnDisable () {
		DOTween.Kill("loading_cir2");
	}

}
