/*
 * Base for dialogs that animate in and out over a shared background object. ShowDialog records the
 * display mode, registers with the dialog helper unless marked most-top, and activates the object.
 * If Start has already run, ShowDialog plays the entrance; on first activation Start plays it
 * instead. The entrance is instant, a scale-up for end-game dialogs with the background delayed,
 * or a slide down from y 650. Hiding slides the dialog to -650 and deactivates it on completion.
 * IsActive turns true only when the entrance finishes and false as soon as hiding begins.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class DialogBase : MonoBehaviour {
	public GameObject imgBackground;

	protected bool hasStarted = false;
	private bool showImmediately = false;
	private bool isEndGameDialog = false;
	private bool isMostTopDialog = false;
	private UIPanel imgBackgroundPanel;
	protected bool isDisplaying = false;
	protected bool isActive = false;
	private float hidePosY = 650f;

	public bool IsDisplaying {
		get {
			return isDisplaying;
		}
	}
	
	public bool IsActive {
		get {
			return isActive;
		}
	}

	/// <summary>
	/// Subclasses that override Start must call base.Start, which plays the entrance the first time
	/// the object activates.
	/// </summary>
	protected virtual void Start() {
		if (imgBackgroundPanel == null) {
			imgBackgroundPanel = imgBackground.GetComponent<UIPanel>();
		}
		ShowDialogNow ();
		hasStarted = true;
	}

	public void ShowDialog() {
		ShowDialog (false, false, false);
	}
	
	public void ShowDialog(bool _immediately) {
		ShowDialog (_immediately, false, false);
	}
	
	public void ShowDialog(bool _immediately, bool _isEndGameDialog) {
		ShowDialog (_immediately, _isEndGameDialog, false);
	}

	public void ShowDialog(bool immediately, bool _isEndGameDialog, bool _isMostTopDialog) {
		showImmediately = immediately;
		isEndGameDialog = _isEndGameDialog;
		isMostTopDialog = _isMostTopDialog;
		if (!isMostTopDialog) {
			DialogUtil.GetInstance().RefreshLastDialog(this);
		}
		
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive (true);
		}

		// Before Start has run, the entrance is left to Start so it plays only once.
		if (hasStarted) {
			ShowDialogNow();
		}
	}
	
	private void ShowDialogNow() {
		isDisplaying = true;		
		// End-game dialogs get the background later from ShowBackgroundLater, and most-top dialogs
		// leave it unchanged.
		if (!isEndGameDialog && !isMostTopDialog) {
			imgBackground.SetActive (true);
		}
		
		if (showImmediately) {
			transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);
			DialogActive();
		} else if (isEndGameDialog) {
			transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			transform.DOScale(new Vector3(1f, 1f, 1f), 0.8f).SetEase(Ease.InCubic).OnComplete(DialogActive);
			StartCoroutine(ShowBackgroundLater());
		} else {
			transform.localPosition = new Vector3(transform.localPosition.x, hidePosY, transform.localPosition.z);	
			transform.DOLocalMoveY(0f, 0.5f).SetEase(Ease.OutBack).OnComplete(DialogActive);
		}
	}

	private IEnumerator ShowBackgroundLater() {
		yield return new WaitForSeconds (0.5f);
		imgBackground.SetActive (true);
	}
	
	public void HideDialog(bool immediately = false) {
		if (gameObject.activeInHierarchy) {
			DialogNotActive();
			if (immediately) {
				if (!isMostTopDialog) {
					DialogUtil.GetInstance().CleanLastDialog();
				}
				isDisplaying = false;
				gameObject.SetActive(false);
				if (!isMostTopDialog && imgBackground.activeInHierarchy) {
					imgBackground.SetActive(false);
				}		
			} else {
				float hidingTime = 0.5f;
				transform.DOLocalMoveY(-hidePosY, hidingTime).SetEase(Ease.InBack).OnComplete(AfterDialogMovedAway);
				// The background is hidden 0.2 seconds before the 0.5-second slide ends, at 0.3
				// seconds.
				if (gameObject != null && gameObject.activeInHierarchy) {
					StartCoroutine(HideBackground(hidingTime - 0.2f));
				}
			}
		}
	}

	public void HideMeWithoutBackground() {
		gameObject.SetActive (false);
	}

	public void AfterDialogMovedAway() {
		isDisplaying = false;
		if (!isMostTopDialog) {
			DialogUtil.GetInstance().CleanLastDialog();
		}
		gameObject.SetActive (false);
	}

	private IEnumerator HideBackground(float delay) {
		yield return new WaitForSeconds(delay);
		if (!isMostTopDialog && imgBackground.activeInHierarchy) {
			imgBackground.SetActive(false);
		}   
	}

	private void DialogActive() {
		isActive = true;
	}
	
	private void DialogNotActive() {
		isActive = false;
	}

	public void MoveBackgroundImageUp () {
		if (imgBackgroundPanel == null) {
			imgBackgroundPanel = imgBackground.GetComponent<UIPanel>();
		}
		
		if (imgBackgroundPanel != null) {
			// Depth 11 draws the background above panels of lower depth; MoveBackgroundImageDown
			// returns it to 9.
			imgBackgroundPanel.depth = 11;
		}
	}

	public void MoveBackgroundImageDown () {
		if (imgBackgroundPanel != null) {
			imgBackgroundPanel.depth = 9;
		}
	}
}
