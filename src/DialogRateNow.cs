/*
 * A three-page rating prompt driven by pageIndex. From the first question, Yes leads to the rate
 * page and No to the feedback page. On the feedback or rate page, Yes records a preference and
 * then either sends feedback by email with a report or opens the store page. No on those pages
 * hides the prompt and shows the loading-scene dialog. Every button waits 0.1 s in a coroutine
 * before acting.
 */
using UnityEngine;
using System.Collections;

public class DialogRateNow : DialogBase
{
	public DialogLoadingScene dialogLoadingScene;
	public UILabel lblMessage;
	
	private bool btnYesClicked = false;
	//0: enjoy?, 1: feedback, 2: rate
	private int pageIndex = 0;
	
	protected override void Start () {
		base.Start();
		UpdatePageText();
		
		Player me = GameUtil.GetInstance().me;
		if (me != null)
		{
			// Stores today's date as MM/dd/yyyy under the invariant culture, so the saved text
			// does not depend on the device locale. With no player loaded, the loading-scene
			// dialog is shown instead.
			PrefsUtil.SaveValue("drd", System.DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), false);
		}
		else
		{
			dialogLoadingScene.ShowDialog(true);
		}
	}
	
	private void UpdatePageText()
	{
		string messageText = Localization.Get("enjoy_msg");
		switch (pageIndex)
		{
		case 1:
			messageText = Localization.Get("feedback_msg");
			break;
		case 2:
			messageText = Localization.Get("rate_now_msg");
			break;
		default:
			break;
		}
		lblMessage.text = messageText;
	}
	
	public void BtnYesClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnYesClickedCoroutine());
	}
	private IEnumerator BtnYesClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		switch (pageIndex)
		{
		case 1:
			// Yes on pages 1 and 2 sets the same preference and the btnYesClicked flag, which
			// OnApplicationPause reads later.
			PrefsUtil.SaveValue("com", true, false);
			btnYesClicked = true;
			
			ReportUtil reportUtil = ReportUtil.GetInstance();
			string roomId = reportUtil.getRoomID();
			GameUtil.GetInstance().SendEmail(false, roomId, string.Empty);
			StartCoroutine(reportUtil.SendReportToServer(null, 0, null));
			GameUtil.GetInstance().TrackEvent("rate_now_send_com");
			break;
		case 2:
			PrefsUtil.SaveValue("com", true, false);
			btnYesClicked = true;
			
			string url = string.Empty; 
			
			url = "market://details?id=com.quatevio.battledarkchess";
			
			Application.OpenURL(url);
			GameUtil.GetInstance().TrackEvent("rate_now_store");
			
			break;
		case 0:
			pageIndex = 2;
			UpdatePageText();
			break;
		}
	}
	
	public void BtnNoClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnNoClickedCoroutine());
	}
	private IEnumerator BtnNoClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		switch (pageIndex)
		{
		case 1:
		case 2:
			HideDialog(false);
			
			GameUtil.GetInstance().TrackEvent("rate_now_no");
			
			dialogLoadingScene.ShowDialog(true);
			
			break;
		case 0:
			pageIndex = 1;
			UpdatePageText();
			break;
		}
	}
	
	/// <summary>
	/// Leaving for the email app or the store pauses the application. On resuming after either Yes,
	/// the loading-scene dialog is shown.
	/// </summary>
	void OnApplicationPause(bool isPaused)
	{
		if (!isPaused && btnYesClicked)
		{
			dialogLoadingScene.ShowDialog(true);
		}
	}
}
