/*
 * Lists the ways to earn free coins and handles each one. rowItemStatus, indexed by
 * FreeCoinsItemType, decides which rows are shown, and RefreshItemList stacks the shown rows from
 * the top. Bankrupt redemption, the like buttons and the rewarded video ask
 * connectionController.AddFreeCoins for coins under a short type code. AddFreeCoinsToServerResult
 * then saves that type's state in prefs, adds the coins and updates every coin display.
 * isSubmitting keeps the guarded buttons from starting a second request while one is pending.
 */
using UnityEngine;
using System;
using System.Collections;
using Mopsicus.Plugins;
using Firebase.Analytics;

public class DialogFreeCoins : DialogBase
{
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public GUIShop guiShop;
	public DialogDailyReward dialogDailyReward;
	public DialogMessage2 dialogMessage;
	public CoinEffectController coinEffectController;
	public AudioSource bgAudio;
	public UIPanel scrollviewPanel;
	/// <summary>
	/// Must hold at least NoFreeCoinsItems rows, each at the index of its FreeCoinsItemType value.
	/// </summary>
	public GameObject[] itemRows; // indexes defined in FreeCoinsItemType enum
	public UISprite imgDailyAwardBtn;
	public UILabel lblDailyAwardAction;
	public UISprite imgBankruptRedeemBtn;
	public UILabel lblBankruptRedeem;
	public UILabel lblRewardVideoBtn;
	public UILabel lblRewardVideoTitle;
	public UILabel lblRewardVideoDesc;

	/// <summary>
	/// Equals the six FreeCoinsItemType members and sizes rowItemStatus.
	/// </summary>
	private const int NoFreeCoinsItems = 6;
	private enum FreeCoinsItemType {
		BankruptRedemption,
		DailyReward,
		VideoAds,
		Tapjoy,
		LikeQuatevioFB,
		LikeDarkChessFB,
	}
	
	/// <summary>
	/// Shared by the bankrupt, video and like buttons, so a click on any of them is ignored while
	/// another of them is pending.
	/// </summary>
	bool isSubmitting;
	bool[] rowItemStatus;
	/// <summary>
	/// Saved label text that CancelIsSubmitting puts back after the loading text.
	/// </summary>
	string rewardVideoButtonText = string.Empty;

	AudioUtil audioUtil;
	GameUtil gameUtil;
	
	void Awake() {
		audioUtil = AudioUtil.GetInstance();
		gameUtil = GameUtil.GetInstance ();
	}

	protected override void Start() {
		base.Start();

		// init rowItemStatus array if it is null
		if (rowItemStatus == null) {
			// The two like rows stay false here and are set from prefs just below.
			rowItemStatus = new bool[NoFreeCoinsItems];
			rowItemStatus[(int) FreeCoinsItemType.BankruptRedemption] = true;
			rowItemStatus[(int) FreeCoinsItemType.DailyReward] = true;
			rowItemStatus[(int) FreeCoinsItemType.VideoAds] = true;
			rowItemStatus[(int) FreeCoinsItemType.Tapjoy] = true;
		}

		// some of the rows maybe disabled
		bool hasClickedLikeQuatevioFB = PrefsUtil.GetBool("fbl", false, false);
		// fbl and fbd are saved by AddFreeCoinsToServerResult after a successful like reward, so a
		// rewarded like row stays hidden on later launches.
		rowItemStatus[(int) FreeCoinsItemType.LikeQuatevioFB] = !hasClickedLikeQuatevioFB;

		bool hasClickedLikeDarkChessFB = PrefsUtil.GetBool("fbd", false, false);
		rowItemStatus[(int) FreeCoinsItemType.LikeDarkChessFB] = !hasClickedLikeDarkChessFB;

		RefreshItemList();
		RefreshButtons();
		
		// The video request waits 0.5 s in InitAdmobVideo.
		if (rowItemStatus[(int) FreeCoinsItemType.VideoAds] == true) {
			StartCoroutine(InitAdmobVideo());
		}
	}

	IEnumerator InitAdmobVideo() {
		yield return new WaitForSeconds(0.5f);
		AdsUtil.GetInstance().RequestRewardBasedVideo();
	}

	void OnEnable() {
		// Clears a lock left over from an earlier opening so the buttons work again.
		isSubmitting = false;
		
		// reset autoPlayRewardBasedVideo
		AdsUtil.GetInstance().autoPlayRewardBasedVideo = false;
		
		// code for refreshing dialog
		if (hasStarted == true) {
			// hasStarted skips the first enable, where Start already does the refresh; later
			// openings nudge the scroll clip offset by 0.1 after 0.2 s and refresh the buttons.
			StartCoroutine(MoveList());
			RefreshButtons();
		}
	}

	void Update() {
		// Escape acts like the close button.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			BtnCloseClicked();
		}
	}

	/// <summary>
	/// Shown rows are placed at y = -10 - 115 * count in enum order, so with both like rows hidden
	/// the first four sit at -10, -125, -240 and -355. Hidden rows are deactivated, and no row is
	/// ever reactivated here, so a row hidden once stays hidden while this instance lives.
	/// </summary>
	void RefreshItemList() {
		int count = 0;
		for (int i=0; i<rowItemStatus.Length; i++) {
			if (rowItemStatus[i] == true) {
				itemRows[i].transform.localPosition = new Vector3(itemRows[i].transform.localPosition.x,
				                                                  -10-115 * count,
				                                                  itemRows[i].transform.localPosition.z);
				count++;
			}
			else {
				itemRows[i].SetActive(false);
			}
		}
	}

	void RefreshButtons() {
		gameUtil = GameUtil.GetInstance();

		// bankrupt redeem
		if (gameUtil.GetCoinsFromSave() < 200) {
			// Under 200 coins the bankrupt button is full alpha, otherwise dimmed to 0.5; the
			// alpha is only visual, since the click handler asks GetBankruptRedeemptionStatus
			// instead.
			if (imgBankruptRedeemBtn.alpha < 1) {
				imgBankruptRedeemBtn.alpha = 1;
			}
		}
		else {
			if (imgBankruptRedeemBtn.alpha > 0.5f) {
				imgBankruptRedeemBtn.alpha = 0.5f;
			}
		}
		lblBankruptRedeem.text = Localization.Get("fc_get");
		
		// daily reward
		lblDailyAwardAction.text = Localization.Get("fc_visit");
		
		// rewarded video
		SetRewardedVideoText();
	}

	void SetRewardedVideoText() {
		// The fixed value 3 selects the third set of localization keys.
		var rewardVideoText = 3;

		switch (rewardVideoText)
		{
			case 1:
				lblRewardVideoTitle.text = Localization.Get("fc_video");
				lblRewardVideoDesc.text = Localization.Get("fc_video_desc");
				lblRewardVideoBtn.text = Localization.Get("fc_visit");
			break;
			case 2:
				lblRewardVideoTitle.text = Localization.Get("fc_video_2");
				lblRewardVideoDesc.text = Localization.Get("fc_video_desc_2");
				lblRewardVideoBtn.text = Localization.Get("fc_get");
			break;
			case 3:
				lblRewardVideoTitle.text = Localization.Get("fc_video_3");
				lblRewardVideoDesc.text = Localization.Get("fc_video_desc_3");
				lblRewardVideoBtn.text = Localization.Get("fc_get");
			break;
		}

		// Remembered so CancelIsSubmitting can restore the label after loading.
		rewardVideoButtonText = lblRewardVideoBtn.text;
	}

	IEnumerator MoveList() {
		yield return new WaitForSeconds(0.2f);
		scrollviewPanel.clipOffset = new Vector2(scrollviewPanel.clipOffset.x, scrollviewPanel.clipOffset.y-0.1f);
	}
	
	public void BtnBankruptClicked() {
		if (!isSubmitting) {
			isSubmitting = true;
			audioUtil.PlayButtonClickSound();
			StartCoroutine(BtnBankruptClickedCoroutine());
		}
	}

	/// <summary>
	/// The lock stays set only for a positive status, where the server result will release it; -1
	/// and -2 show a message box, and any other status releases the lock silently.
	/// </summary>
	IEnumerator BtnBankruptClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		
		var status = gameUtil.GetBankruptRedeemptionStatus();
		isSubmitting = status > 0;

		if (status > 0) {
			lblBankruptRedeem.text = Localization.Get("submiting");
			AddBankruptRedemption();
		}
		else if (status == -1) { // already has too many coins
			string bankruptHelpText = Localization.Get("fc_bankrupt_help");
			string msg = Localization.Get("fc_bankrupt_too_many_coins");
			string[] buttons = new string[] {
				Localization.Get("ok")
			};
			
			NativeDialogs.Instance.ShowMessageBox(bankruptHelpText, msg, buttons, true, (string button) => {
				
			});
		}
		else if (status == -2) { // today already redempted
			string bankruptHelpText = Localization.Get("fc_bankrupt_help");
			string msg = Localization.Get("fc_bankrupt_redempted");
			string[] buttons = new string[] {
				Localization.Get("ok")
			};
			
			NativeDialogs.Instance.ShowMessageBox(bankruptHelpText, msg, buttons, true, (string button) => {
				
			});
		}
	}
	
	void AddBankruptRedemption() {
		// Requests 1000 coins under bkr and dims the button at once, before the server answers.
		connectionController.AddFreeCoins(true, "bkr", 1000);

		if (imgBankruptRedeemBtn.alpha > 0.5f) {
			imgBankruptRedeemBtn.alpha = 0.5f;
		}
		
		gameUtil.TrackEvent("free_coins_btn", "button", "bankrupt redeem");
	}

	public void BtnDailyAwardClicked() {
		dialogDailyReward.NeedShowDialogFreeCoinsAfterClose = true;
		dialogDailyReward.ShowDialog(true);
	}
	
	public void BtnTapjoyClicked() {
	}

	IEnumerator BtnTapjoyClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		gameUtil.TrackEvent("free_coins_btn", "button", "tapjoy");	
	}

	/// <summary>
	/// Looks the controller up by object name and returns null when no such object exists.
	/// </summary>
	TapjoyController GetTapjoyController() {
		GameObject tapjoyController = GameObject.Find("TapjoyController");
		if (tapjoyController != null) {
			return tapjoyController.GetComponent<TapjoyController>();	
		}
		return null;
	}

	public void BtnAdmobVideoClicked() {
		AdsUtil adsUtil = AdsUtil.GetInstance();
		// The over-limit message is shown without touching isSubmitting or tracking the event.
		if (adsUtil.ExceedRewardedVideoViewCount()) {
			// show different dialog
			
			string title = Localization.Get("free_coin");
			string message = Localization.Get("fc_rvideo_exceed");	
			string[] buttons = new string[] {
				Localization.Get("ok")
			};

			NativeDialogs.Instance.ShowMessageBox(title, message, buttons, false, (string button) => {
				
			});
		}
		else {
			if (!isSubmitting) {
				lblRewardVideoBtn.text = Localization.Get("loading");
				isSubmitting = true;
				audioUtil.PlayButtonClickSound();
				
				// set autoPlayRewardBasedVideo to true
				AdsUtil.GetInstance().autoPlayRewardBasedVideo = true;
				
				StartCoroutine(BtnAdmobVideoClickedCoroutine());
				// Any pending timer is cancelled first, so only one CancelIsSubmitting is queued;
				// it restores the label and releases the lock after 2 s even if the video never
				// loads.
				if (IsInvoking("CancelIsSubmitting")) {
					CancelInvoke("CancelIsSubmitting");
				}
				Invoke("CancelIsSubmitting", 2.0f); // incase player cannot load admob service
			}
			
			// Tracked on each click under the limit, including clicks ignored because a request is
			// pending.
			gameUtil.TrackEvent("watch_reward_video");
		}
	}

	IEnumerator BtnAdmobVideoClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		
		AdsUtil adsUtil = AdsUtil.GetInstance();
		// This dialog is handed to AdsUtil before the video is shown.
		adsUtil.SetRefrencesForRewardVideo(this);
		adsUtil.ShowRewardBasedVideo();
	}

	public void MuteBGMusic() {
		StartCoroutine(MuteBGMusicCoroutine());
	}

	/// <summary>
	/// Waits one frame, then pauses the music only when the music setting is on.
	/// </summary>
	IEnumerator MuteBGMusicCoroutine() {
		yield return null;
		if (bgAudio != null && audioUtil != null && !audioUtil.IsMusicOff) {
			bgAudio.Pause();	
		}
	}

	void CancelIsSubmitting() {
		lblRewardVideoBtn.text = rewardVideoButtonText;
		isSubmitting = false;
	}

	/// <summary>
	/// The video reward is 30 coins under vgl; the lock is released and the music resumes 2 s
	/// later.
	/// </summary>
	public void AddCoinsAfterPlayedVideo() {
		connectionController.AddFreeCoins(true, "vgl", 30);
		isSubmitting = false;
		UnPauseBackgorundMusic();
	}

	public void UnPauseBackgorundMusic() {
		StartCoroutine(UnPauseBackgorundMusicCoroutine());
	}

	IEnumerator UnPauseBackgorundMusicCoroutine() {
		yield return new WaitForSeconds(2.0f);
		if (bgAudio != null && audioUtil != null && !audioUtil.IsMusicOff) {
			audioUtil.PlayBGMusic(bgAudio);	
		}
	}

	public void BtnLikeFacebookClicked() {
		if (!isSubmitting) {
			isSubmitting = true;
			audioUtil.PlayButtonClickSound();
			StartCoroutine(BtnLikeFacebookClickedCoroutine());
		}
	}
	
	/// <summary>
	/// The 2 s wait after opening the page comes before the 1000 coin fbl request; the lock stays
	/// set until the server result.
	/// </summary>
	IEnumerator BtnLikeFacebookClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		Application.OpenURL("https://www.facebook.com/pages/ExampleStudio/100000000000001");
		yield return new WaitForSeconds(2.0f);
		
		connectionController.AddFreeCoins(true, "fbl", 1000);
		gameUtil.TrackEvent("free_coins_btn", "button", "like quatevio fb page");
	}

	public void BtnLikeDarkChessPageClicked() {
		if (!isSubmitting) {
			isSubmitting = true;
			audioUtil.PlayButtonClickSound();
			StartCoroutine(BtnLikeDarkChessPageClickedCoroutine());
		}
	}

	IEnumerator BtnLikeDarkChessPageClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		Application.OpenURL("https://www.facebook.com/pages/ExampleGamePage/100000000000002");
		yield return new WaitForSeconds(2.0f);
		
		connectionController.AddFreeCoins(true, "fbd", 1000);
		gameUtil.TrackEvent("free_coins_btn", "button", "like dark chess fb page");
	}
	
	/// <summary>
	/// Each type saves its own state on success: daw stores today's date under dad, bkr stores a
	/// date and a count, and fbl or fbd store a flag and hide their row. Other types such as vgl
	/// skip the switch but still add coins and update the displays. On failure only daw and bkr
	/// refresh the buttons. The lock is released in both cases.
	/// </summary>
	public void AddFreeCoinsToServerResult(string freeCoinType, int coins, bool isSuccess) {
		if (isSuccess) {
			// save the result to prefs, and refresh buttons
			switch (freeCoinType) {
				case "daw":
					PrefsUtil.SaveValue("dad", DateTime.Now.ToString("yyyy-MM-dd"), false);
					RefreshButtons();
					
					break;
				case "bkr":
					BankruptRedemptionRedeemed();
					RefreshButtons();
					
					break;
				case "fbl":
					PrefsUtil.SaveValue("fbl", true, false);
					rowItemStatus[(int) FreeCoinsItemType.LikeQuatevioFB] = false;
					RefreshItemList();
					break;
				case "fbd":
					PrefsUtil.SaveValue("fbd", true, false);
					rowItemStatus[(int) FreeCoinsItemType.LikeDarkChessFB] = false;
					RefreshItemList();
					break;
			}

			// add to memory
			gameUtil.AddCoins(coins);

			// update top panel
			if (guiShop != null) {
				// The shop's top panel is refreshed whenever a shop is linked; the main menu
				// reloads from save only while it is active.
				guiShop.guiGeneralPanelTop.RefreshCoins();
			}
			if (guiMainMenu != null) {
				if (guiMainMenu.gameObject.activeInHierarchy) { 
					guiMainMenu.LoadCoinsFromSave();
				}
			}

			FirebaseAnalytics.LogEvent(
				"free_coins_added",
				new Parameter("amount", coins),
				new Parameter("type", freeCoinType));

			// The coin effect plays with the amount just added.
			coinEffectController.Play(coins);

			if (guiShop != null) {
				guiShop.RefreshBankruptBonusPacks();
			}
		}
		else {
			switch (freeCoinType) {
				case "daw":
					RefreshButtons();
					break;
				case "bkr":
					RefreshButtons();
					break;
			}
		}

		isSubmitting = false;
	}

	/// <summary>
	/// Saves today's date under bkd and raises the bkt count by one, so a missing count of 0
	/// becomes 1 and 2 becomes 3.
	/// </summary>
	private void BankruptRedemptionRedeemed() {
		PrefsUtil.SaveValue("bkd", DateTime.Now.ToString("yyyy-MM-dd"), false);
		int times = PrefsUtil.GetInt("bkt", 0, false);
		times++;
		PrefsUtil.SaveValue("bkt", times, false);
	}

	public void BtnCloseClicked() {
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
    }
    IEnumerator BtnCloseClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		HideDialog(false);
	}
}
