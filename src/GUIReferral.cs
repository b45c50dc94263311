/*
 * Drives the referral screen. It turns the saved eight-digit player ID into a seven-letter
 * referral code, shows referral progress and bonus milestones, and checks a typed code before
 * asking the connection controller to submit it. Shared state lives in gameUtil.referralData.
 * OnEnable either requests fresh data or redraws at once. Server replies come through
 * OnGetReferralDataResponse and OnEnterReferralCodeResponse, which update that state and redraw.
 * Button handlers play a click sound and act after a short coroutine delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Sfs2X.Entities.Data;

public class GUIReferral : GUIBase {
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;

	public DialogReferralHelp dialogReferralHelp;
	public DialogMessage2 dialogMessage;

	public GameObject indicatorRowPrefab;
	public Transform transRowParent;
	public GameObject panEnterCode;
	public UIPanel panIndicators;
	public Transform scrollViewParent;
	public UIScrollBar scrollBar;
	public UISprite imgScrollBarFG;
	public UISprite imgScrollBarBG;
	public UILabel lblMyCode;
	public UILabel lblEnterReward;
	public UILabel lblReferredCountMsg;
	public UILabel lblCodeEntered;

	private List<UISprite> imgReferIndicators;
	private List<UILabel> lblReferIndicators;
	private List<UILabel> lblReferBonusStrList;

	private string myReferralCode;
	/// <summary>
	/// Player ID decoded from the last entered code; it is set before EnterReferralCode is called.
	/// </summary>
	public string RefereeID
	{
		get
		{
			return refereeID;
		}
	}
	private string refereeID;

	private bool isLoadingData;

	private void Start()
	{
		// Unity runs Start after OnEnable on first activation, so gameUtil is already assigned
		// when GetMyReferralCode reads the saved ID.
		myReferralCode = GetMyReferralCode();
		lblMyCode.text = myReferralCode;
	}

	void OnEnable()
	{
		// A null gameUtil marks that the singletons haven't been fetched yet; both are looked up
		// together on the first enable.
		if(gameUtil == null)
		{
			gameUtil = GameUtil.GetInstance();
			audioUtil = AudioUtil.GetInstance();
		}

		// isLoadingData stops OnEnable from issuing a second request while a reply is still
		// pending.
		if(!isLoadingData)
			RequestReferralData();

		// The entry panel shows only while no code has been entered. This runs at once, even while
		// a data request is in flight.
		if(gameUtil.referralData.HasEnteredReferralCode)
		{
			RefreshIndicatorScrollView(false);
		}
		else
		{
			RefreshIndicatorScrollView(true);
		}
	}

	void Update()
	{
		// Escape acts as Back only while the help dialog is closed.
		if(!dialogReferralHelp.IsDisplaying && Input.GetKeyUp(KeyCode.Escape))
		{
			BtnBackClicked();
		}
	}

	private void RefreshIndicatorScrollView(bool showEnterCode)
	{
		// Each branch resizes only if the panel isn't already at its target height, so repeated
		// calls change nothing. With the entry panel shown, the indicator area shrinks to 100 high
		// at y 85. Without it, the area grows to 300 high at y 0, and the scroll bar sprites get
		// matching heights.
		if(showEnterCode)
		{
			panEnterCode.SetActive(true);
			if(panIndicators.height > 100f)
			{
				panIndicators.SetRect(0f, 0f, panIndicators.width, 100f);
				scrollViewParent.transform.localPosition = new Vector3(scrollViewParent.transform.localPosition.x, 85f, scrollViewParent.transform.localPosition.z);
				imgScrollBarBG.height = 100;
				imgScrollBarFG.height = 100;

				StartCoroutine(ResetScrollBarValue(showEnterCode));
			}
		}
		else
		{
			panEnterCode.SetActive(false);
			if(panIndicators.height < 300f)
			{
				panIndicators.SetRect(0f, 0f, panIndicators.width, 300f);
				scrollViewParent.transform.localPosition = new Vector3(scrollViewParent.transform.localPosition.x, 0f, scrollViewParent.transform.localPosition.z);
				imgScrollBarBG.height = 280;
				imgScrollBarFG.height = 280;

				StartCoroutine(ResetScrollBarValue(showEnterCode));
			}
		}
	}


	private IEnumerator ResetScrollBarValue(bool showEnterCode)
	{
		// Waits briefly, then resets the scroll bar to the top, skipping the reset if the screen
		// was closed in the meantime.
		yield return new WaitForSeconds(0.05f);
		if(gameObject != null && gameObject.activeInHierarchy)
			scrollBar.value = 0f;
	}

	private string GetMyReferralCode()
	{
		string playerId = gameUtil.GetMySavedId();
		// Only an eight-character ID is encoded; for any other ID the current myReferralCode is
		// returned unchanged.
		if(!string.IsNullOrEmpty(playerId) && playerId.Length == 8)
		{
			string prefix = playerId.Substring(0, 2);
			int prefixIndex = int.Parse(prefix);

			StringBuilder sb1 = new  StringBuilder();
			// The first two digits become one letter offset by 18: a prefix of 20 gives 65 + 20 -
			// 18 = 67, which is 'C'. Decoding subtracts 47 to undo this.
			char c1 = (char)(65 + prefixIndex - 18);
			sb1.Append(c1 + "");
			int index = 0;
			// Each of the other six digits maps to a letter from 'A' (0) to 'J' (9).
			for(int i = 2; i < 8; i++)
			{
				index = int.Parse(playerId[i].ToString());
				sb1.Append(((char)(65 + index)).ToString());
			}

			//swap
			StringBuilder sb2 = new StringBuilder();
			// Fixed reordering of the seven letters; GetPlayerIDFromReferralCode applies the
			// inverse. Example: ID 20123456 gives CBCDEFG before the swap and CFCGBED after it.
			sb2.Append(sb1[2]);
			sb2.Append(sb1[5]);
			sb2.Append(sb1[0]);
			sb2.Append(sb1[6]);
			sb2.Append(sb1[1]);
			sb2.Append(sb1[4]);
			sb2.Append(sb1[3]);

			myReferralCode = sb2.ToString();
		}

		return myReferralCode;
	}

	private void RequestReferralData()
	{
		// A request goes out when the count is due for a refresh or the config has never loaded,
		// and its reply redraws the screen. Otherwise the cached data is drawn now.
		bool getReferralCount = gameUtil.referralData.IsTimeToGetReferralCount();
		if(getReferralCount || !gameUtil.referralData.LoadedConfig)
		{
			isLoadingData = true;
			connectionController.GetReferralData(getReferralCount, true);
		}
		else
		{
			RefreshDisplay();
		}
	}

	private void RefreshDisplay()
	{
		ReferralData referralData = gameUtil.referralData;
		if(referralData == null)
			return;

		// The indicator rows are built only on the first redraw; a null list means they don't
		// exist yet.
		if(imgReferIndicators == null)
		{
			imgReferIndicators = new List<UISprite>();
			lblReferIndicators = new List<UILabel>();
			lblReferBonusStrList = new List<UILabel>();
			GameObject obj;
			ReferralIndicatorRowController referRowController;

			// Five indicators per row, rounded up: a limit of 12 gives 3 rows at y 0, -95 and
			// -190.
			int rowCount = Mathf.CeilToInt(referralData.ReferralLimit / 5f);
			float posY = 0f;
			for(int i = 0; i < rowCount; ++i)
			{
				obj = Instantiate(indicatorRowPrefab) as GameObject;
				if(obj != null)
				{	
					obj.transform.parent = transRowParent;
					obj.transform.localScale = new Vector3(1f, 1f, 1f);
					posY = i * -95;
					obj.transform.localPosition = new Vector3(indicatorRowPrefab.transform.localPosition.x, posY, indicatorRowPrefab.transform.localPosition.z);

					referRowController = obj.GetComponent<ReferralIndicatorRowController>();
					if(referRowController != null)
					{
						// Rows are flattened in order, so indicator index i stands for referral
						// number i + 1. The bonus label list gets one entry per row.
						for(int j = 0; j < referRowController.imgReferIndicators.Length; ++j)
						{
							imgReferIndicators.Add(referRowController.imgReferIndicators[j]);
							lblReferIndicators.Add(referRowController.lblReferIndicators[j]);
						}

						lblReferBonusStrList.Add(referRowController.lblReferBonusStr);
					}
				}
			}
		}

		int referralCount = referralData.ReferralCount;
		string referCountMsg = Localization.Get("refer_count_msg");
		referCountMsg = referCountMsg.Replace("%", referralCount.ToString());
		referCountMsg = referCountMsg.Replace("#", referralData.ReferralLimit.ToString());
		lblReferredCountMsg.text = referCountMsg;

		string referEnterReward = Localization.Get("refer_enter_reward");
		referEnterReward = referEnterReward.Replace("%", referralData.GetFormatedCoinString(referralData.MyReward));
		lblEnterReward.text = referEnterReward;

		if(imgReferIndicators != null && imgReferIndicators.Count > 0)
		{
			// Filled slots show their number, and every fifth one uses the milestone sprite. With
			// 7 referrals, slots 1–4 and 6–7 get refer_1 and slot 5 gets refer_2.
			for(int i = 0; i < referralCount; ++i)
			{
				if((i + 1) % 5 == 0)
				{
					imgReferIndicators[i].spriteName = "refer_2";
				}
				else
				{
					imgReferIndicators[i].spriteName = "refer_1";
				}

				lblReferIndicators[i].text = (i + 1).ToString();
			}
			// Slots from the current count onward are cleared to refer_0 with no number, but only
			// when the first unfilled slot shows refer_1.
			if(referralCount < referralData.ReferralLimit)
			{
				if(imgReferIndicators[referralCount].spriteName == "refer_1")
				{
					for(int i = referralCount; i < imgReferIndicators.Count; ++i)
					{
						imgReferIndicators[i].spriteName = "refer_0";
						lblReferIndicators[i].text = string.Empty;
					}
				}
			}

			// Bonus i is earned after 5 × (i + 1) referrals. With 7 referrals, bonus 0 shows as
			// received and bonus 1 asks for 10 - 7 = 3 more. The number of bonus labels follows
			// the built indicator count, not the limit.
			int currentBonusCount = Mathf.FloorToInt(referralCount / 5f);
			int referBonusLimit = Mathf.CeilToInt(imgReferIndicators.Count / 5f);
			string refer_bonus = Localization.Get("refer_bonus");
			string refer_bonus_got = Localization.Get("refer_bonus_got");
			for(int i = 0; i < referBonusLimit; ++i)
			{
				string bonusStr;
				if(currentBonusCount > i)
				{
					bonusStr = refer_bonus_got;
					bonusStr = bonusStr.Replace("%", referralData.GetFormatedBonusString(i));
					lblReferBonusStrList[i].text = bonusStr;
				}
				else
				{
					bonusStr = refer_bonus;
					bonusStr = bonusStr.Replace("%", ((i+1) * 5 - referralCount).ToString());
					bonusStr = bonusStr.Replace("#", referralData.GetFormatedBonusString(i));
					lblReferBonusStrList[i].text = bonusStr;
				}
			}
		}
	}

	public void OnGetReferralDataResponse(ISFSObject sfsObj)
	{
		// Config is read only when the reply holds mr, and the count only when it holds rc, so a
		// reply may update either or both.
		if(sfsObj != null)
		{
			if(sfsObj.ContainsKey("mr"))
			{
				short myReward = sfsObj.GetShort("mr");
				short refereesReward = sfsObj.GetShort("rr");
				short referralLimit = sfsObj.GetShort("rl");
				string bonusRewardStrVal = sfsObj.GetUtfString("br");
				gameUtil.referralData.InitConfig(myReward, refereesReward, referralLimit, bonusRewardStrVal);
			}

			if(sfsObj.ContainsKey("rc"))
			{
				short referCount = sfsObj.GetShort("rc");
				gameUtil.referralData.ReferralCount = referCount;
				// Records when the count was fetched, for the IsTimeToGetReferralCount check.
				gameUtil.referralData.RefreshLastGetReferralCountTime();
			}
		}
			
		// The pending flag is cleared and the screen redrawn even for a null reply, so the screen
		// doesn't stay in the loading state.
		isLoadingData = false;
		RefreshDisplay();
	}

	public void BtnEnterCodeClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnEnterCodeClickedCoroutine());
	}

	private IEnumerator BtnEnterCodeClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f); 
		string codeEntered = lblCodeEntered.text;
		string erroMsg = string.Empty;
		if(string.IsNullOrEmpty(codeEntered))
		{
			erroMsg = Localization.Get("refer_input_error");
		}
		else
		{
			// Input is upper-cased before the checks, so lower-case input passes the letter check
			// and is compared with the upper-case own code.
			codeEntered = codeEntered.ToUpper();
			// Checks run in this order: empty, length other than 7, non-letters, own code, then a
			// decoded ID that isn't eight characters. All but the own-code case share one error
			// text.
			if(codeEntered.Length != 7)
			{
				erroMsg = Localization.Get("refer_input_error");
			}
			else if(!IsAllCharsValid(codeEntered))
			{
				erroMsg = Localization.Get("refer_input_error");
			}
			else if(codeEntered == myReferralCode)
			{
				erroMsg = Localization.Get("refer_input_error_3");
			}
			else
			{
				refereeID = GetPlayerIDFromReferralCode(codeEntered);
				// The first letter always decodes to two digits (18 to 43 for A–Z). The ID reaches
				// eight characters only if the other six letters are A to J; a Z decodes to 25 and
				// lengthens the ID, so the code fails here.
				if(!string.IsNullOrEmpty(refereeID) && refereeID.Length == 8)
				{
					// No dialog appears on this path; the outcome arrives in
					// OnEnterReferralCodeResponse.
					connectionController.EnterReferralCode(true);
				}
				else
				{
					erroMsg = Localization.Get("refer_input_error");
				}
			}
		}

		if(erroMsg != string.Empty)
		{
			string[] btns;
			btns = new string[1] {Localization.Get("ok")};
			dialogMessage.ShowDialog(Localization.Get("alert_title"),erroMsg, btns, delegate(string button) {
				dialogMessage.HideDialog(false);
			});
		}
	}

	private bool IsAllCharsValid(string input)
	{
		return Regex.IsMatch(input, @"^[a-zA-Z]+$");
	}

	public void OnEnterReferralCodeResponse(ISFSObject sfsObj)
	{
		if(sfsObj != null && gameUtil.referralData != null)
		{
			short responseCode = sfsObj.GetShort("rc");

			string errorMsg = string.Empty;
			string messageTitle = string.Empty;
			// A code of -1 or less is a system error, 0 and 1 share one input error, 2 has its own
			// input error, and any value above 2 counts as success.
			if(responseCode <= -1)
			{
				messageTitle = Localization.Get("refer_input_fail");
				errorMsg = Localization.Get("system_error"); 
			}
			else if(responseCode == 0)
			{
				messageTitle = Localization.Get("refer_input_fail");
				errorMsg = Localization.Get("refer_input_error");
			}
			else if(responseCode == 1)
			{
				messageTitle = Localization.Get("refer_input_fail");
				errorMsg = Localization.Get("refer_input_error");
			}
			else if(responseCode == 2)
			{
				messageTitle = Localization.Get("refer_input_fail");
				errorMsg = Localization.Get("refer_input_error_2");
			}
			else //success
			{
				messageTitle = Localization.Get("refer_input_success");
				errorMsg = Localization.Get("refer_rewarded");
				short myReward = gameUtil.referralData.MyReward;
				errorMsg = errorMsg.Replace("%", gameUtil.referralData.GetFormatedCoinString(myReward));
				// Success marks the code as entered, credits MyReward coins locally and hides the
				// entry panel.
				gameUtil.referralData.HasEnteredReferralCode = true;
				gameUtil.AddCoins(gameUtil.referralData.MyReward);
				RefreshIndicatorScrollView(false);
			}

			if(errorMsg != string.Empty)
			{
				string[] btns;
				btns = new string[1] {Localization.Get("ok")};
				dialogMessage.ShowDialog(messageTitle,errorMsg, btns, delegate(string button) {
					dialogMessage.HideDialog(false);
				});
			}
		}
	}

	/// <summary>
	/// Converts the referral code back to the referee's player id.
	/// </summary>
	/// <returns>The player id, or an empty string if the code is malformed.</returns>
	/// <param name="referralCode">Referral code.</param>
	private string GetPlayerIDFromReferralCode(string referralCode)
	{
		// Letters go back into pre-swap order. The first letter minus 47 gives the two-digit
		// prefix, and each other letter minus 65 gives one digit. Example: CFCGBED becomes
		// CBCDEFG, then 67 - 47 = 20 followed by 1 to 6, giving 20123456.
		if(!string.IsNullOrEmpty(referralCode) && referralCode.Length == 7)
		{
			StringBuilder sb1 = new  StringBuilder();
			sb1.Append(referralCode[2]);
			sb1.Append(referralCode[4]);
			sb1.Append(referralCode[0]);
			sb1.Append(referralCode[6]);
			sb1.Append(referralCode[5]);
			sb1.Append(referralCode[1]);
			sb1.Append(referralCode[3]);


			StringBuilder sb2 = new StringBuilder();
			int w = sb1[0];
			sb2.Append((w - 47).ToString());
			for (int i = 1; i < sb1.Length; ++i)
			{
				w = sb1[i];
				sb2.Append((w - 65).ToString());
			}
			return sb2.ToString();
		}
		else
		{
			return string.Empty;
		}
	}

	public void BtnShareClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnShareClickedCoroutine());
	}

	private IEnumerator BtnShareClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		string message = Localization.Get("refer_share_msg");
		// The player's own code replaces % in the share text.
		message = message.Replace("%", myReferralCode);

		AndroidCommonPlugins.GetInstance().ShareMessage(Localization.Get("refer_share_d_title"), Localization.Get("refer_share_title"), message);
	}

	public void BtnCopyClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnCopyClickedCoroutine());
	}

	private IEnumerator BtnCopyClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		bool issuccess = false;
		// The confirmation dialog appears right after the copy request goes to the plugin.
		AndroidCommonPlugins.GetInstance().CopyToClipboard(myReferralCode);
		issuccess = true;
		if(issuccess)
		{
			string errorMsg = Localization.Get("copy_success");
			string messageTitle = Localization.Get("fd_refer");
			string[] btns;
			btns = new string[1] {Localization.Get("ok")};
			dialogMessage.ShowDialog(messageTitle,errorMsg, btns, delegate(string button) {
				dialogMessage.HideDialog(false);
			});
		}
	}

	public void BtnHelpClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnHelpClickedCoroutine());
	}

	private IEnumerator BtnHelpClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		dialogReferralHelp.ShowDialog();
	}

	protected override IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		GoToMainMenu();
	}

	public void GoToMainMenu()
	{ 
		// Besides switching pages, this hides the top panel's current page.
		gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
		guiMainMenu.guiGeneralPanelTop.HideCurrentPage();
	}


}
