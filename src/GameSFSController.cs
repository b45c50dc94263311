using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using UnityEngine.SceneManagement;

/// <summary>
/// The online game's exchange with the game server. It lives in every mode: offline and in replay
/// the members that the dialogs call act locally through GameController. Online it sends
/// "ga." + code to the room and handles the bare codes that come back; the board changes only
/// when the server's echo of a move arrives, for both players.
/// </summary>
public class GameSFSController : MonoBehaviour
{
	public GameController gameController;
	public DialogChat dialogChat;
	public DialogMessage2 dialogMessage2;
	public DialogEndedOnline dialogEndedOnline;
	public DialogConnectionLost dialogConnectionLost;
	public DialogWrongMessage dialogWrongMessage;
	public AnimSending animSending;
	public UISprite btnChatSprite;
	public DialogBetRatio dialogBetRatio;
	public UILabel lblBetRatio;
	public EffectChessSameType effectChessSameType;
	public DialogNetworkDelay dialogNetworkDelay;
	public AudioSource asCountDown;
	public UILabel lblTurnTime;

	public bool HasChatOn { get; set; }

	// Values the code does not fix.
	private const int DRAW_REQUEST_TIMES_PER_GAME = 3;
	private const int ROOMS_PLAYED_LIST_MAX = 10;
	private const int OPPONENT_NAME_LIST_MAX = 10;
	public const int REPORT_WINDOW_DAYS = 7;
	public const int REPORT_COUNT_PER_WINDOW = 10;
	/// <summary>Seconds the player to move has for a turn online.</summary>
	public const float TURN_SECONDS = 30f;
	/// <summary>The last seconds of my turn, when the countdown sound plays.</summary>
	public const float COUNTDOWN_SECONDS = 5f;
	/// <summary>Turns passed by my clock running out after which the server is told I_HAVE_TIMESUP.</summary>
	public const int AUTO_PASS_LIMIT = 3;
	/// <summary>Seconds an action I sent may wait for the server's answer before DialogNetworkDelay opens.</summary>
	public const float NETWORK_DELAY_SECONDS = 10f;

	private GameUtil gameUtil;
	private SmartFox smartFox;
	private bool hasListeners = false;
	private bool hasGameStarted = false;
	private bool isDrawRequestPending = false;
	private int drawRequestTimesRemain = DRAW_REQUEST_TIMES_PER_GAME;
	private int actionCount = 0;
	private bool hasLeftRoom = false;
	private bool isRejoining = false;
	private bool hasShownEndDialog = false;
	private int endWinnerIndex = -1;
	private EndGameType endType;
	private ChessType[] firstChessTypes = new ChessType[2];
	private float turnTimeLeft = 0;
	private int autoPassCount = 0;

	void Awake()
	{
		gameUtil = GameUtil.GetInstance();
		HasChatOn = PrefsUtil.GetBool("cho", true);
	}

	void Start()
	{
		if (gameUtil.isOnline && !gameUtil.isReplay)
		{
			smartFox = gameUtil.smartFox;
			AddListeners();
			StartCoroutine(StartOnlineGame());
		}
	}

	/// <summary>
	/// ConnectionController is not in this scene, so the queued server events are delivered here.
	/// </summary>
	void Update()
	{
		if (smartFox != null && hasListeners)
		{
			smartFox.ProcessEvents();
		}
		if (hasGameStarted && gameController.IsPlaying && turnTimeLeft > 0)
		{
			UpdateTurnClock();
		}
	}

	void OnDestroy()
	{
		RemoveListeners();
	}

	#region Server plumbing
	private void AddListeners()
	{
		if (smartFox != null && !hasListeners)
		{
			hasListeners = true;
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
			smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		}
	}

	private void RemoveListeners()
	{
		if (smartFox != null && hasListeners)
		{
			hasListeners = false;
			smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
			smartFox.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		}
	}

	/// <summary>
	/// Same guard as GUILobby: only while connected and inside the joined room.
	/// </summary>
	private void SendToServer(string code, ISFSObject obj)
	{
		if (gameUtil.isOnline && (gameUtil.sfsRoom != null) && (smartFox != null) && smartFox.IsConnected
			&& (smartFox.LastJoinedRoom != null) && smartFox.LastJoinedRoom.IsJoined)
		{
			smartFox.Send(new ExtensionRequest(ServerConstants.ACT_GAME + code, obj, gameUtil.sfsRoom));
			if (gameController != null && gameController.playerInfoController != null)
			{
				gameController.playerInfoController.RefreshLastMessageSentTime();
			}
		}
	}

	private bool IsOnlineGame()
	{
		return gameUtil.isOnline && !gameUtil.isReplay && smartFox != null;
	}

	private void OnExtensionResponse(BaseEvent evt)
	{
		string cmd = (string)evt.Params["cmd"];
		ISFSObject data = (ISFSObject)evt.Params["params"];
		if (data == null)
		{
			data = new SFSObject();
		}
		int senderIndex = data.ContainsKey(ServerConstants.PLAYER_INDEX) ? data.GetInt(ServerConstants.PLAYER_INDEX) : -1;
		bool isFromMe = senderIndex == gameUtil.MyIndex();

		switch (cmd)
		{
			case ServerConstants.GET_REJOIN_DATA:
				InitGame(data, data.GetUtfStringArray("acs"));
				break;
			case ServerConstants.START_GAME:
				hasGameStarted = true;
				PlayerInfo().RefreshPlayerIndicator(true, false, gameController.CurrentPlayerIndex);
				gameController.imgActFirst.Display();
				AudioUtil.GetInstance().PlayGameBGMusic(gameController.bgAudio);
				ResetTurnClock();
				break;
			case ServerConstants.FLIP_CHESS:
				AfterActionApplied(Flip(data.GetInt("x"), data.GetInt("y"), false), "f" + data.GetInt("x") + data.GetInt("y"));
				break;
			case ServerConstants.MOVE_CHESS:
			case ServerConstants.EAT_CHESS:
				AfterActionApplied(gameController.ApplyMove(data.GetInt("fx"), data.GetInt("fy"), data.GetInt("tx"), data.GetInt("ty")),
					"m" + data.GetInt("fx") + data.GetInt("fy") + data.GetInt("tx") + data.GetInt("ty"));
				break;
			case ServerConstants.PASS:
				gameController.PassTurn();
				AfterActionApplied(true, "p");
				break;
			case ServerConstants.DRAW_REQUEST:
				if (!isFromMe && gameController.IsPlaying)
				{
					isDrawRequestPending = true;
					gameController.messageBoard.ShowMessage(BoardMessageType.DrawRequest);
					PlayerInfo().Player2DrawRequest();
				}
				break;
			case ServerConstants.DRAW_REPLY:
				if (data.GetBool("ac"))
				{
					gameController.EndGame(-1, EndGameType.Draw);
				}
				else if (!isFromMe)
				{
					gameController.messageBoard.ShowMessage(BoardMessageType.DrawRejected);
				}
				break;
			case ServerConstants.RESIGN:
				gameController.EndGame(OtherIndex(senderIndex), EndGameType.Resign);
				break;
			case ServerConstants.PLAYER_EXIT:
				gameController.EndGame(OtherIndex(senderIndex), EndGameType.PlayerExit);
				break;
			case ServerConstants.I_HAVE_TIMESUP:
				gameController.EndGame(OtherIndex(senderIndex), EndGameType.TimesUp);
				break;
			case ServerConstants.SEND_EMOTION:
				if (!isFromMe && HasChatOn)
				{
					ShowEmotion(data.GetUtfString("em"), false);
					AudioUtil.GetInstance().PlayDefaultChatSound();
				}
				break;
			case ServerConstants.SEND_DEFINDED_SENTENCE:
				if (!isFromMe && HasChatOn)
				{
					ShowSentence(data.GetUtfString("st"), false, true);
					AudioUtil.GetInstance().PlayDefaultChatSound();
				}
				break;
			case ServerConstants.SEND_SENTENCE:
				if (!isFromMe && HasChatOn)
				{
					ShowSentence(data.GetUtfString("st"), false, false);
					dialogChat.ReceivedInputMessage(GetOpponent().NickName, data.GetUtfString("st"));
					AudioUtil.GetInstance().PlayDefaultChatSound();
				}
				break;
			case ServerConstants.THROW_ITEM:
				if (!isFromMe)
				{
					// The thrower's right side is this player's left side.
					PlayerInfo().throwItemController.PlayThrowAnmation((ThrowItemType)data.GetInt("it"), !data.GetBool("tr"), false);
				}
				break;
			case ServerConstants.BUY_THROW_ITEM:
				gameUtil.throwItemsCountList[data.GetInt("it")] = data.GetInt("ic");
				PlayerInfo().RefreshThrowItemCounts();
				PlayerInfo().FinishBuyThrowItemProcess();
				break;
			case ServerConstants.REPORT_OPPONENT:
				if (dialogEndedOnline.gameObject.activeInHierarchy)
				{
					dialogEndedOnline.dialogReportPlayer.OnReportResult(data.GetBool("ok"), GetOpponentPlayerID());
				}
				else
				{
					PlayerInfo().dialogReport.OnReportResult(data.GetBool("ok"), GetOpponentPlayerID());
				}
				break;
			case ServerConstants.SEND_FRIEND_INVIT:
				PlayerInfo().OnSendFriendInvitationResponse(data, GetOpponent().NickName);
				break;
			case ServerConstants.GET_ACHIEVEMENT:
				PlayerInfo().HandleAchievementReceived(data);
				break;
			case ServerConstants.ALIVE:
				PlayerInfo().RefreshNetworkStatus(false);
				PlayerInfo().RefreshOpponentNetworkStatus(data.ContainsKey("ol") && !data.GetBool("ol"));
				break;
			case ServerConstants.FORCE_REJOIN:
				StartCoroutine(RejoinWithDisconnection());
				break;
			case ServerConstants.PLAYAGAIN_WANT:
				if (!isFromMe)
				{
					dialogEndedOnline.OnWantToPlayAgainMsgReceived(data.GetInt("ui"));
				}
				break;
			case ServerConstants.PLAYAGAIN_EXIT:
				if (!isFromMe)
				{
					dialogEndedOnline.OnExitPlayAgainReceived();
				}
				break;
		}
	}

	private void OnConnectionLost(BaseEvent evt)
	{
		gameUtil.isLoggedIn = false;
		RemoveListeners();
		ReportUtil.GetInstance().AddAction("?Connection lost in game");
		if (gameController.IsPlaying && !isRejoining)
		{
			dialogConnectionLost.gameObject.SetActive(true);
		}
	}
	#endregion

	#region Game start and rejoin
	/// <summary>
	/// Waits one frame so that GameController's Start has run, then builds the game from the
	/// "ig" data the lobby stored, or asks the server for the rejoin data.
	/// </summary>
	private IEnumerator StartOnlineGame()
	{
		yield return null;

		if (gameUtil.initGameData != null)
		{
			InitGame(gameUtil.initGameData, null);
		}
		else
		{
			SendToServer(ServerConstants.GET_REJOIN_DATA, new SFSObject());
		}
	}

	/// <summary>
	/// Players "pid0/1" (id), "pnn0/1" (name), "ppi0/1" (photo), "ps0/1" (gender), "vi0/1"
	/// (version); the arrangement "ar" (32 OriginalIndex values, cell k = (k/8, k%8)); records by
	/// id ("gre", "con", "rp" + id). Players[0] moves first. A rejoin's "gd" carries the same keys
	/// plus "acs", the actions so far ("fXY", "mXYXY", "p"), replayed in order.
	/// </summary>
	private void InitGame(ISFSObject data, string[] actions)
	{
		bool isRejoin = actions != null;
		Player[] players = gameController.Players;
		for (int i = 0; i < 2; i++)
		{
			string id = data.GetUtfString("pid" + i);
			Player player;
			if (id == gameUtil.myId && gameUtil.me != null)
			{
				player = gameUtil.me;
				player.index = i;
			}
			else
			{
				player = new Player(i, id, data.GetUtfString("pnn" + i) ?? string.Empty, data.GetUtfString("ppi" + i) ?? GameUtil.DEFAULT_PHOTO,
					data.GetInt("vi" + i), data.GetUtfString("ps" + i) ?? string.Empty);
				if (id == gameUtil.myId)
				{
					gameUtil.me = player;
				}
			}
			player.isAI = false;
			player.isRed = i == 0;
			players[i] = player;
		}

		gameUtil.betRatio = 1;
		PlayerInfo().InitPlayerInfoDisplay(true);
		RefreshPlayers(data, -1);
		gameController.CreateBoard(data.GetIntArray("ar"));
		gameController.ShowEatenChesses(true);

		ReportUtil reportUtil = ReportUtil.GetInstance();
		actionCount = 0;
		if (isRejoin)
		{
			if (gameUtil.currentRoomGroup == null)
			{
				// After an app restart the lobby has not set it.
				gameUtil.SetCurrentRoomGroupByID(RejoinDataUtil.GetString(RejoinDataUtil.LastGroupID));
			}
			autoPassCount = RejoinDataUtil.GetInt(RejoinDataUtil.AutoPassCountOnFewTime);
			foreach (string action in actions)
			{
				ReplayAction(new MyAction(action, 0));
			}
			reportUtil.RejoinedGame();
			PlayerInfo().SetPlayersColoursForRejoin(players);
			hasGameStarted = true;
			gameUtil.isRejoin = false;
			ResetTurnClock();
		}
		else
		{
			reportUtil.LogInitialGameData(players, gameController.Grids);
			SaveNewGameData();
		}
		reportUtil.ResetDisconnectionTypeStatus();
		reportUtil.LogNetworkType();
		AdsUtil.GetInstance().CacheInterstitial();

		PlayerInfo().InitBottomPanel(gameUtil.currentRoomGroup);
		if (gameUtil.throwItemsCountList != null)
		{
			PlayerInfo().RefreshThrowItemCounts();
		}
		PlayerInfo().CheckToShowAddFriendButton();
		PlayerInfo().SetChatBlockStatus(HasChatOn);
		// Refills the report count once the 7-day window has passed.
		GetDaysDifferenceFromLastReportDate();

		SaveActionData();
		SendDisconnectionInfo();
		if (!isRejoin)
		{
			SendToServer(ServerConstants.BOARD_INITED, new SFSObject());
		}
	}

	private void ReplayAction(MyAction action)
	{
		string s = action.ActionString;
		switch (action.GetCommand())
		{
			case "f":
				Flip(s[1] - '0', s[2] - '0', true);
				break;
			case "m":
				gameController.ApplyMove(s[1] - '0', s[2] - '0', s[3] - '0', s[4] - '0');
				break;
			case "p":
				gameController.PassTurn();
				break;
		}
		actionCount++;
	}

	/// <summary>
	/// Rejoin and report keys of a new game (RejoinDataUtil file "rdata").
	/// </summary>
	private void SaveNewGameData()
	{
		Player[] players = gameController.Players;
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastRoomID, gameUtil.sfsRoom != null ? gameUtil.sfsRoom.Id : -1);
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastGameType, (int)gameUtil.gameType);
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastGroupID, gameUtil.currentRoomGroup != null ? gameUtil.currentRoomGroup.serverName : "FD");
		RejoinDataUtil.SaveValue(RejoinDataUtil.BetRatio2, (int)gameUtil.betRatio, true);
		RejoinDataUtil.SaveStringArray(RejoinDataUtil.LastPlayerIDs, new string[] { players[0].ID, players[1].ID });
		RejoinDataUtil.SaveValue(RejoinDataUtil.DrawRequestTimesRemain, drawRequestTimesRemain);
		RejoinDataUtil.SaveValue(RejoinDataUtil.MyKingDeadIn10Steps, false);
		RejoinDataUtil.SaveValue(RejoinDataUtil.MyKingSurroundBy2Soldiers, false);
		RejoinDataUtil.SaveValue(RejoinDataUtil.MyKingKilledAfterFlipOrNeverFlip, false);
		RejoinDataUtil.SaveValue(RejoinDataUtil.HasReported, false);
		RejoinDataUtil.SaveValue(RejoinDataUtil.AutoPassCountOnFewTime, 0);
	}

	/// <summary>
	/// ApplyFlip, noting the type of each player's first flip. In a ratio room the two types fix the
	/// bet ratio (GameUtil.GetBetRatio), shown and sent as SET_BET_RATIO "br"; a flip replayed on a
	/// rejoin sets it again without showing or sending it.
	/// </summary>
	private bool Flip(int x, int y, bool isReplayed)
	{
		int flipper = gameController.CurrentPlayerIndex;
		Chess chess = gameController.GetGrid(x, y).chess;
		if (!gameController.ApplyFlip(x, y))
		{
			return false;
		}
		if (firstChessTypes[flipper] == 0)
		{
			firstChessTypes[flipper] = chess.Type;
			if (firstChessTypes[OtherIndex(flipper)] != 0 && gameUtil.currentRoomGroup != null && gameUtil.currentRoomGroup.IsRatioRoom())
			{
				gameUtil.betRatio = gameUtil.GetBetRatio(firstChessTypes[0], firstChessTypes[1]);
				RejoinDataUtil.SaveValue(RejoinDataUtil.BetRatio2, (int)gameUtil.betRatio, true);
				lblBetRatio.text = gameUtil.GetBetRatioText();
				if (!isReplayed)
				{
					dialogBetRatio.ShowDialog();
					effectChessSameType.gameObject.SetActive(firstChessTypes[0] == firstChessTypes[1]);
					ISFSObject obj = new SFSObject();
					obj.PutInt("br", (int)gameUtil.betRatio);
					SendToServer(ServerConstants.SET_BET_RATIO, obj);
				}
			}
		}
		return true;
	}

	/// <summary>
	/// "lat" (last action time), "lai" (actions applied) and "lbr" (each cell's
	/// Chess.GetStringForSave, "-" when empty, joined by ",").
	/// </summary>
	private void SaveActionData()
	{
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastActionTime, DateTime.Now.ToString("MM/dd/yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastActionID, actionCount);

		string[] cells = new string[32];
		for (int k = 0; k < 32; k++)
		{
			Chess chess = gameController.GetGrid(k / GameController.COLUMNS, k % GameController.COLUMNS).chess;
			cells[k] = chess != null ? chess.GetStringForSave() : "-";
		}
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastBoardData, string.Join(",", cells), true);
	}

	/// <summary>
	/// Tells the server about the last game left by a disconnection ("drn", "doi"), then forgets it.
	/// </summary>
	private void SendDisconnectionInfo()
	{
		string roomName = RejoinDataUtil.GetString(RejoinDataUtil.DisconRoomName, string.Empty);
		string opponentID = RejoinDataUtil.GetString(RejoinDataUtil.DisconOpponentID, string.Empty);
		if (roomName != string.Empty && opponentID != string.Empty)
		{
			ISFSObject obj = new SFSObject();
			obj.PutUtfString("drn", roomName);
			obj.PutUtfString("doi", opponentID);
			SendToServer(ServerConstants.SET_LAST_GAME_DISCON, obj);
			gameUtil.CleanDisconnectionInfo();
		}
	}

	private void AfterActionApplied(bool applied, string actionLog)
	{
		CancelInvoke("ShowNetworkDelay");
		if (animSending.gameObject.activeSelf)
		{
			animSending.gameObject.SetActive(false);
		}
		if (gameController.LastSelectedChess != null)
		{
			gameController.LastSelectedChess.SetAlpha(false);
		}
		if (applied)
		{
			ResetTurnClock();
			actionCount++;
			ReportUtil.GetInstance().AddAction(actionLog);
			SaveActionData();
		}
		else if (gameController.IsPlaying)
		{
			// The boards no longer agree: back to the menu, which rejoins the room.
			dialogWrongMessage.ShowDialog();
		}
	}
	#endregion

	#region Moves (called by GameController)
	public void SendFlip(int x, int y)
	{
		if (hasGameStarted)
		{
			ISFSObject obj = new SFSObject();
			obj.PutInt("x", x);
			obj.PutInt("y", y);
			SendAction(ServerConstants.FLIP_CHESS, obj);
		}
	}

	/// <summary>
	/// A move onto an occupied cell is sent as EAT_CHESS, otherwise MOVE_CHESS.
	/// </summary>
	public void SendMove(int fromX, int fromY, int toX, int toY)
	{
		if (hasGameStarted)
		{
			ISFSObject obj = new SFSObject();
			obj.PutInt("fx", fromX);
			obj.PutInt("fy", fromY);
			obj.PutInt("tx", toX);
			obj.PutInt("ty", toY);
			bool isEat = gameController.GetGrid(toX, toY).chess != null;
			SendAction(isEat ? ServerConstants.EAT_CHESS : ServerConstants.MOVE_CHESS, obj);
		}
	}

	private void SendAction(string code, ISFSObject obj)
	{
		SendToServer(code, obj);
		animSending.gameObject.SetActive(true);
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastActionTime, DateTime.Now.ToString("MM/dd/yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
		CancelInvoke("ShowNetworkDelay");
		Invoke("ShowNetworkDelay", NETWORK_DELAY_SECONDS);
	}

	/// <summary>
	/// The action sent NETWORK_DELAY_SECONDS ago has no answer: DialogNetworkDelay rejoins by itself.
	/// </summary>
	private void ShowNetworkDelay()
	{
		if (gameController.IsPlaying)
		{
			dialogNetworkDelay.ShowDialog();
		}
	}
	#endregion

	#region Draw, resign, pass
	/// <summary>
	/// The in-game menu's draw button. Offline the other local player answers on the MessageBoard;
	/// the AI always refuses.
	/// </summary>
	public void SendDrawRequest()
	{
		if (!gameController.IsPlaying || drawRequestTimesRemain < 1)
		{
			return;
		}
		drawRequestTimesRemain--;
		PlayerInfo().Player1DrawRequest();
		if (IsOnlineGame())
		{
			RejoinDataUtil.SaveValue(RejoinDataUtil.DrawRequestTimesRemain, drawRequestTimesRemain);
			SendToServer(ServerConstants.DRAW_REQUEST, new SFSObject());
		}
		else if (gameUtil.isVSLocallyWithAI)
		{
			gameController.messageBoard.ShowMessage(BoardMessageType.DrawRejected);
		}
		else
		{
			isDrawRequestPending = true;
			gameController.messageBoard.ShowMessage(BoardMessageType.DrawRequest);
		}
	}

	/// <summary>
	/// Acts once per request: MessageBoard may call it again on its timeout after a click.
	/// </summary>
	public void ReplyDrawRequest(bool accept)
	{
		if (!isDrawRequestPending)
		{
			return;
		}
		isDrawRequestPending = false;
		if (IsOnlineGame())
		{
			ISFSObject obj = new SFSObject();
			obj.PutBool("ac", accept);
			SendToServer(ServerConstants.DRAW_REPLY, obj);
		}
		else if (accept)
		{
			gameController.EndGame(-1, EndGameType.Draw);
		}
		else
		{
			gameController.messageBoard.ShowMessage(BoardMessageType.DrawRejected);
		}
	}

	public void ResignNow()
	{
		if (IsOnlineGame())
		{
			SendToServer(ServerConstants.RESIGN, new SFSObject());
		}
		else
		{
			int loserIndex = gameUtil.isVSLocallyWithAI ? 0 : gameController.CurrentPlayerIndex;
			gameController.EndGame(OtherIndex(loserIndex), EndGameType.Resign);
		}
	}

	public void TellServerToPass(bool isAutoPass, bool byPlayer)
	{
		if (IsOnlineGame())
		{
			ISFSObject obj = new SFSObject();
			obj.PutBool("ap", isAutoPass);
			SendToServer(ServerConstants.PASS, obj);
		}
		else
		{
			gameController.PassTurn();
		}
	}

	/// <summary>
	/// After the no-flip-no-capture limit. Offline it ends at once; online the end comes with the
	/// server's DRAW_REPLY ("ac" true, "fd" true), sent by the client whose move hit the limit.
	/// </summary>
	public void ForceDrawGame(bool sendMessageToServer)
	{
		gameController.dialogMessage.HideDialog(false);
		if (IsOnlineGame())
		{
			if (sendMessageToServer)
			{
				ISFSObject obj = new SFSObject();
				obj.PutBool("ac", true);
				obj.PutBool("fd", true);
				SendToServer(ServerConstants.DRAW_REPLY, obj);
			}
		}
		else
		{
			gameController.EndGame(-1, EndGameType.Draw);
		}
	}

	private int OtherIndex(int index)
	{
		return (index + 1) % 2;
	}

	private void ResetTurnClock()
	{
		turnTimeLeft = TURN_SECONDS;
		AudioUtil.GetInstance().StopCountDownSound(asCountDown);
	}

	/// <summary>
	/// The clock of the player to move, shown in lblTurnTime; the countdown sound plays in my last
	/// COUNTDOWN_SECONDS. When my time runs out the pass prompt closes and the turn passes by itself;
	/// after AUTO_PASS_LIMIT such passes the server is told I_HAVE_TIMESUP, and its "ht" ends the game.
	/// </summary>
	private void UpdateTurnClock()
	{
		turnTimeLeft -= Time.deltaTime;
		lblTurnTime.text = Mathf.CeilToInt(turnTimeLeft).ToString();
		if (gameController.CurrentPlayerIndex != gameUtil.MyIndex())
		{
			return;
		}
		if (turnTimeLeft <= COUNTDOWN_SECONDS && !asCountDown.isPlaying)
		{
			AudioUtil.GetInstance().PlayCountDownSound(asCountDown);
		}
		if (turnTimeLeft <= 0)
		{
			AudioUtil.GetInstance().StopCountDownSound(asCountDown);
			gameController.messageBoard.AutoHidePassDialog();
			TellServerToPass(true, false);
			autoPassCount++;
			RejoinDataUtil.SaveValue(RejoinDataUtil.AutoPassCountOnFewTime, autoPassCount);
			if (autoPassCount >= AUTO_PASS_LIMIT)
			{
				SendToServer(ServerConstants.I_HAVE_TIMESUP, new SFSObject());
			}
		}
	}
	#endregion

	#region End of an online game
	/// <summary>
	/// Called by GameController.EndGame online, after the history is saved.
	/// </summary>
	public void OnGameEnded(int winnerIndex, EndGameType endType)
	{
		endWinnerIndex = winnerIndex;
		this.endType = endType;
		AudioUtil.GetInstance().StopCountDownSound(asCountDown);
		// An ended game is not rejoined; the other rejoin keys stay for the game report.
		RejoinDataUtil.SaveValue(RejoinDataUtil.LastRoomID, -1);

		SaveToList(RejoinDataUtil.RoomsPlayedList, gameUtil.currentRoomGroup != null ? gameUtil.currentRoomGroup.serverName : "FD", ROOMS_PLAYED_LIST_MAX);
		Player opponent = GetOpponent();
		if (opponent != null)
		{
			SaveToList(RejoinDataUtil.OpponentNameList, opponent.ID + "_" + opponent.NickName, OPPONENT_NAME_LIST_MAX);
		}
		gameUtil.playedOnlineGameTimes++;

		if (gameUtil.NeedDisplayInterstitial())
		{
			AdsUtil.GetInstance().DisplayInterstitial(this, gameController.bgAudio);
		}
		else
		{
			AfterViewedEndGameInterstitial();
		}
	}

	/// <summary>
	/// Appends to a saved string list, keeping only the last max entries.
	/// </summary>
	private void SaveToList(string key, string value, int max)
	{
		List<string> list = new List<string>();
		string[] saved = RejoinDataUtil.GetStringArray(key);
		if (saved != null)
		{
			list.AddRange(saved);
		}
		list.Add(value);
		if (list.Count > max)
		{
			list.RemoveRange(0, list.Count - max);
		}
		RejoinDataUtil.SaveStringArray(key, list.ToArray());
	}

	public void AfterViewedEndGameInterstitial()
	{
		if (hasShownEndDialog)
		{
			return;
		}
		hasShownEndDialog = true;
		AudioUtil.GetInstance().ResumeGameBGMusic(gameController.bgAudio);

		// SetGameResult swaps the array it is given, so the dialog gets a copy.
		Player[] players = new Player[] { gameController.Players[0], gameController.Players[1] };
		dialogEndedOnline.InitData(players, endWinnerIndex, endWinnerIndex == gameUtil.MyIndex(), endType);
		dialogEndedOnline.gameObject.SetActive(true);
	}

	public void TellOpponentIHaveLeftRoom()
	{
		SendToServer(ServerConstants.PLAYAGAIN_EXIT, new SFSObject());
	}

	/// <summary>
	/// "ui" is this client's SmartFox user id, the target of the "/pg_rm" private message.
	/// </summary>
	public void TellOpponentIWantToPlayAgain()
	{
		ISFSObject obj = new SFSObject();
		obj.PutInt("ui", smartFox != null && smartFox.MySelf != null ? smartFox.MySelf.Id : -1);
		SendToServer(ServerConstants.PLAYAGAIN_WANT, obj);
	}

	public void LeaveRoom()
	{
		if (hasLeftRoom || !IsOnlineGame())
		{
			return;
		}
		hasLeftRoom = true;
		if (smartFox.IsConnected && smartFox.LastJoinedRoom != null)
		{
			smartFox.Send(new LeaveRoomRequest());
		}
		RemoveListeners();
		gameUtil.CleanRejoinData();
	}
	#endregion

	#region Connection loss
	/// <summary>
	/// As DialogWrongMessage: back to the main menu, which reconnects and rejoins the last room.
	/// </summary>
	public void RejoinNow()
	{
		RemoveListeners();
		gameUtil.rejoinAfterConnectionLost = true;
		gameUtil.showGate = true;
		SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
	}

	public IEnumerator RejoinWithDisconnection()
	{
		if (isRejoining)
		{
			yield break;
		}
		isRejoining = true;
		RemoveListeners();
		if (smartFox != null && smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
		gameUtil.isLoggedIn = false;
		yield return null;
		RejoinNow();
	}
	#endregion

	#region Chat, items, report, friend
	/// <summary>
	/// The chat button's handler.
	/// </summary>
	public void BtnChatClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		dialogChat.Show();
	}

	public void ShowEmotion(string emotionKey, bool isMe)
	{
		PlayerInfo().ShowEmotion(gameController.CurrentPlayerIndex, gameController.IsMenuDisplayed, emotionKey, isMe);
	}

	public void SendEmotion(string emotionKey)
	{
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("em", emotionKey);
		SendToServer(ServerConstants.SEND_EMOTION, obj);
	}

	public void ShowSentence(string sentence, bool isMe, bool isDefined)
	{
		PlayerInfo().ShowSentence(gameController.CurrentPlayerIndex, gameController.IsMenuDisplayed, sentence, isMe, isDefined);
	}

	public void SendDefinedSentence(string sentenceId)
	{
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("st", sentenceId);
		SendToServer(ServerConstants.SEND_DEFINDED_SENTENCE, obj);
	}

	public void SendPlayerInputMessage(string message)
	{
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("st", message);
		SendToServer(ServerConstants.SEND_SENTENCE, obj);
	}

	public void TellServerThrowItem(ThrowItemType type, bool isTargetRightSide)
	{
		ISFSObject obj = new SFSObject();
		obj.PutInt("it", (int)type);
		obj.PutBool("tr", isTargetRightSide);
		SendToServer(ServerConstants.THROW_ITEM, obj);
	}

	/// <summary>
	/// The reply "bti" gives the item's new stock ("it", "ic").
	/// </summary>
	public void TellServerBuyThrowItem(int itemIndex)
	{
		ISFSObject obj = new SFSObject();
		obj.PutInt("it", itemIndex);
		SendToServer(ServerConstants.BUY_THROW_ITEM, obj);
	}

	public void ReportOpponent(bool speech, bool sexual, bool cheat, bool slow)
	{
		ISFSObject obj = new SFSObject();
		obj.PutUtfString("oi", GetOpponentPlayerID());
		obj.PutBool("sp", speech);
		obj.PutBool("sx", sexual);
		obj.PutBool("ch", cheat);
		obj.PutBool("sl", slow);
		SendToServer(ServerConstants.REPORT_OPPONENT, obj);
	}

	public void SendAddFriendRequest()
	{
		Player opponent = GetOpponent();
		if (opponent != null)
		{
			FriendUtil friendUtil = FriendUtil.GetInstance();
			friendUtil.SendAddFriendRequest(smartFox, gameUtil, long.Parse(opponent.ID), opponent.NickName,
				gameUtil.GetPhotoIDInt(opponent.PhotoId), friendUtil.friendCount);
		}
	}
	#endregion

	#region Players
	/// <summary>
	/// Refreshes the player panel from GameController.Players; data holds the records by id and
	/// currentPlayerIndex a player to mark as moving (-1: none).
	/// </summary>
	public void RefreshPlayers(ISFSObject data, int currentPlayerIndex)
	{
		PlayerInfoController playerInfoController = PlayerInfo();
		playerInfoController.UpdatePlayerInfoDisplay(gameController.Players);
		if (data != null)
		{
			playerInfoController.SetPlayersRecords(gameController.Players, data);
		}
		if (currentPlayerIndex > -1)
		{
			playerInfoController.RefreshPlayerIndicator(gameUtil.isOnline, false, currentPlayerIndex);
		}
	}

	private PlayerInfoController PlayerInfo()
	{
		return gameController.playerInfoController;
	}

	private Player GetOpponent()
	{
		int myIndex = gameUtil.MyIndex();
		if (gameUtil.isOnline && myIndex > -1 && gameController != null && gameController.Players != null)
		{
			return gameController.Players[OtherIndex(myIndex)];
		}
		return null;
	}

	public string GetOpponentPlayerID()
	{
		Player opponent = GetOpponent();
		return opponent != null ? opponent.ID : string.Empty;
	}

	/// <summary>
	/// Days since the last report ("lrd"); once the 7-day window has passed the report count
	/// ("rcl") is refilled.
	/// </summary>
	public double GetDaysDifferenceFromLastReportDate()
	{
		DateTime lastReportDate;
		if (!DateTime.TryParseExact(PrefsUtil.GetString(PrefsUtil.LastReportPlayerDate, string.Empty), "MM/dd/yyyy",
			System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastReportDate))
		{
			lastReportDate = DateTime.MinValue;
		}
		double days = (DateTime.Now - lastReportDate).TotalDays;
		if (days >= REPORT_WINDOW_DAYS)
		{
			PrefsUtil.SaveValue(PrefsUtil.ReportPlayerCountLeft, REPORT_COUNT_PER_WINDOW);
		}
		return days;
	}

	/// <summary>
	/// Saves "k2s" when my King has two or more enemy Soldiers beside it; the end dialog then asks
	/// the server for a fairer board next time.
	/// </summary>
	public void CheckIsMyKingSurroundBy2Soldiers()
	{
		Player me = gameUtil.me;
		if (me == null || me.chesses == null)
		{
			return;
		}
		foreach (Chess chess in me.chesses)
		{
			if (chess != null && chess.Type == ChessType.King && !chess.IsEaten && chess.Grid != null)
			{
				int soldiers = 0;
				int[,] around = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };
				for (int i = 0; i < 4; i++)
				{
					int x = chess.GetX() + around[i, 0];
					int y = chess.GetY() + around[i, 1];
					if (x > -1 && x < GameController.ROWS && y > -1 && y < GameController.COLUMNS)
					{
						Chess next = gameController.GetGrid(x, y).chess;
						if (next != null && next.Type == ChessType.Soldier && next.Owner != me)
						{
							soldiers++;
						}
					}
				}
				if (soldiers >= 2)
				{
					RejoinDataUtil.SaveValue(RejoinDataUtil.MyKingSurroundBy2Soldiers, true);
				}
			}
		}
	}

	public void ShowSystemMessage(string locKey, bool flag)
	{
		QuickDialog.GetInstance().Show(Localization.Get(locKey));
	}
	#endregion
}
