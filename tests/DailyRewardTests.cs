/*
 * Drives the daily sign-in dialog through TestHost. Each test logs in, which opens the dialog and
 * sends the month request "dr.rd". It then hands in the canned Month reply and clicks buttons.
 * Sign ("ds") or re-sign ("rr") replies come back, and the test checks the requests sent and the
 * calendar cells, labels, coins and prefs that follow. Day finds calendar cells by path, so the
 * tests call it only after the "rd" reply has filled the calendar.
 */
using System;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

/// <summary>
/// The daily sign-in reward: DialogDailyReward opened after login, fed by the "rd" / "ds" / "rr"
/// replies through ConnectionController's dispatch.
/// </summary>
public class DailyRewardTests
{
	// 2025-03-12: days 1, 2, 4, 5, 10, 11 signed; gifts for 3, 7, 14 and 21 days in a row.
	const string Month = "{\"dt\": \"2025-03-12\", \"sd\": \"11011000011\", \"cg\": -1, "
		+ "\"cr\": [\"3:0:300\", \"7:0:700\", \"14:0:1400\", \"21:0:2100\"]}";

	/// <summary>Logged in with this many sign-in cards; the reminder has opened the dialog.</summary>
	static void LogIn(int signInCards)
	{
		// The host must be running before the LOGIN event can be handed in as the server would
		// send it.
		TestHost.Start();
		// The card count is spliced into the shared login JSON by inserting an "sic" field just
		// before the "pnn" key, leaving every other field as TestHost defines it; LogIn(1) turns
		// "pnn" into "sic": 1, "pnn".
		TestHost.Event("LOGIN", TestHost.LoginJson.Replace("\"pnn\"", "\"sic\": " + signInCards + ", \"pnn\""));
	}

	static DailyRewardCalendarDayController Day(int day)
	{
		// Calendar cells are named by day number, so Day(12) is the cell for the 12th, which is
		// today in Month.
		return TestHost.Find("CalendarController/" + day).GetComponent<DailyRewardCalendarDayController>();
	}

	[Fact]
	public void SigningTodayAddsTheRewardAndTheGiftReached()
	{
		LogIn(0);
		Assert.NotNull(TestHost.LastSent("dr.rd"));
		Assert.True(TestHost.Find("DialogDailyReward").activeInHierarchy);

		TestHost.Reply("rd", Month);
		// The month label key comes from "dt": 2025-03-12 gives month 3.
		Assert.Equal("month_3", TestHost.Label("DialogDailyReward/CalendarController/lblMonth"));
		Assert.True(Day(1).IsSigned());
		Assert.False(Day(3).IsSigned());
		// A past unsigned day (3) carries the re-sign sticker; today (12) is also unsigned but has
		// none.
		Assert.True(Day(3).goResigninSticker.activeSelf);
		Assert.False(Day(12).goResigninSticker.activeSelf);

		TestHost.Click("DialogDailyReward", "BtnSignClicked");
		ISFSObject sent = TestHost.LastSent("dr.ds").Params;
		Assert.Equal("2025-03-12", sent.GetUtfString("ds"));
		// Days 10 and 11 are signed, so signing 12 makes 3 in a row. With "cg" -1 that reaches
		// gift 0, and "ir" is left out because this is not a re-sign.
		Assert.Equal(0, sent.GetShort("cd"));
		Assert.False(sent.ContainsKey("ir"));

		TestHost.Reply("ds", "{\"rc\": 1, \"ri\": 0, \"rn\": 100, \"cg\": 0}");
		Assert.True(Day(12).IsSigned());
		// The message joins the daily reward ("rn" 100) with the 300-coin gift, so the login's
		// 5,000 coins become 5,000 + 100 + 300 = 5,400.
		Assert.Equal("100 coin + 300 coin", TestHost.Label("DialogDailyReward/lblMessage"));
		Assert.Equal("5,400", TestHost.Label("GUIMainMenu/lblCoins"));
		Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), PrefsUtil.GetString("dad"));
		// Gift 0 is ticked once the reply's "cg" marks it taken.
		Assert.True(TestHost.Find("DialogDailyReward/goConsecutiveSignItems/ConsecutiveSignItem0/imgTick").activeSelf);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ReSigningUsesACardThenSendsThePlayerToTheShop()
	{
		LogIn(1);
		TestHost.Reply("rd", Month);

		TestHost.Click("CalendarController/3", "OnResignInClicked");
		ISFSObject sent = TestHost.LastSent("dr.ds").Params;
		Assert.Equal("2025-03-03", sent.GetUtfString("ds"));
		// A re-sign names the past date and sets "ir".
		Assert.True(sent.GetBool("ir"));
		// Days 1-5 in a row reach gift 0 (3 days).
		Assert.Equal(0, sent.GetShort("cd"));

		TestHost.Reply("rr", "{\"rc\": 1, \"ri\": 0, \"rn\": 100, \"cg\": 0}");
		Assert.True(Day(3).IsSigned());
		Assert.False(Day(3).goResigninSticker.activeSelf);
		// The single card is used up by the accepted re-sign.
		Assert.Equal(0, GameUtil.GetInstance().me.SignInCardCount);
		Assert.Equal("5,400", TestHost.Label("GUIMainMenu/lblCoins"));

		int requests = TestHost.Sent.Count;
		// With no cards left, a past day sends no request; the dialog is swapped for the shop
		// instead.
		TestHost.Click("CalendarController/6", "OnResignInClicked");
		Assert.Equal(requests, TestHost.Sent.Count);
		Assert.True(TestHost.Find("GUIShop").activeInHierarchy);
		Assert.False(TestHost.Find("DialogDailyReward").activeInHierarchy);

		TestHost.Click("GUIShop", "BtnBackClicked");
		// Leaving the shop brings the sign-in dialog back.
		Assert.True(TestHost.Find("DialogDailyReward").activeInHierarchy);
	}

	[Fact]
	public void ReSigningAGapThatJoinsARunTakesTheNextGift()
	{
		LogIn(1);
		// Days 1-2 and 4-9 signed, gift 0 taken: day 3 makes 9 in a row, enough for gift 1 (7 days).
		TestHost.Reply("rd", Month.Replace("11011000011", "110111111").Replace("\"cg\": -1", "\"cg\": 0"));

		TestHost.Click("CalendarController/3", "OnResignInClicked");
		Assert.Equal(1, TestHost.LastSent("dr.ds").Params.GetShort("cd"));
	}

	[Fact]
	public void RefusedSignChangesNothing()
	{
		LogIn(0);
		TestHost.Reply("rd", Month);
		TestHost.Click("DialogDailyReward", "BtnSignClicked");

		// "rc" 0 refuses the sign, so the calendar, coins and stored date all stay as they were.
		TestHost.Reply("ds", "{\"rc\": 0}");
		Assert.False(Day(12).IsSigned());
		Assert.Equal("dr_sign_fail", TestHost.Label("DialogDailyReward/lblMessage"));
		Assert.Equal("5,000", TestHost.Label("GUIMainMenu/lblCoins"));
		// "dad" was never written, so the given default comes back.
		Assert.Equal("2014-01-01", PrefsUtil.GetString("dad", "2014-01-01"));
	}

	[Fact]
	public void OpenedFromFreeCoinsUsesTheDaysDataAndReopensFreeCoinsOnClose()
	{
		LogIn(0);
		TestHost.Reply("rd", Month);
		TestHost.Click("DialogDailyReward", "BtnCloseClicked");
		TestHost.Click("GUIMainMenu", "BtnFreeCoinsClicked");

		int requests = TestHost.Sent.Count;
		// Opening from the free-coins dialog reuses the month already received, so no request goes
		// out and day 1 still shows signed.
		TestHost.Click("DialogFreeCoins", "BtnDailyAwardClicked");
		Assert.Equal(requests, TestHost.Sent.Count);
		Assert.True(Day(1).IsSigned());

		TestHost.Click("DialogDailyReward", "BtnCloseClicked");
		Assert.False(TestHost.Find("DialogDailyReward").activeInHierarchy);
		// Closing returns to the dialog it was opened from.
		Assert.True(TestHost.Find("DialogFreeCoins").activeInHierarchy);
	}
}
