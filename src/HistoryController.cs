/*
 * Records a board game round as a list of text snapshots, stores it through HistoryPrefsUtil, and
 * plays stored rounds back step by step on the game's own grid. While a game runs,
 * SaveCurrentRound builds historyString: entry 0 is a header (local name, opponent name, red
 * flag), then one board-and-captures snapshot per call, and SaveDataToHistoryNow appends an end
 * code and writes the list under "HistoryNow". In replay mode, Start or a record button copies a
 * stored list into replayList. LoadReplay rebuilds the players from its header, and
 * BuildReplayChessStep destroys and recreates the pieces for the chosen step. The step buttons and
 * the slider share replayStep, and right after a game the five record buttons save replayList into
 * a slot instead of loading one.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System;

public class HistoryController : MonoBehaviour
{
    /// <summary>
    /// Must be set before Start or OnEnable runs, since both read its playerInfoController; replay
    /// also uses it for players, grids, prefabs and the capture rows.
    /// </summary>
    public GameController gameController;
    private PlayerInfoController playerInfoController;
    /// <summary>
    /// Record buttons for the last round and slots 1 to 5; CheckHasSave greys the ones whose stored
    /// list is missing and names the filled ones.
    /// </summary>
    public UILabel lblRecordLast, lblRecord1, lblRecord2, lblRecord3, lblRecord4, lblRecord5, lblSaveAt;
    public GameObject replay;
    public UILabel lblStep;
    public UILabel lblStepTotal;
    public UISlider replaySlider;
    public GameObject replayEnd;
    public UILabel lblEnd;
    /// <summary>
    /// Pieces built for the replay step on screen, one per cell token read, so 32 slots;
    /// BuildReplayChessStep destroys them before it makes a new array.
    /// </summary>
    private Chess[] replayChess;
    /// <summary>
    /// Whether face-down pieces are revealed during replay; OnShowClicked toggles it, and every
    /// step rebuild applies it again, so the choice persists while stepping.
    /// </summary>
    private bool isShowUnflip;
    public GameObject replayBoard;
    public BoxCollider2D replayBoardOpenCollider;
    public BoxCollider2D replayBoardCloseCollider;
    public UISprite btnSaveRecord;
    /// <summary>
    /// Round being recorded: entry 0 is the header "me|opponent|redFlag|", then numbered board
    /// snapshots, and last the end code added by SaveDataToHistoryNow.
    /// </summary>
    private List<string> historyString;
    /// <summary>
    /// Capture-only snapshots, one per board snapshot from the second one on; Start writes it,
    /// still empty, under "HistoryEatListNow".
    /// </summary>
    private List<string> historyEatListString;
    private GameUtil gameUtil;
    private AudioUtil audioUtil;

    /// <summary>
    /// 1-based index into replayList. Valid steps run from 1 to replayList.Count - 1, and the last
    /// step shows the final board with the end panel.
    /// </summary>
    private int replayStep = 1;
    /// <summary>
    /// Round being replayed, in the same layout as historyString; it starts empty, so the step
    /// handlers' Count checks return early until a round is loaded.
    /// </summary>
    private List<string> replayList = new List<string>();

    public List<string> HistoryString
    {
        get { return historyString; }
    }

    void Start()
    {
        gameUtil = GameUtil.GetInstance();
        audioUtil = AudioUtil.GetInstance();
        playerInfoController = gameController.playerInfoController;
        // Both recording lists are created in every mode, so SaveCurrentRound can append to them
        // once Start has run.
        historyString = new List<string>();
        historyEatListString = new List<string>();

        // Outside replay mode the stored current round is reset by saving the fresh empty lists
        // under its keys, and the method returns before the record labels are set up.
        if (!gameUtil.isReplay)
        {
            HistoryPrefsUtil.SaveStringList("HistoryNow", historyString, false);
            HistoryPrefsUtil.SaveStringList("HistoryEatListNow", historyEatListString, false);
            return;
        }
        else
        {
            // replayId 0 stands for the last round: it is loaded only when it holds more than its
            // header, and the record board slides closed. Any other id loads nothing here and
            // slides the record board open so a record can be picked.
            if (gameUtil.replayId == 0)
            {
                List<string> savedReplayList = HistoryPrefsUtil.GetStringList("HistoryNow", false);
                if (savedReplayList != null && savedReplayList.Count > 1)
                {
                    replayList = savedReplayList;
                    LoadReplay();
                }
                OnReplayBoardCloseClicked();
            }
            else
            {
                OnReplayBoardOpenClicked();
            }
        }

        // Reached only in replay mode, after the optional load, so the labels match what is
        // stored.
        CheckHasSave();

    }

    /// <summary>
    /// Unity runs OnEnable before Start, so this fills the fields the click handlers need even if
    /// Start has not run yet; Start assigns the two singletons again.
    /// </summary>
    void OnEnable()
    {
        if (gameUtil == null)
        {
            gameUtil = GameUtil.GetInstance();
        }

        if (audioUtil == null)
        {
            audioUtil = AudioUtil.GetInstance();
        }

        if (playerInfoController == null)
        {
            playerInfoController = gameController.playerInfoController;
        }
    }

    private void CheckHasSave()
    {
        // Right after a game, the "save at" label replaces the last-record button; otherwise the
        // last-record button is shown.
        if (gameUtil.isReplayAfterPlaying)
        {
            lblRecordLast.gameObject.SetActive(false);
            lblSaveAt.gameObject.SetActive(true);
        }
        else
        {
            lblRecordLast.gameObject.SetActive(true);
            lblSaveAt.gameObject.SetActive(false);
        }

        List<string> tmpHistoryNow = HistoryPrefsUtil.GetStringList("HistoryNow", false);
        // The last round counts as empty when it has only its header (Count <= 1), the same test
        // Start and OnLoadRecordLastClicked use before loading it.
        if (tmpHistoryNow == null || tmpHistoryNow.Count <= 1)
        {
            lblRecordLast.color = Color.grey;
        }

        List<string> tmpHistoryString1 = HistoryPrefsUtil.GetStringList("History1", false);
        if (tmpHistoryString1 == null)
        {
            lblRecord1.color = Color.grey;
            lblRecord1.text = Localization.Get("replay_btn_record_1");
        }
        else
        {
            // Slot 1 keeps its display name in field 3 of its header. A recorded header "a|b|1|"
            // splits into four fields with field 3 empty, so an unnamed slot falls back to the
            // localized default text.
            string[] tmpRecordHead = tmpHistoryString1[0].Split('|');
            if (string.IsNullOrEmpty(tmpRecordHead[3]))
            {
                lblRecord1.text = Localization.Get("replay_btn_record_1");
            }
            else
            {
                lblRecord1.text = tmpRecordHead[3];
            }
        }

        List<string> tmpHistoryString2 = HistoryPrefsUtil.GetStringList("History2", false);
        if (tmpHistoryString2 == null)
        {
            lblRecord2.color = Color.grey;
        }
        else
        {
            // Slots 2 to 5 take their names from their own "HistoryNName" keys, with the localized
            // default when no name was stored; an empty slot is only greyed, its text is left as
            // it was.
            lblRecord2.text = HistoryPrefsUtil.GetString("History2Name", Localization.Get("replay_btn_record_2"), false);
        }
        List<string> tmpHistoryString3 = HistoryPrefsUtil.GetStringList("History3", false);
        if (tmpHistoryString3 == null)
        {
            lblRecord3.color = Color.grey;
        }
        else
        {
            lblRecord3.text = HistoryPrefsUtil.GetString("History3Name", Localization.Get("replay_btn_record_3"), false);
        }
        List<string> tmpHistoryString4 = HistoryPrefsUtil.GetStringList("History4", false);
        if (tmpHistoryString4 == null)
        {
            lblRecord4.color = Color.grey;
        }
        else
        {
            lblRecord4.text = HistoryPrefsUtil.GetString("History4Name", Localization.Get("replay_btn_record_4"), false);
        }
        List<string> tmpHistoryString5 = HistoryPrefsUtil.GetStringList("History5", false);
        if (tmpHistoryString5 == null)
        {
            lblRecord5.color = Color.grey;
        }
        else
        {
            lblRecord5.text = HistoryPrefsUtil.GetString("History5Name", Localization.Get("replay_btn_record_5"), false);
        }
    }

    /// <summary>
    /// Recursive on first use. With an empty list, the first call appends the header, recurses to
    /// append snapshot 1, and recurses again to append snapshot 2, so it adds three entries; each
    /// later call adds one. Only the last branch also records a capture snapshot.
    /// </summary>
    public void SaveCurrentRound()
    {
        string tmpStr = string.Empty;

        if (historyString.Count == 0)
        {
            tmpStr += gameUtil.me.NickName;
            tmpStr += "|";
            // The opponent is player 0 if that is not gameUtil.me, otherwise player 1 if that is
            // not; if neither test passes, field 1 stays empty.
            if (gameController.GetPlayer(0) != gameUtil.me)
            {
                tmpStr += gameController.GetPlayer(0).NickName;
            }
            else if (gameController.GetPlayer(1) != gameUtil.me)
            {
                tmpStr += gameController.GetPlayer(1).NickName;
            }
            tmpStr += "|";
            // Field 2 is "1" when the local player is red and "0" otherwise. The trailing "|"
            // leaves an empty fourth field, which slot 1 later fills with a name.
            tmpStr += gameUtil.me.isRed ? 1 : 0;
            tmpStr += "|";
            historyString.Add(tmpStr);
            SaveCurrentRound();
        }
        else if (historyString.Count == 1)
        {
            // Snapshot 1 starts with its index, 1, then writes every cell as row digit, column
            // digit, two-digit piece code and a flip digit that is always 0 here. Example: an
            // empty cell at row 2, column 5 gives "25000|".
            tmpStr += historyString.Count + "|";
            for (int i = 0; i < GameController.ROWS; i++)
            {
                for (int j = 0; j < GameController.COLUMNS; j++)
                {
                    tmpStr += i;
                    tmpStr += j;
                    tmpStr += ConvertChessToNumber(gameController.GetGrid(i, j).chess);
                    tmpStr += 0;
                    tmpStr += "|";
                }
            }
            // "&" separates the cells from the captures. The captures are two rows split by "%",
            // each either "00" when empty or tokens of piece code plus "1", each ending in "|".
            // Example: a red soldier and a black cannon give "011|091|".
            tmpStr += "&";

            if (gameController.chessEatenList1.Count == 0)
            {
                tmpStr += "00";
            }
            for (int i = 0; i < gameController.chessEatenList1.Count; i++)
            {
                tmpStr += ConvertChessToNumber(gameController.chessEatenList1[i]) + "1" + "|";
            }

            tmpStr += "%";

            if (gameController.chessEatenList2.Count == 0)
            {
                tmpStr += "00";
            }
            for (int i = 0; i < gameController.chessEatenList2.Count; i++)
            {
                tmpStr += ConvertChessToNumber(gameController.chessEatenList2[i]) + "1" + "|";
            }

            historyString.Add(tmpStr);

            SaveCurrentRound();
        }
        else
        {
            // Later snapshots differ only in the flip digit, which records the piece's IsFlipped
            // state, so replay shows which pieces were face up at that moment. The index equals
            // the entry's position, for example 2 for the third entry.
            tmpStr += historyString.Count + "|";
            for (int i = 0; i < GameController.ROWS; i++)
            {
                for (int j = 0; j < GameController.COLUMNS; j++)
                {
                    tmpStr += i;
                    tmpStr += j;
                    tmpStr += ConvertChessToNumber(gameController.GetGrid(i, j).chess);
                    if (gameController.GetGrid(i, j).chess != null)
                    {
                        tmpStr += gameController.GetGrid(i, j).chess.IsFlipped ? 1 : 0;
                    }
                    else
                    {
                        tmpStr += 0;
                    }
                    tmpStr += "|";
                }
            }
            tmpStr += "&";

            if (gameController.chessEatenList1.Count == 0)
            {
                tmpStr += "00";
            }
            for (int i = 0; i < gameController.chessEatenList1.Count; i++)
            {
                tmpStr += ConvertChessToNumber(gameController.chessEatenList1[i]) + "1" + "|";
            }

            tmpStr += "%";

            if (gameController.chessEatenList2.Count == 0)
            {
                tmpStr += "00";
            }
            for (int i = 0; i < gameController.chessEatenList2.Count; i++)
            {
                tmpStr += ConvertChessToNumber(gameController.chessEatenList2[i]) + "1" + "|";
            }

            historyString.Add(tmpStr);

            // Only this branch records the captures separately as well, so historyEatListString
            // gets no entry for the header or for snapshot 1.
            SaveCurrentRoundEatList();
        }
    }

    private void SaveCurrentRoundEatList()
    {
        string tmpStr = string.Empty;

        // Entries are numbered from Count + 1, so the first is "1%...", although it pairs with
        // board entry 2; the capture rows follow in the same "00" or "code1|" form.
        tmpStr += (historyEatListString.Count + 1) + "%";

        if (gameController.chessEatenList1.Count == 0)
        {
            tmpStr += "00";
        }
        for (int i = 0; i < gameController.chessEatenList1.Count; i++)
        {
            tmpStr += ConvertChessToNumber(gameController.chessEatenList1[i]) + "1" + "|";
        }

        tmpStr += "%";

        if (gameController.chessEatenList2.Count == 0)
        {
            tmpStr += "00";
        }
        for (int i = 0; i < gameController.chessEatenList2.Count; i++)
        {
            tmpStr += ConvertChessToNumber(gameController.chessEatenList2[i]) + "1" + "|";
        }

        historyEatListString.Add(tmpStr);
    }

    public void SaveDataToHistoryNow(int EndId)
    {
        // The end code becomes the last entry, which updateEndLabel reads and BuildReplayChessStep
        // does not draw as a board. The whole list is then stored under "HistoryNow", which the
        // last-record button and Start load.
        historyString.Add(EndId.ToString());
        HistoryPrefsUtil.SaveStringList("HistoryNow", historyString, false);
    }

    /// <summary>
    /// Two-digit piece codes: null or an unknown type gives "00". Red soldier, cannon, horse, car,
    /// elephant, general and king are 01 to 07, and the black ones add 7 (08 to 14).
    /// CreateChessForHistory and EatenChessInitById reverse this table, so a change must be made in
    /// all three.
    /// </summary>
    private string ConvertChessToNumber(Chess _chess)
    {
        if (_chess == null)
        {
            return "00";
        }

        switch (_chess.Type)
        {
            case ChessType.Soldier:
                if (_chess.Owner.isRed)
                {
                    return "01";
                }
                else
                {
                    return "08";
                }
            case ChessType.Cannon:
                if (_chess.Owner.isRed)
                {
                    return "02";
                }
                else
                {
                    return "09";
                }
            case ChessType.Horse:
                if (_chess.Owner.isRed)
                {
                    return "03";
                }
                else
                {
                    return "10";
                }
            case ChessType.Car:
                if (_chess.Owner.isRed)
                {
                    return "04";
                }
                else
                {
                    return "11";
                }
            case ChessType.Elephant:
                if (_chess.Owner.isRed)
                {
                    return "05";
                }
                else
                {
                    return "12";
                }
            case ChessType.General:
                if (_chess.Owner.isRed)
                {
                    return "06";
                }
                else
                {
                    return "13";
                }
            case ChessType.King:
                if (_chess.Owner.isRed)
                {
                    return "07";
                }
                else
                {
                    return "14";
                }
            default:
                return "00";
        }
    }

    private string ConvertChessTypeToNumber(ChessType _chessType)
    {
        switch (_chessType)
        {
            case ChessType.Soldier:
                return "1";
            case ChessType.Cannon:
                return "2";
            case ChessType.Horse:
                return "3";
            case ChessType.Car:
                return "4";
            case ChessType.Elephant:
                return "5";
            case ChessType.General:
                return "6";
            case ChessType.King:
                return "7";
            default:
                return "0";
        }
    }

    #region Replay List

    public List<string> GetReplayList()
    {
        // Never returns null: a null list is replaced by an empty one first.
        if (replayList == null)
        {
            replayList = new List<string>();
        }
        return replayList;
    }

    public void SaveAtSave(int i)
    {
        // Stores the current replayList under "History1" to "History5"; any other number does
        // nothing. Slot 1's name travels inside the header, so a rename of slot 1 must change
        // replayList[0] before this call.
        switch (i)
        {
            case 1:
                HistoryPrefsUtil.SaveStringList("History1", replayList, false);
                break;
            case 2:
                HistoryPrefsUtil.SaveStringList("History2", replayList, false);
                break;
            case 3:
                HistoryPrefsUtil.SaveStringList("History3", replayList, false);
                break;
            case 4:
                HistoryPrefsUtil.SaveStringList("History4", replayList, false);
                break;
            case 5:
                HistoryPrefsUtil.SaveStringList("History5", replayList, false);
                break;
            default:
                break;
        }
    }

    public void StartReplayGameLocally()
    {
        // Only shows the replay panel and the eaten pieces, and resets both step labels to 0; the
        // round itself is drawn by LoadReplay.
        if (replayList == null)
        {
            return;
        }

        Debug.Log("StartReplayGameLocally");

        replay.gameObject.SetActive(true);
        gameController.ShowEatenChesses(true);
        playerInfoController.RefreshPlayerInfo(false);
        playerInfoController.RefreshPlayerInfoBase(false);
        lblStepTotal.text = "0";
        lblStep.text = "0";

        // The save button appears only when the replay follows a game just played, matching the
        // save branch of the record buttons.
        if (gameUtil.isReplayAfterPlaying)
        {
            btnSaveRecord.gameObject.SetActive(true);
        }
        else
        {
            btnSaveRecord.gameObject.SetActive(false);
        }
    }

    public void LoadReplay()
    {
        //player
        string[] tmpStrP = replayList[0].Split('|');
        // Header field 0 (the local player when recorded) becomes player 0, and field 1 becomes
        // player 1. Both get fixed ids and the same avatar, since the record stores only names and
        // colour.
        gameController.Players[0] = new Player(0, "0", tmpStrP[0], "avatar_red", 0, "N");
        gameController.Players[1] = new Player(1, "1", tmpStrP[1], "avatar_red", 0, "N");
        // Field 2 "1" means the recording player, now player 0, was red. Colours must be set
        // before any piece is built, because CreateChessForHistory chooses owners by isRed.
        if (tmpStrP[2] == "1")
        {
            gameController.Players[0].isRed = true;
            gameController.Players[1].isRed = false;
        }
        else
        {
            gameController.Players[0].isRed = false;
            gameController.Players[1].isRed = true;
        }

        //word
        playerInfoController.SetPlayersColours(gameController.Players, false);
        playerInfoController.UpdatePlayerInfoDisplay(gameController.Players);
        // The total counts every entry after the header, the end code included. A list of header,
        // 10 snapshots and end code shows 11, and step 11 is the end screen.
        lblStepTotal.text = (replayList.Count - 1).ToString();

        //reset
        isShowUnflip = false;
        // Each load starts at step 1 with face-down pieces hidden, whatever the previous round
        // had.
        replayStep = 1;

        //chess
        BuildReplayChessStep(replayList, replayStep);
        // Slider and end label are set once here; the step handlers later move only the slider,
        // because the end code stays the same for the round.
        setReplaySliderPosition();
        updateEndLabel();
        gameController.gameSFSController.RefreshPlayers(null, -1);
        gameController.ResetSameStepsToMove(null);
    }

    public void BuildReplayChessStep(List<string> replayList, int step)
    {
        //step
        lblStep.text = step.ToString();

        // The old pieces must be destroyed first, because FillGrids receives a fresh array and
        // nothing else removes the previous step's objects from the scene.
        if (replayChess != null && replayChess.Length != 0)
        {
            for (int i = 0; i < replayChess.Length; i++)
            {
                if (replayChess[i] != null)
                {
                    Destroy(replayChess[i].gameObject);
                }
            }
        }
        replayChess = new Chess[32];
        // k is the entry actually drawn. At the last step that entry is the end code, so the board
        // from the entry before it is drawn and the end panel is shown. Example: with Count 12,
        // step 11 draws entry 10.
        int k = step;
        if (step == replayList.Count - 1)
        {
            k -= 1;
            replayEnd.gameObject.SetActive(true);
        }
        else
        {
            replayEnd.gameObject.SetActive(false);
        }

        //update arrow
        if (replayList[0].Split('|')[2] == "1")
        {
            // Odd and even steps alternate the side the move arrow points to; the parity is
            // flipped when the head's red flag (field 2) says the local player was red.
            if (k % 2 == 1)
            {
                playerInfoController.MoveImgAction(true);
            }
            else
            {
                playerInfoController.MoveImgAction(false);
            }
        }
        else
        {
            if (k % 2 == 0)
            {
                playerInfoController.MoveImgAction(true);
            }
            else
            {
                playerInfoController.MoveImgAction(false);
            }
        }

        //chess
        string[] tmpStrS = replayList[k].Split('&');
        // Field 0 is the entry's index; fields 1 to 32 are the first 32 cell tokens, one for each
        // slot of replayChess.
        string[] tmpStr = tmpStrS[0].Split('|');
        for (int i = 1; i < 33; i++)
        {

            // Characters 2 and 3 hold the piece code and character 4 the flip digit, which holds
            // while row and column each write one digit. Example: "25091" is a face-up black
            // cannon.
            int _chessId = int.Parse(tmpStr[i][2].ToString() + tmpStr[i][3].ToString());
            bool isFlip;
            if (tmpStr[i][4].ToString() == "0")
            {
                isFlip = false;
            }
            else
            {
                isFlip = true;
            }
            // Empty cells give null and leave their slot empty. Replay pieces get their collider
            // disabled, so clicks cannot move them.
            Chess tmpChess = CreateChessForHistory(_chessId);
            if (tmpChess != null)
            {
                tmpChess.IsFlipped = isFlip;
                if (isFlip)
                {
                    tmpChess.Flip();
                }
                tmpChess.GetComponent<BoxCollider2D>().enabled = false;
            }
            replayChess[i - 1] = tmpChess;
        }

        // The grid is filled first, then the reveal setting is applied again to the new pieces,
        // and last the capture rows are rebuilt from the same entry k.
        gameController.FillGrids(replayChess);
        showUnflipChess(isShowUnflip);

        AddChessToReplayEatenList(k);
    }

    private Chess CreateChessForHistory(int chessId)
    {
        // Code 0 returns before anything is instantiated. Otherwise a piece is created under the
        // board parent and given the type and owner from the code table; the red owner is
        // whichever player has isRed.
        if (chessId == 0)
        {
            return null;
        }
        Player redPlayer = null, blackPlayer = null;
        if (gameController.Players[0].isRed)
        {
            redPlayer = gameController.Players[0];
            blackPlayer = gameController.Players[1];
        }
        else
        {
            redPlayer = gameController.Players[1];
            blackPlayer = gameController.Players[0];
        }

        GameObject chessObject = Instantiate(gameController.chessPrefab) as GameObject;
        if (chessObject != null)
        {
            chessObject.transform.parent = gameController.boardParent;
            Chess tmpChess = chessObject.GetComponent<Chess>();
            if (tmpChess != null)
            {
                switch (chessId)
                {
                    case 1: tmpChess.Init(ChessType.Soldier, redPlayer); return tmpChess;
                    case 8: tmpChess.Init(ChessType.Soldier, blackPlayer); return tmpChess;

                    case 2: tmpChess.Init(ChessType.Cannon, redPlayer); return tmpChess;
                    case 9: tmpChess.Init(ChessType.Cannon, blackPlayer); return tmpChess;

                    case 3: tmpChess.Init(ChessType.Horse, redPlayer); return tmpChess;
                    case 10: tmpChess.Init(ChessType.Horse, blackPlayer); return tmpChess;

                    case 4: tmpChess.Init(ChessType.Car, redPlayer); return tmpChess;
                    case 11: tmpChess.Init(ChessType.Car, blackPlayer); return tmpChess;

                    case 5: tmpChess.Init(ChessType.Elephant, redPlayer); return tmpChess;
                    case 12: tmpChess.Init(ChessType.Elephant, blackPlayer); return tmpChess;

                    case 6: tmpChess.Init(ChessType.General, redPlayer); return tmpChess;
                    case 13: tmpChess.Init(ChessType.General, blackPlayer); return tmpChess;

                    case 7: tmpChess.Init(ChessType.King, redPlayer); return tmpChess;
                    case 14: tmpChess.Init(ChessType.King, blackPlayer); return tmpChess;

                    default: return null;
                }
            }
        }

        return null;
    }

    private void showUnflipChess(bool b)
    {
        for (int i = 0; i < replayChess.Length; i++)
        {
            if (replayChess[i] != null)
            {
                // Applies the reveal setting to each piece on the board; empty cells are skipped.
                replayChess[i].ShowUnflip(b);
            }
        }
    }

    private void AddChessToReplayEatenList(int step)
    {
        // Both capture rows are cleared first: each non-null piece is destroyed and removed, and j
        // and i both step back after RemoveAt, so the item that moves into index j is not skipped.
        if (gameController.chessEatenList1 != null && gameController.chessEatenList1.Count != 0)
        {
            for (int i = gameController.chessEatenList1.Count, j = 0; j < i; j++)
            {
                if (gameController.chessEatenList1[j] != null)
                {
                    Destroy(gameController.chessEatenList1[j].gameObject);
                    gameController.chessEatenList1.RemoveAt(j);
                    j--;
                    i--;
                }
            }
        }

        if (gameController.chessEatenList2 != null && gameController.chessEatenList2.Count != 0)
        {
            for (int i = gameController.chessEatenList2.Count, j = 0; j < i; j++)
            {
                if (gameController.chessEatenList2[j] != null)
                {
                    Destroy(gameController.chessEatenList2[j].gameObject);
                    gameController.chessEatenList2.RemoveAt(j);
                    j--;
                    i--;
                }
            }
        }

        string[] tmpStrS = replayList[step].Split('&');
        // After "&", "%" splits the two capture rows. A row is "00" when empty, or tokens that
        // each end in "|", so the split leaves an empty last token and the loops stop at Length -
        // 1. Example: "011|091|" gives "011", "091" and "", so two pieces.
        string[] tmpStrE = tmpStrS[1].Split('%');
        string[] eatenTokens1 = tmpStrE[0].Split('|');
        int _chessId = 0;

        if (eatenTokens1[0] == "00")
        {
            //do nothing
        }
        else
        {
            int k = 0;
            for (int i = 0; i < eatenTokens1.Length - 1; i++)
            {
                // Only the first two characters, the piece code, are read; the trailing "1" is
                // ignored.
                _chessId = int.Parse(eatenTokens1[i][0].ToString() + eatenTokens1[i][1].ToString());
                GameObject chessObject = Instantiate(gameController.chessEatenPrefab) as GameObject;
                if (chessObject != null)
                {
                    chessObject.transform.parent = gameController.chessEatenParent1;
                    Chess tmpChess = chessObject.GetComponent<Chess>();
                    if (tmpChess != null)
                    {
                        EatenChessInitById(tmpChess, _chessId);
                        gameController.chessEatenList1.Add(tmpChess);
                        // k counts only the pieces placed so far, so each one takes the next
                        // layout slot.
                        setEatenChessPosition(k, tmpChess);
                        k++;
                    }
                }
            }
        }

        string[] eatenTokens2 = tmpStrE[1].Split('|');
        if (eatenTokens2[0] == "00")
        {
            //do nothing
        }
        else
        {
            int k = 0;
            for (int i = 0; i < eatenTokens2.Length - 1; i++)
            {
                _chessId = int.Parse(eatenTokens2[i][0].ToString() + eatenTokens2[i][1].ToString());
                GameObject chessObject = Instantiate(gameController.chessEatenPrefab) as GameObject;
                if (chessObject != null)
                {
                    chessObject.transform.parent = gameController.chessEatenParent2;
                    Chess tmpChess = chessObject.GetComponent<Chess>();
                    if (tmpChess != null)
                    {
                        EatenChessInitById(tmpChess, _chessId);
                        gameController.chessEatenList2.Add(tmpChess);
                        setEatenChessPosition(k, tmpChess);
                        k++;
                    }
                }
            }
        }

    }

    private void EatenChessInitById(Chess chess, int chessId)
    {
        // Uses the same code table as CreateChessForHistory but on a piece that already exists,
        // then flips it face up. Code 0 or an unknown code returns before Init and Flip.
        if (chessId == 0)
        {
            return;
        }
        Player redPlayer = null, blackPlayer = null;
        if (gameController.Players[0].isRed)
        {
            redPlayer = gameController.Players[0];
            blackPlayer = gameController.Players[1];
        }
        else
        {
            redPlayer = gameController.Players[1];
            blackPlayer = gameController.Players[0];
        }
        switch (chessId)
        {
            case 1: chess.Init(ChessType.Soldier, redPlayer); break;
            case 8: chess.Init(ChessType.Soldier, blackPlayer); break;

            case 2: chess.Init(ChessType.Cannon, redPlayer); break;
            case 9: chess.Init(ChessType.Cannon, blackPlayer); break;

            case 3: chess.Init(ChessType.Horse, redPlayer); break;
            case 10: chess.Init(ChessType.Horse, blackPlayer); break;

            case 4: chess.Init(ChessType.Car, redPlayer); break;
            case 11: chess.Init(ChessType.Car, blackPlayer); break;

            case 5: chess.Init(ChessType.Elephant, redPlayer); break;
            case 12: chess.Init(ChessType.Elephant, blackPlayer); break;

            case 6: chess.Init(ChessType.General, redPlayer); break;
            case 13: chess.Init(ChessType.General, blackPlayer); break;

            case 7: chess.Init(ChessType.King, redPlayer); break;
            case 14: chess.Init(ChessType.King, blackPlayer); break;

            default: return;
        }
        chess.Flip();
    }

    private void setEatenChessPosition(int _count, Chess _chess)
    {
        float _posX = 0, _posY = 0;
        bool _isSelf = false;
        // Pieces owned by player 0 run leftward in steps of -35 and all others rightward in steps
        // of 35, eight to a row; from the ninth piece on, y is -32.5. Example: count 9 for player
        // 1 gives x = 1 * 35 = 35 and y = -32.5.
        if (_chess.Owner == gameController.Players[0])
        {
            _isSelf = false;
        }
        else
        {
            _isSelf = true;
        }

        if (_isSelf)
        {
            _posX = _count % 8 * 35;
        }
        else
        {
            _posX = _count % 8 * -35;
        }
        if (_count > 7)
        {
            _posY = -32.5f;
        }
        _chess.transform.localPosition = new Vector3(_posX, _posY, 0);
    }

    private void showReplayBoard()
    {
        // Both colliders stay off during the 0.5 s slide to x = -20, so neither button can start
        // another tween halfway. On completion only the close collider comes back, so closing is
        // the next available action.
        replayBoardOpenCollider.enabled = false;
        replayBoardCloseCollider.enabled = false;
        replayBoard.transform.DOLocalMoveX(-20, 0.5f).SetEase(Ease.OutQuad).OnComplete(setEnableReplayBoardCloseCollider);
    }

    private void closeReplayBoard()
    {
        // Mirrors showReplayBoard: slides to x = -210 and re-enables only the open collider when
        // the tween completes.
        replayBoardOpenCollider.enabled = false;
        replayBoardCloseCollider.enabled = false;
        replayBoard.transform.DOLocalMoveX(-210f, 0.5f).SetEase(Ease.OutQuad).OnComplete(setEnableReplayBoardOpenCollider);
    }

    void setEnableReplayBoardOpenCollider()
    {
        replayBoardOpenCollider.enabled = true;
    }

    void setEnableReplayBoardCloseCollider()
    {
        replayBoardCloseCollider.enabled = true;
    }

    public void SetDisableReplayBoard()
    {
        // Hides the whole record board, so neither open nor close button can be reached until it
        // is shown again.
        replayBoard.gameObject.SetActive(false);
    }

    private void setReplaySliderPosition()
    {
        // Maps steps 1 to Count - 1 onto 0 to 1 as (step - 1) / (Count - 2). Example: with Count
        // 12, step 6 gives 5 / 10 = 0.5.
        replaySlider.value = (float)(replayStep - 1) / (float)((replayList.Count - 1) - 1);
    }

    private void updateEndLabel()
    {
        // The last entry is the end code from SaveDataToHistoryNow. Codes 1 to 8 pick a red or
        // black win, resignation, timeout or exit message; any other value shows a draw in grey.
        // The colour is red for 1, 4, 6 and 8 and black for 2, 3, 5 and 7.
        switch (replayList[replayList.Count - 1])
        {
            case "1":
                lblEnd.text = Localization.Get("replay_end_red_win");
                lblEnd.color = Color.red;
                break;
            case "2":
                lblEnd.text = Localization.Get("replay_end_black_win");
                lblEnd.color = Color.black;
                break;
            case "3":
                lblEnd.text = Localization.Get("replay_end_red_resign");
                lblEnd.color = Color.black;
                break;
            case "4":
                lblEnd.text = Localization.Get("replay_end_black_resign");
                lblEnd.color = Color.red;
                break;
            case "5":
                lblEnd.text = Localization.Get("replay_end_red_timeup");
                lblEnd.color = Color.black;
                break;
            case "6":
                lblEnd.text = Localization.Get("replay_end_black_timeup");
                lblEnd.color = Color.red;
                break;
            case "7":
                lblEnd.text = Localization.Get("replay_end_red_exit");
                lblEnd.color = Color.black;
                break;
            case "8":
                lblEnd.text = Localization.Get("replay_end_black_exit");
                lblEnd.color = Color.red;
                break;
            default:
                lblEnd.text = Localization.Get("replay_end_draw");
                lblEnd.color = Color.grey;
                break;
        }
    }

    public void OnReplayNextClicked()
    {
        audioUtil.PlayButtonClickSound();
        // The Count check returns when no round is loaded; the step then moves forward by one and
        // stops at Count - 1, the end screen.
        if (replayList.Count <= 0)
        {
            return;
        }
        if (replayStep < replayList.Count - 1)
        {
            replayStep++;
            BuildReplayChessStep(replayList, replayStep);
            setReplaySliderPosition();
        }
    }

    public void OnReplayPrevClicked()
    {
        audioUtil.PlayButtonClickSound();
        if (replayList.Count <= 0)
        {
            return;
        }
        // Stops at step 1, so the header entry is never drawn as a board.
        if (replayStep > 1)
        {
            replayStep--;
            BuildReplayChessStep(replayList, replayStep);
            setReplaySliderPosition();
        }
    }

    public void OnReplayLastClicked()
    {
        audioUtil.PlayButtonClickSound();
        if (replayList.Count <= 0)
        {
            return;
        }
        // Jumps straight to the end step, which draws the last board with the end panel; nothing
        // is rebuilt if it is already there.
        if (replayStep != replayList.Count - 1)
        {
            replayStep = replayList.Count - 1;
            BuildReplayChessStep(replayList, replayStep);
            setReplaySliderPosition();
        }
    }

    public void OnReplayBeginClicked()
    {
        audioUtil.PlayButtonClickSound();
        if (replayList.Count <= 0)
        {
            return;
        }
        // Returns to the first board snapshot; nothing is rebuilt if it is already shown.
        if (replayStep != 1)
        {
            replayStep = 1;
            BuildReplayChessStep(replayList, replayStep);
            setReplaySliderPosition();
        }
    }

    public void OnShowClicked()
    {
        audioUtil.PlayButtonClickSound();
        if (replayList.Count <= 0)
        {
            return;
        }
        // Only the pieces on the board are changed here; keeping the state in isShowUnflip lets
        // each later step rebuild apply it again.
        if (isShowUnflip == false)
        {
            isShowUnflip = true;
            showUnflipChess(isShowUnflip);
        }
        else
        {
            isShowUnflip = false;
            showUnflipChess(isShowUnflip);
        }
    }

    public void OnSaveClicked()
    {
        audioUtil.PlayButtonClickSound();
        // Only opens the record board; the save itself happens in the record buttons'
        // after-playing branch.
        OnReplayBoardOpenClicked();
    }

    public void OnReplaySliderChanged()
    {
        if (replayList.Count <= 0)
        {
            return;
        }
        float sliderValue = 0;
        // Inverse of setReplaySliderPosition: step = value * (Count - 2) + 1, truncated. Example:
        // Count 12 and value 0.55 give 6.5, so step 6. The board is rebuilt only when the step
        // changes, and the slider is left where the user put it.
        sliderValue = replaySlider.value * ((replayList.Count - 1) - 1) + 1;
        if (replayStep != (int)sliderValue)
        {
            replayStep = (int)sliderValue;
            BuildReplayChessStep(replayList, replayStep);
        }
    }

    public void OnLoadRecordLastClicked()
    {
        audioUtil.PlayButtonClickSound();
        // Does nothing right after a game; otherwise it sets replayId 0 for the last round and
        // loads it only when it holds more than its header.
        if (gameUtil.isReplayAfterPlaying)
        {
            return;
        }
        gameUtil.replayId = 0;
        List<string> savedReplayList = HistoryPrefsUtil.GetStringList("HistoryNow", false);
        if (savedReplayList != null && savedReplayList.Count > 1)
        {
            replayList = savedReplayList;
            //open
            LoadReplay();
        }
    }

    /// <summary>
    /// Takes the replay saved under key into replayList. An empty slot leaves the replay on the
    /// board, and its list, as they are, and gives false.
    /// </summary>
    bool TakeSavedReplay(string key)
    {
        List<string> savedReplayList = HistoryPrefsUtil.GetStringList(key, false);
        if (savedReplayList == null)
        {
            return false;
        }
        replayList = savedReplayList;
        return true;
    }

    public void OnLoadRecord1Clicked()
    {
        audioUtil.PlayButtonClickSound();
        // Outside the after-game mode it records the slot in replayId and loads the slot if it
        // holds a list; an empty slot leaves the current replay as it is.
        if (!gameUtil.isReplayAfterPlaying)
        {
            gameUtil.replayId = 1;
            if (TakeSavedReplay("History1"))
            {
                //open
                LoadReplay();
            }
        }
        else
        {
            // Right after a game it saves replayList into slot 1. An empty slot asks for a name at
            // once; a filled slot first shows a confirm box with its stored name. Buttons are told
            // apart by comparing their label with the localized "ok".
            List<string> tmpHistoryString1 = HistoryPrefsUtil.GetStringList("History1", false);
            if (tmpHistoryString1 == null)
            {
                NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                {
                    if (button == Localization.Get("ok"))
                    {
                        // The name goes into header field 3. Example: "a|b|1|" splits into a, b, 1
                        // and an empty field; setting field 3 to "Game" and rejoining with "|"
                        // after each field gives "a|b|1|Game|", which CheckHasSave splits back to
                        // field 3 = "Game".
                        string[] tmpRecordHead = replayList[0].Split('|');
                        tmpRecordHead[3] = prompt;
                        string tmpStr = string.Empty;
                        for (int i = 0; i < tmpRecordHead.Length; i++)
                        {
                            tmpStr += tmpRecordHead[i] + "|";
                        }
                        replayList[0] = tmpStr;
                        SaveAtSave(1);
                        lblRecord1.text = prompt;
                        lblRecord1.color = Color.black;

                        NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (btn) => { });
                    }
                });
            }
            else
            {
                // The confirm title appends field 3 of the stored slot's header, the same name the
                // slot button shows.
                NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_title") + tmpHistoryString1[0].Split('|')[3], string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") },
                true, (btn) =>
                {
                    if (btn == Localization.Get("ok"))
                    {
                        NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                        {
                            if (button == Localization.Get("ok"))
                            {
                                string[] tmpRecordHead = replayList[0].Split('|');
                                tmpRecordHead[3] = prompt;
                                string tmpStr = string.Empty;
                                for (int i = 0; i < tmpRecordHead.Length; i++)
                                {
                                    tmpStr += tmpRecordHead[i] + "|";
                                }
                                replayList[0] = tmpStr;
                                SaveAtSave(1);
                                lblRecord1.text = prompt;
                                lblRecord1.color = Color.black;

                                NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (doneBtn) => { });
                            }
                        });
                    }

                });
            }
        }
    }

    public void OnLoadRecord2Clicked()
    {
        audioUtil.PlayButtonClickSound();
        if (!gameUtil.isReplayAfterPlaying)
        {
            // Loading works as for slot 1; a missing slot leaves replayList and the board
            // unchanged.
            gameUtil.replayId = 2;
            if (TakeSavedReplay("History2"))
            {
                //open
                LoadReplay();
            }
        }
        else
        {
            // Same save flow as slot 1, but the name is stored under "History2Name" and the header
            // of replayList is left unchanged.
            List<string> tmpHistoryString2 = HistoryPrefsUtil.GetStringList("History2", false);
            if (tmpHistoryString2 == null)
            {
                NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") },
                    true, (prompt, button) =>
                    {
                        if (button == Localization.Get("ok"))
                        {
                            // Name, label and list are written only when "ok" is pressed; cancel
                            // leaves the slot and its name as they were.
                            HistoryPrefsUtil.SaveValue("History2Name", prompt, false);
                            lblRecord2.text = prompt;
                            lblRecord2.color = Color.black;
                            SaveAtSave(2);

                            NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (btn) => { });
                        }
                    });
            }
            else
            {
                // The confirm title shows the stored name, or the localized default when none was
                // saved.
                NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_title") + HistoryPrefsUtil.GetString("History2Name", Localization.Get("replay_btn_record_2"), false), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") },
                    true, (btn) =>
                    {
                        if (btn == Localization.Get("ok"))
                        {
                            NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                            {
                                if (button == Localization.Get("ok"))
                                {
                                    HistoryPrefsUtil.SaveValue("History2Name", prompt, false);
                                    lblRecord2.text = prompt;
                                    lblRecord2.color = Color.black;
                                    SaveAtSave(2);

                                    NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (doneBtn) => { });
                                }
                            });
                        }
                    });
            }
        }
    }

    public void OnLoadRecord3Clicked()
    {
        audioUtil.PlayButtonClickSound();
        if (!gameUtil.isReplayAfterPlaying)
        {
            gameUtil.replayId = 3;
            if (TakeSavedReplay("History3"))
            {
                //open
                LoadReplay();
            }
        }
        else
        {
            // Slot 3 repeats the slot 2 save flow with its own name key, label and slot number.
            List<string> tmpHistoryString3 = HistoryPrefsUtil.GetStringList("History3", false);
            if (tmpHistoryString3 == null)
            {
                NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                {
                    if (button == Localization.Get("ok"))
                    {
                        HistoryPrefsUtil.SaveValue("History3Name", prompt, false);
                        lblRecord3.text = prompt;
                        lblRecord3.color = Color.black;
                        SaveAtSave(3);

                        NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (btn) => { });
                    }
                });
            }
            else
            {
                NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_title") + HistoryPrefsUtil.GetString("History3Name", Localization.Get("replay_btn_record_3"), false), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") },
                    true, (btn) =>
                    {
                        if (btn == Localization.Get("ok"))
                        {
                            NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                            {
                                if (button == Localization.Get("ok"))
                                {
                                    HistoryPrefsUtil.SaveValue("History3Name", prompt, false);
                                    lblRecord3.text = prompt;
                                    lblRecord3.color = Color.black;
                                    SaveAtSave(3);

                                    NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (doneBtn) => { });
                                }
                            });
                        }
                    });
            }
        }
    }

    public void OnLoadRecord4Clicked()
    {
        audioUtil.PlayButtonClickSound();
        if (!gameUtil.isReplayAfterPlaying)
        {
            gameUtil.replayId = 4;
            if (TakeSavedReplay("History4"))
            {
                //open
                LoadReplay();
            }
        }
        else
        {
            // Slot 4 repeats the slot 2 save flow with "History4Name", lblRecord4 and slot 4.
            List<string> tmpHistoryString4 = HistoryPrefsUtil.GetStringList("History4", false);
            if (tmpHistoryString4 == null)
            {
                NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                {
                    if (button == Localization.Get("ok"))
                    {
                        HistoryPrefsUtil.SaveValue("History4Name", prompt, false);
                        lblRecord4.text = prompt;
                        lblRecord4.color = Color.black;
                        SaveAtSave(4);

                        NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (btn) => { });
                    }
                });
            }
            else
            {
                NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_title") + HistoryPrefsUtil.GetString("History4Name", Localization.Get("replay_btn_record_4"), false), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") },
                    true, (btn) =>
                    {
                        if (btn == Localization.Get("ok"))
                        {
                            NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                            {
                                if (button == Localization.Get("ok"))
                                {
                                    HistoryPrefsUtil.SaveValue("History4Name", prompt, false);
                                    lblRecord4.text = prompt;
                                    lblRecord4.color = Color.black;
                                    SaveAtSave(4);

                                    NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (doneBtn) => { });
                                }
                            });
                        }
                    });
            }
        }
    }

    public void OnLoadRecord5Clicked()
    {
        audioUtil.PlayButtonClickSound();

        if (!gameUtil.isReplayAfterPlaying)
        {
            gameUtil.replayId = 5;
            if (TakeSavedReplay("History5"))
            {
                //open
                LoadReplay();
            }
        }
        else
        {
            // Slot 5 repeats the slot 2 save flow with "History5Name", lblRecord5 and slot 5.
            List<string> tmpHistoryString5 = HistoryPrefsUtil.GetStringList("History5", false);
            if (tmpHistoryString5 == null)
            {
                NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                {
                    if (button == Localization.Get("ok"))
                    {
                        HistoryPrefsUtil.SaveValue("History5Name", prompt, false);
                        lblRecord5.text = prompt;
                        lblRecord5.color = Color.black;
                        SaveAtSave(5);

                        NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (btn) => { });
                    }
                });
            }
            else
            {
                NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_title") + HistoryPrefsUtil.GetString("History5Name", Localization.Get("replay_btn_record_5"), false), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") },
                    true, (btn) =>
                    {
                        if (btn == Localization.Get("ok"))
                        {
                            NativeDialogs.Instance.ShowPromptMessageBox(Localization.Get("replay_save_native_dialog_rename_title"), string.Empty, new string[2] { Localization.Get("ok"), Localization.Get("cancel") }, true, (prompt, button) =>
                            {
                                if (button == Localization.Get("ok"))
                                {
                                    HistoryPrefsUtil.SaveValue("History5Name", prompt, false);
                                    lblRecord5.text = prompt;
                                    lblRecord5.color = Color.black;
                                    SaveAtSave(5);

                                    NativeDialogs.Instance.ShowMessageBox(Localization.Get("replay_save_native_dialog_done"), string.Empty, new string[] { Localization.Get("ok") }, true, (doneBtn) => { });
                                }
                            });
                        }
                    });
            }
        }
    }

    public void OnReplayBoardOpenClicked()
    {
        // Starts the slide only; the disabled colliders during the tween keep a second click from
        // starting another one.
        showReplayBoard();
    }

    public void OnReplayBoardCloseClicked()
    {
        closeReplayBoard();
    }
    #endregion
}
