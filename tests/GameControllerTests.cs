using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Single play through GameController as the host reaches it: a whole game against the AI with its
/// history and replay, then the turn and capture rules that GameController adds to Chess.
/// </summary>
public class GameControllerTests
{
	static void Tap(int x, int y)
	{
		TestHost.Click("Game", "OnCellClicked", x.ToString(), y.ToString());
	}

	static IEnumerable<Grid> Cells(GameController gc)
	{
		return gc.Grids.Cast<Grid>();
	}

	/// <summary>The human's turn, chosen by the test: a capture, else a flip, else a random step.</summary>
	static void PlayHumanTurn(GameController gc, System.Random random)
	{
		Player me = gc.Players[0];
		List<Grid> mine = Cells(gc).Where(g => g.chess != null && g.chess.IsFlipped && g.chess.Owner == me).ToList();
		foreach (Grid from in mine)
		{
			Grid to = Cells(gc).FirstOrDefault(g => g.chess != null && g.chess.IsFlipped && g.chess.Owner != me && from.chess.CanEat(g.chess, gc.Grids));
			if (to != null)
			{
				Tap(from.x, from.y);
				Tap(to.x, to.y);
				return;
			}
		}
		List<Grid> hidden = Cells(gc).Where(g => g.chess != null && !g.chess.IsFlipped).ToList();
		if (hidden.Count > 0)
		{
			Grid g = hidden[random.Next(hidden.Count)];
			Tap(g.x, g.y);
			return;
		}
		// A random step; one refused by the repetition limit is followed by another.
		for (int i = 0; i < 50 && gc.IsPlaying && gc.CurrentPlayerIndex == 0; i++)
		{
			Grid from = mine[random.Next(mine.Count)];
			Grid to = Cells(gc).Where(g => from.chess.CanMoveTo(g)).OrderBy(g => random.Next()).FirstOrDefault();
			if (to != null)
			{
				Tap(from.x, from.y);
				Tap(to.x, to.y);
			}
		}
	}

	[Fact]
	public void AGameAgainstTheAIEndsSavesItsHistoryAndReplays()
	{
		GameController gc = TestHost.StartLocalGame("BtnVSCompClicked");
		Assert.Equal(32, Cells(gc).Count(g => g.chess != null && !g.chess.IsFlipped));
		Assert.True(gc.Players[1].isAI);

		System.Random random = new System.Random(7);
		for (int turn = 0; turn < 400 && gc.IsPlaying; turn++)
		{
			Assert.Equal(0, gc.CurrentPlayerIndex);
			PlayHumanTurn(gc, random);
			if (gc.IsPlaying)
			{
				Assert.Equal(1, gc.CurrentPlayerIndex);
				TestHost.Wait(GameController.AI_DELAY);
			}
		}
		Assert.False(gc.IsPlaying);
		if (TestHost.Label("DialogMessage/lblMessage") == "rule_3_2_msg")
		{
			TestHost.Click("DialogMessage", "BtnYesClicked");	// The forced draw after too many quiet turns.
			TestHost.Wait(1);
		}
		Assert.Empty(Engine.Errors);

		List<string> history = HistoryPrefsUtil.GetStringList("HistoryNow", false);
		string code = history.Last();
		string result = TestHost.Label("DialogMessage/lblMessage");
		Assert.StartsWith("replay_end_", result);
		if (code == "0")
		{
			Assert.Equal("replay_end_draw", result);
		}
		else
		{
			Assert.Contains(code, new[] { "1", "2" });
			Assert.Equal(code == "1" ? "replay_end_red_win" : "replay_end_black_win", result);
		}

		TestHost.Click("Game", "BtnReplayClicked");
		TestHost.Click("HistoryController", "OnReplayNextClicked");
		Assert.Equal("2", TestHost.Label("HistoryController/lblStep"));
		Assert.Equal(31, Cells(TestHost.Find("Game").GetComponent<GameController>()).Count(g => g.chess != null && !g.chess.IsFlipped));
		TestHost.Click("HistoryController", "OnReplayLastClicked");
		Assert.True(TestHost.Find("HistoryController/replayEnd").activeSelf);
		Assert.Equal(result, TestHost.Label("HistoryController/lblEnd"));

		TestHost.Click("Game", "BtnBackClicked");
		Assert.False(GameUtil.GetInstance().isReplay);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Places pieces by OriginalIndex (face down) on the named cells; every other cell is empty.</summary>
	static Chess[] Arrange(GameController gc, params (int index, int x, int y)[] pieces)
	{
		Chess[] all = gc.Players[0].chesses.Concat(gc.Players[1].chesses).ToArray();
		Chess[] cells = new Chess[32];
		foreach ((int index, int x, int y) in pieces)
		{
			cells[x * GameController.COLUMNS + y] = all.First(c => c.OriginalIndex == index);
		}
		gc.FillGrids(cells);
		return pieces.Select(p => cells[p.x * GameController.COLUMNS + p.y]).ToArray();
	}

	[Fact]
	public void TheFirstFlipGivesTheFlipperThatPiecesColour()
	{
		GameController gc = TestHost.StartLocalGame("BtnVSPlayerClicked");
		Chess theirs = Arrange(gc, (16, 0, 0), (0, 0, 1))[0];
		Player first = gc.Players[0];

		Tap(0, 0);

		Assert.True(theirs.IsFlipped);
		Assert.False(first.isRed);
		Assert.True(gc.Players[1].isRed);
		Assert.Same(first, theirs.Owner);
		Assert.Contains(theirs, first.chesses);
		Assert.Equal(1, gc.CurrentPlayerIndex);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void RefusedTapsChangeNothingAndCapturesFollowTheRules()
	{
		GameController gc = TestHost.StartLocalGame("BtnVSPlayerClicked");
		// Players[0]: soldier, general, horse, elephant, a face-down soldier; Players[1]: soldier, cannon.
		Chess[] p = Arrange(gc, (0, 0, 0), (13, 1, 2), (7, 3, 2), (11, 3, 5), (1, 2, 7), (16, 1, 1), (21, 3, 0));
		Chess general = p[1], elephant = p[3], hidden = p[4], soldier = p[5], cannon = p[6];
		Tap(0, 0);	// Players[0] flips its own piece: it stays red, and Players[1] is to move.
		Assert.True(gc.Players[0].isRed);
		foreach (Chess c in new[] { general, p[2], elephant, soldier, cannon })
		{
			c.Flip();
		}
		Assert.Equal(1, gc.CurrentPlayerIndex);

		Tap(1, 1);	// A soldier cannot take a general.
		Tap(1, 2);
		Tap(1, 2);	// The other side's piece cannot be selected ...
		Tap(2, 2);	// ... nor moved.
		Tap(3, 0);	// A cannon cannot take the next piece on its line without a screen.
		Tap(3, 2);
		Assert.False(gc.ApplyMove(2, 7, 2, 6));	// A face-down piece cannot move.
		Assert.False(gc.ApplyMove(1, 2, 1, 3));	// Nor can the other side's piece.
		Assert.Same(soldier, gc.Grids[1, 1].chess);
		Assert.Same(general, gc.Grids[1, 2].chess);
		Assert.Same(cannon, gc.Grids[3, 0].chess);
		Assert.Null(gc.Grids[2, 2].chess);
		Assert.Equal(1, gc.CurrentPlayerIndex);

		Tap(3, 0);	// Over exactly one screen the cannon takes the elephant.
		Tap(3, 5);
		Assert.Same(cannon, gc.Grids[3, 5].chess);
		Assert.Null(gc.Grids[3, 0].chess);
		Assert.True(elephant.IsEaten);
		Assert.Single(gc.chessEatenList2);
		Assert.Equal(0, gc.CurrentPlayerIndex);

		Tap(1, 2);	// The general steps into an empty cell.
		Tap(2, 2);
		Assert.Same(general, gc.Grids[2, 2].chess);
		Assert.Equal(1, gc.CurrentPlayerIndex);
		Assert.False(hidden.IsFlipped);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The AI's scoring: a revealed piece is never picked to flip, a capturer on the board's edge
	/// threatens, and captured pieces no longer count as hidden.
	/// </summary>
	[Fact]
	public void TheAIFlipsOnlyHiddenPiecesAndCountsEdgesAndCaptures()
	{
		GameController gc = TestHost.StartLocalGame("BtnVSCompClicked");
		AIController ai = gc.aiController;
		// The AI's (black) revealed soldier beside a revealed red horse; a hidden piece in a corner.
		Chess[] p = Arrange(gc, (16, 1, 1), (7, 1, 2), (17, 0, 0));
		p[0].Flip();
		p[1].Flip();
		ai.updateAIAction(false);
		Assert.Same(p[2], ai.getFlipChess(false));

		// A red car in column 0 threatens the black soldier beside it.
		p = Arrange(gc, (16, 1, 1), (9, 0, 1));
		p[0].Flip();
		p[1].Flip();
		Assert.True(ai.getThreatScore(p[0], 1, 1, gc.Grids, false) < 0);

		// Two players: red soldier and general, black soldiers; the general takes one of them.
		gc = TestHost.StartLocalGame("BtnVSPlayerClicked");
		p = Arrange(gc, (0, 0, 0), (13, 1, 2), (16, 1, 1), (17, 3, 7));
		Tap(0, 0);
		p[1].Flip();
		p[2].Flip();
		Tap(3, 7);
		Tap(1, 2);
		Tap(1, 1);
		Assert.Single(gc.chessEatenList1.Concat(gc.chessEatenList2));
		gc.aiController.updateFlipProbability();
		float[] black = (float[])typeof(AIController).GetField("blackChessFlipProbability", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gc.aiController);
		// 3 revealed and 1 captured of 32 leave 28 hidden, 3 of them black soldiers.
		Assert.Equal(3f / 28, black[(int)ChessType.Soldier], 5);
		Assert.Empty(Engine.Errors);
	}

	/// <summary>
	/// The rock-paper-scissors round of the Game scene: rock against player 2's random pick until a
	/// draw no longer replays it; in a new round no choice for 10 s disconnects and a later tap is ignored.
	/// </summary>
	[Fact]
	public void RockPaperScissorsJudgesPlayer2sPickAndTimesOut()
	{
		// Rock against player 2's rock, paper and scissors.
		string[] results = { "Rock-Paper-Scissors_Draw", "Rock-Paper-Scissors_Lose", "Rock-Paper-Scissors_Win" };
		TestHost.StartLocalGame("BtnVSPlayerClicked");
		Assert.Equal("Rock-Paper-Scissors_Choose", TestHost.Label("RPSController/lblMessage"));
		string message = results[0];
		for (int round = 0; round < 20 && message == results[0]; round++)
		{
			// Player 2's hands wait below, where a draw puts them back; the pick moves to the middle.
			Transform[] p2 = { TestHost.Find("RPSController/ImgP2Rock").transform, TestHost.Find("RPSController/ImgP2Paper").transform, TestHost.Find("RPSController/ImgP2Scissors").transform };
			foreach (Transform hand in p2)
			{
				hand.localPosition = new Vector3(0, -300, 0);
			}
			TestHost.Click("RPSController", "OnP1RockClicked");
			for (int i = 0; i < 40 && !results.Contains(message = TestHost.Label("RPSController/lblMessage")); i++)
			{
				TestHost.Wait(0.1f);
			}
			int pick = System.Array.FindIndex(p2, hand => hand.localPosition.y == 0);
			Assert.Equal(results[pick], message);
			if (message == results[0])
			{
				TestHost.Wait(1.5f);
				Assert.Equal("Rock-Paper-Scissors_Choose", TestHost.Label("RPSController/lblMessage"));
			}
		}
		Assert.NotEqual(results[0], message);

		TestHost.StartLocalGame("BtnVSPlayerClicked");
		TestHost.Wait(10);
		Assert.Equal("Rock-Paper-Scissors_Disconnect", TestHost.Label("RPSController/lblMessage"));
		Assert.Equal("0", TestHost.Label("RPSController/lblTimer"));
		TestHost.Click("RPSController", "OnP1RockClicked");
		TestHost.Wait(2);
		Assert.Equal("Rock-Paper-Scissors_Disconnect", TestHost.Label("RPSController/lblMessage"));
		Assert.Equal(Vector3.zero, TestHost.Find("RPSController/ImgP1Rock").transform.localPosition);
		Assert.Empty(Engine.Errors);
	}
}
