/*
 * Dialog with a close button and a button that emails through GameUtil, passing the current room
 * ID from ReportUtil; each action runs 0.1 s after its click sound.
 */
using UnityEngine;
using System.Collections;

public class DialogFacebookLogin : DialogBase
{    
	GameUtil gameUtil;
	
	private void Awake(){
		gameUtil = GameUtil.GetInstance();
	}

	public void BtnCloseClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
    }

	IEnumerator BtnCloseClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		HideDialog(true);
	}

	public void BtnSubmitAdviseClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnSubmitAdviseClickedCoroutine());
	}

	IEnumerator BtnSubmitAdviseClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		ReportUtil reportUtil = ReportUtil.GetInstance();
		string roomID = reportUtil.getRoomID();
		gameUtil.SendEmail(false, roomID, string.Empty);
	}
}
