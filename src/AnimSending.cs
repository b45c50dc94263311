/*
 * Shows a looping loading animation two seconds after the object starts or is re-enabled. Play
 * fades the last selected piece, hides the loading object and restarts one delayed invoke. That
 * invoke shows the object and starts a coroutine chain that steps frames every 0.1 seconds while
 * the object is active.
 */
using UnityEngine;
using System.Collections;

public class AnimSending : MonoBehaviour {
	public GameController gameController;
	public UISprite imgLoading;
	public GameObject goLoading;
	private int curFrame = 0;
	/// <summary>
	/// Set in Start so the first OnEnable, which runs before Start, does not call Play a second
	/// time.
	/// </summary>
	private bool hasStarted = false;
	private ReportUtil reportUtil;

	#region MonoBehaviour methods
	private void OnEnable() {
		if (hasStarted) {
			Play();
		}
	}

	private void Start() {
		hasStarted = true;
		Play ();
	}
	#endregion

	private void Play() {
		if (gameController != null && gameController.LastSelectedChess != null) {
			gameController.LastSelectedChess.SetAlpha(true);
		}

		if (goLoading.activeInHierarchy) {
			goLoading.SetActive(false);
		}

		if (IsInvoking("StartAnimWithDelay")) {
			CancelInvoke("StartAnimWithDelay");
		}
		Invoke("StartAnimWithDelay", 2f);
	}

	private void StartAnimWithDelay() {
		if (gameObject.activeInHierarchy) {
			goLoading.SetActive (true);
			StartCoroutine (PlayAnim ());

			if (reportUtil == null) {
				reportUtil = ReportUtil.GetInstance ();
			}
			
			if (reportUtil != null) {
				reportUtil.AddAction("?Show sending circle");
			}
		}
	}

	private IEnumerator PlayAnim() {
		yield return new WaitForSeconds(0.1f);
		if (gameObject.activeInHierarchy) {
			// The frame advances up to 7 and then wraps to 0, so the sprite name runs loading_1
			// through loading_7, then loading_0.
			if (curFrame < 7) {
				curFrame++;
			} else {
				curFrame = 0;
			}
			imgLoading.spriteName = "loading_" + curFrame;
			StartCoroutine (PlayAnim ());
		}
	}
}
