using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The app's start: the start-up steps and lifecycle, the connection and the guest login, the
/// Facebook bind and logout, the first nickname, the main menu's pages, news and version check, and
/// the exit dialog. The web API is served on this machine (GAME_API_BASE pointing at a local listener).
/// </summary>
public class StartupLoginTests
{
	/// <summary>A launch as TestHost.Start, with saved data or a failing connect prepared first.</summary>
	static void Launch(Action beforeLoad)
	{
		TestHost.Reset();
		beforeLoad();
		SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
		Engine.RunFor(1f);
	}

	static string[] LoginNames()
	{
		return TestHost.Sent.OfType<LoginRequest>().Select(r => r.UserName).ToArray();
	}

	static bool Shown(string name)
	{
		return TestHost.Find(name).activeInHierarchy;
	}

	/// <summary>The staggered start-up steps, pause and resume, and quit closing the session.</summary>
	[Fact]
	public void StartUpRunsItsStepsThenPauseAndQuitCloseTheSession()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_config.php", "{\"fp_bonus\": \"\", \"bk_bonus\": \"\"}" } }))
		{
			TestHost.StartLoggedIn();
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
			Assert.Contains("/dark_chess/get_info.php?p=A&l=tc&c=TW", api.Asked);
			Assert.DoesNotContain("/dark_chess/get_config.php", api.Asked);

			TestHost.Wait(5);
			Assert.Contains("/dark_chess/get_config.php", api.Asked);
			Assert.NotEqual("", PrefsUtil.GetString("luc", "", false));

			TestHost.Run("pause");
			Assert.Equal(DateTime.Now.ToString("MM/dd/yyyy"), PrefsUtil.GetString("lvt", "", false).Substring(0, 10));
			TestHost.Run("resume");
			Application.Quit();
			Assert.False(GameUtil.GetInstance().smartFox.IsConnected);
			Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
			Assert.Empty(Engine.Errors);
		}
	}

	/// <summary>A failed connect offers a retry, which logs in as guest; the id the server gives is kept.</summary>
	[Fact]
	public void AFailedConnectIsRetriedAndTheGivenIdIsKept()
	{
		Launch(() => SmartFox.ConnectSucceeds = false);
		Assert.Empty(LoginNames());
		Assert.Equal("fail_to_connect", TestHost.Label("DialogServerError/lblMessage"));

		SmartFox.ConnectSucceeds = true;
		TestHost.Click("DialogServerError", "BtnYesClicked");
		Assert.Equal(new[] { "guest" }, LoginNames());
		TestHost.Event("LOGIN", TestHost.LoginJson);
		Assert.Equal("18000123", PrefsUtil.GetString("id"));
		Assert.Equal("Alice", PrefsUtil.GetString("nn"));
		Assert.False(Shown("DialogServerError"));
	}

	/// <summary>Login error codes 4, 6, 7 and 8 each show their message, which OK closes.</summary>
	[Theory]
	[InlineData(4, "user_banned")]
	[InlineData(6, "already_logged_in")]
	[InlineData(7, "max_conn")]
	[InlineData(8, "server_mainten")]
	public void LoginErrorsShowTheirMessage(int code, string message)
	{
		TestHost.Start();
		TestHost.Event("LOGIN_ERROR", "{\"errorCode\": " + code + "}");
		Assert.Equal(message, TestHost.Label("DialogMessage2/lblMessage"));
		Assert.False(GameUtil.GetInstance().isLoggedIn);

		TestHost.Click("DialogMessage2", "Btn1Clicked");
		TestHost.Wait(1);
		Assert.False(Shown("DialogMessage2"));
	}

	/// <summary>With no internet no connect is tried; the no-internet dialog shows and OK closes it.</summary>
	[Fact]
	public void WithoutInternetTheNoInternetDialogShows()
	{
		Environment.SetEnvironmentVariable("GAME_OFFLINE", "1");
		try
		{
			TestHost.Start();
			Assert.True(Shown("DialogNoInternet"));
			Assert.Empty(TestHost.Sent);
			TestHost.Click("DialogNoInternet", "BtnYesClicked");
			TestHost.Wait(1);
			Assert.False(Shown("DialogNoInternet"));
			Assert.True(Shown("GUIMainMenu"));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_OFFLINE", null);
		}
	}

	/// <summary>A Facebook login bound to another account switches to it; logout goes back to my own id.</summary>
	[Fact]
	public void FacebookLoginSwitchesToTheBoundAccountAndLogoutSwitchesBack()
	{
		string bound = "{\"status\": \"Y\", \"pid\": \"18000999\", \"name\": \"Ann\", \"photo_id\": 3}";
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/bind_facebook_2.php", bound } }))
		{
			Environment.SetEnvironmentVariable("GAME_FB_USER", "555");
			try
			{
				TestHost.StartLoggedIn();
				TestHost.Click("GUIMainMenu", "BtnFacebookClicked");
				TestHost.Click("DialogMessage2", "Btn1Clicked");
				TestHost.Wait(1);
				Assert.Contains(api.Asked, a => a.StartsWith("/dark_chess/bind_facebook_2.php opid=18000123&fbid=555&"));
				TestHost.Event("LOGIN", TestHost.LoginJson.Replace("18000123", "18000999").Replace("Alice", "Ann"));
				Assert.Equal("Ann", TestHost.Label("GUIMainMenu/lblPlayerName"));

				TestHost.Click("GUIMainMenu", "BtnFacebookLogoutClicked");
				TestHost.Click("DialogMessage2", "Btn1Clicked");
				TestHost.Wait(1);
				Assert.Equal(new[] { "guest", "18000999", "18000123" }, LoginNames());
				Assert.Equal("", PrefsUtil.GetString("fid", "", true));
				Assert.Empty(Engine.Errors);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_FB_USER", null);
				Facebook.Unity.AccessToken.CurrentAccessToken = null;
			}
		}
	}

	/// <summary>
	/// A bind the web API does not answer shows the login error and logs out of Facebook,
	/// without reconnecting.
	/// </summary>
	[Fact]
	public void AFailedBindShowsTheErrorAndLogsOut()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string>()))
		{
			Environment.SetEnvironmentVariable("GAME_FB_USER", "555");
			try
			{
				TestHost.StartLoggedIn();
				TestHost.Click("GUIMainMenu", "BtnFacebookClicked");
				TestHost.Click("DialogMessage2", "Btn1Clicked");
				Assert.Equal("message 'Facebook': 'sn_login_error' [ok]", NativeDialogs.Instance.Pending);
				TestHost.Answer("ok");
				Assert.False(Facebook.Unity.FB.IsLoggedIn);
				Assert.Equal(new[] { "guest" }, LoginNames());
				Assert.Empty(Engine.Errors);
			}
			finally
			{
				Environment.SetEnvironmentVariable("GAME_FB_USER", null);
				Facebook.Unity.AccessToken.CurrentAccessToken = null;
			}
		}
	}

	/// <summary>A player with 3 games and no name is asked for one; Done saves it, then the daily reminder runs.</summary>
	[Fact]
	public void APlayerWithoutANameSavesTheOneTyped()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/update_pinfo.php", "{\"updated\": 1}" } }))
		{
			TestHost.Start();
			TestHost.Event("LOGIN", "{\"user\": {\"id\": 1, \"name\": \"18000123\"}, \"data\": {\"pnn\": \"18000123\", \"con\": 500, \"gre\": [2, 0, 1]}}");
			Assert.True(Shown("DialogName"));
			Assert.NotEqual("", TestHost.Find("DialogName/txtNickname").GetComponent<UIInput>().value);
			Assert.Null(TestHost.LastSent("dr.rd"));

			TestHost.Type("DialogName/txtNickname", "Bobby");
			TestHost.Click("DialogName", "OnDoneClicked");
			Assert.Contains("/dark_chess/update_pinfo.php?i=18000123&n=Bobby&s=N&v=86", api.Asked);
			Assert.Equal("Bobby", TestHost.Label("GUIMainMenu/lblPlayerName"));
			Assert.True(PrefsUtil.GetBool("hrn", false, false));
			Assert.False(Shown("DialogName"));
			Assert.Equal("update_succeed", TestHost.Label("DialogMenuMessage/lblMessage"));
			Assert.NotNull(TestHost.LastSent("dr.rd"));
		}
	}

	/// <summary>Bad names are refused before asking the server; a name in use is refused by it.</summary>
	[Fact]
	public void BadOrUsedNamesAreRefused()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/update_pinfo.php", "{\"updated\": -1}" } }))
		{
			TestHost.Start();
			TestHost.Event("LOGIN", "{\"user\": {\"id\": 1, \"name\": \"18000123\"}, \"data\": {\"pnn\": \"\", \"con\": 500, \"gre\": [3, 0, 0]}}");
			string[][] cases =
			{
				new[] { "", "nickname_empty" }, new[] { "Abcdefghijklmnop", "nickname_too_long" },
				new[] { "admin", "nickname_invalid" }, new[] { "Bob!", "nickname_invalid_char" }, new[] { "Bobby", "nickname_used" },
			};
			foreach (string[] c in cases)
			{
				TestHost.Type("DialogName/txtNickname", c[0]);
				TestHost.Click("DialogName", "OnDoneClicked");
				Assert.Equal(c[1], TestHost.Label("DialogMenuMessage/lblMessage"));
			}
			Assert.Single(api.Asked, a => a.StartsWith("/dark_chess/update_pinfo.php"));
			Assert.True(Shown("DialogName"));
			Assert.False(PrefsUtil.GetBool("hrn", false, false));
		}
	}

	/// <summary>Each main-menu button opens its page under the top bar, whose back button returns to the menu.</summary>
	[Fact]
	public void MainMenuButtonsOpenTheirPagesAndBackReturns()
	{
		TestHost.StartLoggedIn();
		string[][] pages =
		{
			new[] { "BtnSettingsClicked", "GUISettings" }, new[] { "BtnRankingClicked", "GUIRanking" }, new[] { "BtnShopClicked", "GUIShop" },
			new[] { "BtnProfileClicked", "GUIProfile" }, new[] { "BtnFriendsClicked", "GUIFriends" }, new[] { "BtnReferralClicked", "GUIReferral" },
			new[] { "BtnSystemMailClicked", "GUISystemMail" },
		};
		foreach (string[] page in pages)
		{
			TestHost.Click("GUIMainMenu", page[0]);
			Assert.True(Shown(page[1]), page[1]);
			Assert.True(Shown("GUIGeneralPanelTop"));
			Assert.False(Shown("GUIMainMenu"));

			TestHost.Click("GUIGeneralPanelTop", "BtnBackClicked");
			TestHost.Wait(1);
			Assert.False(Shown(page[1]), page[1]);
			Assert.True(Shown("GUIMainMenu"));
		}
		TestHost.Wait(30);
		Assert.NotNull(TestHost.LastSent("ctz"));
	}

	/// <summary>get_info.php's news shows once, a newer version is offered, and Yes opens the store.</summary>
	[Fact]
	public void NewsAndANewerVersionAreShownAtStart()
	{
		string info = "{\"nid\": \"7\", \"nin\": 3, \"nti\": \"Spring\", \"nco\": \"Double coins\", \"vgu\": 90, \"vfu\": 80, \"url\": \"\"}";
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_info.php", info } }))
		{
			Launch(() => PrefsUtil.SaveValue("lrn", "NR1_5"));
			Assert.Equal("Spring", TestHost.Label("PanNews/lblTitle"));
			Assert.Equal("Double coins", TestHost.Label("PanNews/lblContent"));
			Assert.Equal(new List<string> { "7_" + DateTime.Now.ToString("MM/dd/yyyy") }, PrefsUtil.GetStringList("nvd", false));
			Assert.Equal("new_version", TestHost.Label("DialogNewVersionFound/lblMessage"));

			TestHost.Click("PanNews", "BtnCloseClicked");
			Assert.False(Shown("PanNews"));
			TestHost.Click("DialogNewVersionFound", "BtnYesClicked");
			Assert.Equal("market://details?id=com.example.app", Application.OpenedUrls.Last());
			Assert.False(Engine.QuitRequested);
		}
	}

	/// <summary>
	/// The dates kept as text (a game's start, the seen news, the pause, the config check) read back
	/// the same under a day-first locale whose date and time separators are dots.
	/// </summary>
	[Fact]
	public void SavedDatesReadBackUnderADayFirstLocale()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
		try
		{
			TestHost.StartOnlineGame();
			Assert.True(DateTime.TryParseExact(RejoinDataUtil.GetString(RejoinDataUtil.ReportGameStartTime), "dd/MM/yyyy H/mm/ss",
				CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime started));

			string info = "{\"nid\": \"7\", \"nin\": 3, \"nti\": \"Spring\", \"nco\": \"Double coins\"}";
			using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_info.php", info }, { "/dark_chess/get_config.php", "{}" } }))
			{
				Launch(() => PrefsUtil.SaveValue("lrn", "NR1_5"));
				Assert.True(Shown("PanNews"));
				TestHost.Click("PanNews", "BtnCloseClicked");
				TestHost.Event("LOGIN", TestHost.LoginJson);
				TestHost.Wait(5);
				Assert.Contains("/dark_chess/get_config.php", api.Asked);
				TestHost.Run("pause");
				TestHost.Run("resume");
				Assert.Empty(Engine.Errors);
				TestHost.Restart();
				TestHost.Wait(5);
				Assert.False(Shown("PanNews"));
				Assert.Empty(Engine.Errors);
			}
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	/// <summary>Below "vfu" the update is forced: there is no No, and leaving quits the app.</summary>
	[Fact]
	public void AForcedUpdateQuitsWhenRefused()
	{
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/get_info.php", "{\"vgu\": 90, \"vfu\": 88}" } }))
		{
			TestHost.Start();
			Assert.Equal("new_version_f", TestHost.Label("DialogNewVersionFound/lblMessage"));
			Assert.False(Shown("DialogNewVersionFound/btnNo"));
			Assert.False(Shown("PanNews"));
			TestHost.Click("DialogNewVersionFound", "BtnNoClicked");
			Assert.True(Engine.QuitRequested);
		}
	}

	/// <summary>
	/// The back key on the main menu opens the exit dialog once; No closes it, Yes quits.
	/// </summary>
	[Fact]
	public void BackKeyOpensTheExitDialogWhoseYesQuits()
	{
		TestHost.StartLoggedIn();
		TestHost.Run("key Escape");
		TestHost.Wait(1);
		Assert.False(Shown("DialogDailyReward"));

		TestHost.Run("key Escape");
		Assert.True(Shown("DialogExit"));
		TestHost.Click("DialogExit", "BtnNoClicked");
		TestHost.Wait(1);
		Assert.False(Shown("DialogExit"));

		TestHost.Run("key Escape");
		Assert.True(Shown("DialogExit"));
		TestHost.Click("DialogExit", "BtnYesClicked");
		Assert.True(Engine.QuitRequested);
	}
}
