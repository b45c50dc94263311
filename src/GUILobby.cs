/*
 * Takes a connected SmartFoxServer client from the lobby into a two-player game room, then loads
 * the game scene. On enable it picks a path from shared GameUtil state: rejoining the last room, a
 * play-again invite as inviter or invitee, a friend invite as inviter or invitee, or quick
 * matchmaking. Most paths first send a "gr" extension request. HandleGetMyRecord checks coins and
 * calls JoinRoom, which registers the join listeners and branches to the matching join or create
 * call. After a join, OnRoomJoin sends "in.i", and the "ig" reply in HandleInitGame hands its data
 * to GameUtil and loads the game scene, while Update counts time toward a timeout whenever
 * isConnecting is true.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using CodeStage.AntiCheat.ObscuredTypes;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Requests;
using Sfs2X.Requests.Game;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Entities.Match;
using UnityEngine.SceneManagement;

public class GUILobby : MonoBehaviour {

	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public GUIFriends guiFriends;
	public GUIRooms guiRooms;
	public GUIGate guiGate;
	public DialogNoInternet dialogNoInternet;
	public DialogNoMatch dialogNoMatch;
	public DialogServerError dialogServerError;
	public DialogMessage dialogMessage;
	public DialogMessage2 dialogMessage2;

	private SmartFox smartFox;
	/// <summary>
	/// True while a server round trip is pending; it gates the timeout clock in Update and is
	/// cleared on success, on a resetting cancel and when an error dialog is shown.
	/// </summary>
	private bool isConnecting = false;
	/// <summary>
	/// Seconds allowed before the search is abandoned: PrepareToJoinRoom sets 100 for friend and
	/// replay games and 180 otherwise.
	/// </summary>
	private float connectionTimeout;
	private float connectionTimeUsed = 0f;
	/// <summary>
	/// Whole second at which QuickMatchAgain last fired; compared with connectionTimeUsedInt so a
	/// retry fires once rather than on every frame of that second.
	/// </summary>
	private int lastReQuickMatchTime = 0;
	private int connectionTimeUsedInt = 0;

	/// <summary>
	/// Opponent user id for a play-again game, copied from GameUtil on enable; -1 means no replay.
	/// </summary>
	private int opponentToReplay = -1;

	/// <summary>
	/// Counts resends of the play-again room info; ResendPlayAgainRoomInfo stops resending once it
	/// reaches 2.
	/// </summary>
	private int resendPlayAgainRoomInfoTimes = 0;

	/// <summary>
	/// Room id and password received from the play-again inviter; the stored id also lets repeats
	/// of the same message be ignored.
	/// </summary>
	private int playAgainRoomID = -1;
	private string playAgainRoomPassword = string.Empty;

	private bool isAutoClickPlay;

	private GameUtil gameUtil;

	/// <summary>
	/// When true and the room group is casual, QuickJoinGame narrows the search to nearby win
	/// rates; the back button and each QuickMatchAgain set it to false, after which searches here
	/// match any win rate.
	/// </summary>
	private bool needSearchWithSpecificCondition = true;

	/// <summary>
	/// Password of the private room this client created, forwarded to the invited player.
	/// </summary>
	private string roomPassword = string.Empty;

	#region public method

	/// <summary>
	/// When set, a failed rejoin returns to the main menu instead of the rooms page, and the flag
	/// is cleared.
	/// </summary>
	public bool IsAutoClickPlay
	{
		get
		{
			return this.isAutoClickPlay;
		}
		set
		{
			this.isAutoClickPlay = value;
		}
	}

	private void OnEnable()
	{
		if (this.gameUtil == null)
		{
			this.gameUtil = GameUtil.GetInstance();
		}

		// The replay opponent is consumed: it is copied here and reset to -1 in GameUtil, so a
		// later enable does not start another replay.
		this.opponentToReplay = this.gameUtil.replayOpponentID;
		if (this.gameUtil.replayOpponentID > -1)
		{
			this.gameUtil.replayOpponentID = -1;
		}

		this.gameUtil.SetCurrentGamePage(GamePage.Lobby, gameObject);

		this.PrepareToJoinRoom();
	}

	public void PrepareToJoinRoom()
	{
		if (this.gameUtil == null)
		{
			this.gameUtil = GameUtil.GetInstance();
		}

		// Rejoin takes precedence over every other case when the waiting message is chosen.
		if (this.gameUtil.isRejoin)
		{
			this.guiGate.SetMessage(Localization.Get("loading_room", true));
		}
		else if (this.gameUtil.gameType == GameType.FriendInvitor)
		{
			this.guiGate.SetMessage(Localization.Get("fd_ivt_invitor_wait", true));
		}
		else if (this.gameUtil.gameType == GameType.FriendInvitee)
		{
			this.guiGate.SetMessage(Localization.Get("fd_ivt_invitee_wait", true));
		}
		else if (this.opponentToReplay > 0)
		{
			this.guiGate.SetMessage(Localization.Get("pg_wait", true));
		}
		else
		{
			this.guiGate.SetMessage(Localization.Get("matching", true));
		}

		this.gameUtil.isOnline = true;

		this.smartFox = null;
		if (this.gameUtil.smartFox != null)
		{
			this.smartFox = this.gameUtil.smartFox;
		}

		// Only the rejoin and play-again invitee paths skip the "gr" request here; the invitee
		// instead waits for OnPlayAgainRoomInfoReceived, which sends it once the room is known.
		if ((this.smartFox != null) && this.smartFox.IsConnected)
		{
			if (this.gameUtil.isRejoin)
			{
				this.CheckRoomExist();
			}
			else if (this.opponentToReplay > -1)
			{
				if (this.gameUtil.isPlayAgainInvitor)
				{
					this.gameUtil.gameType = GameType.PlayAgainInvitor;
					this.RefreshMyRecords();
				}
				else
				{
					this.gameUtil.gameType = GameType.PlayAgainInvitee;
				}
			}
			else
			{
				this.RefreshMyRecords();
			}
		}
		else
		{
			ShowConnectionFailedDialog();
		}

		// Unity cannot start a coroutine on an inactive object, hence the check.
		if (this.gameObject.activeInHierarchy)
		{
			StartCoroutine(this.ActivateBackButton());
		}

		if ((this.gameUtil.gameType == GameType.FriendInvitor) || (this.gameUtil.gameType == GameType.FriendInvitee) || (this.opponentToReplay != -1))
		{
			this.connectionTimeout = 100;
		}
		else
		{
			this.connectionTimeout = 180;
		}
	}

	/// <summary>
	/// Runs the timeout only while isConnecting; passing connectionTimeout ends the search through
	/// FailedToFindAMatch.
	/// </summary>
	private void Update()
	{
		if (this.isConnecting)
		{
			this.connectionTimeUsed += Time.deltaTime;
			if (this.connectionTimeUsed > this.connectionTimeout)
			{
				FailedToFindAMatch();
			}
			else
			{
				// Only quick play retries: every 10 s while rejoining and every 20 s otherwise.
				// For example, 20.3 s truncates to 20; since 20 > 0 and 20 % 20 == 0, a retry
				// fires and lastReQuickMatchTime becomes 20, so later frames in that second fail
				// the > test.
				if (this.gameUtil.gameType == GameType.QuickPlay)
                {
					this.connectionTimeUsedInt = (int) this.connectionTimeUsed;
					if(this.gameUtil.isRejoin)
					{
						if((this.connectionTimeUsedInt > this.lastReQuickMatchTime)
							&& ((this.connectionTimeUsedInt % 10) == 0))
						{
							this.lastReQuickMatchTime = this.connectionTimeUsedInt;
							QuickMatchAgain();
						}
					}
					else if((this.connectionTimeUsedInt > this.lastReQuickMatchTime)
						&& ((this.connectionTimeUsedInt % 20) == 0))
					{
						this.lastReQuickMatchTime = this.connectionTimeUsedInt;
						QuickMatchAgain();
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the gate's back button after a 1 s delay, but only if the gate is still active.
	/// </summary>
	IEnumerator ActivateBackButton()
	{
		yield return new WaitForSeconds(1f);
		if((gameObject != null) && guiGate.gameObject.activeInHierarchy)
		{
			guiGate.ShowBackButton();
		}
	}
	
	/// <summary>
	/// Restarts the join from JoinRoom without a new "gr" request; the listeners are removed first
	/// because JoinRoom adds them again, so they are not registered twice.
	/// </summary>
	public void ReJoinRoom()
	{
		this.isConnecting = false;
		if ((this.smartFox != null) && this.smartFox.IsConnected)
		{
			this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
			this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

			JoinRoom();
		}
		else
		{
			ShowConnectionFailedDialog();
		}
	}

	private void ShowConnectionFailedDialog() {
		string message = Localization.Get ("fail_to_connect", true);
		this.isConnecting = false;
		ShowServerErrorMessage (message);
	}

	private void ShowServerErrorMessage(string message) {
		this.dialogServerError.SetMessage (message);
		this.dialogServerError.ShowDialog ();
	}

	/// <summary>
	/// Sends "gr" with an empty payload; the reply reaches HandleGetMyRecord through
	/// OnExtensionResponse, and that handler continues to JoinRoom.
	/// </summary>
	private void RefreshMyRecords ()
	{
		if ((this.smartFox != null) && this.smartFox.IsConnected)
		{
			this.isConnecting = true; // don't allow do anything before process done

			ISFSObject sfsObj = new SFSObject();

			this.smartFox.Send(new ExtensionRequest("gr", sfsObj));
		}
		else
		{
			ShowNoInternetConnectionMessage();
		}
	}

	/// <summary>
	/// If "dsl" is true, the flow stops with a maintenance message. Otherwise the "con" coin count
	/// is stored on the player and saved, then compared with the room group's entry cost, which is
	/// 0 when no group is set. For example, 300 coins against a cost of 500 shows the not-enough
	/// dialog, whose button leads to the rooms page; 500 against 500 joins.
	/// </summary>
	private void HandleGetMyRecord(ISFSObject sfsObj)
    {
		bool disableServer = sfsObj.GetBool("dsl");
		if (disableServer)
        {
			this.isConnecting = false;
			this.connectionController.ShowServerErrorMessage(Localization.Get("server_mainten", true), false);
		}
		else
		{
			long myCoins = sfsObj.GetLong("con");
			if (this.gameUtil.me != null)
			{
				this.gameUtil.me.coins = myCoins;
			}
			this.gameUtil.SaveCoins(myCoins);

			ObscuredInt roomCoinsRequired = 0;
			if (this.gameUtil.currentRoomGroup != null)
			{
				roomCoinsRequired = this.gameUtil.currentRoomGroup.coinsRequired;
			}

			if (myCoins >= (int) roomCoinsRequired)
			{
				JoinRoom();
			}
			else
			{
				this.isConnecting = false;
				string[] buttons = new string[] { Localization.Get("ok", true) };
				NativeDialogs.Instance.ShowMessageBox(Localization.Get("alert_title", true),
					Localization.Get("coins_not_enough", true), buttons, false, delegate(string button) 
				{
					this.guiGate.HideGate(true);
					this.gameUtil.GoToPage(gameObject, this.guiRooms.gameObject, GamePage.Rooms);
				});
			}
		}
	}

	/// <summary>
	/// Requires both a live connection and internet access. It registers the join listeners, which
	/// OnRoomJoin or OnRoomJoinError remove again, then takes exactly one path by mode.
	/// </summary>
	private void JoinRoom()
    {
		if (this.smartFox.IsConnected && this.gameUtil.HasInternetConnection())
		{
			this.isConnecting = true; // don't allow do anything before process done

			this.smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
			this.smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

			if (this.gameUtil.isRejoin)
			{
				RejoinLastRoom();
			}
			else if (this.gameUtil.gameType == GameType.PlayAgainInvitor)
			{
				CreateReplayRoom();
			}
			else if ((this.gameUtil.gameType == GameType.PlayAgainInvitee) && (this.playAgainRoomID > -1))
			{
				JoinPlayAgainRoom();
			}
			else if (this.gameUtil.gameType == GameType.FriendInvitor)
			{
				CreateFriendRoom();
			}
			else if (this.gameUtil.gameType == GameType.FriendInvitee)
			{
				JoinRoomInvited();
			}
			else
			{
				QuickJoinGame();
			}
		}
		else
		{
			ShowNoInternetConnectionMessage();
		}
	}

	IEnumerator JoinRoomWithDelay()
	{
		yield return new WaitForSeconds(0.5f);
		JoinRoom();
	}

	/// <summary>
	/// Asks the server to place this client in an open game room of the current group; nothing is
	/// sent when no room group is set. A failed quick join arrives at OnRoomJoinError, whose
	/// non-rejoin branch calls CreateRoom, so this client then hosts a room for the next searcher.
	/// </summary>
	private void QuickJoinGame()
    {
		if (this.gameUtil.currentRoomGroup != null)
		{
			this.isConnecting = true; // don't allow do anything before process done

			// Only unstarted, public rooms qualify, and the room saved under "lrn" by OnRoomJoin,
			// which is the last one joined, is excluded.
			MatchExpression exp = new MatchExpression(ReservedRoomVariables.RV_GAME_STARTED, BoolMatch.EQUALS, false)
			.And(RoomProperties.IS_PRIVATE, BoolMatch.EQUALS, false);
			string rejoinLastRoomName = PrefsUtil.GetString("lrn", string.Empty, false);
			if(rejoinLastRoomName != string.Empty)
            {
				exp.And(RoomProperties.NAME, StringMatch.NOT_EQUALS, rejoinLastRoomName);
			}
			
			if(IsCasualRoom(this.gameUtil.currentRoomGroup.serverName)
				&& this.needSearchWithSpecificCondition)
            {
				// Applies to the casual group only. A player at 0.55 gets 55, so the bounds are 45
				// and 65; because both tests are strict, rooms whose "wrt" is 46 to 64 match.
				// CreateRoom sets that variable.
				int myWinRateIntVal = GetMyWinRateIntVal();
				int lowerBound = myWinRateIntVal - 10;
				int upperBound = myWinRateIntVal + 10;
				exp.And("wrt", NumberMatch.LESS_THAN, upperBound)
					.And("wrt", NumberMatch.GREATER_THAN, lowerBound);
			}

			// The last joined room is passed as the room to leave once the quick join succeeds.
			this.smartFox.Send(new QuickJoinGameRequest(exp, new List<string> { GetGroupId() }, this.smartFox.LastJoinedRoom));
		}
	}
	
	/// <summary>
	/// Unhooks both join listeners and records the joined room in GameUtil and its name under
	/// "lrn". A rejoin then enters the game scene at once; any other join sends "in.i", and a
	/// play-again or friend inviter also sends the room id and password to the other player.
	/// </summary>
	public void OnRoomJoin(BaseEvent evt)
	{
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

		Room room = (Room)evt.Params["room"];

		this.gameUtil.sfsRoom = this.smartFox.LastJoinedRoom;
		if(this.gameUtil.sfsRoom != null)
        {
			PrefsUtil.SaveValue("lrn", gameUtil.sfsRoom.Name, false);
		}

		if (this.gameUtil.isRejoin)
		{
			RejoinLastRoomNow();
		}
		else
		{
			SendInitMeRequest();

			if ((this.opponentToReplay > -1) 
				&& (this.gameUtil.gameType == GameType.PlayAgainInvitor))
            {
				SendPlayAgainInviteeRoomInfo(room);
			}
			else if (this.gameUtil.gameType == GameType.FriendInvitor)
			{
				SendFriendInvitation(room);
			}
		}
	}
	
	/// <summary>
	/// During a rejoin, error code 19 resets the search, leaves any joined room and retries
	/// JoinRoom after 0.5 s; any other rejoin error clears the saved rejoin data and leaves the
	/// lobby. Outside a rejoin, every join error leads to CreateRoom.
	/// </summary>
	public void OnRoomJoinError(BaseEvent evt)
	{
		if (this.gameUtil.isRejoin)
		{
			short errorCode = (short)evt.Params["errorCode"];
			if(errorCode == 19)
            {
				CancelJoinGame(true);
				StartCoroutine(JoinRoomWithDelay());
			}
			else
			{
				this.gameUtil.CleanRejoinData();

				CancelJoinGame(false);
				if(this.isAutoClickPlay)
                {
					this.isAutoClickPlay = false;
					this.gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
				}
				else
                {
					this.gameUtil.GoToPage(gameObject, guiRooms.gameObject, GamePage.Rooms);
				}
				if (guiGate.gameObject.activeInHierarchy)
				{
					guiGate.HideGate(true);
				}
			}
		}
		else
		{
			CreateRoom ();
		}

	}

	/// <summary>
	/// Builds a room name from a prefix, a timestamp from day down to millisecond, and a digit from
	/// 0 to 8 (Random.Range's upper bound is exclusive). A replay in group "NR1" gets the prefix
	/// "RNR1_"; a friend game with no group gets "FD_".
	/// </summary>
	private void CreateRoom()
	{
		this.smartFox.AddEventListener(SFSEvent.ROOM_ADD, OnRoomCreated);
		this.smartFox.AddEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomCreationError);

		string strategy = "CAS_";
		string groupServerName = string.Empty;
		if (this.gameUtil.currentRoomGroup != null)
		{
			groupServerName = this.gameUtil.currentRoomGroup.serverName;
			strategy = groupServerName + "_";
		}
		else
        {
			strategy = "FD_";
        }

		if (this.opponentToReplay > -1)
		{
			strategy = "R" + strategy;
		}

		string roomName = strategy + DateTime.Now.ToString ("ddHHmmssfff") + UnityEngine.Random.Range (0, 9);

		// Replay and friend rooms are private, password-protected and auto-joined by their
		// creator. All other rooms are public game rooms that need two players to start.
		if ((this.opponentToReplay > -1)
			|| (this.gameUtil.gameType == GameType.FriendInvitor))
		{
			RoomSettings settings = new RoomSettings (roomName);
			settings.IsGame = true;
			settings.MaxUsers = 2;
			settings.MaxSpectators = 0;
			settings.MaxUsers = 2;
			settings.GroupId = GetGroupId ();
			settings.Extension = new RoomExtension ("DarkChessSFS2", "com.quatevio.sfs.darkchess.DarkChessRoomExtension");

			if (this.opponentToReplay > -1)
			{
				// The password is "rp" or "fd" followed by a number from 1 to 999999;
				// SendPlayAgainInviteeRoomInfo and SendFriendInvitation later forward it.
				this.roomPassword = "rp" + GetRandomPasswordNumber();
			}
			// FriendInvitor
			else
			{
				this.roomPassword = "fd" + GetRandomPasswordNumber();
			}
			settings.Password = this.roomPassword;

			this.smartFox.Send (new CreateRoomRequest (settings, true));
		}
		else
		{
			SFSGameSettings settings = new SFSGameSettings (roomName);
			settings.MaxUsers = 2;
			settings.MaxSpectators = 0;
			settings.IsPublic = true;
			settings.MinPlayersToStartGame = 2;
			settings.NotifyGameStarted = true;
			settings.Extension = new RoomExtension ("DarkChessSFS2", "com.quatevio.sfs.darkchess.DarkChessRoomExtension");
			settings.GroupId = GetGroupId();
			settings.IsGame = true;

			// In the casual group the room carries the creator's "wrt" and "prc" values, and
			// QuickJoinGame filters on the first of these.
			if(this.IsCasualRoom(groupServerName))
            {
				List<RoomVariable> variables = settings.Variables;
				if (variables == null)
				{
					variables = new List<RoomVariable>();
				}

				int winRateIntVal = GetMyWinRateIntVal();
				variables.Add(new SFSRoomVariable("wrt", winRateIntVal));

				int playedRoundCount = GetMyPlayedRoundCount();
				variables.Add(new SFSRoomVariable("prc", playedRoundCount));

				settings.Variables = variables;
			}
			
			this.smartFox.Send (new CreateSFSGameRequest (settings));
		}
	}

	/// <summary>
	/// Reduces four random bytes, read as an unsigned value, modulo 999999 and adds 1, giving 1 to
	/// 999999; for example, 1000000 gives 1 + 1 = 2.
	/// </summary>
	private static int GetRandomPasswordNumber()
	{
		byte[] bytes = new byte[4];
		using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
		{
			rng.GetBytes(bytes);
		}
		return 1 + (int)(BitConverter.ToUInt32(bytes, 0) % 999999);
	}

	private bool IsCasualRoom(string roomGroupName)
    {
		return (roomGroupName == "NR1");
	}

	/// <summary>
	/// Returns the win rate as a whole percentage, e.g. 0.473 rounds to 47; it returns 50 when no
	/// player is loaded.
	/// </summary>
	private int GetMyWinRateIntVal()
    {
		if(this.gameUtil.me != null)
        {
			float winRate = this.gameUtil.me.GetWinRateForMatching();
			return Mathf.RoundToInt(winRate * 100);
		}
		return 50;
	}

	/// <summary>
	/// Returns played rounds capped at 99999, or 0 without a player.
	/// </summary>
	private int GetMyPlayedRoundCount()
	{
		if (this.gameUtil.me != null)
		{
			int playedRoundCount = this.gameUtil.me.GetPlayedTimes();
			if(playedRoundCount > 99999)
            {
				return 99999;
            }
			return playedRoundCount;
		}
		return 0;
	}

	/// <summary>
	/// Returns the group's server name when a room group is selected, otherwise "FD", which matches
	/// CreateRoom's "FD_" prefix.
	/// </summary>
	private string GetGroupId()
	{
		string groupId = "CAS";
		if (this.gameUtil.currentRoomGroup != null)
		{
			return this.gameUtil.currentRoomGroup.serverName;
		}
		else
		{
			groupId = "FD";
		}
		return groupId;
	}

	/// <summary>
	/// Both creation outcomes only unhook the two creation listeners.
	/// </summary>
	public void OnRoomCreated(BaseEvent evt)
	{
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_ADD, OnRoomCreated);
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomCreationError);
	}
	
	public void OnRoomCreationError(BaseEvent evt)
	{
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_ADD, OnRoomCreated);
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomCreationError);
	}

	/// <summary>
	/// Sends the nickname, plus photo and gender when a player is loaded, together with the game
	/// type as an int and the fixed "vi" value. The server's "ig" reply is what HandleInitGame
	/// waits for.
	/// </summary>
	private void SendInitMeRequest()
	{
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("pnn", this.gameUtil.myNickName);
		if (this.gameUtil.me != null)
		{
			obj.PutUtfString("ppi", this.gameUtil.me.PhotoId);
			obj.PutUtfString("ps", this.gameUtil.me.Gender);
		}
		
		obj.PutInt("gt", (int) this.gameUtil.gameType);
		obj.PutInt("vi", 86);

		// The "na" flag is added only when the "nab" pref is above 0; otherwise it is left out.
		int needAd = PrefsUtil.GetInt("nab", 0, false);
		if(needAd > 0)
        {
			obj.PutBool("na", true);
		}
		// The network type is reported as "C" for carrier data, "W" for local network and "-" for
		// anything else.
		NetworkReachability internetReachability = Application.internetReachability;
		string networktype = string.Empty;
		if(internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
			networktype = "C";
        }
		else if (internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			networktype = "W";
		}
		else
        {
			networktype = "-";
        }
		obj.PutUtfString("nt", networktype);

		this.SendToServer("in.i", obj);
	}

	/// <summary>
	/// Drops the request silently unless a room is recorded, the client is connected and the last
	/// joined room is still joined; the request targets GameUtil's room.
	/// </summary>
	private void SendToServer (string command, ISFSObject sfsObj)
	{
		if ((this.gameUtil.sfsRoom != null) && (this.smartFox != null) && this.smartFox.IsConnected && (this.smartFox.LastJoinedRoom != null) && this.smartFox.LastJoinedRoom.IsJoined)
		{
			this.smartFox.Send (new ExtensionRequest (command, sfsObj, this.gameUtil.sfsRoom));
		}
	}
	
	/// <summary>
	/// Routes extension replies by command; commands other than "gr" and "ig" are ignored here.
	/// </summary>
	public void OnExtensionResponse(BaseEvent evt)
	{
		string cmd = (string)evt.Params ["cmd"];
		ISFSObject dataObject = (SFSObject)evt.Params ["params"];

		switch (cmd)
		{
			case "gr":
				HandleGetMyRecord(dataObject);
				break;
			case "ig":
				HandleInitGame (dataObject);
				break;
		}
	}

	/// <summary>
	/// Stops the timeout clock, leaves the reply in GameUtil.initGameData for the game scene, then
	/// loads that scene.
	/// </summary>
	private void HandleInitGame (ISFSObject dataObject)
	{
		this.isConnecting = false; // stop time out check

		this.gameUtil.initGameData = dataObject;

		this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

		SceneManager.LoadScene (GameUtil.SCENE_GAME);
	}

	public void BtnBackClicked()
	{
        AudioUtil.GetInstance().PlayButtonClickSound();

        // From here on, searches on this component drop the win-rate filter.
        this.needSearchWithSpecificCondition = false;

        StartCoroutine(this.BtnBackClickedCoroutine());
    }

	/// <summary>
	/// After 0.1 s it cancels with a reset, which leaves any joined room, and returns to Friends
	/// for friend games or to the main menu otherwise.
	/// </summary>
	IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(.1f);
		CancelJoinGame(true);
		if (this.gameUtil.gameType == GameType.FriendInvitor
			|| this.gameUtil.gameType == GameType.FriendInvitee)
		{
			this.gameUtil.GoToPage(this.gameObject, guiFriends.gameObject, GamePage.Friends);
		}
		else
			this.gameUtil.GoToPage (this.gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
	}
	
	/// <summary>
	/// Always unhooks the join and creation listeners. With resetTimer true it also clears the
	/// clock and retry mark, stops the timeout and leaves a joined room. With false the clock keeps
	/// running, so time spent before a QuickMatchAgain retry still counts toward the timeout.
	/// </summary>
	private void CancelJoinGame(bool resetTimer)
	{
		if (resetTimer)
		{
			this.connectionTimeUsed = 0f;
			this.lastReQuickMatchTime = 0;
			this.isConnecting = false;
		}

		if (this.smartFox != null)
		{
			this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
			this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
			this.smartFox.RemoveEventListener(SFSEvent.ROOM_ADD, OnRoomCreated);
			this.smartFox.RemoveEventListener(SFSEvent.ROOM_CREATION_ERROR, OnRoomCreationError);
			if (resetTimer && (this.smartFox != null) && (this.smartFox.LastJoinedRoom != null) && this.smartFox.LastJoinedRoom.IsJoined)
			{
				this.smartFox.Send(new LeaveRoomRequest());
			}
		}
	}

	private void FailedToFindAMatch()
	{
		CancelJoinGame(true);
		this.dialogNoMatch.ShowDialog ();
	}
	
	/// <summary>
	/// Marks the session logged out and drops GameUtil's client reference before showing the
	/// dialog.
	/// </summary>
	private void ShowNoInternetConnectionMessage()
	{
		this.isConnecting = false;
		this.gameUtil.isLoggedIn = false;
		this.gameUtil.smartFox = null;

		this.dialogNoInternet.ShowDialog ();
	}

	public void ShowPublicMessage(string message)
	{
		this.dialogMessage.SetMessage (DialogMessageType.PublicMessage, message, null);
		this.dialogMessage.ShowDialog ();
	}

	/// <summary>
	/// Adds the paused time to the clock, or fails at once if the pause outlasted the time left.
	/// For example, with a 180 s timeout and 150 s used, a 40 s pause exceeds 30 and cancels.
	/// </summary>
	public void OnPausedEvent(float secondsPaused)
	{
		if (secondsPaused > (this.connectionTimeout - this.connectionTimeUsed))
		{
			CancelJoinGame(true);
			ShowConnectionFailedDialog();

		}
		else
		{
			this.connectionTimeUsed += secondsPaused;
		}
	}

	/// <summary>
	/// Only the two play-again rejection types send the player to the rooms page.
	/// </summary>
	private void MessageDialogClosed(DialogMessageType dialogMessageType)
	{
		if ((dialogMessageType == DialogMessageType.PlayAgainInvitationRejected)
		|| (dialogMessageType == DialogMessageType.PlayAgainInvitationAutoRejected))
		{
			if(this.guiGate.gameObject.activeInHierarchy)
            {
				guiGate.HideGate(true);
            }
			this.gameUtil.GoToPage(gameObject, guiRooms.gameObject, GamePage.Rooms);
		}
	}

	/// <summary>
	/// Creates the room only with a room group, a live connection and a login; otherwise nothing is
	/// sent while isConnecting stays true, so the timeout ends the wait.
	/// </summary>
	private void CreateReplayRoom ()
	{
		if ((this.gameUtil.currentRoomGroup != null) && (this.smartFox != null) && this.smartFox.IsConnected && this.gameUtil.isLoggedIn)
		{
			this.CreateRoom ();
		}
	}

	/// <summary>
	/// Sends the room id, password and nickname to the opponent as a private message, then
	/// schedules a resend.
	/// </summary>
	private void SendPlayAgainInviteeRoomInfo(Room room)
	{
		if ((room != null) && (this.gameUtil.me != null) && (this.opponentToReplay > -1) && (this.smartFox != null))
		{
			ISFSObject obj = new SFSObject();
			obj.PutInt("ri", room.Id);
			obj.PutUtfString("pw", this.roomPassword);
			obj.PutUtfString("pnn", this.gameUtil.me.NickName);
			this.smartFox.Send(new PrivateMessageRequest("/pg_rm", this.opponentToReplay, obj));
		}

		StartCoroutine(ResendPlayAgainRoomInfo(room));
	}

	/// <summary>
	/// Waits 3 s and resends while the object is active; the counter allows two resends, so the
	/// info goes out at most three times, 3 s apart.
	/// </summary>
	IEnumerator ResendPlayAgainRoomInfo(Room room)
	{
		if(this.resendPlayAgainRoomInfoTimes < 2)
        {
			this.resendPlayAgainRoomInfoTimes++;
			yield return new WaitForSeconds(3f);
			if(this.gameObject.activeInHierarchy)
            {
				SendPlayAgainInviteeRoomInfo(room);
			}
		}
		else
        {
			yield return null;
		}
	}

	/// <summary>
	/// Ignores ids below 0 and repeats of the stored id. A new id switches to invitee mode and
	/// sends the "gr" request, whose reply leads JoinRoom to this room.
	/// </summary>
	public void OnPlayAgainRoomInfoReceived(ISFSObject sfsObj)
	{
		if ((sfsObj != null) && (this.smartFox != null) && this.smartFox.IsConnected)
		{
			int roomID = sfsObj.GetInt("ri");
			string password = sfsObj.GetUtfString("pw");

			if ((roomID > -1) && (this.playAgainRoomID != roomID))
			{
				this.gameUtil.gameType = GameType.PlayAgainInvitee;
				this.playAgainRoomID = roomID;
				this.playAgainRoomPassword = password;
				this.RefreshMyRecords();
			}
		}
	}
	
	/// <summary>
	/// Joins with the received password, leaving the current room when one is joined.
	/// </summary>
	private void JoinPlayAgainRoom()
	{
		if (this.smartFox.LastJoinedRoom != null && this.smartFox.LastJoinedRoom.IsJoined)
		{
			this.smartFox.Send(new JoinRoomRequest(this.playAgainRoomID, this.playAgainRoomPassword, this.smartFox.LastJoinedRoom.Id));
		}
		else
		{
			this.smartFox.Send(new JoinRoomRequest(this.playAgainRoomID, this.playAgainRoomPassword));
		}
		// playAgainRoomID is kept after sending, so the inviter's resends of the same room info
		// are ignored (OnPlayAgainRoomInfoReceived).
	}

	private void CreateFriendRoom()
	{
		if ((this.smartFox != null) && this.smartFox.IsConnected && this.gameUtil.isLoggedIn)
		{
			this.CreateRoom();
		}
	}

	/// <summary>
	/// Invites the selected friend with the room id, password and nickname, allowing 60 s for an
	/// answer.
	/// </summary>
	private void SendFriendInvitation(Room room)
	{
		FriendUtil fu = FriendUtil.GetInstance();

		if ((room != null) && (fu.friend != null) && (this.smartFox != null) && this.smartFox.IsConnected && this.gameUtil.isLoggedIn)
		{
			ISFSObject obj = new SFSObject();
			obj.PutInt("ri", room.Id);
			obj.PutUtfString("pw", this.roomPassword);
			if (this.gameUtil.me != null)
			{
				obj.PutUtfString("pnn", this.gameUtil.me.NickName);
			}

			List<object> invitees = new List<object>();
			invitees.Add(fu.friend);

			this.smartFox.Send(new InviteUsersRequest(invitees, 60, obj));
		}
	}

	/// <summary>
	/// Reads the room id and password from the stored invitation and joins, leaving any joined
	/// room; the invitation is cleared only when a join was actually sent.
	/// </summary>
	private void JoinRoomInvited()
	{
		FriendUtil fu = FriendUtil.GetInstance();

		if ((fu.invitation != null) && (this.smartFox != null) && this.smartFox.IsConnected && this.gameUtil.isLoggedIn)
		{
			ISFSObject obj = fu.invitation.Params;
			int roomID = obj.GetInt("ri");
			string password = obj.GetUtfString("pw");

			if (roomID > -1)
			{
				if (this.smartFox.LastJoinedRoom != null && this.smartFox.LastJoinedRoom.IsJoined)
				{
					this.smartFox.Send(new JoinRoomRequest(roomID, password, this.smartFox.LastJoinedRoom.Id));
				}
				else
				{
					this.smartFox.Send(new JoinRoomRequest(roomID, password));
				}
				fu.invitation = null;
			}
		}
	}

	/// <summary>
	/// Resets the search, then shows a dialog with the friend's name substituted for "#"; its
	/// button hides the gate and returns to Friends.
	/// </summary>
	public void FriendPlayInvitationRejected(User invitee)
	{
		if (invitee != null)
		{
			CancelJoinGame(true);

			string message = Localization.Get("fd_challenge_rejected", true);
			message = message.Replace("#", this.guiFriends.FriendName);
			string[] buttons = new string[] { Localization.Get("ok", true) };
			this.dialogMessage2.ShowDialog(Localization.Get("fd_challenge", true),
				message, buttons, delegate(string button) {
				if (this.guiGate.gameObject.activeInHierarchy)
                {
					guiGate.HideGate(true);
				}
				this.dialogMessage2.HideDialog(false);
				this.gameUtil.GoToPage(gameObject, this.guiFriends.gameObject, GamePage.Friends);
			});
		}
	}

	#endregion

	#region private method

	/// <summary>
	/// Drops the win-rate filter and unhooks listeners without resetting the clock, then asks the
	/// connection controller to retry after 1 s.
	/// </summary>
	private void QuickMatchAgain()
	{
		needSearchWithSpecificCondition = false;
		CancelJoinGame(false);
		StartCoroutine(ConnectAgain());
	}
	IEnumerator ConnectAgain()
    {
		yield return new WaitForSeconds(1f);
		this.connectionController.RetryConnection(true, true, false);
	}

	/// <summary>
	/// Needs a last room id, the room name saved under "lrn" and the group id saved under "lgi"; if
	/// any is missing, the rejoin data is cleared. When a room is still joined, the search resets
	/// and leaves it, and the find is sent 0.5 s later.
	/// </summary>
	private void CheckRoomExist()
	{
		if(this.smartFox.IsConnected)
        {
			int lastRoomID = this.gameUtil.GetLastRoomID(false, false);
			string lastRoomName = PrefsUtil.GetString("lrn", string.Empty, false);
			string lastGroupID = RejoinDataUtil.GetString("lgi", string.Empty, false);
			if ((lastRoomID > -1) && (lastRoomName != string.Empty) && (lastGroupID != string.Empty))
			{
				if (this.smartFox.LastJoinedRoom != null && this.smartFox.LastJoinedRoom.IsJoined)
				{
					CancelJoinGame(true);
					StartCoroutine(FindRoomWithDelay(lastRoomName, lastGroupID));
				}
				else
				{
					FindRoom(lastRoomName, lastGroupID);
				}
			}
			else
			{
				// clean data first
				this.gameUtil.CleanRejoinData();
				Debug.Log("wrong last room info");
			}
		}
        else
        {
			this.ShowNoInternetConnectionMessage();
		}
	}

	/// <summary>
	/// Searches the saved group for a room with the saved name; OnRoomFindResult removes this
	/// listener.
	/// </summary>
	private void FindRoom(string lastRoomName, string lastGroupID)
	{
		this.smartFox.AddEventListener(SFSEvent.ROOM_FIND_RESULT, OnRoomFindResult);
		MatchExpression exp = new MatchExpression(RoomProperties.NAME, StringMatch.EQUALS, lastRoomName);
		this.smartFox.Send(new FindRoomsRequest(exp, lastGroupID));
	}

	IEnumerator FindRoomWithDelay(string lastRoomName, string lastGroupID)
	{
		yield return new WaitForSeconds(0.5f);
		FindRoom(lastRoomName, lastGroupID);
	}
	
	/// <summary>
	/// A found room continues through JoinRoom to RejoinLastRoom. If none is found, the rejoin data
	/// is cleared and the player leaves, to the main menu after an auto click and otherwise to the
	/// rooms page.
	/// </summary>
	void OnRoomFindResult(BaseEvent evt)
	{
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_FIND_RESULT, OnRoomFindResult);
		List<Room> roomsList = (List<Room>)evt.Params["rooms"];
		if ((roomsList != null) && (roomsList.Count > 0))
		{
			JoinRoom();
		}
		else
        {
			this.gameUtil.CleanRejoinData();

			CancelJoinGame(false);
			if (this.isAutoClickPlay)
			{
				this.isAutoClickPlay = false;
				this.gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
			}
			else
			{
				this.gameUtil.GoToPage(gameObject, guiRooms.gameObject, GamePage.Rooms);
			}
			if (guiGate.gameObject.activeInHierarchy)
			{
				guiGate.HideGate(true);
			}
		}
	}

	/// <summary>
	/// Joins the saved room id with the fixed password "wd"; an id below 0 only logs a message.
	/// </summary>
	private void RejoinLastRoom()
	{
		int lastRoomID = this.gameUtil.GetLastRoomID(false, false);
		if (lastRoomID > -1)
		{
			this.smartFox.Send(new JoinRoomRequest(lastRoomID, "wd"));
		}
		else
		{
			Debug.Log("wrong last room id");
		}
	}

	/// <summary>
	/// Enters the game scene with initGameData null, unlike HandleInitGame, without waiting for an
	/// "ig" reply.
	/// </summary>
	private void RejoinLastRoomNow()
    {
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
		this.smartFox.RemoveEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);

		this.gameUtil.initGameData = null;
		SceneManager.LoadScene(GameUtil.SCENE_GAME);
	}
	
	#endregion

}
