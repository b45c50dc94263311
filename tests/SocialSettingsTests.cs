/*
 * Drives the main menu's social and settings pages as a player would, with the game server's
 * replies handed in through TestHost. Every test begins with LogIn, whose TestHost.Start resets
 * the engine, the saved data and the game's statics, so no state carries from one test to the
 * next. Before or after that, some tests seed prefs or static fields, such as a win streak, earned
 * achievements or the language. They then alternate taps and typing with server events and
 * replies. They check labels, sprites, saved prefs and the requests recorded in TestHost.Sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu's social and settings pages (friends, system mail, referral, settings) and the
/// end-of-game achievement toast and rate-now dialog, each reached as a player reaches it, with the
/// game server's replies handed in.
/// </summary>
public class SocialSettingsTests
{
	/// <summary>
	/// Ann as one buddy-list entry: her "name" 18000777 is the player id the friend pages send as
	/// "fi", not her entry id 3. The "$cn" variable appears as her coin label "900", and "online"
	/// true turns her status sprite light_green.
	/// </summary>
	const string Ann = "{\"id\": 3, \"name\": \"18000777\", \"nickName\": \"Ann\", \"online\": true, \"variables\": {\"$pi\": 2, \"$cn\": \"900\"}}";

	/// <summary>Logged in with these extra login keys (e.g. "\"hs\": true"), the daily reward dialog closed.</summary>
	static void LogIn(string extraKeys = null, string id = "18000123")
	{
		// Start resets everything and loads MainMenu, so each test that calls LogIn begins from a
		// fresh data folder.
		TestHost.Start();
		// LoginJson carries the default id 18000123; swapping it lets the referral test log in as
		// 18012345.
		string json = TestHost.LoginJson.Replace("18000123", id);
		// LoginJson contains "pnn" once, inside its "data" object, so inserting the extra keys in
		// front of it puts them among the player's login data, e.g. "hs": true beside "pnn".
		TestHost.Event("LOGIN", extraKeys == null ? json : json.Replace("\"pnn\"", extraKeys + ", \"pnn\""));
		// The daily reward dialog is closed only after a simulated second has run, following the
		// login event.
		TestHost.Wait(1);
		TestHost.Click("DialogDailyReward", "BtnCloseClicked");
	}

	/// <summary>A leisure game against Ann that she resigns: DialogEndedOnline shows my win.</summary>
	static void WinAnOnlineGame()
	{
		// The steps of TestHost.StartOnlineGame, without Ann's coin key, followed by her
		// resignation.
		TestHost.Click("GUIMainMenu", "BtnLeisureRoom1Clicked");
		TestHost.Reply("gr", "{\"con\": 5000}");
		// The room name starts with "NR1", the zone of the first leisure room in LoginJson's "zl"
		// list.
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"NR1_ab\"}}");
		TestHost.Reply("ig", "{\"pid0\": \"18000123\", \"pnn0\": \"Alice\", \"pid1\": \"18000777\", \"pnn1\": \"Ann\", "
			+ "\"ar\": [8,1,2,3,4,5,6,7,0,9,10,11,12,13,14,15,16,17,18,19,20,21,22,23,24,25,26,27,28,29,30,31]}");
		TestHost.Reply("sg", "{}");
		// Player index 1 is Ann, because "ig" lists this player as pid0; her resignation is what
		// makes the result a win.
		TestHost.Reply("rs", "{\"pi\": 1}");
		TestHost.Wait(1);
	}

	static bool Active(string name)
	{
		// Find returns inactive objects too, so the check is activeInHierarchy, which is false
		// when a parent is hidden.
		return TestHost.Find(name).activeInHierarchy;
	}

	static int SentCount(string cmd)
	{
		return TestHost.Sent.OfType<ExtensionRequest>().Count(r => r.Command == cmd);
	}

	/// <summary>A tap on a settings row, on its left (x -50) or right (x 150) half.</summary>
	static void TapRow(string row, float x)
	{
		// The host's tap command takes the object path followed by x and y; y stays 0 because only
		// the half of the row matters.
		TestHost.Run("tap GUISettings/settingsRowsParent/" + row + " " + x + " 0");
	}

	/// <summary>The tenth win in a row shows its toast once and is kept as achieved.</summary>
	[Fact]
	public void TheTenthWinInARowShowsTheAchievementToast()
	{
		LogIn();
		// A saved streak of 9 means the next win is the tenth, which earns Win10TimesInCow.
		PrefsUtil.SaveValue("cwc", 9);
		WinAnOnlineGame();

		Assert.True(Active("MessageAchievement"));
		// The toast's text is the localisation key, "ap_" followed by the category number.
		Assert.Equal("ap_" + PersonalAchievementCategory.Win10TimesInCow, TestHost.Label("MessageAchievement/lblMessage"));
		Assert.Equal(new[] { PersonalAchievementCategory.Win10TimesInCow }, PrefsUtil.GetIntArray("acc"));
		Assert.Equal(10, PrefsUtil.GetInt("cwc"));
		// After three simulated seconds the toast has hidden itself; the achievement stays stored
		// in "acc".
		TestHost.Wait(3);
		Assert.False(Active("MessageAchievement"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>The friend list from the buddy list, the messages, a search and add, the info, a delete.</summary>
	[Fact]
	public void FriendsAreListedSearchedAddedShownAndDeleted()
	{
		LogIn();
		TestHost.Event("BUDDY_LIST_INIT", "{\"buddyList\": [" + Ann + "]}");
		TestHost.Click("GUIMainMenu", "BtnFriendsClicked");
		TestHost.Reply("gmc", "{\"mc\": 1}");
		// With one buddy and "mc" 1 in the reply, the count label reads "1 / 10".
		Assert.Equal("fd_count_msg 1 / 10", TestHost.Label("GUIFriends/lblFriendsCount"));
		Assert.Equal("900", TestHost.Label("friendListItemPrefab(Clone)/lblCoin"));
		Assert.Equal("light_green", TestHost.Find("friendListItemPrefab(Clone)/imgOnlineStatus").GetComponent<UISprite>().spriteName);

		TestHost.Click("GUIFriends", "BtnTab2Clicked");
		// A friend-request mail is a '#'-separated entry; accepting it sends the id from its first
		// field.
		TestHost.Reply("gfm", "{\"ml\": \"18000555#Bob#0\"}");
		Assert.Equal("fd_request_msg", TestHost.Label("messageItemPrefab(Clone)/lblMessage"));
		TestHost.Click("messageItemPrefab(Clone)", "BtnAcceptFriendInvitationClicked");
		Assert.Equal(18000555L, TestHost.LastSent("fd.afi").Params.GetLong("fi"));

		TestHost.Click("GUIFriends", "BtnAddFriendClicked");
		TestHost.Type("DialogFriendSearch/lblSearchKey", "18000999");
		TestHost.Click("DialogFriendSearch", "OnSearchClicked");
		Assert.Equal(18000999L, TestHost.LastSent("fd.sf").Params.GetLong("si"));
		// The search reply names Dan, and the add request then sends that nickname as "fn", not
		// the id that was searched.
		TestHost.Reply("sf", "{\"nn\": \"Dan\", \"pi\": \"avatar_red\"}");
		TestHost.Click("FriendSearchItem", "OnAddFriendClicked");
		Assert.Equal("Dan", TestHost.LastSent("fd.sfi").Params.GetUtfString("fn"));
		TestHost.Reply("sfi", "{\"rc\": 1}");
		Assert.Equal("fd_request_1", TestHost.Label("DialogMessage2/lblMessage"));

		TestHost.Click("friendListItemPrefab(Clone)", "BtnPlayerInfoClicked");
		TestHost.Reply("gfr", "{\"rd\": \"5,1,2\"}");
		// The record "5,1,2" shows as 5 wins, 2 losses and 1 draw. The win rate counts draws among
		// the games: 5 / (5 + 1 + 2) = 62.5%.
		Assert.Equal("5win 2lose 1draw", TestHost.Label("DialogFriendInfo/lblRecords"));
		Assert.Equal("62.5%", TestHost.Label("DialogFriendInfo/lblWinRate"));
		TestHost.Click("DialogFriendInfo", "BtnRemoveFriendClicked");
		// Btn1 of the confirmation dialog carries out the removal.
		TestHost.Click("DialogMessage2", "Btn1Clicked");
		// The id sent is Ann's buddy "name" 18000777, not her entry id 3.
		Assert.Equal(18000777L, TestHost.LastSent("fd.dfd").Params.GetLong("fi"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>The mails listed, a referral mail claimed, a global notice read.</summary>
	[Fact]
	public void SystemMailsAreListedClaimedAndRead()
	{
		// "hs" true at login is what shows the new-mail badge on the menu.
		LogIn("\"hs\": true");
		Assert.True(Active("GUIMainMenu/imgNewMail"));
		TestHost.Click("GUIMainMenu", "BtnSystemMailClicked");
		// One referral mail ("R") and one global notice ("G"); the referral mail sits in row 0.
		TestHost.Reply("gs", "{\"ms\": [\"R#18000555,500,200,1#2025-03-01 10:00\", \"G#Hello all#2025-03-04 10:00\"]}");
		Assert.Equal("icon_R2", TestHost.Find("transRowParent/0/imgIcon").GetComponent<UISprite>().spriteName);

		TestHost.Click("transRowParent/0", "OnClick");
		Assert.Equal("m_msg_refer_2", TestHost.Label("DialogSystemMail/lblMessage"));
		TestHost.Click("DialogSystemMail", "ButtonActionClicked");
		ISFSObject sent = TestHost.LastSent("as.mr").Params;
		// The claim carries the first value of the mail's body as "fi" and its third value, 200,
		// as "rb".
		Assert.Equal(18000555L, sent.GetLong("fi"));
		Assert.Equal(200, sent.GetShort("rb"));
		TestHost.Reply("mr", "{\"is\": true}");
		// The successful claim takes the saved coins from 5,000 to 5,700.
		Assert.Equal(5700, GameUtil.GetInstance().GetCoinsFromSave());
		// Once claimed, the referral row is gone and the notice moves up to row 0.
		Assert.Equal("m_b_global_mail", TestHost.Label("transRowParent/0/lblTitle"));

		TestHost.Click("DialogMessage2", "Btn1Clicked");
		TestHost.Click("transRowParent/0", "OnClick");
		TestHost.Click("DialogSystemMail", "ButtonActionClicked");
		// Reading the global notice sends both flags set to true.
		Assert.True(TestHost.LastSent("as.md").Params.GetBool("im"));
		Assert.True(TestHost.LastSent("as.md").Params.GetBool("ig"));
		TestHost.Reply("md", "{\"is\": true}");
		Assert.False(Active("DialogSystemMail"));
		Assert.True(Active("GUISystemMail/lblNoMail"));
		// With the last mail removed, the list shows its empty label and the global mail flag is
		// cleared.
		Assert.False(GameUtil.GetInstance().hasSystemMail);
	}

	/// <summary>
	/// My code from my id, the progress, and a friend's code entered for the reward.
	/// </summary>
	[Fact]
	public void ReferralShowsMyCodeAndRewardsAFriendsCode()
	{
		// Logs in as 18012345 so the page's own code is derived from that id.
		LogIn("\"re\": false, \"rc\": 2", "18012345");
		TestHost.Click("GUIMainMenu", "BtnReferralClicked");
		// Opening the page asks the server for the referral data with "gc" set to true.
		Assert.True(TestHost.LastSent("ar.ra").Params.GetBool("gc"));
		TestHost.Reply("ra", "{\"mr\": 500, \"rr\": 300, \"rl\": 10, \"br\": \"1000,2000\"}");
		Assert.Empty(Engine.Errors);
		Assert.Equal("BEAFADC", TestHost.Label("GUIReferral/lblMyCode"));
		// The progress row shows the count 2 from the login's "rc" key.
		Assert.Equal("2", TestHost.Label("indicatorRowPrefab(Clone)/lblReferIndicator1"));

		TestHost.Type("GUIReferral/lblCodeEntered", "bcagaeb");
		TestHost.Click("GUIReferral", "BtnEnterCodeClicked");
		// The typed letter code is turned back into a player id before it is sent as "ri".
		Assert.Equal("18011426", TestHost.LastSent("ar.er").Params.GetUtfString("ri"));
		TestHost.Reply("er", "{\"rc\": 3}");
		Assert.Equal("refer_input_success", TestHost.Label("DialogMessage2/lblTitle"));
		// The successful entry takes the saved coins from 5,000 to 5,500 and hides the code-entry
		// panel.
		Assert.Equal(5500, GameUtil.GetInstance().GetCoinsFromSave());
		Assert.False(Active("GUIReferral/panEnterCode"));
	}

	/// <summary>The rows and the slider change the settings, Confirm saves them; the other buttons.</summary>
	[Fact]
	public void SettingsAreChangedThenSavedOnConfirm()
	{
		LogIn();
		TestHost.Click("GUIMainMenu", "BtnSettingsClicked");
		Assert.True(Active("GUISettings/imgVibrationOnBG"));
		// The right half of the language row switches from TestHost.Reset's TraditionalChinese to
		// SimplifiedChinese.
		TapRow("1_Language", 150);
		TapRow("2_Vibrate", 150);
		TapRow("3_Chat", 150);
		// A second tap on the chat row, at x 70, leaves chat off.
		TapRow("3_Chat", 70);
		Assert.Equal("SimplifiedChinese", Localization.language);
		Assert.True(Active("GUISettings/imgVibrationOffBG"));
		Assert.True(Active("GUISettings/imgChatOffBG"));
		TestHost.Find("GUISettings/sliderMusic").GetComponent<UISlider>().value = 0.3f;
		TestHost.Click("GUISettings", "ChangeVolumeMusic");
		// The volume is stored as soon as the slider's change handler runs, before Confirm.
		Assert.Equal(0.3f, PrefsUtil.GetFloat("vlm"));

		// The menu music starts on a source that holds no clip yet.
		AudioSource bgAudio = TestHost.Find("GUISettings").GetComponent<GUISettings>().bgAudio;
		bgAudio.clip = null;
		bgAudio.Stop();
		TestHost.Click("GUISettings", "BtnConfirmClicked");
		Assert.True(bgAudio.isPlaying);
		// Vibration and chat are saved as false only by Confirm; the default of true is passed so
		// a missing key would fail the check.
		Assert.False(PrefsUtil.GetBool("hvb", true));
		Assert.False(PrefsUtil.GetBool("cho", true));
		Assert.True(Active("GUIMainMenu"));

		TestHost.Click("GUIMainMenu", "BtnSettingsClicked");
		TestHost.Click("GUISettings", "BtnEmailClicked");
		// Email support opens a mailto link for the Android support mailbox.
		Assert.StartsWith("mailto:support+darkchess_android@", Application.OpenedUrls.Last());
		TestHost.Click("GUISettings", "BtnLevelRuleClicked");
		TestHost.Click("DialogLevelRule", "BtnTab2Clicked");
		// The level-rule dialog's second tab lists the ranks, starting with rank 0.
		Assert.Equal("rank_name_0", TestHost.Label("rankPointsNeededRowPrefab(Clone)/lblRankName"));
		TestHost.Click("GUISettings", "BtnPrivacyPolicyClicked");
		Assert.True(Active("GUIPrivacy"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Confirm keeps a language the player did not touch.</summary>
	[Fact]
	public void ConfirmKeepsTheLanguageWhenAnotherRowChanged()
	{
		LogIn();
		// The language is set before the page opens, so the page starts with Simplified Chinese
		// selected.
		Localization.language = "SimplifiedChinese";
		TestHost.Click("GUIMainMenu", "BtnSettingsClicked");
		Assert.True(Active("GUISettings/imgLangSCBG"));
		TapRow("2_Vibrate", 150);
		TestHost.Click("GUISettings", "BtnConfirmClicked");
		// Only vibration changed, and Confirm must not put the language back to its starting
		// value.
		Assert.Equal("SimplifiedChinese", Localization.language);
	}

	/// <summary>The personal info and the earned achievements show; Confirm checks the name, then sends and saves a change.</summary>
	[Fact]
	public void ThePersonalInfoIsShownCheckedAndSavedOnConfirm()
	{
		// The local web API answers update_pinfo and records every request it receives in Asked.
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/update_pinfo.php", "{\"updated\": \"1\"}" } }))
		{
			LogIn();
			int earned = AchievementUtil.GetInstance().personalAchievements[0];
			// Marks the first personal achievement as earned, so its row shows the earned tick.
			PrefsUtil.SaveIntegerArray("acc", new[] { earned });
			TestHost.Click("GUIMainMenu", "BtnSettingsClicked");
			Assert.Equal("Alice", TestHost.Label("GUISettings/lblNickname"));
			Assert.Equal("18000123", TestHost.Label("GUISettings/lblID"));
			// The coins from LoginJson show with a thousands separator.
			Assert.Equal("5,000", TestHost.Label("GUISettings/lblCoins"));
			// LoginJson's "ps" of "F" selects the female radio button.
			Assert.Equal("radio_on", TestHost.Find("GUISettings/btnFemaleBG").GetComponent<UISprite>().spriteName);
			UISprite firstTick = TestHost.Find("GUISettings/achievementParent").GetComponentsInChildren<UISprite>(true).First(s => s.name == "ImgStatus");
			Assert.Equal("tick_2", firstTick.spriteName);

			UILabel name = TestHost.Find("GUISettings/lblNickname").GetComponent<UILabel>();
			// The sixteen-letter name is refused on Confirm, before any request goes out.
			name.text = "ABCDEFGHIJKLMNOP";
			TestHost.Click("GUISettings", "BtnConfirmClicked");
			Assert.Equal("nickname_too_long", TestHost.Label("DialogMenuMessage/lblMessage"));
			Assert.DoesNotContain(api.Asked, a => a.Contains("update_pinfo"));

			name.text = "Alice";
			TestHost.Click("GUISettings", "BtnMaleClicked");
			TestHost.Click("GUISettings", "BtnConfirmClicked");
			// The accepted change goes out as a query with id, name and sex "M", and "M" is then
			// saved as "sx".
			Assert.Contains("/dark_chess/update_pinfo.php?i=18000123&n=Alice&s=M&v=86", api.Asked);
			Assert.Equal("M", PrefsUtil.GetString("sx"));
			Assert.Equal("update_succeed", TestHost.Label("DialogMenuMessage/lblMessage"));
		}
	}

	/// <summary>The second win today offers the rate dialog; "No" then "Yes" writes the feedback mail.</summary>
	[Fact]
	public void TheSecondWinTodayAsksForARatingAndSendsFeedback()
	{
		LogIn();
		// A streak of one win today makes the next win the second, which opens the rate dialog
		// once the end dialog is closed.
		GameUtil.GetInstance().continueWinCountToday = 1;
		WinAnOnlineGame();
		TestHost.Click("DialogEndedOnline", "BtnCloseClicked");
		Assert.True(Active("DialogRateNow"));
		Assert.Equal("enjoy_msg", TestHost.Label("DialogRateNow/lblMessage"));

		// "No" to the enjoy question turns the dialog into the feedback question.
		TestHost.Click("DialogRateNow", "BtnNoClicked");
		Assert.Equal("feedback_msg", TestHost.Label("DialogRateNow/lblMessage"));
		TestHost.Click("DialogRateNow", "BtnYesClicked");
		// "Yes" to feedback opens a mail whose subject carries the platform, the nickname and the
		// id, URL-escaped.
		Assert.StartsWith("mailto:support+darkchess_android@studio.example?subject=email_subject%20%28Android%20Alice%20-%2018000123%29", Application.OpenedUrls.Last());
		Assert.True(PrefsUtil.GetBool("com"));

		// A pause and resume, followed by two simulated seconds, brings the main menu back.
		TestHost.Run("pause");
		TestHost.Run("resume");
		TestHost.Wait(2);
		Assert.True(Active("GUIMainMenu"));
		TestHost.Click("GUIMainMenu", "BtnShopClicked");
		TestHost.Click("GUIShop", "BtnSupportMailClicked");
		// The shop's support button uses the purchase mailbox rather than the general one.
		Assert.StartsWith("mailto:support+darkchess_android_purchase@", Application.OpenedUrls.Last());
	}

	/// <summary>The friend search and the referral code refuse bad input without asking the server.</summary>
	[Fact]
	public void BadSearchesAndCodesAreRefusedLocally()
	{
		LogIn();
		TestHost.Event("BUDDY_LIST_INIT", "{\"buddyList\": [" + Ann + "]}");
		TestHost.Click("GUIMainMenu", "BtnFriendsClicked");
		TestHost.Reply("gmc", "{}");
		TestHost.Click("GUIFriends", "BtnAddFriendClicked");
		// Searching one's own id is refused with a local error.
		TestHost.Type("DialogFriendSearch/lblSearchKey", "18000123");
		TestHost.Click("DialogFriendSearch", "OnSearchClicked");
		Assert.Equal("error_2fd_search_error", TestHost.Label("DialogFriendSearch/lblError"));
		TestHost.Type("DialogFriendSearch/lblSearchKey", "18000999");
		// A search straight after the refused one sends nothing.
		TestHost.Click("DialogFriendSearch", "OnSearchClicked");
		Assert.Equal(0, SentCount("fd.sf"));
		// Thread.Sleep passes real time, unlike TestHost.Wait's simulated seconds. After it the
		// search of Ann's id runs and is refused as already a friend.
		Thread.Sleep(2100);
		TestHost.Type("DialogFriendSearch/lblSearchKey", "18000777");
		TestHost.Click("DialogFriendSearch", "OnSearchClicked");
		Assert.Equal("error_2fd_already_fd", TestHost.Label("DialogFriendSearch/lblError"));
		Assert.Equal(0, SentCount("fd.sf"));
		TestHost.Click("DialogFriendSearch", "OnCloseClicked");

		TestHost.Click("GUIFriends", "BtnBackClicked");
		TestHost.Click("GUIMainMenu", "BtnReferralClicked");
		// An empty code, six letters, a code with a digit and "ZZZZZZZ" each give the general
		// input error.
		foreach (string code in new[] { "", "ABCDEF", "ABCDEF1", "ZZZZZZZ" })
		{
			TestHost.Type("GUIReferral/lblCodeEntered", code);
			TestHost.Click("GUIReferral", "BtnEnterCodeClicked");
			Assert.Equal("refer_input_error", TestHost.Label("DialogMessage2/lblMessage"));
		}
		TestHost.Type("GUIReferral/lblCodeEntered", "acadaba");
		TestHost.Click("GUIReferral", "BtnEnterCodeClicked");
		// This well-formed code gets its own error, and none of the codes is sent.
		Assert.Equal("refer_input_error_3", TestHost.Label("DialogMessage2/lblMessage"));
		Assert.Equal(0, SentCount("ar.er"));
	}

	/// <summary>A mail claim is sent once however often it is tapped; a mail of 0 coins is not sent.</summary>
	[Fact]
	public void MailClaimsAreSentOnceAndNotForNothing()
	{
		LogIn();
		TestHost.Click("GUIMainMenu", "BtnSystemMailClicked");
		// Two coin mails, of 300 and of 0 coins.
		TestHost.Reply("gs", "{\"ms\": [\"C#300_3#2025-03-02 10:00\", \"C#0_1#2025-03-03 10:00\"]}");
		TestHost.Click("transRowParent/0", "OnClick");
		TestHost.Click("DialogSystemMail", "ButtonActionClicked");
		// The second tap on the same open mail sends no second claim.
		TestHost.Click("DialogSystemMail", "ButtonActionClicked");
		Assert.Equal(1, SentCount("as.mi"));
		Assert.Equal(300, TestHost.LastSent("as.mi").Params.GetInt("ci"));

		// A failed claim shows the system error and leaves the coins at 5,000.
		TestHost.Reply("mi", "{\"is\": false}");
		Assert.Equal("system_error", TestHost.Label("DialogMessage2/lblMessage"));
		Assert.Equal(5000, GameUtil.GetInstance().GetCoinsFromSave());
		TestHost.Click("DialogMessage2", "Btn1Clicked");
		TestHost.Click("transRowParent/1", "OnClick");
		// The 0-coin mail's action sends no claim, so the count stays at one.
		TestHost.Click("DialogSystemMail", "ButtonActionClicked");
		Assert.Equal(1, SentCount("as.mi"));
	}
}
