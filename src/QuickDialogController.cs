/*
 * Short toast message. On Awake it destroys every other object tagged QuickDialog so only the
 * newest remains, fades in over 0.3 seconds, waits 1 second, fades out over 0.3 seconds and
 * destroys itself.
 */
using UnityEngine;
using DG.Tweening;

public class QuickDialogController : MonoBehaviour {
	public UITexture ImgBg;
	public UILabel label;

	/// <summary>
	/// Resizes the background to the new text: a 200x30 label gives a 240x46 background.
	/// </summary>
	public string Text {
		set {
			label.text = value;
			SetSize();
		}
	}

	void Awake() {
		var Instances = GameObject.FindGameObjectsWithTag("QuickDialog");

		for (int i = 0; i < Instances.Length; i++) {
			if (Instances[i]==gameObject) continue; //<-- Doesnt destroy current instance
            else Destroy (Instances [i]); //<-- Destroy previous one
        }
		Show();
	}

	void SetSize() {
		ImgBg.width = label.width + 40;
		ImgBg.height = label.height + 16;
	}

	void Show() {
		DOTween.ToAlpha(()=> ImgBg.color, x=> ImgBg.color = x, 1, 0.3f).SetDelay(0).SetEase(Ease.Linear);
		// Hide is chained to the label's fade-in, and DestroyMe to the label's fade-out.
		DOTween.ToAlpha(()=> label.color, x=> label.color = x, 1, 0.3f).SetDelay(0).SetEase(Ease.Linear).OnComplete(Hide);
	}

	void Hide() {
		DOTween.ToAlpha(() => ImgBg.color, x => ImgBg.color = x, 0, 0.3f).SetDelay(1).SetEase(Ease.Linear);
		DOTween.ToAlpha(() => label.color, x => label.color = x, 0, 0.3f).SetDelay(1).SetEase(Ease.Linear).OnComplete(DestroyMe);
	}

	void DestroyMe() {
		Destroy(gameObject);
	}
}
