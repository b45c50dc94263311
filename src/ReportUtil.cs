/*
 * Records one match for a player's problem report and sends it to the server. LogInitialGameData
 * stamps the start time, saves both players and the board, and empties the action log file;
 * AddAction and the other loggers then append entries timed in seconds from that start.
 * CalcualteGameScoreAndRatio and GetDataFromRejoinDataUtil store extra values through
 * RejoinDataUtil. SendReportToServer has BuildReport gather all of this, plus the action log, into
 * one encoded string, then posts it. Because the data sits in saved storage, RejoinedGame can
 * carry on after a restart by reloading the start time.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Globalization;

public class ReportUtil
{
    /// <summary>
    /// Base for every time offset in this class; Init and RejoinedGame reload it from storage, and
    /// it is DateTime.MinValue when nothing is stored or the stored text fails to parse.
    /// </summary>
    private DateTime gameStartTime;

    /// <summary>
    /// Ends each action entry and separates the header fields of the report.
    /// </summary>
    private readonly string separator = "#";
    /// <summary>
    /// Separates the parts inside an entry: the two players, the board pieces, and an action's time
    /// from its text.
    /// </summary>
    private readonly string separator2 = "-";
    /// <summary>
    /// Separates the ID, index and coins of one player.
    /// </summary>
    private readonly string separator3 = "|";
    private readonly string newLine = "\n";
    /// <summary>
    /// Shared builder reused by several methods; each one empties it first through CleanSBTemp, so
    /// two of them must not build into it at once.
    /// </summary>
    private StringBuilder sbTemp;

    private static ReportUtil instance;

    /// <summary>
    /// Name of the file holding the action log, which is written and read as raw text through ES2.
    /// </summary>
    const string fileName = "rpactions";
    /// <summary>
    /// Action texts start with "?", like the other texts passed to AddAction here.
    /// </summary>
    public const string REPORT_ACTION_SHOW_DIALOG_DISCONNECT = "?Show Con Lost Dialog";
    public const string REPORT_ACTION_START_PING = "?Start Ping ";
    public const string REPORT_ACTION_END_PING = "?Ended Ping ";

    /// <summary>
    /// Last reachability written to the log; it starts at the enum's default value, so the first
    /// change away from that value is logged.
    /// </summary>
    NetworkReachability connectionType;

    public ReportUtil() { }

    /// <summary>
    /// The format string must match the one LogInitialGameData writes with, or parsing fails and
    /// the start time becomes DateTime.MinValue.
    /// </summary>
    public void Init()
    {
        sbTemp = new StringBuilder();
        string rst = RejoinDataUtil.GetString(RejoinDataUtil.ReportGameStartTime);
        if (!string.IsNullOrEmpty(rst))
        {
            DateTime.TryParseExact(rst, "dd/MM/yyyy H/mm/ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out gameStartTime);
        }
        else
        {
            gameStartTime = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Creates the instance on the first call and runs Init, which also creates sbTemp, so the
    /// instance returned is ready for the builder methods.
    /// </summary>
    public static ReportUtil GetInstance()
    {
        if (instance == null)
        {
            instance = new ReportUtil();
            instance.Init();
        }
        return instance;
    }

    /// <summary>
    /// Players are written as "ID|index|coins" joined by "-", for example "x|0|500-y|1|800", and
    /// only when exactly two are given; otherwise the previous ReportPlayers value stays.
    /// </summary>
    public void LogInitialGameData(Player[] players, Grid[,] grids)
    {
        CleanSBTemp();

        gameStartTime = DateTime.Now;
        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportGameStartTime, gameStartTime.ToString("dd/MM/yyyy H/mm/ss", CultureInfo.InvariantCulture));
        
        if (players != null && players.Length == 2)
        {
            Player p = players[0];
            sbTemp.Append(p.ID);
            sbTemp.Append(separator3);
            sbTemp.Append(p.index);
            sbTemp.Append(separator3);
            sbTemp.Append(p.coins);

            sbTemp.Append(separator2);

            p = players[1];
            sbTemp.Append(p.ID);
            sbTemp.Append(separator3);
            sbTemp.Append(p.index);
            sbTemp.Append(separator3);
            sbTemp.Append(p.coins);

            RejoinDataUtil.SaveValue(RejoinDataUtil.ReportPlayers, sbTemp.ToString());
        }

        CleanSBTemp();

        if (grids != null)
        {
            Chess chess;
            // Walks the board row by row and records the OriginalIndex of each occupied cell,
            // skipping empty ones: pieces 3 and 12 give "3-12-" before the trailing separator is
            // cut.
            for (int i = 0; i < GameController.ROWS; i++)
            {
                for (int j = 0; j < GameController.COLUMNS; j++)
                {
                    if (grids[i, j].chess != null)
                    {
                        chess = grids[i, j].chess;
                        sbTemp.Append(chess.OriginalIndex);
                        sbTemp.Append(separator2);
                    }
                }
            }
            // Drops the final "-"; an empty board stays an empty string and is still saved.
            if (sbTemp.Length > 1)
            {
                sbTemp.Remove(sbTemp.Length - 1, 1);
            }
        }
        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportBoard, sbTemp.ToString());

        // Empties the action log so that entries from an earlier match do not carry into this one.
        ES2.SaveRaw(string.Empty, fileName);
    }

    /// <summary>
    /// Each entry is the whole seconds since gameStartTime, then "-", the text and "#": 42 seconds
    /// and "?Rejoined game" give "42-?Rejoined game#".
    /// </summary>
    public void AddAction(string actionStr)
    {
        CleanSBTemp();

        TimeSpan ts = DateTime.Now - gameStartTime;
        sbTemp.Append((int)ts.TotalSeconds);
        sbTemp.Append(separator2);
        sbTemp.Append(actionStr);
        sbTemp.Append(separator);

        AppendToFile(sbTemp.ToString());
    }

    /// <summary>
    /// Saves copies under the report tags; BuildReport uses them when no rejoin board data is
    /// stored.
    /// </summary>
    public void GetDataFromRejoinDataUtil(int isMyColourRed, int betRatio, int hasExchangedChesses)
    {
        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportIsMyColourRed, isMyColourRed);
        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportBetRatio, betRatio);
        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportHasExchangedChesses, hasExchangedChesses);
    }

    /// <summary>
    /// The score counts threats against my King, General and Elephant. For the King, it counts
    /// enemy Soldiers in the four neighbouring cells and enemy Cannons two cells away in a straight
    /// line; for the other two, it counts enemy Kings next to them and the same Cannon cells. Both
    /// results are saved even when the input is not usable, as 0 and an empty ratio.
    /// </summary>
    public void CalcualteGameScoreAndRatio(GameUtil gameUtil, Grid[,] grids, Player[] players)
    {
        string playerStrongnessRatio = string.Empty;
        int calculatedScore = 0;
        if (grids != null && players != null && players.Length == 2)
        {
            Player myPlayer;
            Player opPlayer;

            string mySavedID = gameUtil.GetMySavedId();
            // If players[0] does not carry the saved ID, players[1] is taken as mine without a
            // further check.
            if (players[0].ID == mySavedID)
            {
                myPlayer = players[0];
                opPlayer = players[1];
            }
            else
            {
                myPlayer = players[1];
                opPlayer = players[0];
            }

            if (myPlayer != null && opPlayer != null)
            {

                Grid grid;
                Chess chess;
                for (int i = 0; i < GameController.ROWS; i++)
                {
                    for (int j = 0; j < GameController.COLUMNS; j++)
                    {
                        grid = grids[i, j];
                        chess = grid.chess;
                        if (chess != null && chess.Owner.ID == mySavedID)
                        {
                            if (chess.Type == ChessType.King || chess.Type == ChessType.General || chess.Type == ChessType.Elephant)
                            {
                                if (chess.Type == ChessType.King)
                                {
                                    // The bounds checks assume row indexes 0 to 3 and column
                                    // indexes 0 to 7. My King at row 1, column 2, with an enemy
                                    // Soldier at row 0, column 2 and an enemy Cannon at row 1,
                                    // column 4, adds 2.
                                    if (i > 0 && IsTargetEnemyChess(grids[i - 1, j].chess, ChessType.Soldier, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (i < 3 && IsTargetEnemyChess(grids[i + 1, j].chess, ChessType.Soldier, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j > 0 && IsTargetEnemyChess(grids[i, j - 1].chess, ChessType.Soldier, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j < 7 && IsTargetEnemyChess(grids[i, j + 1].chess, ChessType.Soldier, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (i > 1 && IsTargetEnemyChess(grids[i - 2, j].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (i < 2 && IsTargetEnemyChess(grids[i + 2, j].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j > 1 && IsTargetEnemyChess(grids[i, j - 2].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j < 6 && IsTargetEnemyChess(grids[i, j + 2].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                }
                                else
                                {
                                    if (i > 0 && IsTargetEnemyChess(grids[i - 1, j].chess, ChessType.King, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (i < 3 && IsTargetEnemyChess(grids[i + 1, j].chess, ChessType.King, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j > 0 && IsTargetEnemyChess(grids[i, j - 1].chess, ChessType.King, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j < 7 && IsTargetEnemyChess(grids[i, j + 1].chess, ChessType.King, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (i > 1 && IsTargetEnemyChess(grids[i - 2, j].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (i < 2 && IsTargetEnemyChess(grids[i + 2, j].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j > 1 && IsTargetEnemyChess(grids[i, j - 2].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                    if (j < 6 && IsTargetEnemyChess(grids[i, j + 2].chess, ChessType.Cannon, mySavedID))
                                    {
                                        calculatedScore++;
                                    }
                                }
                            }
                        }
                    }
                }

                int myTotalCount = myPlayer.GetPlayedTimes();
                int opTotalCount = opPlayer.GetPlayedTimes();
                // A player with fewer than 100 played games gets a text label instead of a number.
                if (myTotalCount < 100 || opTotalCount < 100)
                {
                    if (myTotalCount < 100 && opTotalCount < 100)
                    {
                        playerStrongnessRatio = "both newbie";
                    }
                    else if (myTotalCount < 100)
                    {
                        playerStrongnessRatio = "Im newbie";
                    }
                    else if (opTotalCount < 100)
                    {
                        playerStrongnessRatio = "opp newbie";
                    }
                }
                else
                {
                    // My win rate divided by the opponent's, rounded to two decimals: 0.55 / 0.6 =
                    // 0.9166, times 100 rounds to 92, giving 0.92.
                    playerStrongnessRatio = (Mathf.RoundToInt(myPlayer.GetWinRate() / opPlayer.GetWinRate() * 100) / 100.0f) + string.Empty;
                }
            }
        }

        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportCalcualtedScore, calculatedScore);
        RejoinDataUtil.SaveValue(RejoinDataUtil.ReportPlayerStrongnessRatio, playerStrongnessRatio);
    }

    /// <summary>
    /// True only for a non-null piece of the given type whose owner is not myID.
    /// </summary>
    bool IsTargetEnemyChess(Chess chess, ChessType chessType, string myID)
    {
        if (chess != null && chess.Type == chessType && chess.Owner.ID != myID)
        {
            return true;
        }
        return false;
    }

    public string getRoomID()
    {
        return PrefsUtil.GetString(PrefsUtil.LastRoomName);
    }

    /// <summary>
    /// The report is one header line of "key:value" fields joined by "#", then the board line, then
    /// the raw action log, returned encoded by EncryptReport.
    /// </summary>
    string BuildReport()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("st:");
        sb.Append(RejoinDataUtil.GetString(RejoinDataUtil.ReportGameStartTime));
        sb.Append(separator);

        sb.Append("pl:");
        sb.Append(RejoinDataUtil.GetString(RejoinDataUtil.ReportPlayers));
        sb.Append(separator);

        int isMyColourRed = -1, hasExchangedChesses = -1, betRatio = 1;
        // Stored rejoin board data means a match state was saved, so the colour, exchange and bet
        // values come from the rejoin tags, two of them read with encryption; otherwise the copies
        // saved by GetDataFromRejoinDataUtil are used. The defaults are -1, -1 and 1.
        string boardData = RejoinDataUtil.GetString(RejoinDataUtil.LastBoardData, string.Empty, true);
        if (boardData == string.Empty)
        {
            isMyColourRed = RejoinDataUtil.GetInt(RejoinDataUtil.ReportIsMyColourRed, -1);
            hasExchangedChesses = RejoinDataUtil.GetInt(RejoinDataUtil.ReportHasExchangedChesses, -1);
            betRatio = RejoinDataUtil.GetInt(RejoinDataUtil.ReportBetRatio, 1);
        }
        else
        {
            isMyColourRed = RejoinDataUtil.GetInt(RejoinDataUtil.IsMyColourRed, -1, true);
            hasExchangedChesses = RejoinDataUtil.GetInt(RejoinDataUtil.HasExchangedChesses, -1);
            betRatio = RejoinDataUtil.GetInt(RejoinDataUtil.BetRatio2, 1, true);
        }

        sb.Append("ir:" + isMyColourRed);
        sb.Append(separator);
        sb.Append("he:" + hasExchangedChesses);
        sb.Append(separator);
        sb.Append("br:" + betRatio);
        sb.Append(separator);

        sb.Append("gs:");
        sb.Append(RejoinDataUtil.GetInt(RejoinDataUtil.ReportCalcualtedScore));
        sb.Append(separator);

        sb.Append("pr:");
        sb.Append(RejoinDataUtil.GetString(RejoinDataUtil.ReportPlayerStrongnessRatio, "na"));
        sb.Append(newLine);

        string boardStr = RejoinDataUtil.GetString(RejoinDataUtil.ReportBoard);
        sb.Append(boardStr);
        sb.Append(newLine);

        string actionsStr = string.Empty;
        // A failed read of the action log is only logged, and the report goes out without actions.
        try
        {
            byte[] bytes = ES2.LoadRaw(fileName);
            if (bytes != null)
            {
                actionsStr = Encoding.UTF8.GetString(bytes);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        sb.Append(actionsStr);

        return EncryptReport(sb.ToString());
    }

    /// <summary>
    /// Encodes the text as ASCII, so any non-ASCII character becomes '?'. It then converts to
    /// Base64, reverses the characters and wraps them in "K2" and "o=": "ab" gives Base64 "YWI="
    /// and the result "K2=IWYo=".
    /// </summary>
    string EncryptReport(string strToEncrypt)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(strToEncrypt);
        string bytesStr = System.Convert.ToBase64String(bytes);
        StringBuilder sb = new StringBuilder();
        sb.Append("K2");
        if (!string.IsNullOrEmpty(bytesStr))
        {
            for (int i = bytesStr.Length - 1; i > -1; i--)
            {
                sb.Append(bytesStr[i]);
            }
        }
        sb.Append("o=");
        return sb.ToString();
    }

    /// <summary>
    /// Reloading the saved start time keeps offsets logged after a rejoin measured from the match's
    /// original start.
    /// </summary>
    public void RejoinedGame()
    {
        string rst = RejoinDataUtil.GetString(RejoinDataUtil.ReportGameStartTime);
        DateTime.TryParseExact(rst, "dd/MM/yyyy H/mm/ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out gameStartTime);

        AddAction("?Rejoined game");

        GameUtil.GetInstance().TrackEvent("rejoined_game");
    }

    /// <summary>
    /// Empties the shared builder; every method that builds into sbTemp calls this first.
    /// </summary>
    void CleanSBTemp()
    {
        sbTemp.Length = 0;
        sbTemp.Capacity = 0;
    }

    /// <summary>
    /// Coroutine that posts the report and tells dialogReportGame the outcome; with no saved room
    /// name or no connection, it waits one frame and reports failure.
    /// </summary>
    public IEnumerator SendReportToServer(DialogReportGame dialogReportGame, int playerScore, bool[] problemsToReport)
    {
        GameUtil gameUtil = GameUtil.GetInstance();
        string roomName = PrefsUtil.GetString(PrefsUtil.LastRoomName);

        if (!string.IsNullOrEmpty(roomName) && gameUtil.HasInternetConnection())
        {
            string report = BuildReport();

            WWWForm form = new WWWForm();
            form.AddField("ri", roomName);

            string myID = gameUtil.GetMySavedId();
            form.AddField("pi", myID);

            // The opponent is the stored ID that is not mine; it is left empty unless exactly two
            // IDs were saved.
            string opponentID = string.Empty;
            string[] playerIDs = RejoinDataUtil.GetStringArray(RejoinDataUtil.LastPlayerIDs);
            if (playerIDs != null && playerIDs.Length == 2)
            {
                if (playerIDs[0] == myID)
                {
                    opponentID = playerIDs[1];
                }
                else
                {
                    opponentID = playerIDs[0];
                }
            }
            form.AddField("oi", opponentID);

            int calculatedScore = RejoinDataUtil.GetInt(RejoinDataUtil.ReportCalcualtedScore);
            form.AddField("cs", calculatedScore);

            // The player's score is sent only when it is positive, and the problem flags p1 to p3
            // are sent along with it only when exactly three are given, each as 1 or 0.
            if (playerScore > 0)
            {
                form.AddField("ps", playerScore);

                if (problemsToReport != null && problemsToReport.Length == 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (problemsToReport[i])
                        {
                            form.AddField("p" + (i + 1), 1);
                        }
                        else
                        {
                            form.AddField("p" + (i + 1), 0);
                        }
                    }
                }
            }

            form.AddField("rp", report);

            WWW w = new WWW(APIUtil.APIServerUrl + "save_report_game.php", form);
            yield return w;

            // Success needs a response with no error and a body of exactly "1"; any other body
            // counts as failure.
            if (w != null && w.error == null)
            {
                string text = w.text;
                if (dialogReportGame != null)
                {
                    dialogReportGame.ReportSubmissionResult(text == "1");
                }
            }
            else
            {
                if (dialogReportGame != null)
                {
                    dialogReportGame.ReportSubmissionResult(false);
                }
            }
        }
        else
        {
            yield return null;
            if (dialogReportGame != null)
            {
                dialogReportGame.ReportSubmissionResult(false);
            }
        }
    }

    void AppendToFile(string strToAppend)
    {
        ES2.AppendRaw(strToAppend, fileName);
    }

    /// <summary>
    /// Lowers the reports left by one, starting from GameSFSController.REPORT_COUNT_PER_WINDOW when
    /// nothing is stored and never going below 0. It also stamps the date in MM/dd/yyyy form.
    /// </summary>
    public void UpdateReportedPlayerData()
    {
        int reportedPlayerCountLeft = PrefsUtil.GetInt(PrefsUtil.ReportPlayerCountLeft, GameSFSController.REPORT_COUNT_PER_WINDOW);
        reportedPlayerCountLeft--;
        if (reportedPlayerCountLeft < 0)
        {
            reportedPlayerCountLeft = 0;
        }
        PrefsUtil.SaveValue(PrefsUtil.ReportPlayerCountLeft, reportedPlayerCountLeft);
        PrefsUtil.SaveValue(PrefsUtil.LastReportPlayerDate, DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Logs only when reachability has changed since the last logged value: a move from the local
    /// network to the carrier network logs "?Connection type Carrier".
    /// </summary>
    public void LogNetworkType()
    {
        if (connectionType != Application.internetReachability)
        {
            connectionType = Application.internetReachability;
            string logStr = "?Connection type ";
            if (connectionType == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                logStr += "Carrier";
            }
            else if (connectionType == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                logStr += "Wifi";
            }
            else
            {
                logStr += "No connection";
            }
            AddAction(logStr);
        }
    }

    /// <summary>
    /// 999999 stands for "not yet happened": any real offset is smaller, so the next update
    /// replaces it.
    /// </summary>
    public void ResetDisconnectionTypeStatus()
    {
        RejoinDataUtil.SaveValue(RejoinDataUtil.FirstAppGoToBackgroundTime, 999999);

        RejoinDataUtil.SaveValue(RejoinDataUtil.FirstShowConnectionLostDialogTime, 999999);
    }

    /// <summary>
    /// Keeps the earliest offset: with 999999 stored and 120 now, it saves 120, and a later 300
    /// leaves 120.
    /// </summary>
    public void UpdateFirstGoBackgroundTime()
    {
        TimeSpan ts = DateTime.Now - gameStartTime;
        int timeStamp = (int)ts.TotalSeconds;

        int earliestAppGoBackgroundTime = RejoinDataUtil.GetInt(RejoinDataUtil.FirstAppGoToBackgroundTime, 999999);
        if (timeStamp < earliestAppGoBackgroundTime)
        {
            RejoinDataUtil.SaveValue(RejoinDataUtil.FirstAppGoToBackgroundTime, timeStamp);
        }
    }

    /// <summary>
    /// Same earliest-only rule as UpdateFirstGoBackgroundTime, applied to the connection lost
    /// dialog.
    /// </summary>
    public void UpdateToShowConnectionLostTime()
    {
        TimeSpan ts = DateTime.Now - gameStartTime;
        int timeStamp = (int)ts.TotalSeconds;

        int earliestAppShowConnectionLostDialogTime = RejoinDataUtil.GetInt(RejoinDataUtil.FirstShowConnectionLostDialogTime, 999999);
        if (timeStamp < earliestAppShowConnectionLostDialogTime)
        {
            RejoinDataUtil.SaveValue(RejoinDataUtil.FirstShowConnectionLostDialogTime, timeStamp);
        }
    }
}
