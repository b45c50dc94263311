/*
 * Shows the player's system mail in up to ten rows and handles claiming rewards and marking mail
 * read through the server connection. On enable it reuses the cached list if it was loaded within
 * the last 60 seconds. Otherwise it asks the server and redraws when OnGetSystemMailsResponse
 * arrives. Claim and read actions store the mail in currentMail and send a request. The matching
 * response handler then either adds coins, removes that mail and redraws, or shows an error, and
 * finally tells the mail dialog that submitting has ended.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class GUISystemMail : GUIBase {
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public DialogMessage2 dialogMessage;
	public DialogSystemMail dialogSystemMail;

	public GameObject panelBoard;
	public GameObject lblNoMail;

	public Transform transRowParent;
	public GameObject rowPrefab;

	/// <summary>
	/// This is true between sending the mail request and receiving its response, so re-enabling the
	/// page meanwhile does not send a second request.
	/// </summary>
	private bool isLoadingData = false;

	private SystemMailRowController[] rowControllers;
	private List<SystemMail> mails;
	private SystemMail currentMail;

	public SystemMail CurrentMail {
		get {
			return currentMail;
		}
	}
	
	/// <summary>
	/// The helpers are fetched lazily on first enable. Both are set together, so only gameUtil is
	/// checked.
	/// </summary>
	private void OnEnable() {
		if (gameUtil == null) {
			gameUtil = GameUtil.GetInstance ();
			audioUtil = AudioUtil.GetInstance ();
		}

		if (!isLoadingData) {	
			RequestMails();
		}
	}

	private void Update() {
		if (Input.GetKeyUp (KeyCode.Escape)) {
			BtnBackClicked();
		}
	}

	private void RequestMails() {
		DateTime lastLoadTime = gameUtil.lastLoadSystemMailTime;
		// Example: a load 45 seconds ago redraws from the cache, while a load 61 seconds ago sends
		// a new request.
		TimeSpan timeSpan = DateTime.Now - lastLoadTime;
		if (timeSpan.TotalSeconds > 60d) {
			isLoadingData = true;	
			connectionController.GetSystemMails(true);
		} else {
			RefreshDisplay();
		}
	}
	
	private void RefreshDisplay() {
		// The ten rows are built once, spaced 100 units downward (row 3 sits at y = -300). Each is
		// named by its index so a click can be mapped back to its row.
		if (rowControllers == null) {
			rowControllers = new SystemMailRowController[10];
			for (int i = 0; i < rowControllers.Length; i++) {
				GameObject newMailRow = (GameObject)Instantiate(rowPrefab);
				if (newMailRow != null) {
					newMailRow.transform.parent = transRowParent;
					newMailRow.name = i.ToString();
					newMailRow.transform.localScale = new Vector3(1f, 1f, 1f);
					float realY = i * -100;
					newMailRow.transform.localPosition = new Vector3(rowPrefab.transform.localPosition.x, realY, rowPrefab.transform.localPosition.z);
					
					SystemMailRowController mailRowController = newMailRow.GetComponent<SystemMailRowController>();
					rowControllers[i] = mailRowController;
				}
			}
		}
		
		for (int i = 0; i < rowControllers.Length; i++) {
			// Click handlers are removed from every row first so redraws do not stack them. Only
			// rows whose content was set successfully get a handler again.
			UIEventListener.Get(rowControllers[i].gameObject).onClick -= MailRowClicked;
		}
		
		int recordCount = 0;
		
		if (mails != null && mails.Count > 0) {
			lblNoMail.SetActive(false);

			recordCount = mails.Count;
			for (int i = 0; i < mails.Count; i++) {
				// Mails past the tenth are not shown, although recordCount still counts them.
				if (i < rowControllers.Length && rowControllers[i] != null) {
					bool setSuccess = rowControllers[i].SetContent(mails[i]);
					if (setSuccess) {
						UIEventListener.Get(rowControllers[i].gameObject).onClick += MailRowClicked;
					}
					rowControllers[i].gameObject.SetActive(true);
				}
			}
			
		} else {
			lblNoMail.SetActive(true);
		}
			
		// Rows from recordCount onward are hidden; with no mail, all ten are hidden.
		if (recordCount < rowControllers.Length) {
			for (int i = recordCount; i < rowControllers.Length; i++) {
				rowControllers[i].gameObject.SetActive(false);
			}
		}
	}
	
	private void MailRowClicked(GameObject sender) {
		if (sender != null && !string.IsNullOrEmpty(sender.name)) {
			// The row index is read back from the name given in RefreshDisplay.
			int selectedRow = int.Parse(sender.name);
			if (selectedRow > -1 && rowControllers != null && selectedRow < rowControllers.Length) {
				SystemMailRowController rowController = rowControllers[selectedRow];
				if (rowController != null && rowController.Mail != null) {
					dialogSystemMail.SetContent(rowController.Mail);
					dialogSystemMail.ShowDialog();
				}
			}
		}
	}
	
	public void OnGetSystemMailsResponse(ISFSObject sfsObj) {
		// The cache is cleared first, so a missing or empty ms array leaves the page showing the
		// no-mail label.
		mails = null;
		
		if (sfsObj != null && sfsObj.ContainsKey("ms")) {
			string[] mailJsons = sfsObj.GetUtfStringArray ("ms");
			if (mailJsons != null && mailJsons.Length > 0) {
				mails = new List<SystemMail>();
				for (int i = 0; i < mailJsons.Length; i++) {
					SystemMail mail = new SystemMail(mailJsons[i]);
					mails.Add(mail);
				}

				if (!gameUtil.hasSystemMail) {
					gameUtil.hasSystemMail = true;
				}
			}
		}
		
		isLoadingData = false;
		// The timestamp is set even when no mail came back, which starts the 60-second reuse
		// window.
		gameUtil.lastLoadSystemMailTime = DateTime.Now;
		RefreshDisplay();
	}

	public int GetMailCount() {
		if (mails != null) {
			return mails.Count;
		}
		return 0;
	}
	
	public void GetReferralReward(SystemMail _mail) {
		currentMail = _mail;
		if (currentMail != null) {
			connectionController.MailReferralClicked(true);
		}
	}
	
	public void OnMailReferralClickedResponse(ISFSObject sfsObj) {
		bool isSuccess = sfsObj.GetBool("is");
		if (isSuccess) {
			// update Money
			if (currentMail != null) {
				// The referral payout is reward plus bonus; for example, 500 + 100 adds 600 coins.
				int addingAmout = currentMail.ReferralReward + currentMail.ReferralBonus;
				gameUtil.AddCoins(addingAmout);
			
				// remove current mail from the list
				RemoveMail(currentMail);
			}
			
			// show success dialog
			string[] buttons = {Localization.Get ("ok", true)};
			dialogMessage.ShowDialog(Localization.Get ("fd_refer", true), Localization.Get ("m_msg_reward_ok", true), buttons, 							delegate(string button) {
				dialogMessage.HideDialog(false);
			});
			
		} else {
			// show error
			string[] buttons = {Localization.Get ("ok", true)};
			dialogMessage.ShowDialog (Localization.Get ("alert_title", true), Localization.Get ("system_error", true), buttons, 							(string button) => {
				dialogMessage.HideDialog(false);
			});
		}
		
		if (dialogSystemMail != null) {
			dialogSystemMail.EndSubmitting();
		}
	}
	
	public void GetCoinsReward(SystemMail _mail) {
		currentMail = _mail;
		// No request is sent when the reward is zero or less.
		if (currentMail != null && currentMail.CoinsReward > 0) {
			connectionController.MailCoinsRewardClicked(true);
		}
	}
	
	public void OnMailCoinsRewardClickedResponse(ISFSObject sfsObj) {
		bool isSuccess = sfsObj.GetBool("is");
		if (isSuccess) {
			// update Money
			if (currentMail != null) {
				gameUtil.AddCoins(currentMail.CoinsReward);
			
				// remove current mail from the list
				RemoveMail(currentMail);
			}
			
			// show success dialog
			string[] buttons = {Localization.Get ("ok", true)};
			dialogMessage.ShowDialog (Localization.Get ("m_reward", true), Localization.Get ("m_msg_reward_ok", true), buttons, (string button) => {
				dialogMessage.HideDialog(false);
			});			
		} else {
			// show error
			string[] buttons = {Localization.Get ("ok", true)};
			dialogMessage.ShowDialog (Localization.Get ("alert_title", true), Localization.Get ("system_error", true), buttons, 							(string button) => {
				dialogMessage.HideDialog(false);
			});
		}
		if (dialogSystemMail != null) {
			dialogSystemMail.EndSubmitting();
		}
	}
	
	public void MailRead(SystemMail _mail, bool isGlobalMail = false) {
		currentMail = _mail;
		if (currentMail != null) {
			// Only punishment mail (type above 0) or global mail is reported to the server as
			// read; other mail sends nothing.
			if (currentMail.PunishmentType > 0 || isGlobalMail) {
				connectionController.MailReadClicked(true, isGlobalMail);
			}
		}
	}
	
	public void OnMailReaddClickedResponse(ISFSObject sfsObj) {
		bool isSuccess = sfsObj.GetBool("is");
		if (isSuccess) {
			// remove current mail from the list
			if (currentMail != null) {
				RemoveMail(currentMail);
			}
			// The mail dialog closes immediately only on success. On failure it stays open while
			// the error message is shown.
			dialogSystemMail.HideDialog(true);
		} else {
			// show error
			string[] buttons = {Localization.Get ("ok", true)};
			dialogMessage.ShowDialog (Localization.Get ("alert_title", true), Localization.Get ("system_error", true), buttons, 
			                          (string button) => {
				dialogMessage.HideDialog(false);
			});
		}
		if (dialogSystemMail != null) {
			dialogSystemMail.EndSubmitting();
		}
	}
	
	private void RemoveMail(SystemMail mail) {
		if (mail != null && mails != null && mails.Count > 0) {
			// Only the first equal entry is removed, followed by a redraw. Emptying the list
			// clears the has-mail flag.
			for (int i = 0; i < mails.Count; i++) {
				if (mails[i].Equals(mail)) {
					mails.RemoveAt(i);
					if (mails.Count == 0) {
						gameUtil.hasSystemMail = false;
					}
					RefreshDisplay();
					break;
				}
			}
		}
	}
	
	protected override IEnumerator BtnBackClickedCoroutine(){
		yield return new WaitForSeconds (0.1f);		
		// Returns to the main menu page and hides the top panel's current page.
		gameUtil.GoToPage (gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
		guiMainMenu.guiGeneralPanelTop.HideCurrentPage ();
	}
}
