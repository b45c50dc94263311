/*
 * Holds the game's shared client state in one lazily created instance and adds helpers that read
 * and change it. GetInstance builds the object on first use and runs Init, which sets the online
 * defaults, the screen shape flag and the stored music choice. Other code then reads and writes
 * the public fields directly. Saved values go through PrefsUtil and RejoinDataUtil under short
 * keys, and the rejoin checks read the last room and action time that CleanRejoinData resets as
 * one group. Scene objects are looked up by name on each call, and analytics, remote config and
 * the Facebook token come from the Firebase and Facebook SDKs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using CodeStage.AntiCheat.ObscuredTypes;
using Facebook.Unity;
using Firebase.Analytics;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using UnityEngine;

public class GameUtil
{
    /* =============== Variable =============== */

    public const string LANGUAGE_EN_US = "English";
    public const string LANGUAGE_ZH_HK = "TraditionalChinese";
    public const string LANGUAGE_ZH_CN = "SimplifiedChinese";

    public const string ROOM_DONT_RECORD = "O";
    public const string ROOM_NO_RATIO = "N";
    public const string ROOM_RATIO_NO_CANNON = "R";
    public const string ROOM_RATIO_WITH_CANNON = "C";
    public const string ROOM_RATIO_SAME_TYPE_ADD = "S";
    public const string ROOM_RATIO_EAT_ADD = "E";
    public const string ROOM_NAME_LEISURE = "NR1";
    public const string ROOM_NAME_RATIO_1 = "SR1";
    public const string ROOM_NAME_RATIO_2 = "SR2";
    public const string ROOM_NAME_RATIO_3 = "SR3";
    public const string ROOM_NAME_RATIO_4 = "SR4";
    public const string ROOM_NAME_CANNON = "WC1";
    public const string ROOM_NAME_EAT_RATIO = "ER1";

    public const string DEFAULT_PHOTO = "avatar_red";

    /// <summary>
    /// Single shared instance, created by GetInstance the first time it is called.
    /// </summary>
    private static GameUtil instance;

    public static string SCENE_MAIN_MENU = "MainMenu";
    public static string SCENE_GAME = "Game";

    /// <summary>
    /// -1 marks that no replay is selected.
    /// </summary>
    public int replayId = -1;
    public bool isDeveloperVersion = false;
    public bool isReplay = false;
    public bool isReplayAfterPlaying = false;
    public bool isOnline = false;
    public bool isLoggedIn = false;
    public bool firstOnlineConnect = true;

    public string myId;
    public string myNickName;
    /// <summary>
    /// Local player; it stays null until assigned, so IsHost, MyIndex, AddCoins, SaveGender and
    /// GetMyPhotoId all check it before use.
    /// </summary>
    public Player me;

    public int BgMusicId = 1; // To know which background music should be played
    public SmartFox smartFox;
    public Room sfsRoom;
    public ISFSObject initGameData;
    public int replayOpponentID = -1;
    public bool isPlayAgainInvitor = true;

    private GamePage currentGamePage;
    private GameObject currentGamePageObj;

    public UISprite chessIndicator;
    public GameType gameType;

    public List<RoomGroup> availableRoomGroups;
    public RoomGroup currentRoomGroup;

    /// <summary>
    /// Seven multipliers, one per chess type, filled by SetChessTypeRatios; slot i belongs to the
    /// ChessType whose numeric value is i + 1.
    /// </summary>
    public int[] chessTypeRatios;
    public bool isOpenChessMatch;
    /// <summary>
    /// ObscuredInt from the anti-cheat library keeps the value obscured in memory but is assigned
    /// and printed like an int; Init starts it at 1.
    /// </summary>
    public ObscuredInt betRatio;

    public float screenRatio = 1f;
    public bool hasDisplayedDailyAwardReminder = false;
    public GamePage targetMainMenuScenePage;
    public bool isRejoin = false;
    public bool showGate;
    /// <summary>
    /// Four counters, zeroed in Init.
    /// </summary>
    public int[] throwItemsCountList;
    public bool isIpadRatio;
    public bool isNewFacebookAccountBinded;
    public int totalPlayerCount = 0;
    public string serverVersion;
    public int playedOnlineGameTimes = 0;
    public bool interstitialForFreeEnterRoom;
    public bool rejoinAfterConnectionLost;
    public string drRewardDataStr;
    public string drDateStr;
    public short drConsecutiveSignGiftTaken;
    public string drLocalLastGetDRDataDate = string.Empty;
    public string[] drRewardsThisMonthStrArr;
    public bool drNeedToResetData = false;
    public DateTime lastLoadSystemMailTime = DateTime.MinValue;
    public ReferralData referralData;
    public bool hasSystemMail = false;
    public bool hasGlobalMail = false;
    public bool isVSLocallyWithAI;
    public List<Punishment> punishements;

    public int continueWinCountToday = 0;
    /// <summary>
    /// Holds at most the three most recent opponent IDs, oldest first; it is created lazily by
    /// AddLastOpponentID.
    /// </summary>
    private Queue<string> lastOpponentIDs;

    /// <summary>
    /// Cache filled by GetCountryCode; it stays empty until the plugin returns a non-empty value.
    /// </summary>
    private string countryCode = string.Empty;

    public bool hasInitedFirebase = false;
    public bool isVIP = false;
    public bool hasInitedGameCongfigsFromPHP = false;

    /// <summary>
    /// Read-only view; only SetCurrentGamePage, which GoToPage calls, changes the page and its
    /// object.
    /// </summary>
    public GamePage CurrentGamePage
    {
        get { return currentGamePage; }
    }

    public GameObject CurrentGamePageObj
    {
        get { return currentGamePageObj; }
    }

    /// <summary>
    /// Runs once, from GetInstance, and sets the session defaults: online and not logged in, bet
    /// ratio 1, and four zeroed counters.
    /// </summary>
    public void Init()
    {
        isReplay = false;
        isOnline = true;
        isLoggedIn = false;

        betRatio = 1;

        throwItemsCountList = new int[4] {0, 0, 0, 0};

        // Takes the long side over the short side so the ratio is the same in portrait and
        // landscape.
        int smallestValue = Screen.height;
        int largestValue = Screen.width;

        if (smallestValue > Screen.width)
        {
            smallestValue = Screen.width;
            largestValue = Screen.height;
        }

        screenRatio = ((largestValue*1f)/smallestValue)*1f;

        // For example, 1024x768 gives 1.333, which sets the flag, while 1920x1080 gives 1.778,
        // which clears it.
        if (screenRatio < 1.35f)
        {
            isIpadRatio = true;
        }
        else
        {
            isIpadRatio = false;
        }

        // Restores the saved background music choice; 1 is used when nothing has been saved.
        BgMusicId = PrefsUtil.GetInt("BGID", 1);

        referralData = new ReferralData();
    }

    /// <summary>
    /// Lazy creation: the first call builds and initialises the instance, and later calls return
    /// the same object without running Init again.
    /// </summary>
    public static GameUtil GetInstance()
    {
        if (instance == null)
        {
            instance = new GameUtil();
            instance.Init();
        }
        return instance;
    }

    /// <summary>
    /// Records the target page before activating it, so CurrentGamePage is already correct when the
    /// page's activation code runs; the calling page is hidden only when one is passed.
    /// </summary>
    public void GoToPage(GameObject me, GameObject targetPage, GamePage targetPageType)
    {
        SetCurrentGamePage(targetPageType, targetPage);

        targetPage.SetActive(true);

        if (me != null)
        {
            me.SetActive(false);
        }
    }

    // Save current game page
    public void SetCurrentGamePage(GamePage _currentGamePage, GameObject _currentGamePageObj)
    {
        currentGamePage = _currentGamePage;
        currentGamePageObj = _currentGamePageObj;
    }
  
    IEnumerator HideObj(GameObject objToHide, float delay)
    {
        yield return new WaitForSeconds(delay);
        objToHide.SetActive(false);
    }

    /// <summary>
    /// The player at index 0 counts as host; it returns false when no local player is set.
    /// </summary>
    public bool IsHost()
    {
        if (me != null && me.index == 0)
            return true;

        return false;
    }

    /// <summary>
    /// Returns -1 while no local player is assigned.
    /// </summary>
    public int MyIndex()
    {
        if (me != null)
            return me.index;
        return -1;
    }

    /// <summary>
    /// On a local network, Android asks the native plugin whether the internet is really reachable,
    /// and falls back to true if the plugin is missing. Carrier data is taken as connected, and
    /// every other reachability state returns false.
    /// </summary>
    public bool HasInternetConnection()
    {
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidCommonPlugins plugin = AndroidCommonPlugins.GetInstance();
                if (plugin != null)
                    return plugin.HaveInternetConnection();
            }
            return true;
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True for every game type except the two friend invitation types.
    /// </summary>
    public bool NotPlayWithFriend()
    {
        return gameType != GameType.FriendInvitee &&
               gameType != GameType.FriendInvitor;
    }

    /// <summary>
    /// GameObject.Find matches by name and only finds active objects, so this getter and the ones
    /// below it return null when the object is missing or inactive; callers must check for null.
    /// </summary>
    public ConnectionController GetConnectionController()
    {
        GameObject go = GameObject.Find("ConnectionController");
        if (go != null)
        {
            return go.GetComponent<ConnectionController>();
        }

        return null;
    }

    public GUIMainMenu GetGUIMainMenu()
    {
        GameObject go = GameObject.Find("GUIMainMenu");
        if (go != null)
        {
            return go.GetComponent<GUIMainMenu>();
        }

        return null;
    }

    public GUILobby GetGUILobby()
    {
        GameObject goSearchRoom = GameObject.Find("GUILobby");
        if (goSearchRoom != null)
        {
            return goSearchRoom.GetComponent<GUILobby>();
        }

        return null;
    }

    public GameController GetGameController()
    {
        GameObject goGame = GameObject.Find("Game");
        if (goGame != null)
        {
            return goGame.GetComponent<GameController>();
        }

        return null;
    }

    public MainController GetMainController()
    {
        GameObject goMainController = GameObject.Find("MainController");
        if (goMainController != null)
        {
            return goMainController.GetComponent<MainController>();
        }

        return null;
    }

    public FacebookController GetFacebookController()
    {
        GameObject goFacebookController = GameObject.Find("FacebookController");
        if (goFacebookController != null)
        {
            return goFacebookController.GetComponent<FacebookController>();
        }

        return null;
    }

    public GUIShop GetGUIShop()
    {
        GameObject goGUIShop = GameObject.Find("GUIShop");
        if (goGUIShop != null)
        {
            return goGUIShop.GetComponent<GUIShop>();
        }

        return null;
    }

    public DialogFreeCoins GetDialogFreeCoins()
    {
        GameObject goDialogFreeCoins = GameObject.Find("DialogFreeCoins");
        if (goDialogFreeCoins != null)
        {
            return goDialogFreeCoins.GetComponent<DialogFreeCoins>();
        }

        return null;
    }

    public GUIGeneralPanelTop GetGUIGeneralPanelTop()
    {
        GameObject goGUIGeneralPanelTop = GameObject.Find("GUIGeneralPanelTop");
        if (goGUIGeneralPanelTop != null)
        {
            return goGUIGeneralPanelTop.GetComponent<GUIGeneralPanelTop>();
        }

        return null;
    }

    public string GetMySavedId()
    {
        return PrefsUtil.GetString("id");
    }
    /// <summary>
    /// Reads the saved value with the encryption flag set, so a value written without that flag is
    /// not found here.
    /// </summary>
    public string GetOriginalPID()
    {
        return PrefsUtil.GetString("opd", string.Empty, true);
    } 

    /// <summary>
    /// Reads the saved win, draw and loss counts. If a label is given, it also writes the win rate,
    /// rounded to one decimal place, into that label.
    /// </summary>
    public string GetRecordsTextFromSave(UILabel lblWinRate)
    {
        int winRecord = PrefsUtil.GetInt("wno");
        int drawRecord = PrefsUtil.GetInt("dno");
        int lostRecord = PrefsUtil.GetInt("lno");

        if (lblWinRate != null)
        {
            // The rate is only computed when there is at least one win, so a record with no wins
            // shows 0% without dividing. Example: 2 wins, 1 draw and 0 losses give round(0.6667 *
            // 1000) / 10 = 66.7%.
            if ((winRecord + drawRecord + lostRecord) > 0 &&
                winRecord > 0)
            {
                lblWinRate.text =
                    Mathf.Round((winRecord*1f)/(winRecord + drawRecord + lostRecord)*1000f)/10 + "%";
            }
            else
            {
                lblWinRate.text = "0%";
            }
        }

        // Order is wins, losses, draws, each count followed by its localized word.
        return winRecord + Localization.Get("win") + " " +
               lostRecord + Localization.Get("lose") + " " +
               drawRecord + Localization.Get("draw");
    }

    public long GetCoinsFromSave()
    {
        return PrefsUtil.GetLong("cns");
    }

    public void SaveCoins(long coins)
    {
        PrefsUtil.SaveValue("cns", coins);
    }

    /// <summary>
    /// Adds to the saved balance, not to me.coins. The new total is saved first and then copied to
    /// the local player, so both hold the same value. A negative amount subtracts.
    /// </summary>
    public void AddCoins(long coinsToAdd)
    {
        long myCoins = GetCoinsFromSave();
        myCoins += coinsToAdd;
        SaveCoins(myCoins);
        if (me != null)
        {
            me.coins = myCoins;
        }
    }

    /// <summary>
    /// Accepts either case, stores M or F, and maps anything else, including null or an empty
    /// string, to N, both on the local player and in saved prefs.
    /// </summary>
    public void SaveGender(string genderStr)
    {
        string saveGender = "N";
        if (genderStr == "M" || genderStr == "m")
        {
            saveGender = "M";
        }
        else if (genderStr == "F" || genderStr == "f")
        {
            saveGender = "F";
        }
        else
        {
            saveGender = "N";
        }

        if (me != null)
        {
            me.Gender = saveGender;
        }

        PrefsUtil.SaveValue("sx", saveGender);
    }

    /// <summary>
    /// Strips every character that is not a word or whitespace character. Any change means the name
    /// had a disallowed character. Otherwise a leading or trailing space also fails, so "Tom"
    /// passes, "Tom!" fails and " Tom" fails.
    /// </summary>
    public bool HasInvalidChar(string name)
    {
        string result = Regex.Replace(name, "[^\\w\\s]", string.Empty);
        if (name != result)
        {
            return true;
        }
        else
        {
            if (result.EndsWith(" ") || result.StartsWith(" "))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares in lower case against three reserved names, so any casing of them is rejected.
    /// </summary>
    public bool IsValidName(string name)
    {
        name = name.ToLower();
        if (name == "admin" || name == "guest" || name == "fuck")
            return false;
        else
            return true;
    }

    /// <summary>
    /// Parses the number after the first underscore, so "avatar_3" gives 3. DEFAULT_PHOTO, input
    /// without an underscore, and a non-numeric part all give 0.
    /// </summary>
    public int GetPhotoIDInt(string photoIDStr)
    {
        if (!string.IsNullOrEmpty(photoIDStr))
        {
            string[] strs = photoIDStr.Split('_');
            if (strs != null && strs.Length > 1)
            {
                int photoID = 0;
                int.TryParse(strs[1], out photoID);
                return photoID;
            }
        }
        return 0;
    }


    /// <summary>
    /// Linear search on serverName; the first match's display name wins, and empty is returned for
    /// an empty code, no groups or no match.
    /// </summary>
    public string GetRoomGroupNameByCode(string roomGroupCode)
    {
        if (!string.IsNullOrEmpty(roomGroupCode))
        {
            if (availableRoomGroups != null)
            {
                List<RoomGroup>.Enumerator it = availableRoomGroups.GetEnumerator();
                while (it.MoveNext())
                {
                    if (it.Current.serverName == roomGroupCode)
                    {
                        return it.Current.displayName;
                    }
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Same search as GetRoomGroupNameByCode but returns the group itself, or null.
    /// </summary>
    public RoomGroup GetRoomGroupByID(string roomGroupID)
    {
        if (!string.IsNullOrEmpty(roomGroupID))
        {
            if (availableRoomGroups != null)
            {
                List<RoomGroup>.Enumerator it = availableRoomGroups.GetEnumerator();
                while (it.MoveNext())
                {
                    if (it.Current.serverName == roomGroupID)
                    {
                        return it.Current;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A code with no match sets currentRoomGroup to null, which IsNoAdsRoom then treats as an ad
    /// room.
    /// </summary>
    public void SetCurrentRoomGroupByID(string roomGroupID)
    {
        currentRoomGroup = GetRoomGroupByID(roomGroupID);
    }

    /// <summary>
    /// Thin wrappers over Firebase Analytics; the overloads differ only in the parameter value
    /// type.
    /// </summary>
    public void TrackEvent(string eventName)
    {
        FirebaseAnalytics.LogEvent(eventName);
    }

    public void TrackEvent(string eventName, string parameterName, int parameterValue)
    {
        FirebaseAnalytics.LogEvent(eventName, parameterName, parameterValue);
    }
    public void TrackEvent(string eventName, string parameterName, float parameterValue)
    {
        FirebaseAnalytics.LogEvent(eventName, parameterName, parameterValue);
    }
    public void TrackEvent(string eventName, string parameterName, string parameterValue)
    {
        FirebaseAnalytics.LogEvent(eventName, parameterName, parameterValue);
    }

    /// <summary>
    /// The checks run in order, so an item that is both a bankrupt pack and a tool pack is logged
    /// as a bankrupt pack. Subscriptions carry no count, and a null item logs nothing.
    /// </summary>
    public void TrackPurchaseEvent(ShopItem item, string eventName)
    {
        if (item != null)
        {
            if (item.IsBankruptPack())
            {
                FirebaseAnalytics.LogEvent(eventName,
                    new Parameter("type", "coin"),
                    new Parameter("count", item.coins),
                    new Parameter("desc", "bankrupt_pack"));
            }
            else if (item.IsToolPack())
            {
                FirebaseAnalytics.LogEvent(eventName,
                    new Parameter("type", "tool"),
                    new Parameter("count", item.toolCount),
                    new Parameter("desc", "signin_card"));
            }
            else if (item.IsSubscription())
            {
                FirebaseAnalytics.LogEvent(eventName,
                    new Parameter("type", "vip"),
                    new Parameter("desc", "monthly"));
            }
            else
            {
                FirebaseAnalytics.LogEvent(eventName,
                    new Parameter("type", "coin"),
                    new Parameter("count", item.coins),
                    new Parameter("desc", "normal"));
            }
        }
    }

    /// <summary>
    /// Only Simplified Chinese gives "sc"; every other language, English included, gives "tc".
    /// </summary>
    public string GetCurrentLanguageCode()
    {
        string currentLanguageCode = "tc";

        if (Localization.language == LANGUAGE_ZH_CN)
        {
            currentLanguageCode = "sc";
        }

        return currentLanguageCode;
    }

    /// <summary>
    /// The old default date makes a first launch count as due. A reward saved today gives a
    /// difference of 0 days, so it is not due until the next calendar day.
    /// </summary>
    public bool HasDailyReward()
    {
        string dailyRewardDateStr = PrefsUtil.GetString("dad", "2014-01-01");
        DateTime lastdailyReward = DateTime.Parse(dailyRewardDateStr);
        TimeSpan timedif = DateTime.Now.Date - lastdailyReward;

        return timedif.TotalDays >= 1;
    }

    /// <summary>
    /// Returns -1 when the saved balance is 200 or more. Below that it returns 1 when a new day has
    /// started or the saved counter is below 1, and -2 when today's counter is already used.
    /// </summary>
    public int GetBankruptRedeemptionStatus()
    {
        if (GetCoinsFromSave() < 200L)
        {
            string bankruptLastDate = PrefsUtil.GetString("bkd", "2014-01-01");
            DateTime bankruptLastActivity = DateTime.Parse(bankruptLastDate);
            TimeSpan timedif = DateTime.Now.Date - bankruptLastActivity;

            //Check if over 1 day, then reset status
            if (timedif.TotalDays >= 1)
            {
                // Zeroes the counter so the next call on the same day reads it fresh.
                PrefsUtil.SaveValue("bkt", 0);
                return 1;
            }
            else
            {
                int redeemStatus = PrefsUtil.GetInt("bkt");

                if (redeemStatus < 1)
                {
                    return 1;
                }
                else
                {
                    return -2;
                }
            }
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Builds a mailto link whose subject holds the nickname and saved ID, and whose body starts
    /// with three blank lines and then holds device details and either the order ID or the room ID.
    /// The device mail client opens with these fields filled in.
    /// </summary>
    public void SendEmail(bool isInappProblem, string roomID, string orderID)
    {
        string subject = String.Empty;
        string supportEmail = string.Empty;
        if (isInappProblem)
        {
            subject = Localization.Get("email_subject_inapp") + " (";
        }
        else
        {
            subject = Localization.Get("email_subject") + " (";
        }
        subject += "Android ";
        subject = subject + myNickName + " - " + GetMySavedId() + ")";

        // The body is added to the link without further escaping, so each line break is escaped
        // once here and the IDs are escaped one by one with EscapeMail.
        string newline = WWW.EscapeURL("\n");

        StringBuilder sb = new StringBuilder();
        sb.Append(newline);
        sb.Append(newline);
        sb.Append(newline);
        sb.Append("Game Version: 2.8.5");
        sb.Append(newline);
        sb.Append("Device OS: " + SystemInfo.operatingSystem);
        sb.Append(newline);
        sb.Append("Device Model: " + SystemInfo.deviceModel);
        if (isInappProblem)
        {
            sb.Append(newline);
            sb.Append("Order ID: " + EscapeMail(orderID));
        }
        else
        {
            sb.Append(newline);
            sb.Append("Room ID: " + EscapeMail(roomID));
        }

        // Adds a suffix to the recipient's local part whenever ads are turned off for this user.
        string vpStatus = string.Empty;
        if (!AdsUtil.GetInstance().displayAds)
        {
            vpStatus = "_vp";
        }

        if (isInappProblem)
        {
            supportEmail = "support+darkchess_android_purchase" + vpStatus + "@studio.example";
        }
        else
        {
            supportEmail = "support+darkchess_android" + vpStatus + "@studio.example";
        }
        Application.OpenURL("mailto:" + supportEmail + "?subject=" + EscapeMail(subject) + "&body=" + sb.ToString());
    }

    private string EscapeMail(string message)
    {
        return WWW.EscapeURL(message).Replace("+", "%20");
    }

    /// <summary>
    /// The remote frequency defaults to 2 and is raised to at least 1 so the modulo cannot divide
    /// by zero. With 2, it returns true after the 2nd, 4th and 6th online games and false at 0
    /// games.
    /// </summary>
    public bool NeedDisplayInterstitial()
    {
        int interstitialTimes = GetRemoteConfigValue("end_int_freq_2", 2);
        if (interstitialTimes < 1)
        {
            interstitialTimes = 1;
        }
        return playedOnlineGameTimes > 0 && (playedOnlineGameTimes%interstitialTimes == 0);
    }

    /// <summary>
    /// The code is cached only once it is non-empty, so a missing plugin or an empty answer leads
    /// to another plugin query on the next call.
    /// </summary>
    public string GetCountryCode()
    {
        if (string.IsNullOrEmpty(countryCode))
        {
            AndroidCommonPlugins plugin = AndroidCommonPlugins.GetInstance();
            if (plugin != null)
            {
                countryCode = plugin.GetCountryCode();
            }
            else
            {
                countryCode = string.Empty;
            }
        }
        return countryCode;
    }

    /// <summary>
    /// Adds "sc" for Simplified Chinese and "tc" for everything else, the same rule
    /// GetCurrentLanguageCode uses.
    /// </summary>
    public void BrowsePrivacyPolicyWebPage()
    {
        string url = "https://web.studio.example/dark_chess/privacy_policy_d.php?lang=";

        if (Localization.language == LANGUAGE_ZH_CN)
        {
            url += "sc";
        }
        else
        {
            url += "tc";
        }
        Application.OpenURL(url);
    }

    public void BrowseTermsOfUseWebPage()
    {
        string url = "https://web.studio.example/dark_chess/terms_of_use.php?lang=";

        if (Localization.language == LANGUAGE_ZH_CN)
        {
            url += "sc";
        }
        else
        {
            url += "tc";
        }
        Application.OpenURL(url);
    }

    /// <summary>
    /// True only when online and the current room group exists and has ads turned off.
    /// </summary>
    public bool IsNoAdsRoom(RoomGroup zone)
    {
        if (isOnline && currentRoomGroup != null)
        {
            if (!currentRoomGroup.showAds)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Replaces the whole list, building each group with the language chosen once before the loop.
    /// Null or empty input sets the list to null, which the room group lookups treat as having no
    /// groups.
    /// </summary>
    public void UpdateAvailableZones(string[] zonesStrArr)
    {
        if (zonesStrArr != null && zonesStrArr.Length > 0)
        {
            availableRoomGroups = new List<RoomGroup>();
            bool isSimplifiedChinese = IsSimpliedChinese();
            for (int i = 0; i < zonesStrArr.Length; i++)
            {
                RoomGroup zone = new RoomGroup(zonesStrArr[i], isSimplifiedChinese);
                availableRoomGroups.Add(zone);
            }
        }
        else
        {
            availableRoomGroups = null;
        }
    }

    public bool IsSimpliedChinese()
    {
        return Localization.language == LANGUAGE_ZH_CN;
    }

    /// <summary>
    /// The format adds thousands separators and keeps at least one digit, so 1234567 gives
    /// "1,234,567" and 0 gives "0".
    /// </summary>
    public string GetCoinsStr(long coins, bool withUnit = false)
    {
        string divideCoinsStr = string.Format("{0:#,###0}", coins);
        if (withUnit)
        {
            return (Localization.Get("coin_e")) + divideCoinsStr;
        }
        else
        {
            return divideCoinsStr;
        }
    }

    /// <summary>
    /// Resets to seven 1s first, so an empty string or one with fewer than seven fields leaves
    /// every ratio at 1. ratioStr must not be null.
    /// </summary>
    public void SetChessTypeRatios(string ratioStr)
    {
        chessTypeRatios = new int[7] {1, 1, 1, 1, 1, 1, 1};
        if (!ratioStr.Equals(string.Empty))
        {
            string[] stringValues = ratioStr.Split(',');
            if (stringValues != null)
            {
                // Only the first seven fields are used and extra ones are ignored; Int32.Parse
                // throws on a non-numeric field, and chessTypeRatios is then left as a new array
                // holding the values parsed so far and zeros after them.
                if (stringValues.Length > 6)
                {
                    chessTypeRatios = new int[7];
                    for (int i = 0; i < 7; i++)
                    {
                        chessTypeRatios[i] = Int32.Parse(stringValues[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// None and an unset or wrong-sized table both give 1; otherwise the type's numeric value minus
    /// one picks the slot.
    /// </summary>
    public int GetChessTypeRatio(ChessType type)
    {
        if (type == ChessType.None)
        {
            return 1;
        }

        if (chessTypeRatios != null && chessTypeRatios.Length == 7)
        {
            return chessTypeRatios[(int) type - 1];
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Multiplies the two types' ratios, so ratios 2 and 3 give 6; the result stays 1 until the
    /// table is set.
    /// </summary>
    public int GetBetRatio(ChessType type1, ChessType type2)
    {
        int betRatio = 1;
        if (chessTypeRatios != null && chessTypeRatios.Length == 7)
        {
            betRatio = chessTypeRatios[(int) type1 - 1]*chessTypeRatios[(int) type2 - 1];
        }
        return betRatio;
    }

    public string GetBetRatioText()
    {
        return betRatio.ToString();
    }

    /// <summary>
    /// Cuts the text to 50 characters first, then does exact, case-sensitive substring
    /// replacements. Multi-character words can turn into fewer x's, so the result can be shorter
    /// than the cut.
    /// </summary>
    public string FilterMessage(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            if (message.Length > 50)
            {
                message = message.Substring(0, 50);
            }
            message = message.Replace("Fuck", "xxxx");
            message = message.Replace("fuck", "xxxx");
            message = message.Replace("操", "x");
            message = message.Replace("干", "x");
            message = message.Replace("幹", "x");
            message = message.Replace("屌", "x");
            message = message.Replace("鳩", "x");
            message = message.Replace("柒", "x");
            message = message.Replace("閪", "x");
            message = message.Replace("撚", "x");
            message = message.Replace("肏", "x");
            message = message.Replace("仆街", "xx");
            message = message.Replace("冚家剷", "xx");
        }
        return message;
    }

    /// <summary>
    /// The saved Facebook ID decides the result. If reading it throws, the ID of the SDK's current
    /// access token is used and saved for the next call.
    /// </summary>
    public bool HasLoggedInFacebook()
    {
        try
        {
            if (PrefsUtil.GetString("fid", string.Empty, true) != string.Empty)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            if (!string.IsNullOrEmpty(AccessToken.CurrentAccessToken.UserId))
            {
                PrefsUtil.SaveValue("fid", AccessToken.CurrentAccessToken.UserId, true);
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public string GetMyPhotoId()
    {
        if (me != null)
        {
            return me.PhotoId;
        }
        return DEFAULT_PHOTO;
    }

    /// <summary>
    /// Returns the saved room ID, or -1. When checkTime is set and the saved action time is stale,
    /// -1 is returned, and the rejoin data is cleared only in the normal check, not in the
    /// quit-game check.
    /// </summary>
    public int GetLastRoomID(bool checkTime, bool checkAutoRejoinOnQuitGame = false)
    {
        int roomID = RejoinDataUtil.GetInt("lri", -1);
        if (checkTime && roomID > -1 && IsLastActionTimeTooOld(checkAutoRejoinOnQuitGame))
        {
            // Don't rejoin
            roomID = -1;
            if (!checkAutoRejoinOnQuitGame)
            {
                CleanRejoinData();
            }
        }
        return roomID;
    }

    /// <summary>
    /// Uses two thresholds: more than 60 seconds in the quit-game check and more than 3 minutes
    /// otherwise.
    /// </summary>
    private bool IsLastActionTimeTooOld(bool checkAutoRejoinOnQuitGame)
    {
        string lastActionTimeString = RejoinDataUtil.GetString("lat", string.Empty);
        if (lastActionTimeString == string.Empty)
        {
            // A missing time falls back to a fixed past date, so it counts as stale.
            lastActionTimeString = "01/01/2014 1:01:01";
        }
        DateTime lastActionTime = new DateTime();
        // Needs the exact month/day/year pattern in invariant culture. If parsing fails, the out
        // value becomes DateTime.MinValue, which also counts as stale.
        DateTime.TryParseExact(lastActionTimeString, "MM/dd/yyyy H:mm:ss",
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out lastActionTime);

        TimeSpan timedif = (DateTime.Now - lastActionTime);

        if (checkAutoRejoinOnQuitGame)
        {
            if (timedif.TotalSeconds > 60)
            {
                return true;
            }
        }
        else
        {
            if (timedif.TotalMinutes > 3f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Resets every rejoin key to the defaults that the reads use, so a later read sees the same
    /// values as on a fresh install.
    /// </summary>
    public void CleanRejoinData()
    {
        int icr = RejoinDataUtil.GetInt("icr", -1, true);
        int bt = RejoinDataUtil.GetInt("bt", 1, true);
        int hex = RejoinDataUtil.GetInt("hex", -1);
        // These three values are read and reported before the resets below overwrite them, so the
        // report needs this order.
        ReportUtil.GetInstance().GetDataFromRejoinDataUtil(icr, bt, hex);
        
        RejoinDataUtil.SaveValue("lri", -1);
        isRejoin = false;
        RejoinDataUtil.SaveValue("lai", -1);

        RejoinDataUtil.SaveValue("icr", -1, true);
        RejoinDataUtil.SaveValue("bt", 1, true);

        RejoinDataUtil.SaveValue("el1", string.Empty);
        RejoinDataUtil.SaveValue("el2", string.Empty);
        RejoinDataUtil.SaveValue("msb", 15);

        RejoinDataUtil.SaveValue("lbr", string.Empty, true);

        RejoinDataUtil.SaveValue("hex", -1);
        RejoinDataUtil.SaveValue("apt", 0);
    }

    /// <summary>
    /// Saves the room name and opponent ID together; CleanDisconnectionInfo empties both.
    /// </summary>
    public void SetDisconnectionInfo(string disconRoomName, string disconOpponentID)
    {
        RejoinDataUtil.SaveValue("drn", disconRoomName);
        RejoinDataUtil.SaveValue("doi", disconOpponentID);
    }

    public void CleanDisconnectionInfo()
    {
        RejoinDataUtil.SaveValue("drn", string.Empty);
        RejoinDataUtil.SaveValue("doi", string.Empty);
    }

    /// <summary>
    /// Drops the cached daily reward data, sets -1 as the taken count and marks the data for reset.
    /// </summary>
    public void CleanDailyRewardCachedData()
    {
        drRewardDataStr = string.Empty;
        drDateStr = string.Empty;
        drConsecutiveSignGiftTaken = -1;
        drRewardsThisMonthStrArr = null;
        drNeedToResetData = true;
        drLocalLastGetDRDataDate = string.Empty;
    }

    /// <summary>
    /// The first punishment of the given type decides the result; -1 means there is no such
    /// punishment or no list.
    /// </summary>
    public int GetHoursRemainOfPunishment(int punishmentType)
    {
        if (punishements != null)
        {
            foreach (Punishment item in punishements)
            {
                if (item.PunishmentType == punishmentType)
                {
                    return item.GetHoursRemain();
                }
            }
        }
        
        return -1;
    }

    #region Simple Encryption/Decryption

    /// <summary>
    /// Turns the text into ASCII Base64, writes it reversed and wraps it between a two-character
    /// prefix and "o=". For example, "ab" gives Base64 "YWI=", which becomes "T2=IWYo=". Characters
    /// outside ASCII become '?' when encoded.
    /// </summary>
    public string SimpleEncrypt(string strToEncrypt)
    {
        StringBuilder sb = new StringBuilder();
        byte[] encbuff = System.Text.Encoding.ASCII.GetBytes(strToEncrypt);
        string base64Str = Convert.ToBase64String(encbuff);
        sb.Append("T2");
        if (!string.IsNullOrEmpty(base64Str))
        {
            for (int i = base64Str.Length - 1; i > -1; i--)
            {
                sb.Append(base64Str[i]);
            }
        }
        sb.Append("o=");

        return sb.ToString();
    }

    /// <summary>
    /// Reverses SimpleEncrypt: it removes the two-character prefix, reads the rest backwards while
    /// skipping its last two characters, and decodes the Base64. Input of four characters or fewer,
    /// such as the "T2o=" made from an empty string, returns empty, and a broken body makes
    /// FromBase64String throw.
    /// </summary>
    public string SimpleDecrypt(string strToDecrypt)
    {
        if (!string.IsNullOrEmpty(strToDecrypt) &&
            strToDecrypt.Length > 4)
        {
            StringBuilder base64StrSB = new StringBuilder(strToDecrypt);
            base64StrSB = base64StrSB.Remove(0, 2);

            if (base64StrSB.Length > 0)
            {
                StringBuilder defaultBase64StrSB = new StringBuilder();

                // Starting at Length - 3 skips the "o=" suffix; with "=IWYo=" it reads indices 3
                // to 0 and rebuilds "YWI=".
                for (int i = base64StrSB.Length - 3; i > -1; i--)
                {
                    defaultBase64StrSB.Append(base64StrSB[i]);
                }

                byte[] binaryData = Convert.FromBase64String(defaultBase64StrSB.ToString());
                return System.Text.Encoding.ASCII.GetString(binaryData);
            }
            else
            {
                return string.Empty;
            }
        }
        else
        {
            return string.Empty;
        }
    }

    #endregion

    /// <summary>
    /// Null or empty IDs are ignored. After adding, the oldest entry is dropped once there are more
    /// than three, so the queue keeps the last three opponents.
    /// </summary>
    public void AddLastOpponentID(string opponentID)
    {
        if (string.IsNullOrEmpty(opponentID))
        {
            return;
        }

        if (lastOpponentIDs == null)
        {
            lastOpponentIDs = new Queue<string>();
        }
        lastOpponentIDs.Enqueue(opponentID);
        if (lastOpponentIDs.Count > 3)
        {
            lastOpponentIDs.Dequeue();
        }
    }

    /// <summary>
    /// True only when three IDs are held and all of them are the same opponent; fewer than three
    /// always gives false.
    /// </summary>
    public bool HasReachedReplayLimit()
    {
        if (lastOpponentIDs == null)
        {
            return false;
        }

        string[] opponentIDArr = lastOpponentIDs.ToArray();
        if (opponentIDArr != null && opponentIDArr.Length > 2)
        {
            string id1 = opponentIDArr[0];
            for (int i = 1; i < opponentIDArr.Length; i++)
            {
                if (id1 != opponentIDArr[i])
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    #region Firebase Remote Config

    public int GetRemoteConfigValue(string key, int defualtValue)
    {
        // A missing or non-numeric value keeps the default passed in.
        int remoteValue;
        if (int.TryParse(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).StringValue, out remoteValue))
        {
            return remoteValue;
        }
        return defualtValue;
    }

    /// <summary>
    /// An empty remote string keeps the default, so a blank remote value cannot replace it.
    /// </summary>
    public string GetRemoteConfigValue(string key, string defualtValue)
    {
        Firebase.RemoteConfig.ConfigValue configValue = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key);
        if (!string.IsNullOrEmpty(configValue.StringValue))
        {
            defualtValue = configValue.StringValue;
        }
        return defualtValue;
    }

    #endregion

}
