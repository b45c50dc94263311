/*
 * Shows a one-button in-game message whose text and close behavior depend on a DialogMessageType.
 * SetMessage stores the type, optional text and an optional page object, and replaces the text for
 * the known types. On Yes, a page object takes priority and is told the dialog closed. Otherwise
 * the type chooses between leaving for the main menu, forcing a draw or just hiding.
 */
using UnityEngine;
using System.Collections;

public class DialogMessage : DialogBase {
	public GameController gameController;
	public GameSFSController gameSFSController;

	public UILabel lblMessage;

	private DialogMessageType messageType = DialogMessageType.NetworkError;
	private string message;
	private GameObject pageObj;
	/// <summary>
	/// This is a one-shot override. It is reset to true after a forced draw uses it.
	/// </summary>
	private bool sendMessageToServer = true;

	public void SetMessage(DialogMessageType _messageType, string _message = "", GameObject _pageObj = null){
		messageType = _messageType;
		message = _message;
		pageObj = _pageObj;

		// The listed types replace the caller's text with fixed localized text. The two invitation
		// types instead append it to the given text, for example a name followed by the rejection
		// message. Any other type shows _message unchanged.
		switch(messageType){
		case DialogMessageType.NetworkError:
			message = Localization.Get("network_error");
			break;
		case DialogMessageType.CannotMoveSameSteps:
			message = Localization.Get("cannot_move");
			break;
		case DialogMessageType.NoFlipEatCountExceed:
			message = Localization.Get("rule_3_2_msg");
			break;
		case DialogMessageType.PlayAgainInvitationRejected:
			message = _message + " " + Localization.Get("pg_ivt_rejcted");
			break;
		case DialogMessageType.PlayAgainInvitationAutoRejected:
			message = _message + " " + Localization.Get("pg_ivt_rejcted_auto");
			break;
		case DialogMessageType.CompetitionTimeNotYet:
			message = Localization.Get("competition_time_not_yet");
			break;
		}

		lblMessage.text = message;
	}

	public void SetSendMessageToServer(bool _sendMessageToServer){
		sendMessageToServer = _sendMessageToServer;
	}

	public void BtnYesClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnYesClickedCoroutine());
	}

	private IEnumerator BtnYesClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		// When a page object is given, it receives a MessageDialogClosed message with the type,
		// and the type-specific actions below do not run.
		if(pageObj != null){
			pageObj.SendMessage("MessageDialogClosed", messageType);
			HideDialog(false);
		}else if(messageType == DialogMessageType.NetworkError){
			if(GameUtil.GetInstance().isOnline && gameSFSController != null){ //If Online Game
				gameSFSController.LeaveRoom();
			}
			AdsUtil.GetInstance().HideBannerAds();
			UnityEngine.SceneManagement.SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
		}else if(messageType == DialogMessageType.NoFlipEatCountExceed){
			if(gameSFSController != null){
				gameSFSController.ForceDrawGame(sendMessageToServer);
				// The reset runs only when a controller is assigned.
				sendMessageToServer = true;
			}
		}else if(messageType == DialogMessageType.GameEnded){
			UnityEngine.SceneManagement.SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
		}else{
			HideDialog(false);
		}
	}
}
