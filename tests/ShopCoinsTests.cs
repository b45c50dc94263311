using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Coins: the shop (the store's purchase completed by the test, then reported to pcoins_android_8.php
/// served on this machine), the first-purchase bonus, the bankrupt packs offered after a lost game,
/// the free coins ("af") and the daily missions ("mi.dmr").
/// </summary>
public class ShopCoinsTests
{
	const string Pcoins = "/dark_chess/pcoins_android_8.php";

	/// <summary>The web API answering the purchase reports with the given body.</summary>
	static LocalApi PurchaseApi(string body = "{\"status\": \"success\"}")
	{
		return new LocalApi(new Dictionary<string, string> { { Pcoins, body } });
	}

	/// <summary>The login reply with this many coins and the given extra keys (e.g. "\"hps\": true").</summary>
	static string Login(int coins, string extra = null)
	{
		return TestHost.LoginJson.Replace("\"con\": 5000", "\"con\": " + coins)
			.Replace("\"pnn\"", extra == null ? "\"pnn\"" : extra + ", \"pnn\"");
	}

	static void LogIn(int coins, string extra = null)
	{
		TestHost.Start();
		TestHost.Event("LOGIN", Login(coins, extra));
	}

	/// <summary>The store charges the player for the SKU the game asked for last; the report runs.</summary>
	static void StoreCompletes(string sku)
	{
		GoogleIAB.CompletePurchaseForTest(sku);
		TestHost.Wait(1);
	}

	static bool Shown(string name)
	{
		return TestHost.Find(name).activeInHierarchy;
	}

	[Fact]
	public void BoughtCoinsAndVIPAreCreditedOnceTheServerConfirms()
	{
		using (LocalApi api = PurchaseApi())
		{
			// "hps": this player has bought before, so no first-purchase bonus.
			LogIn(5000, "\"hps\": true");
			TestHost.Click("GUIMainMenu", "BtnShopClicked");
			TestHost.Click("GUIShop/2", "OnClick");
			StoreCompletes("battledarkchess.coin3");

			Assert.Equal("c3", api.Forms(Pcoins)[0]["pt"]);
			Assert.Equal("18000123", api.Forms(Pcoins)[0]["pid"]);
			Assert.Contains("battledarkchess.coin3", api.Forms(Pcoins)[0]["data"]);
			Assert.Equal("105,000", TestHost.Label("GUIGeneralPanelTop/lblCoins"));
			Assert.Contains("purchase_success", NativeDialogs.Instance.Pending);
			Assert.False(PrefsUtil.GetBool("np"));

			TestHost.Click("GUIShop", "BtnVIPMonthlyClicked");
			StoreCompletes("battledarkchess.submon1");
			Assert.Equal("s2", api.Forms(Pcoins)[1]["pt"]);
			Assert.True(GameUtil.GetInstance().isVIP);
			Assert.Equal(1, GameUtil.GetInstance().me.SignInCardCount);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FirstPurchaseAddsItsBonusOnceAndTheOfferGoes()
	{
		using (LocalApi api = PurchaseApi())
		{
			LogIn(5000);
			// The bonuses are set up 5.5 s after launch (MainController.InitGameConfigsFromPHP).
			TestHost.Wait(5);
			TestHost.Click("GUIMainMenu", "BtnFirstChargeClicked");
			Assert.Equal("10,000", TestHost.Label("DialogFirstPurchase/lblBonusCoins"));

			TestHost.Click("DialogFirstPurchase", "BtnChargeClicked");
			Assert.True(Shown("GUIShop"));
			Assert.True(Shown("GUIShop/1/goFirstPurchase"));
			TestHost.Click("GUIShop/1", "OnClick");
			StoreCompletes("battledarkchess.coin2");

			// 5,000 + 40,000 + the first-purchase bonus of 10,000.
			Assert.Equal("55,000", TestHost.Label("GUIGeneralPanelTop/lblCoins"));
			Assert.False(Shown("GUIShop/1/goFirstPurchase"));
			Assert.False(TestHost.Find("GUIMainMenu/btnFirstCharge").activeSelf);
			Assert.False(AdsUtil.GetInstance().displayAds);
		}
	}

	[Fact]
	public void ABankruptPlayerPicksAPackAfterTheGameAndTheShopBuysIt()
	{
		using (LocalApi api = PurchaseApi())
		{
			LogIn(150, "\"hps\": true");
			TestHost.Click("GUIMainMenu", "BtnLeisureRoom1Clicked");
			TestHost.Reply("gr", "{\"con\": 150}");
			TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"NR1_ab\"}}");
			TestHost.Reply("ig", "{" + TestHost.Players + "}");
			TestHost.Reply("sg", "{}");
			TestHost.Click("Game", "BtnResignClicked");
			TestHost.Click("MessageBoard", "BtnYesClicked");
			TestHost.Reply("rs", "{\"pi\": 0}");
			TestHost.Wait(1);
			TestHost.Click("DialogEndedOnline", "BtnCloseClicked");

			// 140 coins left: the packs of the leisure room (b1, b3) are offered with their bonus.
			Assert.Equal("shop_give 2,000 coin", TestHost.Label("DialogBankruptPackPromotion/b1/lblBankruptBonusCoins"));
			TestHost.Click("DialogBankruptPackPromotion/b1", "OnClick");
			Assert.True(Shown("GUIShop"));
			Assert.True(Shown("GUIShop/6"));
			StoreCompletes("battledarkchess.bkr1");

			Assert.Equal("b1", api.Forms(Pcoins)[0]["pt"]);
			Assert.Equal("42,140", TestHost.Label("GUIGeneralPanelTop/lblCoins"));
			Assert.False(Shown("GUIShop/6"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ReliefThenAVideoGiveFreeCoins()
	{
		LogIn(150);
		TestHost.Click("GUIMainMenu", "BtnFreeCoinsClicked");
		TestHost.Click("DialogFreeCoins", "BtnBankruptClicked");
		Assert.Equal("bkr", TestHost.LastSent("af").Params.GetUtfString("gt"));
		Assert.Equal(1000, TestHost.LastSent("af").Params.GetInt("con"));

		TestHost.Reply("af", "{\"sc\": true, \"con\": 1000, \"gt\": \"bkr\"}");
		Assert.Equal("1,150", TestHost.Label("GUIMainMenu/lblCoins"));
		Assert.Equal("+1000", TestHost.Label("CoinEffectController/lblCoins"));
		Assert.Equal(1, PrefsUtil.GetInt("bkt"));

		// Now over 200 coins: relief is refused, then the video still pays.
		TestHost.Click("DialogFreeCoins", "BtnBankruptClicked");
		Assert.Contains("fc_bankrupt_too_many_coins", NativeDialogs.Instance.Pending);
		TestHost.Answer("ok");
		TestHost.Click("DialogFreeCoins", "BtnAdmobVideoClicked");
		Assert.Equal("vgl", TestHost.LastSent("af").Params.GetUtfString("gt"));
		Assert.Equal(30, TestHost.LastSent("af").Params.GetInt("con"));
	}

	[Fact]
	public void AMissionRewardIsClaimedAndTheNextLevelShows()
	{
		// Mission 0 (SR1): targets 3 and 5 wins for 500 and 1,000 coins; 3 wins today.
		LogIn(5000, "\"dm\": \"3,5#5,10-2#3-4#5-6#8-1#2\", \"dmd\": \"3,0#0,0#0,0#0,0#0,0\"");
		TestHost.Click("GUIMainMenu", "BtnMissionClicked");
		Assert.Equal("3/3", TestHost.Label("GUIMission/uiGridDailyMission/00/lblProgressBarValue"));
		Assert.Equal("mission_get_reward", TestHost.Label("GUIMission/uiGridDailyMission/00/lblButton"));

		TestHost.Click("GUIMission/uiGridDailyMission/00", "OnButtonClicked");
		Assert.Equal(0, TestHost.LastSent("mi.dmr").Params.GetInt("mi"));
		Assert.Equal(1, TestHost.LastSent("mi.dmr").Params.GetInt("tr"));

		TestHost.Reply("dmr", "{\"rc\": 500}");
		Assert.Equal("5,500", TestHost.Label("GUIGeneralPanelTop/lblCoins"));
		Assert.Equal("0/5", TestHost.Label("GUIMission/uiGridDailyMission/00/lblProgressBarValue"));
		Assert.Equal("1000", TestHost.Label("GUIMission/uiGridDailyMission/00/lblReward"));
		Assert.Equal("mission_do", TestHost.Label("GUIMission/uiGridDailyMission/00/lblButton"));

		// "Do it" goes straight into the mission's room (SR1).
		TestHost.Click("GUIMission/uiGridDailyMission/00", "OnButtonClicked");
		Assert.NotNull(TestHost.LastSent("gr"));
		Assert.True(Shown("GUIGate"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>With 200 coins or less the packs move down below the bankrupt packs; a promotion's
	/// order past the rows keeps its pack at the top.</summary>
	[Fact]
	public void ALowBalanceShopPlacesThePromotedPacksBelowTheBankruptOnes()
	{
		LogIn(150, "\"ptd\": 3, \"prt\": 10, \"pbr\": \"\", \"pos\": \"7,1,2,3,4,5\"");
		TestHost.Click("GUIMainMenu", "BtnShopClicked");
		Assert.Equal(0f, TestHost.Find("GUIShop/0").transform.localPosition.y);
		Assert.Equal(-460f, TestHost.Find("GUIShop/1").transform.localPosition.y);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void PurchaseChecks()
	{
		using (LocalApi api = PurchaseApi("{\"status\": \"fail\"}"))
		{
			LogIn(5000, "\"hps\": true");
			TestHost.Click("GUIMainMenu", "BtnShopClicked");
			TestHost.Click("GUIShop/0", "OnClick");

			// A payload the game did not give is refused, and nothing is reported.
			GoogleIAB.CompletePurchaseForTest("battledarkchess.coin1", "FORGED");
			Assert.Contains("purchase_invalid", NativeDialogs.Instance.Pending);
			Assert.Empty(api.Forms(Pcoins));

			// The server does not confirm: no coins, the purchase is kept and sent again at the next login.
			StoreCompletes("battledarkchess.coin1");
			Assert.Contains("purchase_error", NativeDialogs.Instance.Pending);
			Assert.Equal("5,000", TestHost.Label("GUIGeneralPanelTop/lblCoins"));
			Assert.True(PrefsUtil.GetBool("np"));
			api.Replies[Pcoins] = "{\"status\": \"success\"}";
			string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
			TestHost.Reset();
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
			TestHost.Wait(1);
			TestHost.Event("LOGIN", Login(5000, "\"hps\": true"));
			TestHost.Wait(1);
			Assert.Equal(2, api.Forms(Pcoins).Count);
			Assert.Equal("c1", api.Forms(Pcoins)[1]["pt"]);
			Assert.Equal(12000, GameUtil.GetInstance().GetCoinsFromSave());
			Assert.False(PrefsUtil.GetBool("np"));
		}
	}

	[Fact]
	public void FreeCoinsChecks()
	{
		// Relief already taken today ("bd"/"bt" from the login): refused, nothing sent.
		LogIn(20, "\"bd\": \"" + DateTime.Now.ToString("yyyy-MM-dd") + "\", \"bt\": 1");
		TestHost.Click("GUIMainMenu", "BtnFreeCoinsClicked");
		TestHost.Click("DialogFreeCoins", "BtnBankruptClicked");
		Assert.Contains("fc_bankrupt_redempted", NativeDialogs.Instance.Pending);
		Assert.Null(TestHost.LastSent("af"));
		TestHost.Answer("ok");
		TestHost.Click("DialogFreeCoins", "BtnCloseClicked");
		TestHost.Wait(1);
		TestHost.Click("GUIMainMenu", "BtnFreeCoinsClicked");

		// 20 videos a session (Remote Config reward_video_limit), then a message.
		for (int i = 0; i < 20; i++)
		{
			TestHost.Click("DialogFreeCoins", "BtnAdmobVideoClicked");
		}
		Assert.Equal(20, TestHost.Sent.OfType<Sfs2X.Requests.ExtensionRequest>().Count(r => r.Command == "af"));
		TestHost.Click("DialogFreeCoins", "BtnAdmobVideoClicked");
		Assert.Contains("fc_rvideo_exceed", NativeDialogs.Instance.Pending);
		Assert.Equal(20, TestHost.Sent.OfType<Sfs2X.Requests.ExtensionRequest>().Count(r => r.Command == "af"));
	}

	[Fact]
	public void AnAdPaysTheEntryOfACheapRoomOnly()
	{
		TestHost.Start();
		TestHost.Event("LOGIN", Login(20).Replace("2#SR1#Ratio 100#Ratio 100#100", "2#SR1#Ratio 50#Ratio 50#50"));
		TestHost.Click("GUIMainMenu", "BtnRatioRoom1Clicked");
		Assert.True(Shown("DialogCoinsNotEnough/btnViewAdsToEnter"));

		TestHost.Click("DialogCoinsNotEnough", "BtnViewAdsToEnterClicked");
		Assert.Equal("ads", TestHost.LastSent("af").Params.GetUtfString("gt"));
		Assert.Equal(70, GameUtil.GetInstance().GetCoinsFromSave());
		Assert.NotNull(TestHost.LastSent("gr"));

		// A room costing more than 60 offers no ad.
		LogIn(20);
		TestHost.Click("GUIMainMenu", "BtnRatioRoom1Clicked");
		Assert.True(Shown("DialogCoinsNotEnough"));
		Assert.False(Shown("DialogCoinsNotEnough/btnViewAdsToEnter"));
	}

	[Fact]
	public void MissionChecks()
	{
		// Two missions only: mission 0 all claimed, mission 1 with a reward waiting.
		LogIn(5000, "\"dm\": \"3,5#5,10-2#3\", \"dmd\": \"8,2#2,0\"");
		TestHost.Click("GUIMainMenu", "BtnMissionClicked");
		Assert.Empty(Engine.Errors);
		Assert.Equal("mission_finished", TestHost.Label("GUIMission/uiGridDailyMission/00/lblButton"));
		TestHost.Click("GUIMission/uiGridDailyMission/00", "OnButtonClicked");
		Assert.Null(TestHost.LastSent("mi.dmr"));

		// A second tap while the claim is pending sends nothing; a refusal lets the player try again.
		TestHost.Click("GUIMission/uiGridDailyMission/01", "OnButtonClicked");
		TestHost.Click("GUIMission/uiGridDailyMission/01", "OnButtonClicked");
		Assert.Single(TestHost.Sent.OfType<Sfs2X.Requests.ExtensionRequest>(), r => r.Command == "mi.dmr");
		TestHost.Reply("dmr", "{\"rc\": 0}");
		Assert.Equal("mission_get_reward_failed", TestHost.Label("DialogMessage2/lblMessage"));
		Assert.Equal("mission_get_reward", TestHost.Label("GUIMission/uiGridDailyMission/01/lblButton"));
		Assert.Equal("5,000", TestHost.Label("GUIGeneralPanelTop/lblCoins"));
	}
}
