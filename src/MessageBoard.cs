/*
 * Dialog on the game board for a draw request, a rejected draw, a resign confirmation or passing a
 * turn; answers go through gameSFSController. ShowMessage sets the text, button labels and layout
 * for the type and may start a timer that hides the dialog; an unanswered draw request is declined
 * when its timer ends. While the pass question is open it takes priority: new messages are ignored
 * and incoming draw requests are declined. Button handlers wait 0.1 seconds, stop the timer, hide
 * the dialog, then act on the stored message type.
 */
using System.Collections;
using UnityEngine;

public class MessageBoard : MessageBase {
	public UILabel lblMessage;

	public GameObject btnYes;
	public GameObject btnNo;

	public UILabel lblBtnYes;
	public UILabel lblBtnNo;

	/// <summary>
	/// Type currently shown; the timer and the delayed button handlers read it, so it decides what
	/// they do.
	/// </summary>
	BoardMessageType messgaeType;

	/// <summary>
	/// True while a draw request awaits an answer; showing the pass question while it is set
	/// declines that request.
	/// </summary>
	private bool isShowingDrawRequestDialog;
	private bool isShowingPassDialog;
	// The running AutoHideDialog; it belongs to the message shown and ends with it.
	private Coroutine autoHideCoroutine;

	public bool IsShowingPassDialog {
		get {
			return isShowingPassDialog;
		}
	}

	public void ShowMessage(BoardMessageType _messageType) {

		if (!isShowingPassDialog) {

			messgaeType = _messageType;
			// Stops the previous message's timer so it can't hide or decline the new message.
			StopAutoHideDialog();

			DisplayMessage();

			float timeToAutoHide = 0;
			bool autoReply = false;

			string strMessage = string.Empty;
			bool hideYesNoButton = false;

			switch (messgaeType) {
				case BoardMessageType.DrawRequest:
					strMessage = Localization.Get("draw_request");
					timeToAutoHide = 10;
					autoReply = true;
					isShowingDrawRequestDialog = true;

					break;
				case BoardMessageType.DrawRejected:
					strMessage = Localization.Get("draw_rejected");
					hideYesNoButton = true;
					timeToAutoHide = 5;
					break;
				case BoardMessageType.ResignConfirm:
					strMessage = Localization.Get("resign_confirm");
					timeToAutoHide = 5;
					break;
				case BoardMessageType.Pass:
					strMessage = Localization.Get("ask_jump");
					// The pass question has no timer; it closes only through a button or
					// AutoHidePassDialog.
					timeToAutoHide = 0;
					isShowingPassDialog = true;
					if (isShowingDrawRequestDialog) {
						AutoReplyDrawRequestOnPass();
					}
					break;
			}

			if (timeToAutoHide > 0 && gameObject != null) {
				autoHideCoroutine = StartCoroutine(AutoHideDialog(timeToAutoHide, autoReply));
			}
			lblMessage.text = strMessage;

			// Single-button layout: Yes is hidden, and No moves to x 340 and reads "yes" so it
			// acts as an acknowledgement.
			if (hideYesNoButton) {
				btnYes.SetActive(false);
				btnNo.transform.localPosition = new Vector3(340, -272, 0);
			}
			else {
				btnYes.SetActive(true);
				btnNo.transform.localPosition = new Vector3(200, -272, 0);
			}

			if (messgaeType == BoardMessageType.Pass) {
				lblBtnYes.text = Localization.Get("ask_jump_yes");
				lblBtnNo.text = Localization.Get("ask_jump_no");
			}
			else {
				lblBtnYes.text = Localization.Get("yes");
				if (hideYesNoButton) {
					lblBtnNo.text = Localization.Get("yes");
				}
				else {
					lblBtnNo.text = Localization.Get("no");
				}
			}
		}
		else {
			// messgaeType stays Pass; a draw request arriving now is declined at once.
			if (_messageType == BoardMessageType.DrawRequest) {
				AutoReplyDrawRequestOnPass();
			}
		}
	}

	IEnumerator AutoHideDialog(float timeToAutoHide, bool autoReply) {
		yield return new WaitForSeconds(timeToAutoHide);

		// After 10 seconds an unanswered draw request is declined. A button or a later message
		// stops this timer first.
		if (autoReply && (messgaeType == BoardMessageType.DrawRequest)) {
			gameSFSController.ReplyDrawRequest(false);
		}

		// Hides only if the dialog is still active.
		if (gameObject != null && gameObject.activeInHierarchy) {
			isShowingDrawRequestDialog = false;
			HideMessage();
		}
	}

	void StopAutoHideDialog() {
		if (autoHideCoroutine != null) {
			StopCoroutine(autoHideCoroutine);
		}
	}

	void AutoReplyDrawRequestOnPass() {
		isShowingDrawRequestDialog = false;
		gameSFSController.ReplyDrawRequest(false);
	}

	/// <summary>
	/// Closes the pass question from outside; it does nothing when the pass question isn't shown.
	/// </summary>
	public void AutoHidePassDialog() {
		if (isShowingPassDialog) {
			isShowingPassDialog = false;
			HideMessage();
		}
	}

	public void BtnYesClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnYesClickedCoroutine());
	}

	IEnumerator BtnYesClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		StopAutoHideDialog();
		// Set before HideMessage only for these two types; Pass leaves it unchanged.
		if ((messgaeType == BoardMessageType.DrawRequest) || (messgaeType == BoardMessageType.ResignConfirm)) {
			shouldShowBanner = false;
		}

		isShowingDrawRequestDialog = false;
		HideMessage();

		switch (messgaeType) {
			case BoardMessageType.DrawRequest:
				gameSFSController.ReplyDrawRequest(true);
				break;
			case BoardMessageType.ResignConfirm:
				gameSFSController.ResignNow();
				break;
			case BoardMessageType.Pass:
				isShowingPassDialog = false;
				gameSFSController.TellServerToPass(false, true);
				break;
		}
	}

	public void BtnNoClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();		
		StartCoroutine(BtnNoClickedCoroutine());
	}

	/// <summary>
	/// For ResignConfirm and DrawRejected, No only hides the dialog.
	/// </summary>
	IEnumerator BtnNoClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		StopAutoHideDialog();
		isShowingDrawRequestDialog = false;
		HideMessage();

		switch (messgaeType) {
			case BoardMessageType.DrawRequest:
				gameSFSController.ReplyDrawRequest(false);
				break;

			case BoardMessageType.Pass:
				isShowingPassDialog = false;
				break;
		}
	}
}
