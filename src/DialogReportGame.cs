/*
 * Lets the player rate a finished game from 1 to 5 and tick any of three problems, then submits
 * the report. A star must be picked first. If the end-of-game dialog has already sent a report
 * automatically, success is reported at once. ReportSubmissionResult marks the game reported on
 * success and shows the result dialog.
 */
using UnityEngine;
using System.Collections;

public class DialogReportGame : MonoBehaviour {

	public DialogEndedOnline dialogEndedOnline;
	public DialogReportSubmissionResult dialogReportSubmissionResult;

	public UISprite[] imgScoreArr;
	public UISprite[] imgProblemArr;
	public UILabel lblScore;

	/// <summary>
	/// Stays 0 until a star is pressed, and BtnReportClicked refuses to submit at 0.
	/// </summary>
	int playerScore;
	/// <summary>
	/// Three flags matching the three problem buttons; created in Start.
	/// </summary>
	bool[] reportedProblemArr;
	bool isSubmitting;

	AudioUtil audioUtil;
	ReportUtil reportUtil;

	void Start () {
		audioUtil = AudioUtil.GetInstance();
		reportUtil = ReportUtil.GetInstance();
		reportedProblemArr = new bool[3];
	}
	
	void ChangeScore(int score) {
		audioUtil.PlayButtonClickSound();
		playerScore = score;
		// score must be 1 to 5 and imgScoreArr must hold five stars; for 3, stars 0–2 are filled,
		// stars 3–4 are emptied and the label shows 3 plus the unit text.
		for (int i=0; i<score; i++) {
			imgScoreArr[i].spriteName = "rank_star_10";	
		}
		if (score < 5) {
			for (int i=score; i<5; i++) {
				imgScoreArr[i].spriteName = "rank_star_0";	
			}
		}
		lblScore.text = score + Localization.Get("greport_s_unit");
	}

	void ProblemSelected(int problemID) {
		audioUtil.PlayButtonClickSound();
		// Each press flips the flag, so pressing twice clears a problem again.
		reportedProblemArr[problemID] = !reportedProblemArr[problemID];
		if (reportedProblemArr[problemID] == true) {
			imgProblemArr[problemID].spriteName = "checkbox_1";	
		}
		else { // not reported
			imgProblemArr[problemID].spriteName = "checkbox_0";	
		}
	}

	/// <summary>
	/// Public so the result dialog's Send Again can call it directly, without the isSubmitting
	/// check.
	/// </summary>
	public void SubmitReport() {
		isSubmitting = true;
		if (dialogEndedOnline.HasAutoSentGameReport) {
			isSubmitting = false;
			ReportSubmissionResult(true);
			return;
		}
		
		// Send game result to the server
		StartCoroutine(reportUtil.SendReportToServer(this, playerScore, reportedProblemArr));
	}

	/// <summary>
	/// Clears the lock and shows the game-report variant of the result dialog.
	/// </summary>
	public void ReportSubmissionResult(bool isSuccess) {
		if (isSuccess) {
			dialogEndedOnline.GameReported();	
		}
		isSubmitting = false;
		dialogReportSubmissionResult.Display(true, isSuccess);
	}

	public void BtnScore1Clicked() {
		ChangeScore(1);
	}

	public void BtnScore2Clicked() {
		ChangeScore(2);
	}

	public void BtnScore3Clicked() {
		ChangeScore(3);
	}

	public void BtnScore4Clicked() {
		ChangeScore(4);
	}

	public void BtnScore5Clicked() {
		ChangeScore(5);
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
		if (isSubmitting || playerScore == 0) {
			// Returns without a sound while a submission is pending or no star is picked.
			return;
		}
		isSubmitting = true;
		audioUtil.PlayButtonClickSound();
		SubmitReport();
	}
}
