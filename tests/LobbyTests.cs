/*
 * Runs the lobby flows through the test host: room buttons and the gr coin check, quick-match
 * retries, friend challenges by SmartFoxServer invitation, and rejoining the last room after a
 * lost connection, a restart or a board mismatch. It also covers rematches set up by private
 * message. Each test starts its own host, either through LogIn, which splices extra rooms into the
 * login's room list, or through the host's StartLoggedIn and StartOnlineGame. Events and extension
 * replies are then handed in in the order a server would send them. Assertions read the request
 * objects queued in TestHost.Sent, the gate and dialog labels, and the rejoin values.
 */
using System;
using System.Linq;
using Sfs2X.Entities.Invitation;
using Sfs2X.Requests;
using Sfs2X.Requests.Game;
using UnityEngine;
using Xunit;

/// <summary>
/// The lobby's jobs as the host reaches them: rooms and matchmaking, a friend's challenge, the rejoin
/// after a lost connection or a restart, and the rematch; the game server's part handed in.
/// </summary>
public class LobbyTests
{
	/// <summary>
	/// Id 7 is what the pgw ui and private-message recipients carry; the name 18000777 is what
	/// friend lookups and room searches use.
	/// </summary>
	const string Ann = "{\"id\": 7, \"name\": \"18000777\"}";

	/// <summary>Logged in with these coins; rooms NR1 (free), SR1 (100), SR2 (500, a high stake) and CR1 (100, cannon rules).</summary>
	static void LogIn(int coins)
	{
		TestHost.Start();
		// Both Replace calls need their exact text in LoginJson: "con": 5000, and a room list
		// whose last entry ends in #S#T. Without that text the coins or the two extra rooms are
		// left out without any error.
		TestHost.Event("LOGIN", TestHost.LoginJson.Replace("\"con\": 5000", "\"con\": " + coins)
			.Replace("#S#T\"]", "#S#T\", \"3#SR2#Ratio 500#Ratio 500#500#50#S#T\", \"4#CR1#Cannon#Cannon#100#10#C#T\"]"));
	}

	static bool Shown(string name)
	{
		// As with the in-game tests, any inactive parent makes a child count as not shown.
		return TestHost.Find(name).activeInHierarchy;
	}

	[Fact]
	public void AQuickMatchNobodyJoinsRetriesEvery20SecondsAndGivesUpAt180()
	{
		// A join error right after the quick join leads to a CreateSFSGameRequest in group NR1,
		// and the gate shows the matching status.
		TestHost.StartLoggedIn();
		TestHost.Click("GUIMainMenu", "BtnLeisureRoom1Clicked");
		TestHost.Reply("gr", "{\"con\": 5000}");
		TestHost.Event("ROOM_JOIN_ERROR", "{\"errorCode\": 20}");
		Assert.Equal("NR1", TestHost.Sent.OfType<CreateSFSGameRequest>().Single().Settings.GroupId);
		Assert.StartsWith("matching", TestHost.Label("GUIGate/lblStatus"));

		// Each retry reconnects; the server answers it at once, and still no room matches.
		int retries = 0;
		// Time.time moves with TestHost.Wait, so the loop measures host time; the 200-second cap
		// ends it if the no-match dialog never opens.
		float start = Time.time;
		while (!Shown("DialogNoMatch") && Time.time - start < 200)
		{
			int sent = TestHost.Sent.Count;
			TestHost.Wait(1);
			// A retry shows up as a LoginRequest queued during this one-second step. Only then are
			// login, gr and another join error handed in, so every retry fails the same way.
			if (TestHost.Sent.Skip(sent).OfType<LoginRequest>().Any())
			{
				retries++;
				TestHost.Event("LOGIN", TestHost.LoginJson);
				TestHost.Reply("gr", "{\"con\": 5000}");
				TestHost.Event("ROOM_JOIN_ERROR", "{\"errorCode\": 20}");
			}
		}
		// The test expects the no-match dialog between 178 and 183 seconds after the first
		// failure, with 8 retries in between.
		Assert.Equal("fail_find_match", TestHost.Label("DialogNoMatch/lblMessage"));
		Assert.InRange(Time.time - start, 178, 183);
		Assert.Equal(8, retries);

		TestHost.Click("DialogNoMatch", "BtnNoClicked");
		Assert.True(Shown("GUIMainMenu"));
		Assert.False(Shown("GUIGate"));
	}

	[Fact]
	public void TheBackButtonLeavesTheRoomAndTheNextSearchSkipsIt()
	{
		TestHost.StartLoggedIn();
		TestHost.Click("GUIMainMenu", "BtnLeisureRoom1Clicked");
		TestHost.Reply("gr", "{\"con\": 5000}");
		TestHost.Event("ROOM_JOIN_ERROR", "{\"errorCode\": 20}");
		// Joining the room the player created, NR1_mine, leaves them waiting. After a second the
		// back button shows and sends one LeaveRoomRequest, and the menu returns.
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"NR1_mine\"}}");
		TestHost.Wait(1);
		Assert.True(Shown("GUIGate/btnBack"));
		TestHost.Click("GUIGate", "BtnBackClicked");
		Assert.Single(TestHost.Sent.OfType<LeaveRoomRequest>());
		Assert.True(Shown("GUIMainMenu"));
		Assert.False(Shown("GUIGate"));

		// The next search's expression names NR1_mine so that room is skipped, and it carries no
		// wrt term.
		TestHost.Click("GUIMainMenu", "BtnLeisureRoom1Clicked");
		TestHost.Reply("gr", "{\"con\": 5000}");
		string search = TestHost.Sent.OfType<QuickJoinGameRequest>().Last().Expression.ToString();
		Assert.Contains("'NR1_mine'", search);
		Assert.DoesNotContain("wrt", search);
	}

	[Fact]
	public void TheTutorialHighStakesAndSpecialRoomsComeBeforeTheSearch()
	{
		// The first ratio-room click opens a tutorial of five pages, and finishing it stores dpt
		// as true.
		LogIn(5000);
		TestHost.Click("GUIMainMenu", "BtnRoomRatioClicked");
		Assert.True(Shown("DialogTutorial"));
		for (int page = 0; page < 5; page++)
		{
			TestHost.Click("DialogTutorial", "BtnNextClicked");
		}
		Assert.True(PrefsUtil.GetBool("dpt", false));

		// SR2's 500-coin stake asks for confirmation first, and pressing Btn2 there queues no gr.
		TestHost.Click("GUIMainMenu", "BtnRatioRoom2Clicked");
		Assert.Equal("room_enter_con", TestHost.Label("DialogMessage2/lblMessage"));
		TestHost.Click("DialogMessage2", "Btn2Clicked");
		Assert.Null(TestHost.LastSent("gr"));

		// CR1's cannon rules show a note first. After yes, a gr reply with dsl true shows the
		// maintenance error, and no quick join is made.
		TestHost.Click("GUIMainMenu", "BtnChallengeRoom1Clicked");
		Assert.Equal("zone_cannon_note", TestHost.Label("DialogNote/lblMessage"));
		TestHost.Click("DialogNote", "BtnYesClicked");
		TestHost.Reply("gr", "{\"dsl\": true, \"con\": 5000}");
		Assert.Equal("server_mainten", TestHost.Label("DialogServerError/lblMessage"));
		Assert.Empty(TestHost.Sent.OfType<QuickJoinGameRequest>());
	}

	[Fact]
	public void ARoomThePlayerCannotAffordIsRefused()
	{
		// The server's count is the one that counts: 50 coins are not enough for SR1 (100).
		LogIn(300);
		// The login's 300 coins would cover SR1, but the gr reply's 50 do not. The coin message
		// comes up, the rooms page stays, and no quick join follows.
		TestHost.Click("GUIMainMenu", "BtnRatioRoom1Clicked");
		TestHost.Reply("gr", "{\"con\": 50}");
		Assert.Contains("coins_not_enough", NativeDialogs.Instance.Pending);
		TestHost.Answer("ok");
		Assert.True(Shown("GUIRooms"));
		Assert.False(Shown("GUIGate"));
		Assert.Empty(TestHost.Sent.OfType<QuickJoinGameRequest>());

		// On the rooms page: the first item's right half is SR1.
		UICamera.lastWorldPosition = new Vector3(1, 0, 0);
		TestHost.Click("GUIRooms/roomsGrid/0", "OnClick");
		UICamera.lastWorldPosition = Vector3.zero;
		Assert.True(Shown("DialogCoinsNotEnough"));
		Assert.Single(TestHost.Sent.OfType<ExtensionRequest>(), r => r.Command == "gr");
	}

	[Fact]
	public void ChallengingAFriendInvitesThemAndARefusalReturnsToFriends()
	{
		// The online buddy is listed after the gmc reply, and challenging them looks the friend up
		// by name with a FindUsersRequest.
		TestHost.StartLoggedIn();
		TestHost.Event("BUDDY_LIST_INIT", "{\"buddyList\": [{\"id\": 3, \"name\": \"18000777\", \"nickName\": \"Ann\", \"online\": true}]}");
		TestHost.Click("GUIMainMenu", "BtnFriendsClicked");
		TestHost.Reply("gmc", "{\"mc\": 0}");
		TestHost.Click("GUIFriends/friendListGrid/friendListItemPrefab(Clone)", "BtnChallengeClicked");
		Assert.Equal("(${name} == '18000777')", TestHost.Sent.OfType<FindUsersRequest>().Single().Expression.ToString());

		// Once the user is found, gr is asked, then a room is created in group FD with a password
		// starting with fd. On joining, the invitation carries room id 40 and that same password.
		TestHost.Event("USER_FIND_RESULT", "{\"users\": [" + Ann + "]}");
		Assert.StartsWith("fd_ivt_invitor_wait", TestHost.Label("GUIGate/lblStatus"));
		TestHost.Reply("gr", "{\"con\": 5000}");
		RoomSettings room = TestHost.Sent.OfType<CreateRoomRequest>().Single().Settings;
		Assert.Equal("FD", room.GroupId);
		Assert.StartsWith("fd", room.Password);
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 40, \"name\": \"FD_1\"}}");
		InviteUsersRequest invite = TestHost.Sent.OfType<InviteUsersRequest>().Single();
		Assert.Equal(40, invite.Params.GetInt("ri"));
		Assert.Equal(room.Password, invite.Params.GetUtfString("pw"));

		// A refusal leaves the room with one LeaveRoomRequest, and Btn1 returns to the friends
		// page instead of the gate.
		TestHost.Event("INVITATION_REPLY", "{\"reply\": \"refuse\", \"invitee\": " + Ann + "}");
		Assert.Equal("fd_challenge_rejected", TestHost.Label("DialogMessage2/lblMessage"));
		Assert.Single(TestHost.Sent.OfType<LeaveRoomRequest>());
		TestHost.Click("DialogMessage2", "Btn1Clicked");
		Assert.True(Shown("GUIFriends"));
		Assert.False(Shown("GUIGate"));
	}

	[Fact]
	public void AnAcceptedChallengeWaitsInTheLobbyAndJoinsTheInvitersRoom()
	{
		// The invitation's params carry room id, password and nickname. Accepting sends an accept
		// reply, moves to the lobby with the gate's back button showing, and after gr joins room
		// 40 with that password.
		const string Invitation = "{\"invitation\": {\"id\": 1, \"inviter\": " + Ann + ", \"params\": {\"ri\": 40, \"pw\": \"fd123\", \"pnn\": \"Ann\"}}}";
		TestHost.StartLoggedIn();
		TestHost.Event("INVITATION", Invitation);
		Assert.Equal("fd_challenge_msg", TestHost.Label("DialogMessage2/lblMessage"));
		TestHost.Click("DialogMessage2", "Btn1Clicked");
		Assert.Equal(InvitationReply.ACCEPT, TestHost.Sent.OfType<InvitationReplyRequest>().Single().Reply);

		TestHost.Wait(1);
		Assert.True(Shown("GUILobby"));
		Assert.False(Shown("GUIMainMenu"));
		Assert.True(Shown("GUIGate/btnBack"));
		TestHost.Reply("gr", "{\"con\": 5000}");
		JoinRoomRequest join = TestHost.Sent.OfType<JoinRoomRequest>().Single();
		Assert.Equal(40, join.Id);
		Assert.Equal("fd123", join.Password);

		// Another challenge while waiting is refused without asking.
		TestHost.Event("INVITATION", Invitation.Replace("\"id\": 1,", "\"id\": 2,"));
		Assert.Equal(InvitationReply.REFUSE, TestHost.Sent.OfType<InvitationReplyRequest>().Last().Reply);
	}

	[Fact]
	public void AfterARestartWithin60SecondsTheMenuRejoinsTheLastRoom()
	{
		// One flip before the restart leaves a game to go back to. After login the client searches
		// group NR1 for that room by name and shows loading_room.
		TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");

		TestHost.Restart();
		TestHost.Event("LOGIN", TestHost.LoginJson);
		FindRoomsRequest find = TestHost.Sent.OfType<FindRoomsRequest>().Single();
		Assert.Equal("(${name} == 'NR1_ab')", find.Expression.ToString());
		Assert.Equal("NR1", find.GroupId);
		Assert.StartsWith("loading_room", TestHost.Label("GUIGate/lblStatus"));

		// The found room is joined by its id with password wd, and on ROOM_JOIN the game screen
		// opens and ga.gd is sent.
		TestHost.Event("ROOM_FIND_RESULT", "{\"rooms\": [{\"id\": 12, \"name\": \"NR1_ab\"}]}");
		JoinRoomRequest join = TestHost.Sent.OfType<JoinRoomRequest>().Single();
		Assert.Equal(12, join.Id);
		Assert.Equal("wd", join.Password);
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 12, \"name\": \"NR1_ab\"}}");
		Assert.True(Shown("Game"));
		Assert.NotNull(TestHost.LastSent("ga.gd"));
	}

	[Fact]
	public void ARejoinRefusedForGoodLeavesTheMenuWithoutTheGate()
	{
		// After a lost connection and a reconnect, a join error on the found room leaves lri
		// reading as the -1 default passed here. The menu returns, and the gate is hidden.
		TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");

		TestHost.Event("CONNECTION_LOST", "{\"reason\": \"idle\"}");
		TestHost.Click("DialogConnectionLost", "BtnYesClicked");
		TestHost.Wait(1);
		TestHost.Event("LOGIN", TestHost.LoginJson);
		TestHost.Event("ROOM_FIND_RESULT", "{\"rooms\": [{\"id\": 12, \"name\": \"NR1_ab\"}]}");
		TestHost.Event("ROOM_JOIN_ERROR", "{\"errorCode\": 20}");
		Assert.Equal(-1, RejoinDataUtil.GetInt("lri", -1));
		Assert.True(Shown("GUIMainMenu"));
		Assert.False(Shown("GUIGate"));
	}

	[Fact]
	public void ALostConnectionRejoinsFromTheMenuUnlessTheRoomIsGone()
	{
		// Losing the connection mid-game stores the opponent's name under doi. Yes opens the gate,
		// and after login one FindRoomsRequest looks for the room.
		TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		TestHost.Event("CONNECTION_LOST", "{\"reason\": \"idle\"}");
		Assert.True(Shown("DialogConnectionLost"));
		Assert.Equal("18000777", RejoinDataUtil.GetString("doi"));

		TestHost.Click("DialogConnectionLost", "BtnYesClicked");
		TestHost.Wait(1);
		Assert.True(Shown("GUIGate"));
		TestHost.Event("LOGIN", TestHost.LoginJson);
		Assert.Single(TestHost.Sent.OfType<FindRoomsRequest>());

		// An empty result means the room is gone: lri reads -1, the menu is back, and no join is
		// attempted.
		TestHost.Event("ROOM_FIND_RESULT", "{\"rooms\": []}");
		Assert.Equal(-1, RejoinDataUtil.GetInt("lri", -1));
		Assert.True(Shown("GUIMainMenu"));
		Assert.False(Shown("GUIGate"));
		Assert.Empty(TestHost.Sent.OfType<JoinRoomRequest>());
	}

	[Fact]
	public void AnEchoThatDoesNotFitTheBoardSendsThePlayerBackToRejoin()
	{
		TestHost.StartOnlineGame();
		TestHost.Reply("fc", "{\"pi\": 0, \"x\": 1, \"y\": 0}");
		// The same flip again: the board here and the server's no longer agree.
		TestHost.Reply("fc", "{\"pi\": 1, \"x\": 1, \"y\": 0}");
		// The wrong-message dialog is looked for by scanning all engine objects.
		Assert.Contains(Engine.AllObjects(), go => go.name == "DialogWrongMessage" && go.activeInHierarchy);

		// After 2.5 seconds the lobby shows, and one second later the rejoin search for NR1_ab is
		// queued.
		TestHost.Wait(2.5f);
		Assert.True(Shown("GUILobby"));
		TestHost.Wait(1);
		Assert.Equal("(${name} == 'NR1_ab')", TestHost.Sent.OfType<FindRoomsRequest>().Single().Expression.ToString());
	}

	[Fact]
	public void ARematchIAskFirstOpensANewRoomAndSendsItToTheOpponent()
	{
		// After the opponent resigns, play again sends ga.pgw with ui 1.
		TestHost.StartOnlineGame();
		TestHost.OpponentResigns();
		TestHost.Click("DialogEndedOnline", "BtnPlayAgainClicked");
		Assert.Equal(1, TestHost.LastSent("ga.pgw").Params.GetInt("ui"));

		// The pgw reply with ui 7 names the opponent. After gr, the client creates a room whose
		// name starts RNR1_ and whose password starts rp.
		TestHost.Reply("pgw", "{\"pi\": 1, \"ui\": 7}");
		Assert.StartsWith("pg_wait", TestHost.Label("GUIGate/lblStatus"));
		TestHost.Reply("gr", "{\"con\": 5090}");
		RoomSettings room = TestHost.Sent.OfType<CreateRoomRequest>().Single().Settings;
		Assert.StartsWith("RNR1_", room.Name);
		Assert.StartsWith("rp", room.Password);

		// On joining room 30, in.i marks the game as PlayAgainInvitor. Within 7 seconds, three
		// private messages send room 30 and the password to user 7.
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 30, \"name\": \"RNR1_1\"}}");
		Assert.Equal((int)GameType.PlayAgainInvitor, TestHost.LastSent("in.i").Params.GetInt("gt"));
		TestHost.Wait(7);
		PrivateMessageRequest[] offers = TestHost.Sent.OfType<PrivateMessageRequest>().ToArray();
		Assert.Equal(3, offers.Length);
		Assert.All(offers, m => Assert.Equal(7, m.RecipientId));
		Assert.All(offers, m => Assert.Equal(room.Password, m.Params.GetUtfString("pw")));
		Assert.Equal(30, offers[0].Params.GetInt("ri"));

		// The ig reply opens the game screen.
		TestHost.Reply("ig", "{" + TestHost.Players + "}");
		Assert.True(Shown("Game"));
	}

	[Fact]
	public void ARematchTheOpponentAsksFirstJoinsTheRoomTheySend()
	{
		// When the opponent's pgw arrives first, imgPlayAgain shows, and play again waits instead
		// of creating a room. The request count taken here marks where the later checks start
		// counting.
		TestHost.StartOnlineGame();
		TestHost.OpponentResigns();
		TestHost.Reply("pgw", "{\"pi\": 1, \"ui\": 7}");
		Assert.True(Shown("DialogEndedOnline/imgPlayAgain"));
		TestHost.Click("DialogEndedOnline", "BtnPlayAgainClicked");
		Assert.StartsWith("pg_wait", TestHost.Label("GUIGate/lblStatus"));
		int requests = TestHost.Sent.Count;

		// The /pg_rm private message with room 30 and its password leads to one gr, then a join
		// with those values.
		TestHost.Event("PRIVATE_MESSAGE", "{\"message\": \"/pg_rm\", \"sender\": " + Ann + ", \"data\": {\"ri\": 30, \"pw\": \"rp1234\", \"pnn\": \"Ann\"}}");
		Assert.NotNull(TestHost.Sent.Skip(requests).OfType<ExtensionRequest>().SingleOrDefault(r => r.Command == "gr"));
		TestHost.Reply("gr", "{\"con\": 5090}");
		JoinRoomRequest join = TestHost.Sent.OfType<JoinRoomRequest>().Single();
		Assert.Equal(30, join.Id);
		Assert.Equal("rp1234", join.Password);
		// The inviter sends the room info again 3 s later: the room already joined is not asked again.
		TestHost.Event("PRIVATE_MESSAGE", "{\"message\": \"/pg_rm\", \"sender\": " + Ann + ", \"data\": {\"ri\": 30, \"pw\": \"rp1234\", \"pnn\": \"Ann\"}}");
		Assert.Single(TestHost.Sent.Skip(requests).OfType<ExtensionRequest>().Where(r => r.Command == "gr"));
		Assert.Single(TestHost.Sent.OfType<JoinRoomRequest>());
		// Joining marks the game as PlayAgainInvitee.
		TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": 30, \"name\": \"RNR1_1\"}}");
		Assert.Equal((int)GameType.PlayAgainInvitee, TestHost.LastSent("in.i").Params.GetInt("gt"));
	}

	[Fact]
	public void PlayAgainIsClosedWhenTheOpponentLeavesAndAfterThreeGamesInARow()
	{
		// A pgx reply for the opponent fades the play-again button, and its click then sends no
		// ga.pgw.
		TestHost.StartOnlineGame();
		TestHost.OpponentResigns();
		TestHost.Reply("pgx", "{\"pi\": 1}");
		Assert.Equal(0.5f, TestHost.Find("DialogEndedOnline/btnImgPlayAgain").GetComponent<UISprite>().alpha);
		TestHost.Click("DialogEndedOnline", "BtnPlayAgainClicked");
		Assert.Null(TestHost.LastSent("ga.pgw"));

		// Three games against Ann, each a rematch: after the third no fourth is offered.
		TestHost.StartOnlineGame();
		// Games 1 and 2 each end in a rematch through pgw, gr, a join of room 31 or 32, ig and sg.
		// After game 3 the button is faded, and only the two pgw requests from the rematches were
		// sent.
		for (int game = 1; game <= 3; game++)
		{
			TestHost.OpponentResigns();
			if (game < 3)
			{
				TestHost.Click("DialogEndedOnline", "BtnPlayAgainClicked");
				TestHost.Reply("pgw", "{\"pi\": 1, \"ui\": 7}");
				TestHost.Reply("gr", "{\"con\": 5000}");
				TestHost.Event("ROOM_JOIN", "{\"room\": {\"id\": " + (30 + game) + ", \"name\": \"RNR1_" + game + "\"}}");
				TestHost.Reply("ig", "{" + TestHost.Players + "}");
				TestHost.Reply("sg", "{}");
			}
		}
		Assert.Equal(2, TestHost.Sent.OfType<ExtensionRequest>().Count(r => r.Command == "ga.pgw"));
		Assert.Equal(0.5f, TestHost.Find("DialogEndedOnline/btnImgPlayAgain").GetComponent<UISprite>().alpha);
	}
}
