/*
 * Runs the end-of-match dialog for an online game: it works out and saves the coin, rank and
 * record changes, fills in the result labels, and then drives what the player does next. InitData
 * must run before Start, because Start calls SetGameResult, which reads the players, winner and
 * end type stored there. SetGameResult also sets needAutoSendGameReport and
 * needShowDialogRankChange, which Start reads right after it returns. The play-again handshake
 * combines local clicks with opponent messages delivered through OnWantToPlayAgainMsgReceived and
 * OnExitPlayAgainReceived. Every exit path funnels through LeaveRoom, which runs its server call
 * at most once, and ends by showing another dialog or the loading dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Firebase.Analytics;
using System;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class DialogEndedOnline : MonoBehaviour
{
    public GameController gameController;
    public GameSFSController gameSFSController;
    public DialogRateNow dialogRateNow;
    public DialogBankrupt dialogBankrupt;
    public DialogBankruptPackPromotion dialogBankrupPackPromotion;
    public MessageAchievement messageAchievement;
    public DialogLoadingScene dialogLoadingScene;
    public DialogReportGame dialogReportGame;
    public DialogReportPlayer dialogReportPlayer;
    public DialogRankChange dialogRankChange;
    public AudioSource bgAudio;

    public UILabel lblMessage;
    public UISprite imgResult;
    public UILabel lblBase;
    public UILabel lblCoins;
    public UILabel lblRatio;
    public UILabel lblCharge;

    public UILabel lblP1Name;
    public UILabel lblP2Name;
    public UILabel lblP1Result;
    public UILabel lblP2Result;

    public UILabel LblRankPointChangeTitle;
    public UILabel lblRankPointChange;
    public UISprite imgRankIcon1;
    public UISprite imgRankIcon2;
    public UISprite imgPlayAgain;
    public UISprite imgExited;

    public UISprite btnImgPlayAgain;
    public UILabel btnLblPlayAgain;
    public BoxCollider2D btnReplay;
    public UISprite btnImgReplay;

    public UISprite btnReportGame;
    public UISprite btnReportPlayer;

    public UISprite imgRoomFlag;
    public UISprite imgRoomName;

    public GameObject goLblResultNote;

    /// <summary>
    /// True only when both players can still afford the room and the game type allows a rematch; it
    /// is cleared once the player clicks, the opponent leaves, or the timeout ends.
    /// </summary>
    private bool canPlayAgain = false;
    /// <summary>
    /// These two flags form the play-again handshake: whichever side's action completes the pair
    /// triggers the move to the lobby.
    /// </summary>
    private bool iClickedPlayAgain = false;
    private bool opponentClickedPlayAgain = false;
    /// <summary>
    /// Set when the opponent's exit message arrives, so the close and replay paths skip telling an
    /// opponent who has already gone.
    /// </summary>
    private bool hasOpponentLeft = false;
    private Player[] players;
    private string message = string.Empty;
    private bool hasWon = false;
    /// <summary>
    /// Opponent's coins after this game's result, used by SetButtons to decide whether a rematch is
    /// affordable.
    /// </summary>
    private long opponentCoins;
    private int coinsObtained;
    /// <summary>
    /// Guards LeaveRoom so that the timeout and the button paths send the leave request only once.
    /// </summary>
    private bool hasLeftRoom = false;

    /// <summary>
    /// Game-report state: the first flag blocks repeat sends, and the public HasAutoSentGameReport
    /// exposes whether an automatic report went out.
    /// </summary>
    private bool hasSentGameReport = false;
    private bool needAutoSendGameReport = false;
    private bool hasAutoSentGameReport = false;
    public bool HasAutoSentGameReport
    {
        get
        {
            return hasAutoSentGameReport;
        }
    }

    private bool hasReportedPlayer = false;

    /// <summary>
    /// Set by ShowRankStarChangeDialog during SetGameResult; Start then opens the rank dialog after
    /// a delay.
    /// </summary>
    private bool needShowDialogRankChange = false;

    private int winnerIndex;
    private bool isWinner;
    private EndGameType endType;

    private GameUtil gameUtil;
    private ReportUtil reportUtil;

    void Awake()
    {
        gameUtil = GameUtil.GetInstance();
        reportUtil = ReportUtil.GetInstance();
    }

    void Start()
    {
        // The dialog pops in, growing from 5% to full size over 0.4 s with an overshoot ease.
        this.transform.localScale = new Vector3(0.05f, 0.05f, 1f);
        this.transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.OutBack);

        if ((this.gameObject != null) && this.gameObject.activeInHierarchy)
        {
            // Starts the timeout that disables reporting after 30 s and leaves the room 10 s after
            // that.
            StartCoroutine(LeaveRoomLater());
        }

        SetGameResult();

        // A stored flag shows the player was already reported during this match, so the report
        // button is greyed and a game report is sent automatically after 1 s.
        hasReportedPlayer = RejoinDataUtil.GetBool("hr", false, false);
        if (hasReportedPlayer)
        {
            PlayerReported();
            if (!hasSentGameReport)
            {
                StartCoroutine(AutoSendGameReportCoroutine(1f));
            }
        }
        else
        {
            //with no reports left, the report button is disabled
            int reportCountLeft = PrefsUtil.GetInt("rcl", GameSFSController.REPORT_COUNT_PER_WINDOW, false);
            // When no count is stored, the pref lookup falls back to the full per-window
            // allowance.
            if (reportCountLeft < 1)
            {
                PlayerReported();
            }

            // Set only by SetGameResult when this player lost by exiting.
            if (needAutoSendGameReport)
            {
                StartCoroutine(AutoSendGameReportOnDisconnectionCoroutine());
            }
        }

        if (needShowDialogRankChange)
        {
            StartCoroutine(ShowDialogRankChangeWithDelay());
        }

        // Hides the in-game chat so it does not sit over the result dialog.
        if (gameSFSController.dialogChat.gameObject.activeInHierarchy)
        {
            gameSFSController.dialogChat.gameObject.SetActive(false);
        }
    }



    // Update is called once per frame
    void Update()
    {
        // The Escape key, including Android back, behaves like the close button.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            BtnCloseClicked();
        }
    }

    /// <summary>
    /// Stores the arguments for SetGameResult; the array is kept by reference, so the reordering
    /// done later is visible to the caller.
    /// </summary>
    public void InitData(Player[] _players, int _winnerIndex, bool _isWinner, EndGameType _endType)
    {
        players = _players;
        winnerIndex = _winnerIndex;
        isWinner = _isWinner;
        endType = _endType;
    }

    void SetGameResult()
    {
        message = string.Empty;
        // hasWon is later forced to false for a draw, and it gates the rate-now prompt.
        hasWon = isWinner;
        bool isEatAllWin = false;

        RoomGroup roomGroup = gameUtil.currentRoomGroup;
        long myCoins = gameUtil.me.coins;
        string resultReasonKey = string.Empty;
        Player me = gameUtil.me;
        if (roomGroup == null)
        {
            roomGroup = new RoomGroup();
        }

        CheckBadChessesArrangment();

        SetRoomFlagAndName(roomGroup);

        // The ratio is truncated to a whole number before use. The label shows it before a draw
        // resets it to 1.
        float betRatio = (int)gameUtil.betRatio;
        lblBase.text = gameUtil.GetCoinsStr((int)roomGroup.coinsBase, false);
        lblRatio.text = betRatio.ToString();

        //draw, no eat
        if (endType == EndGameType.Draw)
        {
            betRatio = 1f;
        }

        // Maps winner 0 to loser 1 and winner 1 to loser 0, using the order the array had before
        // the swap below.
        int loserIndex = (winnerIndex + 1) % 2;
        // Stake is base times ratio, for example base 1000 and ratio 3 give 3000.
        int resultCoins = Mathf.RoundToInt((int)roomGroup.coinsBase * betRatio);
        int totalEat = resultCoins;
        coinsObtained = 0;
        bool hasBankrupt = false;

        // A loser who cannot cover the stake pays only what they hold. With 2000 coins against a
        // 3000 stake, totalEat becomes 2000. Only room types C and E also cap the winner's gross
        // at 2000; in other rooms the winner's gross stays 3000.
        if (players[loserIndex].coins < totalEat && endType != EndGameType.Draw)
        {//loser's money is not enough to cover eat
            hasBankrupt = true;
            totalEat = (int)players[loserIndex].coins;
            if ((roomGroup.roomType == "C") || (roomGroup.roomType == "E"))
            {
                resultCoins = totalEat;
            }
        }

        int totalCharge = resultCoins;
        // The winner keeps 90% after rounding, and the difference is shown as the charge. A gross
        // of 2000 nets 1800 with a charge of 200; a gross of 3000 nets 2700 with a charge of 300.
        resultCoins = Mathf.RoundToInt(resultCoins * 0.9f);//10% charge

        lblCharge.text = gameUtil.GetCoinsStr(totalCharge - resultCoins, false);

        // In a draw both sides are treated as losers, so this player pays the full stake computed
        // with ratio 1.
        if ((!isWinner) || (endType == EndGameType.Draw))
        {
            coinsObtained = -1 * totalEat;
            reportUtil.AddAction("?Coin lost " + totalEat);
        }
        else
        {
            coinsObtained = resultCoins;
            reportUtil.AddAction("?Coin won " + resultCoins);
        }


        //save new coins
        long newCoins = UpdateMyCoins(coinsObtained);
        reportUtil.AddAction("?Result coins " + newCoins);

        lblCoins.text = gameUtil.GetCoinsStr(newCoins);

        //add old players data
        int myIndex = gameUtil.MyIndex();
        // Reorders the array so that index 0 is always this player and index 1 the opponent, for
        // the labels and rank icons. winnerIndex and myIndex still use the original order.
        if (gameUtil.MyIndex() == 1)
        {
            Player playerSwap = players[0];
            players[0] = players[1];
            players[1] = playerSwap;
        }
        lblP1Name.text = players[0].NickName;
        lblP2Name.text = players[1].NickName;
        // Starts from the opponent's pre-game coins, which are adjusted below by what they won or
        // paid.
        opponentCoins = players[1].coins;
        gameUtil.AddLastOpponentID(players[1].ID);

        // Captured before RefreshRankInfo changes RankPoint, so the difference can be shown
        // afterwards.
        long oldRankPoint = 0;
        if (me != null)
        {
            oldRankPoint = me.RankPoint;
        }

        if (endType != EndGameType.Draw)
        {
            if (winnerIndex == myIndex)
            {
                lblP1Result.text = "+" + gameUtil.GetCoinsStr(resultCoins, false);
                lblP2Result.text = "-" + gameUtil.GetCoinsStr(totalEat) + GetLoserStatusText(hasBankrupt);

                opponentCoins -= totalEat;
            }
            else
            {
                lblP1Result.text = "-" + gameUtil.GetCoinsStr(totalEat) + GetLoserStatusText(hasBankrupt);
                lblP2Result.text = "+" + gameUtil.GetCoinsStr(resultCoins, false);

                opponentCoins += resultCoins;
            }
        }
        else
        {
            // In a draw each side's loss is capped at its own balance, and the bankrupt note
            // appears when a balance is at or below the stake.
            int myLostCoins = totalEat;
            int otherCoins = totalEat;

            if (myLostCoins > myCoins)
            {
                // Uses myCoins, read before UpdateMyCoins ran.
                myLostCoins = (int)myCoins;
            }

            if (otherCoins > players[1].coins)
            {
                otherCoins = (int)players[1].coins;
            }

            lblP1Result.text = "-" + gameUtil.GetCoinsStr(myLostCoins) + GetLoserStatusText(myCoins <= totalEat);
            lblP2Result.text = "-" + gameUtil.GetCoinsStr(otherCoins) + GetLoserStatusText(players[1].coins <= totalEat);

            opponentCoins -= otherCoins;
        }

        if (endType != EndGameType.Draw)
        {
            if (endType == EndGameType.TimesUp)
            {
                if (isWinner)
                {
                    resultReasonKey = "times_up_opp";
                }
                else
                {
                    resultReasonKey = "times_up";
                }
            }
            else if (endType == EndGameType.Resign)
            {
                if (isWinner)
                {
                    resultReasonKey = "resigned_opp";
                }
                else
                {
                    resultReasonKey = "resigned";
                }
            }
            else if (endType == EndGameType.PlayerExit)
            {
                if (isWinner)
                {
                    resultReasonKey = "exited_opp";
                }
                else
                {
                    resultReasonKey = "exited";

                    // Only a loss by this player's own exit asks Start to file an automatic
                    // disconnection report.
                    needAutoSendGameReport = true;
                }
            }
            else
            {
                // Any end type not handled above is treated as winning by capturing every piece,
                // which feeds the eat-all achievement streak.
                isEatAllWin = true;
                if (isWinner)
                {
                    resultReasonKey = "eat_all";
                }
                else
                {
                    resultReasonKey = "being_eat_all";
                }
            }

            if (isWinner)//Win
            {
                imgResult.spriteName = "char_win";
                if (gameUtil.me != null)
                {
                    if (NeedToSaveGameRecords())
                    {
                        // Increments the in-memory count first and then persists the new value,
                        // and only for games that keep records.
                        PrefsUtil.SaveValue("wno", ++(gameUtil.me.winCount));
                    }

                    
                }

                CheckAchievement(gameUtil, isEatAllWin);

                // Counts wins in the current session; a loss or a draw resets it, and the rate
                // prompt checks it.
                gameUtil.continueWinCountToday++;

                RefreshRankInfo(roomGroup, me, true);

                if ((roomGroup != null) && roomGroup.IsEatChessRatioRoom())
                {
                    goLblResultNote.SetActive(true);
                }

                TrackOnlineEndGameResult("Win", newCoins, coinsObtained, roomGroup, message);
            }
            else//Lose
            {
                imgResult.spriteName = "char_lose";
                if (gameUtil.me != null)
                {
                    if (NeedToSaveGameRecords())
                    {
                        PrefsUtil.SaveValue("lno", ++(gameUtil.me.loseCount));
                    }
                    
                }

                // Any loss resets both persisted win streaks, even in friend games where wins are
                // not counted.
                CleanContiuousWinCount();

                RefreshRankInfo(roomGroup, me, false);

                TrackOnlineEndGameResult("Lose", newCoins, coinsObtained, roomGroup, message);
            }
        }
        else//draw
        {
            hasWon = false;
            imgResult.spriteName = "char_draw";
            if (gameUtil.me != null)
            {
                if (NeedToSaveGameRecords())
                {
                    PrefsUtil.SaveValue("dno", ++(gameUtil.me.drawCount));
                }

            }

            CleanContiuousWinCount();

            TrackOnlineEndGameResult("Draw", newCoins, coinsObtained, roomGroup, message);

            resultReasonKey = "draw";
        }

        // Also refreshes the message field as a side effect.
        lblMessage.text = GetResultMessage(isWinner, endType);

        imgRankIcon1.spriteName = players[0].GetRankImageName();
        imgRankIcon2.spriteName = players[1].GetRankImageName();
        long changeRankPoint = 0;
        if (me != null)
        {
            changeRankPoint = me.RankPoint - oldRankPoint;
        }

        LblRankPointChangeTitle.text = Localization.Get("rank_point") + ":";
        // Shows an explicit plus sign for zero or gains, for example "+15", while a negative value
        // already carries its minus, for example "-8".
        if (changeRankPoint >= 0)
        {
            lblRankPointChange.text = "+" + changeRankPoint;
        }
        else
        {
            lblRankPointChange.text = changeRankPoint + string.Empty;
        }

        SetButtons(endType);

        reportUtil.AddAction("?End reason " + resultReasonKey);

        if (roomGroup != null)
        {
            if (endType != EndGameType.Draw)
            {
                // Only wins advance mission progress, and draws never reach this call.
                UpdateMissionProgress(isWinner, roomGroup.serverName);
            }
        }
    }

    /// <summary>
    /// Maps the end type and the side to a localized sentence and also stores it in message. Unlike
    /// the reason keys, an eat-all end uses the generic win and lose texts.
    /// </summary>
    public string GetResultMessage(bool isWinner, EndGameType endType)
    {
        message = string.Empty;

        if (endType != EndGameType.Draw)
        {
            if (endType == EndGameType.TimesUp)
            {
                if (isWinner)
                {
                    message = Localization.Get("times_up_opp");
                }
                else
                {
                    message = Localization.Get("times_up");
                }
            }
            else if (endType == EndGameType.Resign)
            {
                if (isWinner)
                {
                    message = Localization.Get("resigned_opp");
                }
                else
                {
                    message = Localization.Get("resigned");
                }
            }
            else if (endType == EndGameType.PlayerExit)
            {
                if (isWinner)
                {
                    message = Localization.Get("exited_opp");
                }
                else
                {
                    message = Localization.Get("exited");
                }
            }
            else
            {
                if (isWinner)
                {
                    message = Localization.Get("you_win");
                }
                else
                {
                    message = Localization.Get("you_lose");
                }
            }
        }
        else
        {
            message = Localization.Get("you_draw");
        }

        return message;
    }

    /// <summary>
    /// Mission progress is keyed by the room's server name, and a loss changes nothing.
    /// </summary>
    void UpdateMissionProgress(bool isWinner, string roomGroupServerName)
    {
        MissionUtil missionUtil = MissionUtil.GetInstance();
        if (isWinner)
        {
            missionUtil.AddWinCount(roomGroupServerName);
        }
    }

    /// <summary>
    /// Server names without a mapping leave both sprites as they were.
    /// </summary>
    private void SetRoomFlagAndName(RoomGroup roomGroup)
    {
        if (roomGroup != null)
        {
            string localizationKey = string.Empty;

            if (roomGroup.serverName == "NR1"
                || roomGroup.serverName == "FD")
            {
                localizationKey = "txt_room_lei";
                imgRoomFlag.spriteName = "flag_leisure";
            }
            else if (roomGroup.serverName == "SR1")
            {
                localizationKey = "txt_room_ratio1";
                imgRoomFlag.spriteName = "flag_ratio1";
            }
            else if (roomGroup.serverName == "SR2")
            {
                localizationKey = "txt_room_ratio2";
                imgRoomFlag.spriteName = "flag_ratio2";
            }
            else if (roomGroup.serverName == "SR3")
            {
                localizationKey = "txt_room_ratio3";
                imgRoomFlag.spriteName = "flag_ratio3";
            }
            else if (roomGroup.serverName == "SR4")
            {
                localizationKey = "txt_room_ratio4";
                imgRoomFlag.spriteName = "flag_ratio4";
            }
            else if (roomGroup.serverName == "ER1")
            {
                localizationKey = "txt_room_eatratio";
                imgRoomFlag.spriteName = "flag_eatratio";
            }
            else if (roomGroup.serverName == "WC1")
            {
                localizationKey = "txt_room_cannon";
                imgRoomFlag.spriteName = "flag_cannon";
            }

            // Room-name sprites come in script variants, with _chs for Simplified Chinese and _cht
            // for every other language.
            if (localizationKey != string.Empty)
            {
                if (Localization.language == "SimplifiedChinese")
                {
                    localizationKey += "_chs";
                }
                else
                {
                    localizationKey += "_cht";
                }

                imgRoomName.spriteName = localizationKey;
            }
        }
    }

    /// <summary>
    /// A rematch is offered only in quick-play or play-again games, when the replay limit is not
    /// reached, when nobody exited, and when both players still hold the room's required coins.
    /// </summary>
    void SetButtons(EndGameType endType)
    {
        if (gameUtil.HasReachedReplayLimit())
        {
            canPlayAgain = false;
        }
        else
        {
            if ((gameUtil.gameType != GameType.QuickPlay) 
                && (gameUtil.gameType != GameType.PlayAgainInvitee)
                && (gameUtil.gameType != GameType.PlayAgainInvitor))
            {
                canPlayAgain = false;
            }
            else
            {
                if (endType != EndGameType.PlayerExit)
                {
                    if (gameUtil.currentRoomGroup != null)
                    {
                        int coinsRequired = (int)gameUtil.currentRoomGroup.coinsRequired;
                        if ((gameUtil.GetCoinsFromSave() >= coinsRequired) && (opponentCoins >= coinsRequired))
                        {
                            canPlayAgain = true;
                        }
                    }
                }
            }
        }

        RefreshPlayAgainButton();
    }

    /// <summary>
    /// Half opacity is the visual for a disabled rematch; BtnPlayAgainClicked checks canPlayAgain
    /// itself.
    /// </summary>
    void RefreshPlayAgainButton()
    {
        if (canPlayAgain)
        {
            btnImgPlayAgain.alpha = 1f;
            btnLblPlayAgain.alpha = 1f;
        }
        else
        {
            btnImgPlayAgain.alpha = 0.5f;
            btnLblPlayAgain.alpha = 0.5f;
        }
    }

    string GetLoserStatusText(bool hasBankrupt)
    {
        if (hasBankrupt)
        {
            return Localization.Get("result_bankrupted");
        }
        else
        {
            return string.Empty;
        }
    }

    private void TrackOnlineEndGameResult(string status, long resultCoins, int coinChange, RoomGroup roomGroup, string resultMsg)
    {
        if (roomGroup != null)
        {
            // A muted channel is logged with volume 0, not its slider value.
            float volMusic = 0;
            float volFX = 0;

            AudioUtil audioUtil = AudioUtil.GetInstance();
            if (!audioUtil.IsMusicOff)
            {
                volMusic = audioUtil.VolumeMusic;
            }
            if (!audioUtil.IsFXOff)
            {
                volFX = audioUtil.VolumeFX;
            }

            FirebaseAnalytics.LogEvent("online_end", new Parameter("room", roomGroup.serverName),
                                     new Parameter("status", status),
                                     new Parameter("result_coins", resultCoins),
                                     new Parameter("coin_change", coinChange),
                                     new Parameter("message", resultMsg),
                                     new Parameter("vol_music", volMusic),
                                     new Parameter("vol_fx", volFX));
        }
    }

    /// <summary>
    /// Adds a signed amount to the current balance, read from the player object or else from saved
    /// data. For example 500 plus -800 is clamped to 0.
    /// </summary>
    long UpdateMyCoins(int coinsToAdd)
    {
        long newCoins = 0;

        if (gameUtil.me != null)
        {
            newCoins = gameUtil.me.coins + coinsToAdd;
        }
        else
        {
            newCoins = gameUtil.GetCoinsFromSave() + coinsToAdd;
        }

        if (newCoins < 0)
        {
            newCoins = 0;
        }

        gameUtil.me.coins = newCoins;
        gameUtil.SaveCoins(newCoins);

        if ((gameController != null) && (gameController.playerInfoController != null))
        {
            gameController.playerInfoController.RefreshCoinDisplay(newCoins, true);
        }

        return newCoins;
    }

    /// <summary>
    /// Friend games do not touch the streaks. Achievements fire only when a streak reaches exactly
    /// 10, 20 or 30 wins, or 50 eat-all wins, so passing a mark never fires it twice.
    /// </summary>
    void CheckAchievement(GameUtil gameUtil, bool isEatAllWin)
    {
        if (gameUtil.NotPlayWithFriend())
        {
            int continueWinCount = PrefsUtil.GetInt("cwc");
            continueWinCount++;
            AchievementUtil achievementUtil = AchievementUtil.GetInstance();
            if (continueWinCount == 10)
            {
                achievementUtil.AchievedPersonalAchievement(messageAchievement, PersonalAchievementCategory.Win10TimesInCow);
            }
            else if (continueWinCount == 20)
            {
                achievementUtil.AchievedPersonalAchievement(messageAchievement, PersonalAchievementCategory.Win20TimesInCow);
            }
            else if (continueWinCount == 30)
            {
                achievementUtil.AchievedPersonalAchievement(messageAchievement, PersonalAchievementCategory.Win30TimesInCow);
            }

            PrefsUtil.SaveValue("cwc", continueWinCount);

            if (isEatAllWin)
            {
                int continueEatWinCount = PrefsUtil.GetInt("cew");
                continueEatWinCount++;

                if (continueEatWinCount == 50)
                {
                    achievementUtil.AchievedPersonalAchievement(messageAchievement, PersonalAchievementCategory.Win50TimesEatAllInCow);
                }

                PrefsUtil.SaveValue("cew", continueEatWinCount);
            }
            else
            {
                // A win that is not eat-all breaks the eat-all streak but keeps the overall win
                // streak.
                PrefsUtil.SaveValue("cew", 0);
            }
        }
    }

    void CleanContiuousWinCount()
    {
        PrefsUtil.SaveValue("cwc", 0);
        PrefsUtil.SaveValue("cew", 0);

        gameUtil.continueWinCountToday = 0;
    }

    /// <summary>
    /// Friend games and rooms flagged by NoNeedRecord do not update the saved win, loss and draw
    /// counts.
    /// </summary>
    bool NeedToSaveGameRecords()
    {
        GameUtil gameUtil = GameUtil.GetInstance();

        if ((gameUtil.gameType == GameType.FriendInvitor)
            || (gameUtil.gameType == GameType.FriendInvitee)
            || ((gameUtil.currentRoomGroup != null) && (gameUtil.currentRoomGroup.NoNeedRecord())))
        {
            return false;
        }

        return true;
    }

    public void BtnCloseClicked()
    {
        AudioUtil.GetInstance().PlayButtonClickSound();
        StartCoroutine(BtnCloseClickedCoroutine());
    }

    IEnumerator BtnCloseClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        gameUtil.targetMainMenuScenePage = GamePage.Rooms;
        // Clears the rematch target so the main menu does not try to pair with this opponent.
        gameUtil.replayOpponentID = -1;

        if (!hasOpponentLeft && (gameSFSController != null))
        {
            gameSFSController.TellOpponentIHaveLeftRoom();
        }

        gameUtil.TrackEvent("online_end_btn", "button", "Exit Current Game");

        gameUtil.showGate = false;

        GoToMainMenuWithRateNowDialog();

    }

    public void BtnReplayClicked()
    {
        AudioUtil.GetInstance().PlayButtonClickSound();
        StartCoroutine(BtnReplayClickedCoroutine());
    }

    IEnumerator BtnReplayClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        gameUtil.replayOpponentID = -1;

        if (!hasOpponentLeft && (gameSFSController != null))
        {
            gameSFSController.TellOpponentIHaveLeftRoom();
        }

        gameUtil.TrackEvent("online_end_btn", "button", "Replay with Same Room");

        // Leaves the room while isOnline is still true, so the server leave request is sent before
        // the flag is cleared for the offline replay.
        LeaveRoom();
        gameUtil.isReplay = true;
        gameUtil.isReplayAfterPlaying = true;
        gameUtil.replayId = 0;
        gameUtil.isOnline = false;
        SceneManager.LoadScene(GameUtil.SCENE_GAME);
    }

    public void BtnPlayAgainClicked()
    {
        if (canPlayAgain)
        {
            AudioUtil.GetInstance().PlayButtonClickSound();
            StartCoroutine(BtnPlayAgainClickedCoroutine());
        }
    }

    /// <summary>
    /// canPlayAgain is checked again after the delay because the opponent may have left or the
    /// timeout may have fired in between.
    /// </summary>
    IEnumerator BtnPlayAgainClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        if (canPlayAgain && (gameUtil.currentRoomGroup != null))
        {
            iClickedPlayAgain = true;
            canPlayAgain = false;
            RefreshPlayAgainButton();
            imgPlayAgain.gameObject.SetActive(true);

            if (gameSFSController != null)
            {
                gameSFSController.TellOpponentIWantToPlayAgain();
            }

            gameUtil.TrackEvent("online_end_btn", "button", "play again with same player");

            // The opponent asked first, so this side goes to the lobby as invitee, after a short
            // delay that lets the play-again message go out.
            if (opponentClickedPlayAgain)
            {
                gameUtil.targetMainMenuScenePage = GamePage.Lobby;
                gameUtil.isPlayAgainInvitor = false;
                gameUtil.showGate = true;

                StartCoroutine(GoToMainMenuWithDelay());
            }
            else
            {
                AnimateStamp(imgPlayAgain.transform);
            }
        }
    }

    /// <summary>
    /// When this player has already clicked, the opponent's message completes the handshake and
    /// this side becomes the invitor. Otherwise the opponent's stamp is shown lower, at y 38, to
    /// mark that it is theirs.
    /// </summary>
    public void OnWantToPlayAgainMsgReceived(int playerServerId)
    {
        opponentClickedPlayAgain = true;
        gameUtil.replayOpponentID = playerServerId;

        if (iClickedPlayAgain)
        {
            string opponentID = GetOpponentID();
            if (opponentID != string.Empty)
            {
                gameUtil.targetMainMenuScenePage = GamePage.Lobby;
                gameUtil.isPlayAgainInvitor = true;
            }

            gameUtil.showGate = true;

            GoToMainMenu();
        }
        else
        {
            imgPlayAgain.gameObject.SetActive(true);

            //set position lower
            imgPlayAgain.gameObject.transform.localPosition = 
                new Vector3(imgPlayAgain.gameObject.transform.localPosition.x,
                38f,
                imgPlayAgain.gameObject.transform.localPosition.z);

            AnimateStamp(imgPlayAgain.transform);
        }
    }

    public void OnExitPlayAgainReceived()
    {
        gameUtil.replayOpponentID = -1;

        hasOpponentLeft = true;

        //disable play again button if opponent left
        if (canPlayAgain)
        {
            canPlayAgain = false;
            RefreshPlayAgainButton();
        }

        if (imgPlayAgain.gameObject.activeInHierarchy)
        {
            // Only the opponent's stamp sits at y 38, so this player's own stamp stays visible.
            if (imgPlayAgain.gameObject.transform.localPosition.y == 38f)
            {
                imgPlayAgain.gameObject.SetActive(false);
            }
        }

        //show exit
        imgExited.gameObject.SetActive(true);
        AnimateStamp(imgExited.transform);

        // A player who had already asked for a rematch is told the opponent left. The single OK
        // button then returns to the room list.
        if (iClickedPlayAgain)
        {
            string[] arrButtonText = 
            {   
                Localization.Get("ok")
            };

            Action<string> onButtonActions =
                (string button) =>
                {
                    gameUtil.targetMainMenuScenePage = GamePage.Rooms;
                    GoToMainMenuWithRateNowDialog();
                };

            NativeDialogs.Instance.ShowMessageBox(Localization.Get("fd_challenge"), Localization.Get("pg_opponent_exit"), arrButtonText, true, onButtonActions);
        }
    }

    /// <summary>
    /// Returns an empty string when the players or the local player are not known.
    /// </summary>
    string GetOpponentID()
    {
        if ((players != null) && (gameUtil.me != null))
        {
            if (players[0].ID == gameUtil.me.ID)
            {
                return players[1].ID;
            }
            else
            {
                return players[0].ID;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The stamp starts at double size and shrinks to normal in 0.4 s.
    /// </summary>
    void AnimateStamp(Transform _transform)
    {
        _transform.localScale = new Vector3(2f, 2f, 1f);
        _transform.DOScale(new Vector3(1f, 1f, 1f), 0.4f).SetEase(Ease.OutCubic);
    }

    /// <summary>
    /// The rate prompt appears only after a win, when the player has not rated yet, has 10 or more
    /// total wins and exactly 2 wins this session, and the last prompt was more than 13 days ago. A
    /// missing or unparseable date counts as long ago.
    /// </summary>
    void GoToMainMenuWithRateNowDialog()
    {
        if (hasWon)
        {
            //show check rate dialog
            bool hasRated = PrefsUtil.GetBool("com", false, false);
            if (!hasRated)
            {
                if ((gameUtil.me != null)
                    && (gameUtil.me.winCount >= 10)
                    && (gameUtil.continueWinCountToday == 2))
                {
                    DateTime lastRateDate = DateTime.MinValue;
                    string lastRateDateStr = PrefsUtil.GetString("drd", string.Empty, false);
                    if (lastRateDateStr != string.Empty)
                    {
                        DateTime.TryParseExact(lastRateDateStr, "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastRateDate);
                    }

                    if ((DateTime.Now - lastRateDate).TotalDays > 13)
                    {
                        dialogRateNow.ShowDialog();
                        this.gameObject.SetActive(false);
                    }
                    else
                    {
                        GoToMainMenu();
                    }
                }
                else
                {
                    GoToMainMenu();
                }
            }
            else
            {
                GoToMainMenu();
            }
        }
        else
        {
            GoToMainMenu();
        }
    }

    IEnumerator GoToMainMenuWithDelay()
    {
        yield return new WaitForSeconds(0.2f);
        GoToMainMenu();
    }

    /// <summary>
    /// Leaves the room first. A balance of 200 or less shows the bankrupt pack offer instead, and
    /// closing it continues through DialogBankruptPackPromotionClosed.
    /// </summary>
    void GoToMainMenu()
    {
        LeaveRoom();

        if (gameUtil.me != null)
        {
            if (gameUtil.me.coins <= 200)
            {
                dialogBankrupPackPromotion.ShowDialog();
                gameUtil.TrackEvent("bankrupt");
                this.gameObject.SetActive(false);
            }
            else
            {
                LoadMainMenuScene();
            }
        }
        else
        {
            LoadMainMenuScene();
        }
    }

    /// <summary>
    /// Scene loading is handled by the loading dialog; this dialog only hides itself.
    /// </summary>
    public void LoadMainMenuScene()
    {
        dialogLoadingScene.ShowDialog(true);
        this.gameObject.SetActive(false);
    }

    public void DialogBankruptPackPromotionClosed()
    {
        CheckBankruptRedemptionDialog();
    }

    void CheckBankruptRedemptionDialog()
    {
        // The redemption dialog is skipped when heading to the lobby for a rematch, and that path
        // loads the menu directly.
        if (gameUtil.GetBankruptRedeemptionStatus() > 0)
        {
            if (gameUtil.targetMainMenuScenePage != GamePage.Lobby)
            {
                dialogBankrupt.ShowDialog();
                this.gameObject.SetActive(false);
            }
            else
            {
                LoadMainMenuScene();
            }
        }
        else
        {
            LoadMainMenuScene();
        }
    }

    /// <summary>
    /// After 30 s player reporting is disabled. Ten seconds later, if the dialog is still showing,
    /// the room is left and a rematch is no longer possible.
    /// </summary>
    IEnumerator LeaveRoomLater()
    {
        yield return new WaitForSeconds(30);
        PlayerReported();

        yield return new WaitForSeconds(10);
        if ((this.gameObject != null) && this.gameObject.activeInHierarchy)
        {
            LeaveRoom();
            canPlayAgain = false;
            RefreshPlayAgainButton();
        }
    }

    private void LeaveRoom()
    {
        if (!hasLeftRoom)
        {
            hasLeftRoom = true;

            if (GameUtil.GetInstance().isOnline && gameSFSController != null)
            {
                gameSFSController.LeaveRoom();
            }
        }
    }

    /// <summary>
    /// Sets the board-adjust preference when the stored flags show an early king loss. It does the
    /// same when the king was surrounded by two soldiers and was either killed after flipping or
    /// never flipped, checking for an unflipped king among this player's chesses when the stored
    /// flag is false.
    /// </summary>
    void CheckBadChessesArrangment()
    {
        bool myKingDeadIn10Steps = RejoinDataUtil.GetBool("kdt", false, false);
        if (myKingDeadIn10Steps)
        {
            NeedAdjustBoard();
        }
        else
        {
            bool myKingSurroundBy2Soldiers = RejoinDataUtil.GetBool("k2s", false, false);
            if (myKingSurroundBy2Soldiers)
            {
                bool myKingKilledAfterFlipOrNeverFlip = RejoinDataUtil.GetBool("kfn", false, false);
                if (myKingKilledAfterFlipOrNeverFlip)
                {
                    NeedAdjustBoard();
                }
                else
                {
                    if (gameUtil.me != null && (gameUtil.me.chesses != null))
                    {
                        foreach (Chess chess in gameUtil.me.chesses)
                        {
                            if ((chess.Type == ChessType.King) && !chess.IsFlipped)
                            {
                                myKingKilledAfterFlipOrNeverFlip = true;
                                NeedAdjustBoard();
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    private void NeedAdjustBoard()
    {
        PrefsUtil.SaveValue("nab", 2);
    }

    /// <summary>
    /// The button's alpha also serves as its enabled state, which BtnReportGameClicked checks.
    /// </summary>
    public void GameReported()
    {
        btnReportGame.alpha = 0.5f;
        hasSentGameReport = true;
    }

    /// <summary>
    /// If the report-player dialog is open, its own button is disabled as well.
    /// </summary>
    public void PlayerReported()
    {
        btnReportPlayer.alpha = 0.5f;

        if (dialogReportPlayer.gameObject.activeInHierarchy)
        {
            //if dialog player open, call its method
            dialogReportPlayer.DisableReportButton();
        }
    }

    public void AutoSendGameReport()
    {
        if (!hasSentGameReport)
        {
            StartCoroutine(AutoSendGameReportCoroutine(0.5f));
        }
    }

    /// <summary>
    /// The flags are set before the wait, so calls made during the delay do not schedule a second
    /// report.
    /// </summary>
    IEnumerator AutoSendGameReportCoroutine(float delay)
    {
        hasSentGameReport = true;
        hasAutoSentGameReport = true;
        yield return new WaitForSeconds(delay);

        StartCoroutine(ReportUtil.GetInstance().SendReportToServer(null, 0, null));
    }

    /// <summary>
    /// Waits 2 s and skips if another automatic report already went out. It sends category 3 with a
    /// three-flag array in which only the last flag is set.
    /// </summary>
    IEnumerator AutoSendGameReportOnDisconnectionCoroutine()
    {
        yield return new WaitForSeconds(2f);
        if (!hasAutoSentGameReport)
        {
            hasAutoSentGameReport = true;

            bool[] reportOtherProblem = { false, false, true };
            StartCoroutine(ReportUtil.GetInstance().SendReportToServer(null, 3, reportOtherProblem));
        }
    }

    public void BtnReportGameClicked()
    {
        // Above 0.5 means the button has not been greyed by GameReported.
        if (btnReportGame.alpha > 0.5f)
        {
            AudioUtil.GetInstance().PlayButtonClickSound();
            StartCoroutine(BtnReportGameClickedCoroutine());
        }
    }

    IEnumerator BtnReportGameClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        dialogReportGame.gameObject.SetActive(true);
    }

    public void BtnReportPlayerClicked()
    {
        if (btnReportPlayer.alpha > 0.5f)
        {
            AudioUtil.GetInstance().PlayButtonClickSound();
            StartCoroutine(BtnReportPlayerClickedCoroutine());
        }
    }

    IEnumerator BtnReportPlayerClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        dialogReportPlayer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Compares star counts before and after updating rank points. A positive return from
    /// UpdateRankPoint always queues the rank dialog; otherwise the dialog is queued only if the
    /// star count changed.
    /// </summary>
    public void RefreshRankInfo(RoomGroup zone, Player me, bool isToAddRankPoint)
    {
        string rankPointStr = string.Empty;
        int resultRankStarCount = 0;

        int initialRankStarCount = me.GetRankStarCount(ref rankPointStr);

        if (me.UpdateRankPoint(zone, isToAddRankPoint) > 0)
        {
            resultRankStarCount = me.GetRankStarCount(ref rankPointStr);
            ShowRankStarChangeDialog(me, isToAddRankPoint, initialRankStarCount, resultRankStarCount, rankPointStr);
        }
        else
        {
            resultRankStarCount = me.GetRankStarCount(ref rankPointStr);
            if (initialRankStarCount != resultRankStarCount)
            {
                ShowRankStarChangeDialog(me, isToAddRankPoint, initialRankStarCount, resultRankStarCount, rankPointStr);
            }
        }
    }

    void ShowRankStarChangeDialog(Player me, bool isToAddRankPoint, int initialRankStarCount, int resultRankStarCount, string rankPointStr)
    {
        needShowDialogRankChange = true;
        dialogRankChange.Init(me, isToAddRankPoint, initialRankStarCount, resultRankStarCount, rankPointStr);
    }

    /// <summary>
    /// Waits 1.2 s so the rank dialog appears after the result dialog's entry animation.
    /// </summary>
    IEnumerator ShowDialogRankChangeWithDelay()
    {
        yield return new WaitForSeconds(1.2f);
        dialogRankChange.gameObject.SetActive(true);
    }
}
