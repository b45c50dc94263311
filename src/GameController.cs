using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// The board and the turns: creates the 32 pieces, takes the taps on the cells, applies flips, moves
/// and captures for the player to move, lets the AI answer offline, ends the game and starts the
/// replay. Online, GameSFSController sends the taps and hands the server's answers back to ApplyFlip
/// and ApplyMove, so both modes change the board through the same code.
/// </summary>
public class GameController : MonoBehaviour {
	/// <summary>Seconds the AI waits before it answers.</summary>
	public const float AI_DELAY = 1f;
	/// <summary>Moves in a row the local player may make with the same piece before "cannot_move".</summary>
	public const int SAME_STEPS_LIMIT = 6;
	/// <summary>Turns in a row without a flip or a capture before the game is drawn.</summary>
	public const int NO_FLIP_EAT_LIMIT = 50;
	/// <summary>Seconds of pause after which an online game rejoins its room.</summary>
	public const float PAUSE_REJOIN_SECONDS = 30f;
	/// <summary>Board geometry in boardParent space: x is the row (top to bottom), y the column.</summary>
	public const int ROWS = 4;
	public const int COLUMNS = 8;
	public const float CELL_SIZE = 100f;
	public const float BOARD_LEFT = -400f;
	public const float BOARD_TOP = 200f;

	/// <summary>Result texts by history end code (HistoryController's codes; 0 is a draw).</summary>
	private static readonly string[] endTextKeys = {
		"replay_end_draw", "replay_end_red_win", "replay_end_black_win", "replay_end_red_resign", "replay_end_black_resign",
		"replay_end_red_timeup", "replay_end_black_timeup", "replay_end_red_exit", "replay_end_black_exit"
	};

	public PlayerInfoController playerInfoController;
	public GameSFSController gameSFSController;
	public HistoryController historyController;
	public AIController aiController;
	public ChessEatenController chessEatenController;
	public DialogMessage dialogMessage;
	public DialogAudio dialogAudio;
	public MessageBoard messageBoard;
	public ImgActFirst imgActFirst;
	public KingKilledEffect kingKilledEffect;
	public ExplosionEffect explosionEffect;
	public GameObject panMenu;
	public UISprite chessIndicator;
	public AudioSource bgAudio;
	public AudioClip sfxMove;
	public AudioClip sfxEat;
	public AudioClip sfxBomb;
	public AudioClip sfxKingDead;
	public GameObject chessPrefab;
	public GameObject chessEatenPrefab;
	public Transform boardParent;
	public Transform chessEatenParent1;
	public Transform chessEatenParent2;
	public List<Chess> chessEatenList1;
	public List<Chess> chessEatenList2;
	public Player[] Players;
	private Grid[,] grids;
	private GameUtil gameUtil;
	private bool isReplayGame;
	private bool hasChosenColor;
	private bool hasEnded;
	private Chess selectedChess;
	private Chess sameStepsChess;
	private int sameStepsCount;
	private int noFlipEatCount;

	public Grid[,] Grids { get { return grids; } }
	public bool IsPlaying { get; private set; }
	public bool IsMenuDisplayed { get { return panMenu.activeSelf; } }
	public Chess LastSelectedChess { get; private set; }
	public Chess MyLastChess { get; private set; }
	public Chess OppLastChess { get; private set; }
	public Chess OppCurrentChess { get; set; }
	public int CurrentPlayerIndex { get; private set; }

	#region MonoBehaviour methods
	/// <summary>
	/// Everything HistoryController may touch in its own Start is allocated here, before any Start.
	/// </summary>
	private void Awake() {
		gameUtil = GameUtil.GetInstance();
		Players = new Player[2];
		grids = new Grid[ROWS, COLUMNS];
		for (int x = 0; x < ROWS; x++) {
			for (int y = 0; y < COLUMNS; y++) {
				Grid grid = new Grid();
				grid.x = x;
				grid.y = y;
				grid.posTopLeft = new Vector2(BOARD_LEFT + y * CELL_SIZE, BOARD_TOP - x * CELL_SIZE);
				grid.posBottomRight = new Vector2(BOARD_LEFT + (y + 1) * CELL_SIZE, BOARD_TOP - (x + 1) * CELL_SIZE);
				grids[x, y] = grid;
			}
		}
		chessEatenList1 = new List<Chess>();
		chessEatenList2 = new List<Chess>();
		gameUtil.SetCurrentGamePage(GamePage.InGame, gameObject);
		AdsUtil.GetInstance().gameController = this;
		gameUtil.chessIndicator = chessIndicator;
	}

	/// <summary>
	/// Replay: HistoryController drives the board. Online: GameSFSController sets the players and
	/// calls CreateBoard. Offline: Players[0] is the local player and moves first.
	/// </summary>
	private void Start() {
		isReplayGame = gameUtil.isReplay;
		playerInfoController.Init(gameUtil, this, gameSFSController);
		aiController.Init(gameUtil, this);
		ResetSameStepsToMove(null);
		if (isReplayGame) {
			historyController.StartReplayGameLocally();
			return;
		}
		if (gameUtil.isOnline) {
			return;
		}
		if (gameUtil.me == null) {
			string myName = string.IsNullOrEmpty(gameUtil.myNickName) ? Localization.Get("player_1") : gameUtil.myNickName;
			gameUtil.me = new Player(0, gameUtil.myId, myName, GameUtil.DEFAULT_PHOTO, 0, "N");
		}
		gameUtil.me.index = 0;
		gameUtil.me.isAI = false;
		Players[0] = gameUtil.me;
		string secondName = gameUtil.isVSLocallyWithAI ? Localization.Get("computer") : Localization.Get("player_2");
		Players[1] = new Player(1, "local_player_2", secondName, GameUtil.DEFAULT_PHOTO, 0, "N");
		Players[1].isAI = gameUtil.isVSLocallyWithAI;
		CreateBoard(null);
		playerInfoController.UpdatePlayerInfoDisplay(Players);
		playerInfoController.RefreshPlayerIndicator(false, false, 0);
		ShowEatenChesses(true);
		imgActFirst.Display();
		AudioUtil.GetInstance().PlayGameBGMusic(bgAudio);
	}

	private void OnDestroy() {
		if (AdsUtil.GetInstance().gameController == this) {
			AdsUtil.GetInstance().gameController = null;
		}
		if (isReplayGame) {
			gameUtil.isReplay = false;
			gameUtil.isReplayAfterPlaying = false;
		}
	}
	#endregion

	public Grid GetGrid(int x, int y) {
		return grids[x, y];
	}

	public Player GetPlayer(int index) {
		return Players[index];
	}

	/// <summary>
	/// Cell k is (k / 8, k % 8); a null entry empties the cell. Overwrites the whole board.
	/// </summary>
	public void FillGrids(Chess[] chesses) {
		for (int k = 0; k < ROWS * COLUMNS; k++) {
			Grid grid = grids[k / COLUMNS, k % COLUMNS];
			Chess chess = chesses[k];
			grid.chess = chess;
			if (chess != null) {
				chess.Grid = grid;
				Vector2 pos = grid.GetChessPosition();
				chess.transform.localPosition = new Vector3(pos.x, pos.y, chess.transform.localPosition.z);
			}
		}
	}

	/// <summary>
	/// Creates both players' pieces (OriginalIndex 0-15 for Players[0], 16-31 for Players[1]) and
	/// deals them: cell k gets the piece whose OriginalIndex is arrangement[k], or a shuffle when
	/// arrangement is null. Colours stay provisional (Players[0] red) until the first flip.
	/// </summary>
	public void CreateBoard(int[] arrangement) {
		Players[0].isRed = true;
		Players[1].isRed = false;
		Players[0].CreateChesses(chessPrefab, boardParent);
		Players[1].CreateChesses(chessPrefab, boardParent);
		Chess[] all = new Chess[32];
		for (int i = 0; i < 16; i++) {
			all[i] = Players[0].chesses[i];
			all[i + 16] = Players[1].chesses[i];
		}
		for (int i = 0; i < 32; i++) {
			all[i].OriginalIndex = i;
		}
		Chess[] cells = new Chess[32];
		if (arrangement == null) {
			all.CopyTo(cells, 0);
			for (int i = 31; i > 0; i--) {
				int j = Random.Range(0, i + 1);
				Chess tmp = cells[i];
				cells[i] = cells[j];
				cells[j] = tmp;
			}
		} else {
			for (int k = 0; k < 32; k++) {
				cells[k] = all[arrangement[k]];
			}
		}
		FillGrids(cells);
		CurrentPlayerIndex = 0;
		hasChosenColor = false;
		hasEnded = false;
		noFlipEatCount = 0;
		IsPlaying = true;
	}

	/// <summary>
	/// A tap on a cell by the player to move: flips a face-down piece, selects one of their face-up
	/// pieces, or moves / captures with the selected one. Anything else is refused and the turn stays.
	/// Online it only sends the action; the server's answer comes back through ApplyFlip / ApplyMove.
	/// </summary>
	public void OnCellClicked(int x, int y) {
		if (!IsPlaying || Players[CurrentPlayerIndex].isAI || (gameUtil.isOnline && CurrentPlayerIndex != gameUtil.MyIndex())) {
			return;
		}
		Chess chess = grids[x, y].chess;
		if (chess != null && !chess.IsFlipped) {
			selectedChess = null;
			LastSelectedChess = chess;
			if (gameUtil.isOnline) {
				gameSFSController.SendFlip(x, y);
			} else {
				ApplyFlip(x, y);
			}
		} else if (chess != null && chess.Owner == Players[CurrentPlayerIndex]) {
			selectedChess = chess;
			LastSelectedChess = chess;
		} else if (selectedChess != null && IsLegalMove(selectedChess, grids[x, y])) {
			if (chess == null && selectedChess == sameStepsChess && sameStepsCount >= SAME_STEPS_LIMIT && HasAnyAction(selectedChess)) {
				dialogMessage.SetMessage(DialogMessageType.CannotMoveSameSteps);
				dialogMessage.ShowDialog();
				return;
			}
			if (gameUtil.isOnline) {
				gameSFSController.SendMove(selectedChess.GetX(), selectedChess.GetY(), x, y);
			} else {
				ApplyMove(selectedChess.GetX(), selectedChess.GetY(), x, y);
			}
		}
	}

	/// <summary>
	/// The current player flips the face-down piece at (x, y); the first flip of the game gives the
	/// flipper that piece's colour. False, with nothing changed, when there is no face-down piece.
	/// </summary>
	public bool ApplyFlip(int x, int y) {
		Chess chess = grids[x, y].chess;
		if (!IsPlaying || chess == null || chess.IsFlipped) {
			return false;
		}
		chess.Flip(this);
		if (!hasChosenColor) {
			playerInfoController.SetPlayersColours(Players, gameUtil.isOnline, CurrentPlayerIndex, chess, chess.Owner.isRed ? 0 : 1);
			hasChosenColor = true;
			chessEatenController.SetChess(gameUtil.me.isRed ? 0 : 1);
		}
		AfterAction(chess, true, false);
		return true;
	}

	/// <summary>
	/// The current player moves a face-up piece one step into an empty cell, or captures a face-up
	/// piece of the other side by the rules of Chess.CanEat. False, with nothing changed, otherwise.
	/// </summary>
	public bool ApplyMove(int fromX, int fromY, int toX, int toY) {
		Chess chess = grids[fromX, fromY].chess;
		Grid target = grids[toX, toY];
		if (!IsPlaying || !IsLegalMove(chess, target)) {
			return false;
		}
		Chess victim = target.chess;
		if (victim != null) {
			chess.Eat(this, victim, grids, true);
			AddEatenChess(victim);
		} else {
			chess.MoveTo(this, target, true);
		}
		AfterAction(chess, false, victim != null);
		return true;
	}

	private bool IsLegalMove(Chess chess, Grid target) {
		if (chess == null || !chess.IsFlipped || chess.Owner != Players[CurrentPlayerIndex]) {
			return false;
		}
		Chess victim = target.chess;
		if (victim == null) {
			return chess.CanMoveTo(target);
		}
		return victim.IsFlipped && victim.Owner != chess.Owner && chess.CanEat(victim, grids);
	}

	/// <summary>
	/// Adds the captured piece's icon to its row with HistoryController's layout, and marks it on
	/// the tally board when it was the local player's opponent's.
	/// </summary>
	private void AddEatenChess(Chess victim) {
		bool isLeft = victim.IsLeftSide();
		List<Chess> list = isLeft ? chessEatenList1 : chessEatenList2;
		GameObject go = Instantiate(chessEatenPrefab) as GameObject;
		go.transform.parent = isLeft ? chessEatenParent1 : chessEatenParent2;
		Chess icon = go.GetComponent<Chess>();
		icon.Init(victim.Type, victim.Owner);
		icon.Flip();
		int n = list.Count;
		float posX = (n % 8) * 35f;
		if (victim.Owner == Players[0]) {
			posX = -posX;
		}
		icon.transform.localPosition = new Vector3(posX, n > 7 ? -32.5f : 0, 0);
		list.Add(icon);
		if (victim.Owner != gameUtil.me) {
			chessEatenController.ChessDead(victim.Type);
		}
	}

	/// <summary>
	/// The bookkeeping after every action, then the end test and the turn switch.
	/// </summary>
	private void AfterAction(Chess chess, bool isFlip, bool isEat) {
		Player current = Players[CurrentPlayerIndex];
		bool isFlipOrEat = isFlip || isEat;
		if (LastSelectedChess != null) {
			LastSelectedChess.SetAlpha(false);
		}
		selectedChess = null;
		if (!isFlip) {
			if (current.isAI) {
				OppLastChess = chess;
			} else {
				MyLastChess = chess;
			}
		}
		if (current == gameUtil.me) {
			if (isFlipOrEat) {
				ResetSameStepsToMove(null);
			} else if (chess == sameStepsChess) {
				sameStepsCount++;
			} else {
				sameStepsChess = chess;
				sameStepsCount = 1;
			}
		}
		noFlipEatCount = isFlipOrEat ? 0 : noFlipEatCount + 1;
		historyController.SaveCurrentRound();
		if (isEat && Players[1 - CurrentPlayerIndex].HasLost(Players[0].chesses, Players[1].chesses)) {
			EndGame(CurrentPlayerIndex, EndGameType.Normal);
			return;
		}
		if (noFlipEatCount >= NO_FLIP_EAT_LIMIT) {
			IsPlaying = false;
			dialogMessage.SetMessage(DialogMessageType.NoFlipEatCountExceed);
			dialogMessage.SetSendMessageToServer(CurrentPlayerIndex == gameUtil.MyIndex());
			dialogMessage.ShowDialog();
			return;
		}
		PassTurn();
	}

	/// <summary>
	/// The other player moves. Offline a player left with no possible action loses, and the AI plays
	/// its turn after AI_DELAY.
	/// </summary>
	public void PassTurn() {
		CurrentPlayerIndex = 1 - CurrentPlayerIndex;
		selectedChess = null;
		playerInfoController.RefreshPlayerIndicator(gameUtil.isOnline, hasChosenColor, CurrentPlayerIndex);
		if (gameUtil.isOnline) {
			return;
		}
		if (!HasAnyAction(null)) {
			EndGame(1 - CurrentPlayerIndex, EndGameType.Normal);
		} else if (Players[CurrentPlayerIndex].isAI) {
			StartCoroutine(PlayAITurn());
		}
	}

	/// <summary>
	/// Whether the player to move can flip, or move or capture with a piece other than except.
	/// </summary>
	private bool HasAnyAction(Chess except) {
		for (int x = 0; x < ROWS; x++) {
			for (int y = 0; y < COLUMNS; y++) {
				Chess chess = grids[x, y].chess;
				if (chess != null && !chess.IsFlipped) {
					return true;
				}
				if (chess != null && chess != except && chess.Owner == Players[CurrentPlayerIndex] && FindMove(chess) != null) {
					return true;
				}
			}
		}
		return false;
	}

	private Grid FindMove(Chess chess) {
		foreach (Grid grid in grids) {
			if (IsLegalMove(chess, grid)) {
				return grid;
			}
		}
		return null;
	}

	/// <summary>
	/// The AI's choice through AIController; when its pick is null or refused, the first possible
	/// flip or move is played instead.
	/// </summary>
	private IEnumerator PlayAITurn() {
		yield return new WaitForSeconds(AI_DELAY);
		if (!IsPlaying) {
			yield break;
		}
		bool isRed = Players[CurrentPlayerIndex].isRed;
		aiController.updateAIAction(isRed);
		if (aiController.getAIAction(isRed) == AIActionType.FlipChess) {
			Chess chess = aiController.getFlipChess(isRed);
			if (chess != null && ApplyFlip(chess.GetX(), chess.GetY())) {
				yield break;
			}
		}
		PathData path = aiController.getMoveChess(isRed);
		if (path != null && ApplyMove(path.chess.GetX(), path.chess.GetY(), path.x, path.y)) {
			yield break;
		}
		foreach (Grid grid in grids) {
			if (grid.chess != null && !grid.chess.IsFlipped) {
				ApplyFlip(grid.x, grid.y);
				yield break;
			}
		}
		foreach (Grid grid in grids) {
			Grid target = grid.chess == null ? null : FindMove(grid.chess);
			if (target != null) {
				ApplyMove(grid.x, grid.y, target.x, target.y);
				yield break;
			}
		}
	}

	/// <summary>
	/// Ends the game once (winnerIndex -1 is a draw): saves the history with its end code, then shows
	/// the result (offline DialogMessage GameEnded, online through GameSFSController).
	/// </summary>
	public void EndGame(int winnerIndex, EndGameType endType) {
		if (hasEnded) {
			return;
		}
		hasEnded = true;
		IsPlaying = false;
		int code = GetEndCode(winnerIndex, endType);
		if (historyController.HistoryString.Count > 0) {
			historyController.SaveDataToHistoryNow(code);
		}
		if (gameUtil.isOnline) {
			gameSFSController.OnGameEnded(winnerIndex, endType);
		} else {
			// The no-flip-no-eat message may still be sliding away: it gives way to the result.
			DOTween.Kill(dialogMessage.transform);
			dialogMessage.transform.localPosition = Vector3.zero;
			dialogMessage.SetMessage(DialogMessageType.GameEnded, Localization.Get(endTextKeys[code]));
			dialogMessage.ShowDialog(false, true);
		}
	}

	/// <summary>
	/// 1/2 red/black wins, 3/4 red/black resigned, 5/6 timed out, 7/8 exited, 0 a draw.
	/// </summary>
	private int GetEndCode(int winnerIndex, EndGameType endType) {
		if (winnerIndex < 0 || endType == EndGameType.Draw) {
			return 0;
		}
		bool isLoserRed = !Players[winnerIndex].isRed;
		switch (endType) {
			case EndGameType.Resign: return isLoserRed ? 3 : 4;
			case EndGameType.TimesUp: return isLoserRed ? 5 : 6;
			case EndGameType.PlayerExit: return isLoserRed ? 7 : 8;
			default: return isLoserRed ? 2 : 1;
		}
	}

	public void ShowEatenChesses(bool show) {
		playerInfoController.EatenChesses1.SetActive(show);
		playerInfoController.EatenChesses2.SetActive(show);
	}

	/// <summary>
	/// Starts the count of the local player's moves in a row with this piece; null clears it.
	/// </summary>
	public void ResetSameStepsToMove(Chess chess) {
		sameStepsChess = chess;
		sameStepsCount = 0;
	}

	public bool BothPlayersGot2OrMoreChesses() {
		return Players[0].GetRemainChessCount() >= 2 && Players[1].GetRemainChessCount() >= 2;
	}

	#region Buttons
	/// <summary>The in-game menu button: opens or closes the menu.</summary>
	public void DoMenuClickedAction() {
		panMenu.SetActive(!panMenu.activeSelf);
	}

	public void BtnAudioClicked() {
		dialogAudio.Show();
	}

	public void BtnResignClicked() {
		if (IsPlaying) {
			messageBoard.ShowMessage(BoardMessageType.ResignConfirm);
		}
	}

	/// <summary>Only once colours are known, so that the first flip is always Players[0]'s offline; online only on my turn.</summary>
	public void BtnPassClicked() {
		if (IsPlaying && hasChosenColor && (!gameUtil.isOnline || CurrentPlayerIndex == gameUtil.MyIndex())) {
			messageBoard.ShowMessage(BoardMessageType.Pass);
		}
	}

	/// <summary>Replays the game just played, step by step.</summary>
	public void BtnReplayClicked() {
		gameUtil.isReplay = true;
		gameUtil.isReplayAfterPlaying = true;
		gameUtil.replayId = 0;
		gameUtil.isOnline = false;
		UnityEngine.SceneManagement.SceneManager.LoadScene(GameUtil.SCENE_GAME);
	}

	/// <summary>Back to the main menu (leaving a replay clears its flags in OnDestroy).</summary>
	public void BtnBackClicked() {
		if (gameUtil.isOnline) {
			gameSFSController.LeaveRoom();
		}
		HideBannerAdsNow();
		UnityEngine.SceneManagement.SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
	}
	#endregion

	#region Effects, sounds and ads
	public void HideBannerAdsNow() {
		AdsUtil.GetInstance().HideBannerAds();
	}

	public void DisplayBannerAdsNow() {
		if (gameUtil.isOnline && !gameUtil.IsNoAdsRoom(gameUtil.currentRoomGroup)) {
			AdsUtil.GetInstance().DisplayBannerAds();
		}
	}

	public void PlaySoundEffect(SoundEffectType type) {
		AudioClip clip = sfxMove;
		switch (type) {
			case SoundEffectType.Eat: clip = sfxEat; break;
			case SoundEffectType.Bomb: clip = sfxBomb; break;
			case SoundEffectType.KingDead: clip = sfxKingDead; break;
		}
		AudioUtil.GetInstance().PlaySoundEffect(clip);
	}

	public void PlayExplosionEffect(Vector3 victimLocalPos, Vector3 cannonWorldPos) {
		explosionEffect.Play(victimLocalPos, cannonWorldPos);
	}

	public void PlayKingKilledEffect() {
		kingKilledEffect.Play();
	}

	/// <summary>Offline there are no clocks; online a long pause rejoins the room.</summary>
	public void OnPausedEvent(float secondsPaused) {
		if (gameUtil.isOnline && secondsPaused > PAUSE_REJOIN_SECONDS) {
			gameSFSController.RejoinNow();
		}
	}
	#endregion
}
