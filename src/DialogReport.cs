/*
 * A report dialog with two panels: a normal panel of four radio boxes for choosing a reason, and a
 * result panel for status text. Confirming with a reason selected swaps to the result panel and
 * shows a submitting text. After 0.1 s it sends the choice through gameSFSController, and
 * OnReportResult then shows success or failure and returns to the normal panel.
 * ShowOpponentSideMessage reuses the result panel for a message that hides itself after a second.
 * Each hide also hides the second player's info.
 */
using UnityEngine;
using System.Collections;

public class DialogReport : MonoBehaviour
{
	public GameSFSController gameSFSController;
	public PlayerInfoController playerInfoController;
	
	public GameObject panNormal;
	public GameObject panResult;
	public UISprite[] imgRadioBoxes;
	public UILabel lblResultMessage;
	
	/// <summary>
	/// Set by ShowOpponentSideMessage just before it enables the object, so OnEnable starts the
	/// one-second AutoHide. If the object was already active, OnEnable does not run then, and the
	/// flag stays set until the next enable.
	/// </summary>
	private bool isShowingOpponentSideMessage = false;
	
	private string chkEnabledName = "radio_on";
	private string chkDisabledName = "radio_off";
	
	/// <summary>
	/// Values index imgRadioBoxes, so the array must follow the order Speech, Sexual, Cheat, Slow
	/// and hold at least four sprites.
	/// </summary>
	enum ReportType
	{
		Speech,
		Sexual,
		Cheat,
		Slow
	}
	
	void OnEnable()
	{
		if (isShowingOpponentSideMessage)
		{
			isShowingOpponentSideMessage = false;
			StartCoroutine(AutoHide());
		}
	}
	
	public void OnReportResult(bool isSuccess, string opponentID)
	{
		string message = string.Empty;
		
		if (isSuccess)
		{
			message = Localization.Get("report_success");
			// Every % in the localized success text is replaced by the opponent's ID.
			message = message.Replace("%", opponentID);
			
			RejoinDataUtil.SaveValue("hr", true);
			playerInfoController.ReportedOpponent();
			ReportUtil.GetInstance().UpdateReportedPlayerData();
		}
		else
		{
			message = Localization.Get("report_fail");
		}
		
		lblResultMessage.text = message;
		
		// When the dialog is active, the result stays for 0.8 s before the panels reset and the
		// dialog hides. When it is not, the panels reset at once, since a coroutine cannot start
		// on an inactive object, so the next opening starts on the normal panel.
		if (this.gameObject.activeInHierarchy)
		{
			StartCoroutine(ResetDialogDisplay());
		}
		else
		{
			panResult.SetActive(false);
			panNormal.SetActive(true);
		}
	}
	IEnumerator ResetDialogDisplay()
	{
		yield return new WaitForSeconds(0.8f);
		panResult.SetActive(false);
		panNormal.SetActive(true);
		HideMe();
	}
	
	public void BtnConfirmReportClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		bool chkSpeechChecked = imgRadioBoxes[(int)ReportType.Speech].spriteName == chkEnabledName;
		bool chkSexualChecked = imgRadioBoxes[(int)ReportType.Sexual].spriteName == chkEnabledName;
		bool chkCheatChecked = imgRadioBoxes[(int)ReportType.Cheat].spriteName == chkEnabledName;
		bool chkSlowChecked = imgRadioBoxes[(int)ReportType.Slow].spriteName == chkEnabledName;
		
		// With no reason selected, the click only plays the sound.
		if (chkSpeechChecked || chkSexualChecked || chkCheatChecked || chkSlowChecked)
		{
			panNormal.SetActive(false);
			panResult.SetActive(true);
			lblResultMessage.text = Localization.Get("submiting");
			
			StartCoroutine(BtnConfirmReportClickedCoroutine(chkSpeechChecked, chkSexualChecked, chkCheatChecked, chkSlowChecked));
		}
	}
	private IEnumerator BtnConfirmReportClickedCoroutine(bool reportSpeech, bool reportSexual, bool reportCheat, bool reportSlow)
	{
		yield return new WaitForSeconds(0.1f);
		
		gameSFSController.ReportOpponent(reportSpeech, reportSexual, reportCheat, reportSlow);
	}
	
	public void ChkSpeechClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		RadioBoxClicked(ReportType.Speech);
	}
	public void ChkSexualClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		RadioBoxClicked(ReportType.Sexual);
	}
	public void ChkCheatClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		RadioBoxClicked(ReportType.Cheat);
	}
	public void ChkSlowClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		RadioBoxClicked(ReportType.Slow);
	}
	/// <summary>
	/// Clicking a box toggles it and clears all the others. At most one reason is ever selected,
	/// and clicking the selected one leaves none.
	/// </summary>
	private void RadioBoxClicked(ReportType reportType)
	{
		int index = (int)reportType;
		for (int i = 0; i < 4; i++)
		{
			UISprite checkBox = imgRadioBoxes[i];
			if (index == i)
			{
				if (checkBox.spriteName == chkDisabledName)
				{
					checkBox.spriteName = chkEnabledName;
				}
				else
				{
					checkBox.spriteName = chkDisabledName;
				}
			}
			else
			{
				checkBox.spriteName = chkDisabledName;
			}
		}
	}
	
	public void BtnCancelClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCancelClickedCoroutine());
	}
	private IEnumerator BtnCancelClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		gameObject.SetActive(false);
		playerInfoController.HidePlayer2Info();
	}
	
	IEnumerator AutoHide()
	{
		yield return new WaitForSeconds(1f);
		if (gameObject.activeInHierarchy)
		{
			HideMe();
		}
	}
	
	private void HideMe()
	{
		gameObject.SetActive(false);
		playerInfoController.HidePlayer2Info();
	}
	
	public void ShowOpponentSideMessage(string message)
	{
		isShowingOpponentSideMessage = true;
		gameObject.SetActive(true);
		panResult.SetActive(true);
		panNormal.SetActive(false);
		lblResultMessage.text = message;
	}
}
