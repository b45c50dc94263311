/*
 * Plays online games through TestHost with the server replaced. Taps and buttons must send "ga."
 * extension requests, while the board, turn, dialogs and rejoin store change only when a reply is
 * handed in by its command name. Tap forwards board coordinates as strings to OnCellClicked on the
 * Game object. StartRatioGame swaps the login's "con" field for RatioLogin, so the ratio room gets
 * per-type ratios. The tests finish by checking the end dialog, the stored rejoin data, the
 * requests sent or that Engine.Errors stayed empty.
 */
using System.Linq;
using Sfs2X.Requests;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The online game as the host reaches it: the lobby's "ig" loads the Game scene, the taps go to the
/// server as "ga." requests and the board changes only with the server's replies, handed in here.
/// </summary>
public class GameSFSControllerTests
{
	static void Tap(int x, int y)
	{
		TestHost.Click("Game", "OnCellClicked", x.ToString(), y.ToString());
	}

	/// <summary>Login "br" gives the Horse ratio 3, the others 1.</summary>
	const string RatioLogin = "\"br\": \"1,1,3,1,1,1,1\", \"con\": 5000";

	/// <summary>As TestHost.StartOnlineGame, in the ratio room SR1 (base 10); cells (0,0) and (2,7) hold a Horse of each side.</summary>
	static void StartRatioGame()
	{
		// RatioLogin keeps "con": 5000, so the coin balance matches the other tests while "br" is
		// added.
		TestHost.StartOnlineGame(TestHost.LoginJson.Replace("\"con\": 5000", RatioLogin), "BtnRatioRoom1Clicked", "SR1");
	}

	[Fact]
	public void InARatioRoomBothFirstFlipsFixTheBetRatio()
	{
		StartRatioGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 0, \"y\": 0}");
		// One first flip alone fixes no ratio, so "ga.sb" is not sent yet.
		Assert.Null(TestHost.LastSent("ga.sb"));
		TestHost.Reply("fc", "{\"pi\": 1, \"x\": 2, \"y\": 7}");
		Assert.True(TestHost.Find("DialogBetRatio").activeInHierarchy);
		Assert.True(TestHost.Find("EffectChessSameType").activeInHierarchy);
		// Each side's first flip is a Horse, whose ratio in "br" is 3, so the bet ratio is 3 × 3 =
		// 9.
		Assert.Equal(9, TestHost.LastSent("ga.sb").Params.GetInt("br"));

		TestHost.OpponentResigns();
		// The loser gives base 10 × ratio 9 = 90, and the winner shows a tenth less: 90 − 9 = 81.
		Assert.Equal("+81", TestHost.Label("DialogEndedOnline/lblP1Result"));
		Assert.Equal("-90", TestHost.Label("DialogEndedOnline/lblP2Result"));
	}

	[Fact]
	public void MyTurnsRunningOutPassThemAndEndTheGameByTime()
	{
		GameController gc = TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		TestHost.Click("Game", "BtnPassClicked");
		// After my flip it is the opponent's turn, so passing shows no prompt; after their flip it
		// does.
		Assert.False(gc.messageBoard.IsShowingPassDialog);
		TestHost.Reply("fc", "{\"pi\": 1, \"x\": 2, \"y\": 0}");
		TestHost.Click("Game", "BtnPassClicked");
		Assert.True(gc.messageBoard.IsShowingPassDialog);

		for (int i = 1; i <= GameSFSController.AUTO_PASS_LIMIT; i++)
		{
			// Two seconds before the turn ends, the countdown sound is still playing and no pass
			// has been sent.
			TestHost.Wait(GameSFSController.TURN_SECONDS - 2);
			Assert.True(gc.gameSFSController.asCountDown.isPlaying);
			TestHost.Wait(2);
			// Each timed-out turn sends "ga.pa" with "ap" true; the two "pa" replies then hand the
			// turn back to me for the next round.
			Assert.True(TestHost.LastSent("ga.pa").Params.GetBool("ap"));
			Assert.Equal(i, TestHost.SentCount("ga.pa"));
			TestHost.Reply("pa", "{\"pi\": 0}");
			TestHost.Reply("pa", "{\"pi\": 1}");
		}
		Assert.False(gc.messageBoard.IsShowingPassDialog);
		// After AUTO_PASS_LIMIT automatic passes the prompt is closed and a single "ga.ht" goes
		// out.
		Assert.Equal(1, TestHost.SentCount("ga.ht"));

		TestHost.Reply("ht", "{\"pi\": 0}");
		TestHost.Wait(1);
		// The "ht" reply ends the game by time once a second has passed.
		Assert.Equal("times_up", TestHost.Label("DialogEndedOnline/lblMessage"));
	}

	[Fact]
	public void AfterARestartTheRejoinedGameSettlesWithTheRoomsBaseAndRatio()
	{
		StartRatioGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 0, \"y\": 0}");
		TestHost.Reply("fc", "{\"pi\": 1, \"x\": 2, \"y\": 7}");

		// After the restart the client logs in again, finds and joins the room whose name begins
		// with SR1, and receives "gd". Its actions "f00" and "f27" match the earlier flips at
		// (0,0) and (2,7).
		TestHost.Restart();
		TestHost.Event("LOGIN", TestHost.LoginJson.Replace("\"con\": 5000", RatioLogin));
		TestHost.Event("ROOM_FIND_RESULT", "{\"rooms\": [{\"id\": 12, \"name\": \"SR1_ab\"}]}");
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"SR1_ab\"}}");
		TestHost.Reply("gd", "{" + TestHost.Players + ", \"acs\": [\"f00\", \"f27\"]}");

		TestHost.OpponentResigns();
		// The same +81 and −90 as without a restart show that the base and the ratio 9 carry over
		// into the rejoined game.
		Assert.Equal("+81", TestHost.Label("DialogEndedOnline/lblP1Result"));
		Assert.Equal("-90", TestHost.Label("DialogEndedOnline/lblP2Result"));
	}

	[Fact]
	public void AnOnlineGameRunsOnTheServersRepliesToItsEnd()
	{
		GameController gc = TestHost.StartOnlineGame();
		Assert.Equal("Alice", TestHost.Label("PlayerInfoController/lblPlayer1Name"));
		Assert.Equal("Ann", TestHost.Label("PlayerInfoController/lblPlayer2Name"));
		// Starting the online game sends "ga.bi" before any tap.
		Assert.NotNull(TestHost.LastSent("ga.bi"));

		Tap(1, 0);
		ExtensionRequest flip = TestHost.LastSent("ga.fc");
		Assert.Equal(1, flip.Params.GetInt("x"));
		Assert.Equal(0, flip.Params.GetInt("y"));
		// The tap only sends "ga.fc"; the piece stays face down until the "fc" reply.
		Assert.False(gc.GetGrid(1, 0).chess.IsFlipped);

		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		Assert.True(gc.GetGrid(1, 0).chess.IsFlipped);
		Assert.Equal(1, gc.CurrentPlayerIndex);
		Tap(0, 0);
		// It is now the opponent's turn, so my tap sends no second flip.
		Assert.Equal(1, TestHost.SentCount("ga.fc"));

		TestHost.Click("Game", "BtnResignClicked");
		TestHost.Click("MessageBoard", "BtnYesClicked");
		Assert.NotNull(TestHost.LastSent("ga.rs"));
		TestHost.Reply("rs", "{\"pi\": 0}");
		TestHost.Wait(1);

		Assert.False(gc.IsPlaying);
		Assert.True(TestHost.Find("DialogEndedOnline").activeInHierarchy);
		Assert.Equal("resigned", TestHost.Label("DialogEndedOnline/lblMessage"));
		Assert.Equal("-10", TestHost.Label("DialogEndedOnline/lblP1Result"));
		Assert.Equal("+9", TestHost.Label("DialogEndedOnline/lblP2Result"));
		// With base 10 the loser gives 10 and the winner gets 9, so my 5,000 coins become 4,990.
		Assert.Equal("4,990", TestHost.Label("DialogEndedOnline/lblCoins"));
		Assert.Equal(new[] { "NR1" }, RejoinDataUtil.GetStringArray("rpl"));
		Assert.Equal(new[] { "18000777_Ann" }, RejoinDataUtil.GetStringArray("onl"));
		// Once the game ends, "lri" no longer holds the room, so the default −1 comes back.
		Assert.Equal(-1, RejoinDataUtil.GetInt("lri", -1));
		// No interstitial after the first online game: the frequency not set remotely is every second one.
		Assert.False(GameUtil.GetInstance().NeedDisplayInterstitial());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheOpponentsMovesComeFromTheServer()
	{
		GameController gc = TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		TestHost.Reply("fc", "{\"pi\": 1, \"x\": 2, \"y\": 0}");
		Tap(0, 0);
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 0, \"y\": 0}");
		Chess oppSoldier = gc.GetGrid(2, 0).chess;

		// The opponent's "ec" moves their Soldier from (2,0) onto my piece at (1,0) and hands the
		// turn to me.
		TestHost.Reply("ec", "{\"pi\": 1, \"fx\": 2, \"fy\": 0, \"tx\": 1, \"ty\": 0}");
		Assert.Same(oppSoldier, gc.GetGrid(1, 0).chess);
		Assert.Null(gc.GetGrid(2, 0).chess);
		Assert.Single(gc.chessEatenList2);
		Assert.Equal(0, gc.CurrentPlayerIndex);

		// My answer: the Horse takes the Soldier, sent as a capture.
		Tap(0, 0);
		Tap(1, 0);
		Assert.Equal(1, TestHost.LastSent("ga.ec").Params.GetInt("tx"));
		// My capture is only sent; the board keeps the opponent's Soldier until the server
		// replies.
		Assert.Same(oppSoldier, gc.GetGrid(1, 0).chess);

		TestHost.Reply("se", "{\"pi\": 1, \"em\": \"e106\"}");
		Assert.Equal("e106", TestHost.Find("PlayerInfoController/emoPlayer2").GetComponent<UISprite>().spriteName);
		TestHost.Click("GameSFSController", "BtnChatClicked");
		TestHost.Click("DialogChat", "EmotionClicked", "3");
		// Emotion index 3 is sent as "e105".
		Assert.Equal("e105", TestHost.LastSent("ga.se").Params.GetUtfString("em"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void DrawRequestsAreAnsweredThroughTheServer()
	{
		GameController gc = TestHost.StartOnlineGame();
		TestHost.Reply("dr", "{\"pi\": 1}");
		Assert.Equal("draw_request", TestHost.Label("MessageBoard/lblMessage"));
		TestHost.Click("MessageBoard", "BtnNoClicked");
		// Declining sends "ga.dy" with "ac" false, and waiting past the prompt's time sends no
		// second answer.
		Assert.False(TestHost.LastSent("ga.dy").Params.GetBool("ac"));
		TestHost.Wait(11);
		Assert.Equal(1, TestHost.SentCount("ga.dy"));

		TestHost.Click("GameSFSController", "SendDrawRequest");
		Assert.NotNull(TestHost.LastSent("ga.dr"));
		TestHost.Reply("dy", "{\"pi\": 1, \"ac\": false}");
		Assert.Equal("draw_rejected", TestHost.Label("MessageBoard/lblMessage"));
		// A rejected request of mine leaves the game running.
		Assert.True(gc.IsPlaying);

		TestHost.Reply("dy", "{\"pi\": 1, \"ac\": true}");
		TestHost.Wait(1);
		Assert.False(gc.IsPlaying);
		Assert.Equal("you_draw", TestHost.Label("DialogEndedOnline/lblMessage"));
	}

	/// <summary>My pass prompt declines a draw request shown before it or arriving while it is open, and
	/// stays until I answer it.</summary>
	[Fact]
	public void ThePassPromptDeclinesDrawRequestsAndWaitsForMyAnswer()
	{
		GameController gc = TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		TestHost.Reply("fc", "{\"pi\": 1, \"x\": 2, \"y\": 0}");
		TestHost.Reply("dr", "{\"pi\": 1}");
		TestHost.Click("Game", "BtnPassClicked");
		// Opening the pass prompt declines the draw request shown before it, yet the prompt stays
		// up after 11 s.
		Assert.Equal(1, TestHost.SentCount("ga.dy"));
		TestHost.Wait(11);
		Assert.True(TestHost.Find("MessageBoard").activeInHierarchy);
		Assert.Equal("ask_jump", TestHost.Label("MessageBoard/lblMessage"));

		TestHost.Reply("dr", "{\"pi\": 1}");
		// A draw request arriving while the prompt is open is declined at once; only "yes" then
		// sends the pass.
		Assert.Equal(2, TestHost.SentCount("ga.dy"));
		Assert.False(TestHost.LastSent("ga.dy").Params.GetBool("ac"));
		TestHost.Click("MessageBoard", "BtnYesClicked");
		Assert.NotNull(TestHost.LastSent("ga.pa"));
		Assert.False(gc.messageBoard.IsShowingPassDialog);
	}

	[Fact]
	public void ARejoinFindsItsSavedDataAndReplaysTheServersActions()
	{
		GameController gc = TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		// The first flip already stores the room id, game code, type, both player ids, board
		// string and turn for a later rejoin.
		Assert.Equal(12, RejoinDataUtil.GetInt("lri"));
		Assert.Equal("NR1", RejoinDataUtil.GetString("lgi"));
		Assert.Equal((int)GameType.QuickPlay, RejoinDataUtil.GetInt("lgt", -1));
		Assert.Equal(new[] { "18000123", "18000777" }, RejoinDataUtil.GetStringArray("lpd"));
		Assert.StartsWith("8_N,1_N", RejoinDataUtil.GetString("lbr", "", true));
		Assert.Contains(",0_Y,", RejoinDataUtil.GetString("lbr", "", true));
		Assert.Equal(1, RejoinDataUtil.GetInt("bt", 0, true));
		Assert.True(GameUtil.GetInstance().GetLastRoomID(true) == 12);

		// As GUILobby.RejoinLastRoomNow after the room is joined again.
		GameUtil.GetInstance().isRejoin = true;
		// These three steps stand in for the lobby's rejoin: the flag is set, the stored start
		// data is dropped and the Game scene is reloaded, which then requests "gd".
		GameUtil.GetInstance().initGameData = null;
		SceneManager.LoadScene(GameUtil.SCENE_GAME);
		TestHost.Wait(0.5f);
		Assert.NotNull(TestHost.LastSent("ga.gd"));
		TestHost.Reply("gd", "{" + TestHost.Players + ", \"acs\": [\"f10\", \"f20\"]}");

		gc = TestHost.Find("Game").GetComponent<GameController>();
		Assert.True(gc.GetGrid(1, 0).chess.IsFlipped);
		Assert.True(gc.GetGrid(2, 0).chess.IsFlipped);
		// Replaying two flips ("f10" and "f20") brings the turn back to player 0, and the rejoin
		// flag is cleared.
		Assert.Equal(0, gc.CurrentPlayerIndex);
		Assert.Same(GameUtil.GetInstance().me, gc.Players[0]);
		Assert.False(GameUtil.GetInstance().isRejoin);
		Tap(0, 0);
		Assert.Equal(0, TestHost.LastSent("ga.fc").Params.GetInt("x"));
	}

	[Fact]
	public void OfflineTheDialogsActThroughGameController()
	{
		GameController gc = TestHost.StartLocalGame();

		TestHost.Click("GameSFSController", "TellServerToPass", "false", "true");
		// Offline, the pass acts on GameController directly and the turn moves on.
		Assert.Equal(1, gc.CurrentPlayerIndex);
		TestHost.Click("GameSFSController", "SendDrawRequest");
		TestHost.Click("MessageBoard", "BtnNoClicked");
		Assert.Equal("draw_rejected", TestHost.Label("MessageBoard/lblMessage"));
		Assert.True(gc.IsPlaying);

		TestHost.Click("GameSFSController", "ResignNow");
		Assert.False(gc.IsPlaying);
		// Nothing in the offline game went to the server as a "ga." request.
		Assert.DoesNotContain(TestHost.Sent.OfType<ExtensionRequest>(), r => r.Command.StartsWith("ga."));
	}
}
