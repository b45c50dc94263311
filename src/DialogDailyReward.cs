using UnityEngine;
using System;
using System.Collections;
using System.Globalization;
using Sfs2X.Entities.Data;

/// <summary>
/// The daily sign-in calendar. Showing it asks the server for this month's data ("dr.rd", kept in
/// GameUtil's dr* fields for the rest of the day). Signing today, or re-signing a missed day with a
/// sign-in card, sends "dr.ds"; the reply ("ds", or "rr" for a re-sign) adds the reward.
/// </summary>
public class DialogDailyReward : DialogBase {
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public GUIShop guiShop;
	public DialogFreeCoins dialogFreeCoins;
	public CoinEffectController coinEffectController;
	public CalendarController calendar;
	public GameObject goConsecutiveSignItems;
	public GameObject consecutiveSignItemPrefab;
	/// <summary>
	/// Ids 0..3, in the order of the gifts in the "rd" reply.
	/// </summary>
	public DailyRewardConsectiveSignItem[] consecutiveSignItems;
	public UILabel lblMessage;
	public UILabel lblSignAction;
	public UILabel lblSignInCards;

	private const int ConsecutiveSignGiftCount = 4;
	private const string DateFormat = "yyyy-MM-dd";

	private bool isSubmitting;
	// The day of the current month that the last sign request was for.
	private int targetDay;

	AudioUtil audioUtil;
	GameUtil gameUtil;

	public bool NeedShowDialogFreeCoinsAfterClose { get; set; }

	/// <summary>
	/// The date being signed, sent as "ds".
	/// </summary>
	public string TargetAwardDataStr {
		get {
			DateTime today = GetToday();
			return new DateTime(today.Year, today.Month, targetDay).ToString(DateFormat, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The consecutive-sign gift that signing today reaches, or -1.
	/// </summary>
	public short TodayConsecutiveSignDayID {
		get { return GetConsecutiveSignGiftToTake(targetDay); }
	}

	/// <summary>
	/// The consecutive-sign gift that re-signing the missed day reaches, or -1.
	/// </summary>
	public short ConsecutiveSignGiftToTakeForReSignIn {
		get { return GetConsecutiveSignGiftToTake(targetDay); }
	}

	void Awake() {
		audioUtil = AudioUtil.GetInstance();
		gameUtil = GameUtil.GetInstance();
		CreateConsecutiveSignItems();
	}

	void OnEnable() {
		isSubmitting = false;

		// This month's data is asked for once a day; later shows use the cache.
		if (HasTodayData()) {
			lblMessage.text = string.Empty;
			RefreshCalendar();
		}
		else {
			lblMessage.text = Localization.Get("loading");
			connectionController.GetDailyRewardData(true);
		}
	}

	void Update() {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			BtnCloseClicked();
		}
	}

	/// <summary>
	/// Makes the consecutive-sign items from their prefab when the dialog does not hold them yet.
	/// Each item's content carries its gift.
	/// </summary>
	void CreateConsecutiveSignItems() {
		if (consecutiveSignItems == null || consecutiveSignItems.Length == 0) {
			consecutiveSignItems = new DailyRewardConsectiveSignItem[ConsecutiveSignGiftCount];
			for (int i = 0; i < ConsecutiveSignGiftCount; i++) {
				GameObject item = Instantiate(consecutiveSignItemPrefab) as GameObject;
				item.name = "ConsecutiveSignItem" + i;
				item.transform.parent = goConsecutiveSignItems.transform;
				consecutiveSignItems[i] = item.GetComponent<DailyRewardConsectiveSignItem>();
			}
		}
	}

	#region Server replies
	/// <summary>
	/// Reply "rd": "dt" the server's date (yyyy-MM-dd), "sd" one character a day of the month ('1'
	/// signed), "cg" the last consecutive-sign gift taken this month (-1 for none), "cr" the four
	/// consecutive-sign gifts as strings "days:rewardID:count".
	/// </summary>
	public void OnGetDailyAwardDataResponse(SFSObject data) {
		// May arrive before the dialog's first show.
		gameUtil = GameUtil.GetInstance();
		gameUtil.drDateStr = data.GetUtfString("dt");
		gameUtil.drRewardDataStr = data.GetUtfString("sd");
		gameUtil.drConsecutiveSignGiftTaken = data.GetShort("cg");
		gameUtil.drRewardsThisMonthStrArr = data.GetUtfStringArray("cr");
		gameUtil.drLocalLastGetDRDataDate = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
		gameUtil.drNeedToResetData = false;

		// A closed dialog draws the cached data when it is next shown.
		if (gameObject.activeInHierarchy) {
			lblMessage.text = string.Empty;
			RefreshCalendar();
		}
	}

	/// <summary>
	/// Reply "ds" (today) or "rr" (re-sign): "rc" 1 when signed, "ri" and "rn" the day's reward id
	/// and count, "cg" the consecutive-sign gift taken with it (absent or -1 for none).
	/// </summary>
	public void OnGetDailyAwardRewardResponse(SFSObject data, bool isReSignIn) {
		isSubmitting = false;

		if (data.GetShort("rc") != 1) {
			lblMessage.text = Localization.Get("dr_sign_fail");
			return;
		}

		DailyRewardReward reward = new DailyRewardReward(data.GetInt("ri"), data.GetInt("rn"));
		short giftID = data.ContainsKey("cg") ? data.GetShort("cg") : (short)-1;

		int coins = reward.GetCoinsToReward();
		string rewardStr = reward.ToRewardString();
		if (giftID > -1 && giftID < ConsecutiveSignGiftCount) {
			DailyRewardReward gift = GetConsecutiveSignGift(giftID);
			coins += gift.GetCoinsToReward();
			rewardStr += " + " + gift.ToRewardString();
			gameUtil.drConsecutiveSignGiftTaken = giftID;
		}

		MarkDaySigned(targetDay);
		if (isReSignIn) {
			gameUtil.me.SignInCardCount--;
			calendar.SetDayReSignedIn(targetDay);
		}
		else {
			calendar.dayControllerArr[targetDay - 1].SignNow();
			PrefsUtil.SaveValue("dad", DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture), false);
		}
		RefreshConsecutiveSignItems();
		RefreshLabels();

		lblMessage.text = rewardStr;
		audioUtil.PlaySignDailyRewardSound();

		if (coins > 0) {
			gameUtil.AddCoins(coins);
			if (guiMainMenu.gameObject.activeInHierarchy) {
				guiMainMenu.LoadCoinsFromSave();
			}
			coinEffectController.Play(coins);
		}
	}
	#endregion

	bool HasTodayData() {
		return !gameUtil.drNeedToResetData
			&& !string.IsNullOrEmpty(gameUtil.drDateStr)
			&& gameUtil.drLocalLastGetDRDataDate == DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
	}

	DateTime GetToday() {
		return DateTime.ParseExact(gameUtil.drDateStr, DateFormat, CultureInfo.InvariantCulture);
	}

	void RefreshCalendar() {
		DateTime today = GetToday();
		int daysInMonth = DateTime.DaysInMonth(today.Year, today.Month);

		calendar.CreateCalendar(gameUtil.drRewardDataStr, daysInMonth, today.Year, today.Month, today.Day);

		// Signed days get a tick; missed days before today get the re-sign sticker.
		for (int day = 1; day <= daysInMonth; day++) {
			DailyRewardCalendarDayController dayController = calendar.dayControllerArr[day - 1];
			if (IsDaySigned(day)) {
				dayController.ShowTick();
				dayController.HideReSigninSticker();
			}
			else {
				dayController.HideTick();
				if (day < today.Day) {
					dayController.ShowReSigninSticker();
				}
				else {
					dayController.HideReSigninSticker();
				}
			}
		}

		RefreshConsecutiveSignItems();
		RefreshLabels();
	}

	void RefreshConsecutiveSignItems() {
		for (int i = 0; i < ConsecutiveSignGiftCount; i++) {
			consecutiveSignItems[i].RefreshTakenStatus(i <= gameUtil.drConsecutiveSignGiftTaken);
			consecutiveSignItems[i].content.GetComponent<DailyRewardConsecutiveSignGift>().SetContent(GetConsecutiveSignGift(i));
		}
	}

	void RefreshLabels() {
		lblSignAction.text = Localization.Get(IsDaySigned(GetToday().Day) ? "dr_signed" : "dr_sign");
		lblSignInCards.text = gameUtil.me.SignInCardCount.ToString();
	}

	bool IsDaySigned(int day) {
		string dataStr = gameUtil.drRewardDataStr;
		return day >= 1 && day <= dataStr.Length && dataStr[day - 1] == '1';
	}

	void MarkDaySigned(int day) {
		string dataStr = gameUtil.drRewardDataStr.PadRight(day, '0');
		gameUtil.drRewardDataStr = dataStr.Substring(0, day - 1) + "1" + dataStr.Substring(day);
	}

	int GetConsecutiveSignDaysNeeded(int giftID) {
		return int.Parse(gameUtil.drRewardsThisMonthStrArr[giftID].Split(':')[0]);
	}

	DailyRewardReward GetConsecutiveSignGift(int giftID) {
		string[] parts = gameUtil.drRewardsThisMonthStrArr[giftID].Split(':');
		return new DailyRewardReward(int.Parse(parts[1]), int.Parse(parts[2]));
	}

	/// <summary>
	/// Gifts are taken in order. The next one is reached when the run of signed days through the
	/// given day, counting it as signed, is as long as the gift needs.
	/// </summary>
	short GetConsecutiveSignGiftToTake(int day) {
		int giftID = gameUtil.drConsecutiveSignGiftTaken + 1;
		if (giftID >= ConsecutiveSignGiftCount) {
			return -1;
		}

		int run = 1;
		for (int d = day - 1; IsDaySigned(d); d--) {
			run++;
		}
		for (int d = day + 1; IsDaySigned(d); d++) {
			run++;
		}
		return run >= GetConsecutiveSignDaysNeeded(giftID) ? (short)giftID : (short)-1;
	}

	public void BtnSignClicked() {
		if (!isSubmitting && HasTodayData() && !IsDaySigned(GetToday().Day)) {
			isSubmitting = true;
			audioUtil.PlayButtonClickSound();
			StartCoroutine(BtnSignClickedCoroutine());
		}
	}

	IEnumerator BtnSignClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		targetDay = GetToday().Day;
		lblMessage.text = Localization.Get("submiting");
		connectionController.SignDailyReward(false, true);
	}

	/// <summary>
	/// A missed day's sticker: re-signs it with a sign-in card, or opens the shop's tool page to buy
	/// one. The shop reopens this dialog on back.
	/// </summary>
	public void OnResignInClicked(int day) {
		if (isSubmitting || !HasTodayData() || day >= GetToday().Day || IsDaySigned(day)) {
			return;
		}

		if (gameUtil.me.SignInCardCount > 0) {
			isSubmitting = true;
			targetDay = day;
			lblMessage.text = Localization.Get("submiting");
			connectionController.SignDailyReward(true, true);
		}
		else {
			guiShop.pageToGoBack = GamePage.DailyReward;
			HideDialog(true);
			gameUtil.GoToPage(guiMainMenu.gameObject, guiShop.gameObject, GamePage.Shop);
			guiMainMenu.guiGeneralPanelTop.GoToPage(guiShop, "txt_title_shop", false);
		}
	}

	public void BtnCloseClicked() {
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
	}

	IEnumerator BtnCloseClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		if (NeedShowDialogFreeCoinsAfterClose) {
			NeedShowDialogFreeCoinsAfterClose = false;
			HideDialog(true);
			dialogFreeCoins.ShowDialog();
		}
		else {
			HideDialog(false);
		}
	}
}
