/*
 * Shows the result of a game or player report and offers the next step. Display picks the title,
 * message and buttons from the report type and the outcome, and it remembers the type for the
 * buttons. OK closes the report dialog along with this one. Cancel closes only this one. Send
 * Again resubmits through the remembered dialog.
 */
using UnityEngine;
using System.Collections;

public class DialogReportSubmissionResult : MonoBehaviour {

	public DialogReportGame dialogReportGame;
	public DialogReportPlayer dialogReportPlayer;
	public UILabel lblTitle;
	public UILabel lblMessage;
	public GameObject btnOK;
	public GameObject btnCancel;
	public GameObject btnSendAgain;

	/// <summary>
	/// Picks which report dialog OK closes and Send Again resubmits through.
	/// </summary>
	bool isGameReport;

	public void Display(bool _isGameReport, bool isSuccess) {
		isGameReport = _isGameReport;
		
		string title = string.Empty;
		string message = string.Empty;
		// Success shows only OK; failure shows Cancel and Send Again. The title is a base text
		// followed by a success or failure ending.
		if (isGameReport) {
			if (isSuccess) {
				title = Localization.Get("greport_title") + Localization.Get("success_end");
				message = Localization.Get("greport_msg_1");
				btnOK.SetActive(true);
				btnCancel.SetActive(false);
				btnSendAgain.SetActive(false);
			}
			else {
				title = Localization.Get("greport_title") + Localization.Get("fail_end");
				message = Localization.Get("greport_msg_0");
				btnOK.SetActive(false);
				btnCancel.SetActive(true);
				btnSendAgain.SetActive(true);
			}
		}
		else { // Player Report
			if (isSuccess) {
				title = Localization.Get("m_coin_r1") + Localization.Get("success_end");
				message = Localization.Get("preport_msg_1");
				btnOK.SetActive(true);
				btnCancel.SetActive(false);
				btnSendAgain.SetActive(false);
			}
			else {
				title = Localization.Get("m_coin_r1") + Localization.Get("fail_end");
				message = Localization.Get("preport_msg_0");
				btnOK.SetActive(false);
				btnCancel.SetActive(true);
				btnSendAgain.SetActive(true);
			}
		}

		lblTitle.text = title;
		lblMessage.text = message;
		gameObject.SetActive(true);
	}

	public void BtnOKClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnOKClickedCoroutine());
	}

	/// <summary>
	/// After OK both the report dialog and this dialog close, ending the report flow.
	/// </summary>
	IEnumerator BtnOKClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		if (isGameReport) {
			dialogReportGame.gameObject.SetActive(false);	
		}
		else {
			dialogReportPlayer.gameObject.SetActive(false);	
		}
		gameObject.SetActive(false);
	}

	public void BtnCancelClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCancelClickedCoroutine());
	}

	/// <summary>
	/// Only this dialog closes, so the report dialog stays open with its choices.
	/// </summary>
	IEnumerator BtnCancelClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Resubmits without the report dialogs' isSubmitting checks; for a player report ReportPlayer
	/// still needs the report button at full alpha.
	/// </summary>
	public void BtnSendAgainClicked() {
		if (isGameReport) {
			dialogReportGame.SubmitReport();
			gameObject.SetActive(false);
		}
		else {
			dialogReportPlayer.ReportPlayer();
			gameObject.SetActive(false);
		}
	}
}
