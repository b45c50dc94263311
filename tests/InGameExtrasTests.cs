/*
 * Drives the in-game extras through the test host. Each online test first runs StartOnlineGame,
 * which goes through login, buddy list, the room coin check, the room join, game info and game
 * start in that order, and every later assertion depends on that state. Each test then clicks UI
 * handlers and hands in server replies. It asserts on labels, on the extension requests the client
 * queued, on stored preferences and on the engine's error list. The replay tests share
 * ReplayAGameJustPlayed. The game-report tests run inside a LocalApi that answers one PHP path, so
 * the forms posted to it can be read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// What a player does around the board besides moving: chat, throw items, add the opponent as a
/// friend, report the opponent, see badges, save and reload a replay, and rate a finished game.
/// Online through the game server's replies handed in here; the game report to a local web API.
/// </summary>
public class InGameExtrasTests
{
	/// <summary>One egg and no bomb in stock, 5,000 coins; the room asks 100 coins and shows no ads.</summary>
	const string Login = "{\"user\": {\"id\": 1, \"name\": \"18000123\"}, \"data\": {\"pnn\": \"Alice\", \"ps\": \"F\", "
		+ "\"ppi\": \"avatar_red\", \"con\": 5000, \"egg\": 1, \"bom\": 0, \"shi\": 0, \"tom\": 0, "
		+ "\"zl\": [\"1#NR1#Leisure#Leisure#100#100#N#F\"]}}";

	/// <summary>
	/// Logged in, buddy list received, matched in the leisure room; <paramref name="before"/> runs on the
	/// fresh data, <paramref name="gameKeys"/> (", key: value") are added to the game's start.
	/// </summary>
	static void StartOnlineGame(string login = Login, string buddies = "[]", Action before = null, string gameKeys = "")
	{
		TestHost.Start();
		// before runs after Start and ahead of LOGIN, so preferences it writes, such as the report
		// quota set by NoReportsLeftSince, are already stored when the login and later clicks read
		// them.
		before?.Invoke();
		TestHost.Event("LOGIN", login);
		TestHost.Event("BUDDY_LIST_INIT", "{\"buddyList\": " + buddies + "}");
		TestHost.Click("GUIMainMenu", "BtnLeisureRoom1Clicked");
		// The gr reply echoes the coins the login left in GameUtil, so the room's 100-coin ask
		// meets whatever the login carried: 5,000 by default, 300 in the guarded-purchase test.
		TestHost.Reply("gr", "{\"con\": " + GameUtil.GetInstance().me.coins + "}");
		// The room name NR1_ab is what the game report later posts as ri and what the rejoin
		// searches look for.
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"NR1_ab\"}}");
		// gameKeys is spliced inside the braces right after TestHost.Players, so it must begin
		// with a comma, for example ", \"rp18000123\": 123".
		TestHost.Reply("ig", "{" + TestHost.Players + gameKeys + "}");
		// The empty sg reply starts play; board clicks and in-game replies in the tests come only
		// after it.
		TestHost.Reply("sg", "{}");
	}

	static bool Shown(string name)
	{
		// activeInHierarchy is false whenever any parent is inactive, so a child of a hidden
		// dialog also counts as not shown.
		return TestHost.Find(name).activeInHierarchy;
	}

	static List<string> ChatLog()
	{
		// This is the chat dialog's live list of lines; index 0 holds the oldest entry, which is
		// why the player's own message is read first.
		return TestHost.Find("DialogChatInput/textList").GetComponent<UITextList>().lines;
	}

	/// <summary>
	/// A pick on the sentence tab sends ga.sds with the sentence key and puts it in the player's
	/// own bubble, lblChatMsg1. Typed text is filtered before it goes out as ga.sst, with the
	/// filtered word masked by one x per letter.
	/// </summary>
	[Fact]
	public void ChatSendsSentencesAndTextAndABlockMutesTheOpponent()
	{
		StartOnlineGame();
		TestHost.Click("GameSFSController", "BtnChatClicked");
		TestHost.Click("DialogChat", "BtnTabSentencesClicked");
		TestHost.Click("DialogChat", "SentenceClicked", "2");
		Assert.Equal("sentence_2", TestHost.LastSent("ga.sds").Params.GetUtfString("st"));
		Assert.Equal("sentence_2", TestHost.Label("PlayerInfoController/lblChatMsg1"));

		TestHost.Click("GameSFSController", "BtnChatClicked");
		TestHost.Click("DialogChat", "BtnTabChatClicked");
		TestHost.Type("DialogChatInput", "hello fuck you");
		Assert.Equal("hello xxxx you", TestHost.LastSent("ga.sst").Params.GetUtfString("st"));
		// The opponent's text (pi 1) goes to the second bubble and is appended after the player's
		// line; each log line ends with the colour close tag [-].
		TestHost.Reply("sst", "{\"pi\": 1, \"st\": \"hi Alice\"}");
		Assert.Equal("hi Alice", TestHost.Label("PlayerInfoController/lblChatMsg2"));
		Assert.EndsWith("Alice: hello xxxx you[-]", ChatLog()[0]);
		Assert.EndsWith("Ann: hi Alice[-]", ChatLog()[1]);

		// Blocking switches the block label to its cancel text, which shows that the block has
		// taken effect.
		TestHost.Click("PlayerInfoController", "BtnBlockClicked");
		Assert.Equal("block_chat_cancel", TestHost.Label("PlayerInfoController/lblBlockMessage"));
		TestHost.Wait(5);
		// After the block, neither the opponent's sentence nor their text shows the second bubble
		// or adds a line, so the log stays at the two lines from before.
		TestHost.Reply("sds", "{\"pi\": 1, \"st\": \"sentence_3\"}");
		TestHost.Reply("sst", "{\"pi\": 1, \"st\": \"hello?\"}");
		Assert.False(Shown("PlayerInfoController/chatMsg2"));
		Assert.Equal(2, ChatLog().Count);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Offline nothing is sent: the bubble goes to the side of the player to move; empty text is dropped, long text cut.</summary>
	[Fact]
	public void ChatOfflineStaysOnTheDeviceAndDropsEmptyText()
	{
		TestHost.StartLocalGame();
		TestHost.Click("GameSFSController", "BtnChatClicked");
		TestHost.Click("DialogChat", "EmotionClicked", "0");
		Assert.Equal("e415", TestHost.Find("PlayerInfoController/emoPlayer1").GetComponent<UISprite>().spriteName);
		// In a local game the bubble follows whose turn it is. The first emotion lands on player
		// 1, and after this cell click passes the turn, the next lands on player 2.
		TestHost.Click("Game", "OnCellClicked", "0", "0");
		TestHost.Click("GameSFSController", "BtnChatClicked");
		TestHost.Click("DialogChat", "EmotionClicked", "1");
		Assert.Equal("e106", TestHost.Find("PlayerInfoController/emoPlayer2").GetComponent<UISprite>().spriteName);

		TestHost.Click("GameSFSController", "BtnChatClicked");
		TestHost.Click("DialogChat", "BtnTabChatClicked");
		// Empty input adds no line, and 60 characters are cut to the first 50; no ga. extension
		// request is sent anywhere in the local game.
		TestHost.Type("DialogChatInput", "");
		Assert.Empty(ChatLog());
		TestHost.Type("DialogChatInput", new string('a', 60));
		Assert.Contains(": " + new string('a', 50) + "[-]", ChatLog().Single());
		Assert.DoesNotContain(TestHost.Sent.OfType<ExtensionRequest>(), r => r.Command.StartsWith("ga."));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The player has one egg, so the egg throw sends ga.thi with item 0 and the egg label drops to
	/// buy. With no bomb in stock, the bomb click first charges 250 coins (5,000 to 4,750) and
	/// saves them under cns. After a second it sends ga.bti for item 1, while ga.thi stays at a
	/// single request.
	/// </summary>
	[Fact]
	public void ThrowingUsesTheStockThenBuysOneWhenNoneIsLeft()
	{
		StartOnlineGame();
		TestHost.Click("ThrowItemController", "BtnThrowEggToRightPlayer");
		Assert.Equal(0, TestHost.LastSent("ga.thi").Params.GetInt("it"));
		Assert.Equal("buy", TestHost.Label("PlayerInfoController/lblPlayer1EggCount"));

		TestHost.Click("ThrowItemController", "BtnThrowBombToRightPlayer");
		Assert.Equal("4,750", TestHost.Label("PlayerInfoController/lblPlayer1Coins"));
		Assert.Equal(4750, PrefsUtil.GetLong("cns"));
		TestHost.Wait(1);
		Assert.Equal(1, TestHost.LastSent("ga.bti").Params.GetInt("it"));
		Assert.Equal(1, TestHost.SentCount("ga.thi"));
		// The ic value in the bti reply sets the bomb count to 1. The next bomb click therefore
		// throws from stock as ga.thi item 1, and the label goes back to buy.
		TestHost.Reply("bti", "{\"it\": 1, \"ic\": 1}");
		Assert.Equal("1", TestHost.Label("PlayerInfoController/lblPlayer1BombCount"));

		TestHost.Click("ThrowItemController", "BtnThrowBombToRightPlayer");
		Assert.Equal(1, TestHost.LastSent("ga.thi").Params.GetInt("it"));
		Assert.Equal("buy", TestHost.Label("PlayerInfoController/lblPlayer1BombCount"));
		// A thi reply from the opponent (pi 1) with item 3 puts a tomato prefab clone into the
		// scene.
		TestHost.Reply("thi", "{\"pi\": 1, \"it\": 3, \"tr\": true}");
		Assert.NotNull(TestHost.Find("tomatoPrefab(Clone)"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>A purchase that would leave less than the room asks is refused; a second tap waits for the first purchase.</summary>
	[Fact]
	public void ThrowItemPurchasesAreGuarded()
	{
		// 300 coins in a room that asks 100: a bomb would leave 50 and is refused by a native
		// message with cns untouched. An egg costs 150 and leaves exactly 150, so it goes through.
		StartOnlineGame(Login.Replace("\"con\": 5000", "\"con\": 300").Replace("\"egg\": 1", "\"egg\": 0"));
		TestHost.Click("ThrowItemController", "BtnThrowBombToRightPlayer");
		Assert.StartsWith("message 'coins_not_enough'", NativeDialogs.Instance.Pending);
		TestHost.Answer("ok");
		Assert.Equal(300, PrefsUtil.GetLong("cns"));

		// Two quick egg taps give only one ga.bti and one 150-coin charge. No ga.thi follows,
		// because no bti reply is handed in.
		TestHost.Click("ThrowItemController", "BtnThrowEggToRightPlayer");
		TestHost.Click("ThrowItemController", "BtnThrowEggToRightPlayer");
		TestHost.Wait(2);
		Assert.Equal(1, TestHost.SentCount("ga.bti"));
		Assert.Equal(150, PrefsUtil.GetLong("cns"));
		Assert.Equal(0, TestHost.SentCount("ga.thi"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The add-friend button shows because the opponent is not in the empty buddy list. The fd.sfi
	/// request carries the opponent's numeric id, parsed from the user name, and their nickname.
	/// </summary>
	[Fact]
	public void TheOpponentCanBeAskedToBeAFriendDuringTheGame()
	{
		StartOnlineGame();
		Assert.True(Shown("PlayerInfoController/btnAddFriend"));
		TestHost.Click("PlayerInfoController", "BtnAddFriendClicked");
		ExtensionRequest request = TestHost.LastSent("fd.sfi");
		Assert.Equal(18000777L, request.Params.GetLong("fi"));
		Assert.Equal("Ann", request.Params.GetUtfString("fn"));

		// Result code 1 selects the fd_request_1 text. The button stays hidden for the rest of the
		// game, and the result dialog closes within a second.
		TestHost.Reply("sfi", "{\"rc\": 1}");
		Assert.Equal("fd_request_1", TestHost.Label("DialogReport/lblResultMessage"));
		Assert.False(Shown("PlayerInfoController/btnAddFriend"));
		TestHost.Wait(1);
		Assert.False(Shown("DialogReport"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>An opponent already in the buddy list gets no button; with 10 friends nothing is sent.</summary>
	[Fact]
	public void AddFriendIsOfferedOnlyWhenItCanWork()
	{
		// The buddy's name matches the opponent's user name 18000777, so no button is offered.
		StartOnlineGame(buddies: "[{\"id\": 3, \"name\": \"18000777\", \"nickName\": \"Ann\"}]");
		Assert.False(Shown("PlayerInfoController/btnAddFriend"));

		// A fresh start, then a friendCount of 10 makes the click show the limit message, and no
		// fd.sfi is queued.
		StartOnlineGame();
		FriendUtil.GetInstance().friendCount = 10;
		TestHost.Click("PlayerInfoController", "BtnAddFriendClicked");
		Assert.Equal("fd_fd_count_max", TestHost.Label("DialogReport/lblResultMessage"));
		Assert.Null(TestHost.LastSent("fd.sfi"));
	}

	[Fact]
	public void TheOpponentIsReportedDuringOrAfterTheGame()
	{
		// From the opponent's info panel, ticking cheat sends ga.ro with ch true. An ok false
		// reply shows report_fail and leaves the report label as it was.
		StartOnlineGame();
		TestHost.Click("PlayerInfoController", "Player2InfoClicked");
		TestHost.Click("PlayerInfoController", "BtnReportClicked");
		TestHost.Click("DialogReport", "ChkCheatClicked");
		TestHost.Click("DialogReport", "BtnConfirmReportClicked");
		Assert.True(TestHost.LastSent("ga.ro").Params.GetBool("ch"));
		TestHost.Reply("ro", "{\"ok\": false}");
		Assert.Equal("report_fail", TestHost.Label("DialogReport/lblResultMessage"));
		Assert.Equal("report", TestHost.Label("PlayerInfoController/lblReportOpponent"));

		// After the opponent resigns (rs, pi 1), the end dialog's report sends the chosen problem
		// as sp. Success fades that button to alpha 0.5 and uses one of 10 reports, leaving 9
		// under ReportPlayerCountLeft.
		TestHost.Reply("rs", "{\"pi\": 1}");
		TestHost.Wait(1);
		TestHost.Click("DialogEndedOnline", "BtnReportPlayerClicked");
		TestHost.Click("DialogReportPlayer", "BtnProblem1Clicked");
		TestHost.Click("DialogReportPlayer", "BtnReportClicked");
		Assert.True(TestHost.LastSent("ga.ro").Params.GetBool("sp"));
		TestHost.Reply("ro", "{\"ok\": true}");
		Assert.Equal("preport_msg_1", TestHost.Label("DialogReportSubmissionResult/lblMessage"));
		Assert.Equal(0.5f, TestHost.Find("DialogEndedOnline/btnReportPlayer").GetComponent<UISprite>().alpha);
		Assert.Equal(9, PrefsUtil.GetInt(PrefsUtil.ReportPlayerCountLeft, 10));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// Returns a before action that empties the quota and dates the last report the given number of
	/// days back, written as MM/dd/yyyy in the invariant culture so the stored text does not depend
	/// on the machine's locale.
	/// </summary>
	static Action NoReportsLeftSince(int days)
	{
		return () =>
		{
			PrefsUtil.SaveValue(PrefsUtil.ReportPlayerCountLeft, 0);
			PrefsUtil.SaveValue(PrefsUtil.LastReportPlayerDate, DateTime.Now.AddDays(-days).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
		};
	}

	/// <summary>
	/// Nothing ticked sends nothing; with no reports left the dialog says so; once the 7-day window
	/// has passed the 10 reports are there again.
	/// </summary>
	[Fact]
	public void ReportsFollowTheChoiceAndTheWeeklyQuota()
	{
		// Two days after the last report the quota is still 0, so a message replaces the dialog.
		// After eight days, past the 7-day window, the dialog opens, and confirming with nothing
		// ticked queues no ga.ro.
		StartOnlineGame(before: NoReportsLeftSince(2));
		TestHost.Click("PlayerInfoController", "BtnReportClicked");
		Assert.Equal("report_no_chance", TestHost.Label("DialogMessage2/lblMessage"));
		Assert.False(Shown("DialogReport"));

		StartOnlineGame(before: NoReportsLeftSince(8));
		TestHost.Click("PlayerInfoController", "BtnReportClicked");
		Assert.True(Shown("DialogReport"));
		TestHost.Click("DialogReport", "BtnConfirmReportClicked");
		Assert.Null(TestHost.LastSent("ga.ro"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// pi picks the side: 1 sets the opponent's image imgP2 and 0 sets the player's imgP1. With
	/// badges [2, 7] the image shows badge_2, the first in the list.
	/// </summary>
	[Fact]
	public void BadgesFromTheServerShowBesideThePlayerWhoEarnedThem()
	{
		StartOnlineGame();
		TestHost.Reply("ga", "{\"pi\": 1, \"am\": [2, 7]}");
		Assert.True(Shown("PlayerInfoController/imgP2Achievement"));
		Assert.Equal("badge_2", TestHost.Find("PlayerInfoController/imgP2Achievement").GetComponent<UISprite>().spriteName);
		TestHost.Reply("ga", "{\"pi\": 0, \"am\": [3]}");
		Assert.Equal("badge_3", TestHost.Find("PlayerInfoController/imgP1Achievement").GetComponent<UISprite>().spriteName);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>An online game of one flip that Ann resigns, then its replay from the end dialog.</summary>
	static void ReplayAGameJustPlayed()
	{
		StartOnlineGame();
		// The click on cell (1, 0) and the fc echo with pi 0 make one flip by the player. rs with
		// pi 1 is the opponent resigning, and a second later the end dialog offers the replay.
		TestHost.Click("Game", "OnCellClicked", "1", "0");
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		TestHost.Reply("rs", "{\"pi\": 1}");
		TestHost.Wait(1);
		TestHost.Click("DialogEndedOnline", "BtnReplayClicked");
	}

	[Fact]
	public void AReplayIsSavedToANamedSlotAndReloadedLater()
	{
		// Saving, then picking slot 2, asks twice: first for a name, then for confirmation. The
		// slot then holds the same list as HistoryNow, and its name is stored under History2Name.
		ReplayAGameJustPlayed();
		TestHost.Click("HistoryController", "OnSaveClicked");
		TestHost.Click("HistoryController", "OnLoadRecord2Clicked");
		TestHost.Answer("ok", "Best game");
		TestHost.Answer("ok");
		Assert.Equal("Best game", HistoryPrefsUtil.GetString("History2Name"));
		Assert.Equal(HistoryPrefsUtil.GetStringList("HistoryNow"), HistoryPrefsUtil.GetStringList("History2"));

		// Later, the saved records opened from Settings' Record button.
		TestHost.Click("Game", "BtnBackClicked");
		TestHost.Click("GUIMainMenu", "BtnSettingsClicked");
		TestHost.Click("GUISettings", "BtnRecordClicked");
		TestHost.Click("DialogGameRecord", "BtnOpenRecordsClicked");
		// After the half-second wait the replay board sits at x -20, and slot 2 is listed by its
		// saved name.
		TestHost.Wait(0.5f);
		Assert.Equal(-20f, TestHost.Find("HistoryController/replayBoard").transform.localPosition.x);
		Assert.Equal("Best game", TestHost.Label("HistoryController/lblRecord2"));
		// The move arrow alternates between the sides from mine, as I was red (the record's flag).
		Vector3 mySide = new Vector3(-1, 0, 0), otherSide = new Vector3(1, 0, 0);
		// With the two arrow anchors placed at known points, the side the arrow marks can be read
		// from its position alone.
		TestHost.Find("PlayerInfoController/imgActionPosPlayer1").transform.position = mySide;
		TestHost.Find("PlayerInfoController/imgActionPosPlayer2").transform.position = otherSide;
		Transform arrow = TestHost.Find("PlayerInfoController/imgAction").transform;
		TestHost.Click("HistoryController", "OnLoadRecord2Clicked");
		// The saved record has 3 steps. The arrow starts on the player's side, and one next step
		// flips cell (1, 0) and moves the arrow to the other side.
		Assert.Equal("3", TestHost.Label("HistoryController/lblStepTotal"));
		Assert.Equal(mySide, arrow.position);
		TestHost.Click("HistoryController", "OnReplayNextClicked");
		Assert.True(TestHost.Find("Game").GetComponent<GameController>().GetGrid(1, 0).chess.IsFlipped);
		Assert.Equal(otherSide, arrow.position);
		// An empty slot leaves the replay on the board to go on with.
		TestHost.Click("HistoryController", "OnLoadRecord3Clicked");
		TestHost.Click("HistoryController", "OnReplayLastClicked");
		// Jumping to the last step shows the resign end, the one the helper's rs reply produced.
		Assert.Equal("replay_end_black_resign", TestHost.Label("HistoryController/lblEnd"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Saving over a full slot first asks, naming the record it holds; slot 1 keeps its name in the record.</summary>
	[Fact]
	public void SavingOverAFullSlotAsksByTheSavedName()
	{
		// Slot 1 is filled under the name First. Picking slot 1 again asks before overwriting,
		// with the question's text ending in the saved name.
		ReplayAGameJustPlayed();
		TestHost.Click("HistoryController", "OnLoadRecord1Clicked");
		TestHost.Answer("ok", "First");
		TestHost.Answer("ok");
		Assert.Equal("First", TestHost.Label("HistoryController/lblRecord1"));
		TestHost.Click("HistoryController", "OnLoadRecord1Clicked");
		// Cancel keeps the record, whose first entry still holds the name as its fourth
		// |-separated field.
		Assert.StartsWith("message 'replay_save_native_dialog_titleFirst'", NativeDialogs.Instance.Pending);
		TestHost.Answer("cancel");
		Assert.Equal("First", HistoryPrefsUtil.GetStringList("History1")[0].Split('|')[3]);
	}

	[Fact]
	public void AGameEndedBeforeAnyMoveStillOpensItsReplay()
	{
		// The opponent's pe (pi 1) ends the game before any move. The replay still opens, and a
		// next step leaves it shown.
		StartOnlineGame();
		TestHost.Reply("pe", "{\"pi\": 1}");
		TestHost.Wait(1);
		TestHost.Click("DialogEndedOnline", "BtnReplayClicked");
		TestHost.Click("HistoryController", "OnReplayNextClicked");
		Assert.True(Shown("HistoryController/replay"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>A win from 123 rank points (2 stars of rank 3) to 124 (3 stars): the result, then the rank change.</summary>
	[Fact]
	public void AWinThatAddsARankStarShowsTheResultThenTheRankChange()
	{
		// rp plus the player's user name gives the rank points at the start, 123 here. The win
		// shows +1 in the end dialog, and two seconds after the rank dialog opens it reads 24/80
		// for the new total of 124.
		StartOnlineGame(gameKeys: ", \"rp18000123\": 123");
		TestHost.Reply("rs", "{\"pi\": 1}");
		TestHost.Wait(1);
		Assert.Equal("resigned_opp", TestHost.Label("DialogEndedOnline/lblMessage"));
		Assert.Equal("+1", TestHost.Label("DialogEndedOnline/lblRankPointChange"));
		Assert.True(Shown("DialogRankChange"));
		TestHost.Wait(2);
		Assert.Equal("24/80", TestHost.Label("DialogRankChange/lblRankPoints"));
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Losing by leaving the game sends a game report on its own, after 2 s.</summary>
	[Fact]
	public void LosingByLeavingSendsAGameReport()
	{
		// The local API answers the report path with 1. Leaving (pe with pi 0, the player) shows
		// exited and posts nothing at once.
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/save_report_game.php", "1" } }))
		{
			StartOnlineGame();
			TestHost.Reply("pe", "{\"pi\": 0}");
			Assert.Equal("exited", TestHost.Label("DialogEndedOnline/lblMessage"));
			Assert.Empty(api.Forms("/dark_chess/save_report_game.php"));
			// Within the 3-second wait, which covers the 2-second delay, exactly one form arrives,
			// and its p3 is 1.
			TestHost.Wait(3);
			Assert.Equal("1", api.Forms("/dark_chess/save_report_game.php").Single()["p3"]);
		}
	}

	[Fact]
	public void AFinishedGameIsRatedThroughTheWebApi()
	{
		// A rated report needs a score, so the first submit posts nothing. Score 4 and problem 2
		// then give ps=4 and p2=1, along with the room name and both user ids; p3 stays 0 here,
		// unlike the report sent on leaving.
		using (LocalApi api = new LocalApi(new Dictionary<string, string> { { "/dark_chess/save_report_game.php", "1" } }))
		{
			StartOnlineGame();
			TestHost.Reply("rs", "{\"pi\": 0}");
			TestHost.Wait(1);
			TestHost.Click("DialogEndedOnline", "BtnReportGameClicked");
			TestHost.Click("DialogReportGame", "BtnReportClicked");	// No score yet: nothing is sent.
			TestHost.Click("DialogReportGame", "BtnScore4Clicked");
			TestHost.Click("DialogReportGame", "BtnProblem2Clicked");
			TestHost.Click("DialogReportGame", "BtnReportClicked");

			string post = api.Asked.Single(a => a.StartsWith("/dark_chess/save_report_game.php "));
			Assert.StartsWith("/dark_chess/save_report_game.php ri=NR1_ab&pi=18000123&oi=18000777&cs=0&ps=4&p1=0&p2=1&p3=0&rp=K2", post);
			Assert.Equal("greport_msg_1", TestHost.Label("DialogReportSubmissionResult/lblMessage"));
			Assert.Equal(0.5f, TestHost.Find("DialogEndedOnline/btnReportGame").GetComponent<UISprite>().alpha);
			// OK on the result dialog also closes the report dialog behind it.
			TestHost.Click("DialogReportSubmissionResult", "BtnOKClicked");
			Assert.False(Shown("DialogReportGame"));
			Assert.Empty(Engine.Errors);
		}
	}
}
