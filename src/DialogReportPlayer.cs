/*
 * Lets the player report the opponent for one of four problems, chosen with radio buttons. The
 * opponent's picture, name and ID are copied from PlayerInfoController in Start. ReportPlayer
 * sends the choice through GameSFSController while the report button is at full alpha.
 * OnReportResult handles the outcome and then shows the player-report variant of the result
 * dialog.
 */
using UnityEngine;
using System.Collections;

public class DialogReportPlayer : MonoBehaviour {

	public GameSFSController gameSFSController;
	public PlayerInfoController playerInfoController;
	public DialogEndedOnline dialogEndedOnline;
	public DialogReportSubmissionResult dialogReportSubmissionResult;
	public UITexture imgOpp;
	public UILabel lblOppName;
	public UILabel lblOppID;
	public UISprite[] imgProblemArr;
	public UISprite btnReport;

	bool isSubmitting;

	AudioUtil audioUtil;
	ReportUtil reportUtil;

	/// <summary>
	/// -1 means no problem is chosen, and BtnReportClicked refuses to report then.
	/// </summary>
	private int problemID = -1;

	void Start() {
		audioUtil = AudioUtil.GetInstance();
		reportUtil = ReportUtil.GetInstance();
		// Without a PlayerInfoController the opponent fields keep their existing content.
		if (playerInfoController != null) {
			imgOpp.mainTexture = playerInfoController.imgPlayer2.mainTexture;
			lblOppName.text = playerInfoController.lblPlayer2Name.text;
			lblOppID.text = playerInfoController.lblPlayer2Id.text;
		}
	}

	void ProblemSelected(int _problemID) {
		audioUtil.PlayButtonClickSound();
		problemID = _problemID;
		// imgProblemArr must hold four entries; only the chosen one shows radio_on.
		for (int i=0; i<4; i++) { // i = 0, 1, 2, 3
			if (problemID == i) {
				imgProblemArr[i].spriteName = "radio_on";	
			}
			else {
				imgProblemArr[i].spriteName = "radio_off";	
			}
		}
	}

	public void ReportPlayer() {
		// The report goes out only while the button is at full alpha, and DisableReportButton sets
		// it to 0.5 after a success. Exactly one of the four flags is true for problems 0–3.
		if (btnReport.alpha > 0.5f) { // enable, can click
			gameSFSController.ReportOpponent(problemID == 0, problemID == 1,
			                                 problemID == 2, problemID == 3);
		}
	}

	public void OnReportResult(bool isSuccess, string opponentID) {
		// Success dims the button, marks the player as reported in the end-of-game dialog and
		// rejoin data, updates the report data and sends the game report. Failure only releases
		// the lock, so the player can try again.
		if (isSuccess) {
			DisableReportButton();
			dialogEndedOnline.PlayerReported();
			RejoinDataUtil.SaveValue("hr", true, false);
			reportUtil.UpdateReportedPlayerData();
			dialogEndedOnline.AutoSendGameReport();
		}
		else {
			isSubmitting = false;
		}
		
		dialogReportSubmissionResult.Display(false, isSuccess);
	}

	public void DisableReportButton() {
		// Changes nothing while the dialog is inactive.
		if (gameObject.activeInHierarchy) {
			isSubmitting = true;
			btnReport.alpha = 0.5f;
		}
	}

	public void BtnProblem1Clicked() {
		ProblemSelected(0);
	}

	public void BtnProblem2Clicked() {
		ProblemSelected(1);
	}

	public void BtnProblem3Clicked() {
		ProblemSelected(2);
	}

	public void BtnProblem4Clicked() {
		ProblemSelected(3);
	}

	public void BtnCancelClicked() {
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnCancelClickedCoroutine());
	}

	IEnumerator BtnCancelClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		gameObject.SetActive(false);
	}

	public void BtnReportClicked() {
		// Check if there is already a submission process
		if (isSubmitting || problemID == -1) {
			// Returns without a sound while a report is pending or no problem is chosen.
			return;
		}
		isSubmitting = true;

		audioUtil.PlayButtonClickSound();
		ReportPlayer();
	}
}
