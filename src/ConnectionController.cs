/*
 * Keeps one SmartFox server connection for the game: it connects, logs in with the saved identity
 * and device data, copies the login payload into shared game state, and routes server events to
 * the UI panels. Connection state lives on the GameUtil singleton (smartFox, isLoggedIn), so a
 * later scene can reuse a live, logged-in client instead of reconnecting. Update enforces the
 * connection timeout and FixedUpdate dispatches queued events. Each feature's request method sends
 * an extension command when logged in; otherwise it stores a ReconnectionType and calls
 * RetryConnection, and GetMyInfoAfterLoggedIn replays that request after the next login.
 * OnExtensionResponse routes each reply by its cmd string to the matching panel.
 */
using Facebook.Unity;
using Firebase;
using Firebase.Analytics;
using Firebase.RemoteConfig;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Invitation;
using Sfs2X.Entities.Match;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Requests.Buddylist;
using Sfs2X.Requests.Game;
using Sfs2X.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

public class ConnectionController : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Used both as the ConfigData zone and as the zone in LoginRequest, so the connection and the
    /// login target the same server zone.
    /// </summary>
    private const string ZoneName = "DarkChess2";

    /// <summary>
    /// Panels and dialogs are assigned in the Inspector. Many handlers below call guiFriends,
    /// guiSystemMail, guiLobby, guiMission and dialogMessage without a null check, so those must be
    /// assigned for their server replies to be handled without exceptions.
    /// </summary>
    public GUIMainMenu guiMainMenu;
    public GUILobby guiLobby;
    public GUIRooms guiRooms;
    public GUIRanking guiRanking;
    public GUISettings guiSettings;
    public GUIGate guiGate;
    public GUIReferral guiReferral;
    public GUISystemMail guiSystemMail;
    public GUIFriends guiFriends;
    public GUIMission guiMission;
    public GUIRoomController guiRoomController;

    public DialogLoading dialogLoading;
    public DialogServerError dialogServerError;
    public DialogNoInternet dialogNoInternet;
    public DialogMessage2 dialogMessage;
    public DialogFreeCoins dialogFreeCoins;
    public DialogDailyReward dialogDailyReward;

    /// <summary>
    /// Local copy of the shared client in gameUtil.smartFox. AddListeners and IsConnectedToServer
    /// reload it from gameUtil, and CloseServerConnection clears both, so the two normally point at
    /// the same instance.
    /// </summary>
    private SmartFox smartFox;
    /// <summary>
    /// True from the moment Connect is called until OnConnection, OnConnectionLost or
    /// FailedToConnectToServer clears it. While it is set, Update adds frame time to
    /// connectionTimeUsed, and incoming invitations are refused automatically.
    /// </summary>
    private bool isConnecting;
    private float connectionTimeUsed;
    /// <summary>
    /// Compared against connectionTimeUsed in Update. OnPausedEvent also adds time spent paused, so
    /// a pause during connecting counts toward the limit.
    /// </summary>
    private float connectionTimeout = 10f; // 10 seconds will determine if it's connection trial timeout

    /// <summary>
    /// When set, GetMyInfoAfterLoggedIn calls PlayOnline right after login. That branch takes
    /// priority over every other post-login action.
    /// </summary>
    private bool startGameAfterConnection;
    private bool gotoRoomPageAfterLoggedIn = false;
    /// <summary>
    /// Gates ShowConnectionFailedDialog and LoginError. When it is false, a failed connection only
    /// hides the loading dialog without telling the player. RetryConnection and PlayOnline set it
    /// to true.
    /// </summary>
    private bool showErrorDialog;
    /// <summary>
    /// A retry budget shared by ControllerOnStart (no internet) and OnConnection (connect failed).
    /// It is only decremented in this class, so at most five automatic retries happen over the
    /// component's lifetime, and only when gameUtil.rejoinAfterConnectionLost is set.
    /// </summary>
    private int retryOnNoConnectionTimes = 5; // only applies when player was just disconnected from the game without actively performing actions
    private GameUtil gameUtil;

    /// <summary>
    /// A free-coins request that could not be sent because the client was offline. A count above
    /// zero marks it as pending, and GetMyInfoAfterLoggedIn resends it after login.
    /// </summary>
    private string addFreeCoinsType = string.Empty;
    private int addFreeCoinsCount = 0;

    /// <summary>
    /// The request to replay after the reconnect that it triggered. friendID and isGlobalMail keep
    /// that request's arguments, so only one pending request can be remembered at a time; a newer
    /// call overwrites it.
    /// </summary>
    private ReconnectionType reconnectType = ReconnectionType.None;
    private bool isGlobalMail = false;
    private long friendID = 0;

    DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
    #endregion

    //**********************************************
    // Properties
    //**********************************************
    string ServerAddress = "darkchess1.quatevio.com";

    /// <summary>
    /// Write-only, so another component can ask for PlayOnline to run once the next login
    /// completes.
    /// </summary>
    public bool StartGameAfterConnection
    {
        set {
            this.startGameAfterConnection = value;
        }
    }

    // Use this for initialization
    void Awake()
    {
        isConnecting = false;
        // Set in Awake so that Start, and any other component's Start that calls in here, already
        // has the singleton.
        gameUtil = GameUtil.GetInstance();
    }

    void Start()
    {
        // Reuses or opens the connection first. Firebase setup runs separately and does not wait
        // for the server.
        ControllerOnStart();
        InitFirebase();
    }

    public string GetServerAddress()
    {
        return this.ServerAddress;
    }

    public void SetServerAddress(string address)
    {
        this.ServerAddress = address;
    }

    #region Server Connection
    //**********************************************
    // Server Connection
    //**********************************************
    private void ControllerOnStart()
    {
        if (gameUtil.HasInternetConnection())
        {
            if (gameUtil.smartFox != null && gameUtil.smartFox.IsConnected && gameUtil.isLoggedIn) {
                AddListeners();
            }
            else{
                StartConnection();
            }
        }
        else
        {
            // With the starting budget of 5, up to five checks spaced two seconds apart (about ten
            // seconds) happen before the no-internet dialog appears. Each check shows the loading
            // dialog.
            if (gameUtil.rejoinAfterConnectionLost && retryOnNoConnectionTimes > 0)
            {
                retryOnNoConnectionTimes--;
                this.ShowDialogLoading();
                StartCoroutine(ControllerOnStartLater());
            }
            else
            {
                // The loading dialog is hidden first so that the no-internet dialog is not left
                // behind a spinner from an earlier retry.
                if (dialogLoading.gameObject.activeInHierarchy)
                {
                    dialogLoading.HideDialog(true);
                }
                ReportUtil.GetInstance().AddAction("?No Internet Connection");
                ShowNoInternetConnectionMessage();
                gameUtil.TrackEvent("no_internet");
            }
        }
    }

    void ShowDialogLoading()
    {
        // Not shown while the gate screen is up, which covers the page, or when the dialog is
        // already open. Calling this repeatedly does not stack dialogs.
        if (!guiGate.gameObject.activeInHierarchy && !dialogLoading.gameObject.activeInHierarchy)
        {
            dialogLoading.ShowDialog(true);
        }
    }

    IEnumerator ControllerOnStartLater()
    {
        // The two-second wait spaces out the internet checks. The active check keeps a retry from
        // running on a page object that has been hidden meanwhile.
        yield return new WaitForSeconds(2);
        if (this.gameObject.activeInHierarchy)
        {
            ControllerOnStart();
        }
    }

    void OnDestroy()
    {
        // The client can outlive this component through gameUtil.smartFox, so its handlers must be
        // detached here. Otherwise it would keep calling into a destroyed object.
        RemoveServerListeners();
    }

    void FixedUpdate()
    {
        // ThreadSafeMode is set on the client, so its events are queued on the network thread and
        // only dispatched to the handlers here, on Unity's main thread. Event delivery therefore
        // follows the fixed timestep rate, not the frame rate.
        if (smartFox != null)
        {
            smartFox.ProcessEvents();
        }
    }

    void Update()
    {
        // Counts wall time between Connect and the CONNECTION event. For example, at 60 frames per
        // second, about 600 frames pass before connectionTimeUsed exceeds the 10-second limit.
        if (isConnecting) {
            connectionTimeUsed += Time.deltaTime;
            if (connectionTimeUsed > connectionTimeout) {
                // Connection time out
                FailedToConnectToServer (true);
            }
        }
    }

    private void FailedToConnectToServer(bool showMsgDialog)
    {
        // Clears the timeout state before tearing down the half-open client, so Update stops
        // counting. The next attempt therefore starts from zero.
        isConnecting = false;
        connectionTimeUsed = 0;
        CloseServerConnection();
        dialogLoading.HideDialog(true);
        if (showMsgDialog)
        {
            // Setting showErrorDialog makes ShowConnectionFailedDialog show the server-error
            // dialog instead of just closing the spinner. OnPausedEvent passes false to abandon a
            // connection silently.
            showErrorDialog = showMsgDialog;
            ShowConnectionFailedDialog();
        }
    }
    #endregion


    #region Server Connection (Open); Login to Server
    //----------------------------------------------
    //  Server Connection (Open); Login to Server
    //----------------------------------------------
    public void StartConnection()
    {
        ShowDialogLoading();
        StartCoroutine(ConnectToServer(0.5f));
    }

    /// <summary>
    /// A delay of zero still waits one frame. A brand-new SmartFox instance is created on each
    /// attempt, and listeners are attached before Connect so the CONNECTION event cannot be missed.
    /// </summary>
    IEnumerator ConnectToServer(float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        else
        {
            yield return null;
        }
        // Skips the attempt if this object was hidden during the delay. In that case isConnecting
        // stays false and no timeout runs.
        if (this.gameObject.activeInHierarchy)
        {
            ReportUtil.GetInstance().AddAction("?Started to connect to server");
            connectionTimeUsed = 0;
            isConnecting = true;
            // Initialize SmartFox client
            smartFox = new SmartFox(false);
            smartFox.ThreadSafeMode = true;
            // Published to gameUtil before AddListeners, because AddListeners reads the client
            // from gameUtil, not from this field.
            gameUtil.smartFox = smartFox;

            AddListeners();

            // Create configuration object 
            ConfigData cfg = new ConfigData();
            cfg.Host = ServerAddress;
            cfg.Port = 9933;
            cfg.Zone = ZoneName;
            cfg.UseBlueBox = true;
            cfg.HttpPort = 8080;

            // Connect to SmartFoxServer
            smartFox.Connect(cfg);
        }
    }

    public void OnConnection(BaseEvent evt)
    {
        // Clearing isConnecting stops the Update timeout as soon as the connection attempt
        // finishes, whether it succeeded or not.
        isConnecting = false;
        bool success = (bool)evt.Params["success"];
        if (success)
        {
            ReportUtil.GetInstance().AddAction("?Connected to server");
            gameUtil.TrackEvent("server_connected");
            // Login only starts after a successful connection. The first login is marked as
            // initial, which allows the country code and developer flags to be sent.
            LoginToServer(true);
        }
        else
        {
            // On failure, a reconnect after two seconds is tried, but only in the rejoin case and
            // while the shared budget lasts. Otherwise the failure is reported, and the dialog
            // appears only if showErrorDialog is true.
            if (gameUtil.rejoinAfterConnectionLost && retryOnNoConnectionTimes > 0)
            {
                retryOnNoConnectionTimes--;
                StartCoroutine(ConnectToServer(2));
            }
            else{
                showErrorDialog = true;
                ReportUtil.GetInstance().AddAction("?Failed to connect to server");
                gameUtil.TrackEvent("server_con_fail");
                ShowConnectionFailedDialog();
            }
        }
    }

    /// <summary>
    /// This event is dispatched by the API when a previously established connection is lost, by any give reason.
    /// In case the connection is lost because of a generic I/O error the reason parameter will be set to "ioError" and an
    /// additional error parameter containing a human readable description is provided as well.
    /// </summary>
    public void OnConnectionLost(BaseEvent evt)
    {
        string reason = (string)evt.Params["reason"];
        Debug.Log("Connection lost; reason: " + reason);
        ReportUtil.GetInstance().AddAction("?Connection lost; reason: " + reason);
        gameUtil.TrackEvent("con_lost", "reason", reason);

        // No reconnect starts here. The next request method that finds isLoggedIn false calls
        // RetryConnection, which reconnects because the client is no longer connected.
        isConnecting = false;

        //Once the Login is made, the server will register the user and associate it to the SmartFox user object
        //when the connection is disconnected the login is lost and need to be redone
        //The user object is removed when the connection is not re-established within the idle timeout set in smartfoxserver (e.g. 30 seconds)
        //When the user is logged again a new user is associated to the connection.

        gameUtil.isLoggedIn = false;
        // Makes the buddy list initialise again for the session that follows the next login.
        FriendUtil.GetInstance().needInitBuddyList = true;
    }

    /// <summary>
    /// Perform login
    /// </summary>
    public void LoginToServer(bool isInitialLogin)
    {
        string loginId = GetLoginId();
        string loginIdValidator = GetLoginIdValidator(loginId);

        if (!string.IsNullOrEmpty(loginId) && loginId == loginIdValidator) {
            // The login handlers are attached for each attempt and removed again in OnLogin and
            // OnLoginError.
            smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
            smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);

            string deviceType = string.Empty;
            ISFSObject inParams = new SFSObject();
            inParams.PutInt ("vi", 86);
            // The country code goes only with the initial login of a device that has no saved id
            // yet.
            if (isInitialLogin && gameUtil.GetMySavedId () == string.Empty) {
                inParams.PutUtfString ("cc", gameUtil.GetCountryCode ());
            }
            deviceType = "A";
            inParams.PutUtfString ("rd", deviceType);
            inParams.PutUtfString ("rdi", MyCommon.GetDeviceID ());

            if (gameUtil.availableRoomGroups == null) {
                inParams.PutBool ("zl", false);
            }
            // The developer flag is only sent on the initial login, not on logins made by
            // RetryConnection.
            if (gameUtil.isDeveloperVersion && isInitialLogin) {
                inParams.PutBool ("dv", true);
            }

            // The real password is sent in the parameters object; the password argument of
            // LoginRequest is the fixed string "0".
            inParams.PutUtfString ("pwd", GetPassword()); // pwd is 'noPassword' by default

            // The flag is set as soon as the request is built, so only the first login attempt of
            // the process carries pl.
            if (!ShopUtil.GetInstance().hasRetrievedPromotionData) {
                inParams.PutBool ("pl", true);
                ShopUtil.GetInstance().hasRetrievedPromotionData = true;
            }

            if (gameUtil.referralData.NeedToGetEnteredCodeStatus()) {
                inParams.PutBool ("nr", true);
            }
                
            // Both helpers may add more keys to inParams, so they must run before the request is
            // sent.
            CheckToGetOriginalPIDFromServer (inParams, loginId);
            CheckToUpdateMyDeviceInfoToServer (inParams, deviceType); // to track users who are using really old devices

            smartFox.Send(new LoginRequest(loginId, "0", ZoneName, inParams));
        } else {
            PrefsUtil.SaveValue ("id", loginIdValidator, false);
            gameUtil.myId = loginIdValidator;
            dialogLoading.HideDialog (true);
            ShowServerErrorMessage (Localization.Get ("account_wrong"), false);
        }
    }

    string GetLoginId()
    {
        // A missing saved id logs in as guest, and the server answers with the real user name in
        // OnLogin.
        string id = gameUtil.GetMySavedId ();
        if (id == string.Empty) {
            return "guest";
        }
        return id;
    }

    /// <summary>
    /// A read that throws is logged and treated as empty. The copy is then reseeded from the
    /// current login id, so the check in LoginToServer passes.
    /// </summary>
    string GetLoginIdValidator(string loginId) {
        string val = string.Empty;
        try{
            val = PrefsUtil.GetString ("ivo", string.Empty, true);
        }catch(Exception ex) {
            Debug.Log (ex.Message);
        }
        if (val == string.Empty) {
            val = loginId;
            PrefsUtil.SaveValue ("ivo", val, true);
        }
        return val;
    }

    /// <summary>
    /// Same pattern as the validator: if the value is missing or cannot be read, a fixed default is
    /// stored and used from then on.
    /// </summary>
    string GetPassword() {
        string password = string.Empty;
        try {
            password = PrefsUtil.GetString ("pwd", string.Empty, true);
        } catch (Exception ex) {
            Debug.Log (ex.Message);
        }

        if (password == string.Empty) {
            password = "noPassword";
            PrefsUtil.SaveValue ("pwd", password, true);
        }

        return password;
    }

    /// <summary>
    /// The value that was read is discarded; this method only acts when the read throws. For a
    /// Facebook-linked player, the saved Facebook id is sent under gop, and GetMyInfoAfterLoggedIn
    /// stores the id the server returns. For anyone else, the current id is saved as opd right
    /// away.
    /// </summary>
    void CheckToGetOriginalPIDFromServer(ISFSObject loginParams, string myPID) {
        try{
            PrefsUtil.GetString ("opd", string.Empty, true);
        }catch(Exception ex) {
            Debug.Log (ex.Message);
            if (gameUtil.HasLoggedInFacebook ()) {
                string fbIdFromSave = PrefsUtil.GetString ("fid", string.Empty, true);
                loginParams.PutUtfString ("gop", fbIdFromSave); // giveMeOriginalPID
            } else {
                PrefsUtil.SaveValue ("opd", myPID, true);
            }
        }
    }

    /// <summary>
    /// Adds the device model (dn) when the last upload is older than a random threshold of 20 to 40
    /// days, or when the saved version string differs from the one hard-coded here. With no saved
    /// date, a fixed early date is used, so the first run always uploads. A date that fails to
    /// parse leaves DateTime.MinValue, which also exceeds the threshold.
    /// </summary>
    void CheckToUpdateMyDeviceInfoToServer(ISFSObject loginParams, string deviceType) {
        bool toUpdate = false;
        string lastDeviceUpdatedTimeStr = PrefsUtil.GetString ("ldt");
        if (lastDeviceUpdatedTimeStr == string.Empty) {
            lastDeviceUpdatedTimeStr = "01/01/2014";
        }
        DateTime lastDeviceUpdatedTime = DateTime.MinValue;
        DateTime.TryParseExact (lastDeviceUpdatedTimeStr, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDeviceUpdatedTime);

        // UnityEngine.Random.Range with ints excludes the upper bound, so the threshold is 20 to
        // 40 days. For example, 45 days since the last upload always triggers an upload; 25 days
        // triggers one only if the roll is below 25.
        if ((DateTime.Now - lastDeviceUpdatedTime).TotalDays > UnityEngine.Random.Range (20, 41)) {
            toUpdate = true;
        } else {
            string lastDeviceUpdatedVerion = PrefsUtil.GetString ("ldv");
            if ("2.8.5" != lastDeviceUpdatedVerion) {
                toUpdate = true;
            }
        }
        // Could have deviceId info to update to server
        if (toUpdate) {
            string myDeviceModelName = SystemInfo.deviceModel;
            // Models longer than 30 characters are cut to their first 30 before being sent.
            if (myDeviceModelName.Length > 30) {
                myDeviceModelName = myDeviceModelName.Substring (0, 30);
            }
            loginParams.PutUtfString ("dn", myDeviceModelName);

            // The date is saved in the same MM/dd/yyyy invariant format that TryParseExact
            // expects, so the next run can read it back.
            PrefsUtil.SaveValue ("ldt", DateTime.Now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            PrefsUtil.SaveValue ("ldv", "2.8.5");
        }
    }

    /// <summary>
    /// Receives the OnLogin event from the server
    /// </summary>
    public void OnLogin(BaseEvent evt)
    {
        smartFox.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);

        dialogLoading.HideDialog(true);

        if (evt.Params != null)
        {
            User user = (User)evt.Params["user"];

            string lastMyId = PrefsUtil.GetString ("id");

            if (lastMyId != user.Name) {
                PrefsUtil.SaveValue ("id", user.Name, false);
                PrefsUtil.SaveValue ("ivo", user.Name, true);
            }
			
            gameUtil.myId = user.Name;

            // Login data only arrives through GetMyInfoAfterLoggedIn, and that is where isLoggedIn
            // becomes true. A login event without data leaves isLoggedIn unchanged.
            if (evt.Params["data"] != null)
            {
                GetMyInfoAfterLoggedIn((SFSObject)evt.Params["data"]);
            }
        }
    }

    /// <summary>
    /// Error codes 7, 8, 6 and 4 show the localized max_conn, server_mainten, already_logged_in and
    /// user_banned messages. Any other code goes to LoginError, which only shows its message when
    /// showErrorDialog is set.
    /// </summary>
    public void OnLoginError(BaseEvent evt)
    {
        smartFox.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);

        dialogLoading.HideDialog(true);

        string errorCode = evt.Params["errorCode"].ToString();
        if (errorCode == "7")
        {
            ShowLoginErrorMessage(Localization.Get("max_conn"));
        }
        else if (errorCode == "8")
        {
            ShowLoginErrorMessage(Localization.Get("server_mainten"));
        }
        else if (errorCode == "6")
        {
            ShowLoginErrorMessage(Localization.Get("already_logged_in"));
        }
        else if (errorCode == "4")
        {
            ShowLoginErrorMessage(Localization.Get("user_banned"));
        }
        else{
            LoginError();
        }
    }

    /// <summary>
    /// Pressing OK backs out of the flow that needed the server: it leaves the lobby for the main
    /// menu and hides the gate.
    /// </summary>
    void ShowLoginErrorMessage(string message) {
        if (dialogMessage != null)
        {
            string[] buttonsNames = { Localization.Get("ok") };
            dialogMessage.ShowDialog(Localization.Get("alert_title"), message, buttonsNames, (string button) =>
                {
                    CancelConnection();
                    dialogMessage.HideDialog();
                });
        }
    }

    void CancelConnection() {
        if (gameUtil.CurrentGamePage == GamePage.Lobby)
        {
            gameUtil.GoToPage(guiLobby.gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
        }
        if (guiGate.gameObject.activeInHierarchy) {
            guiGate.HideGate (true);
        }
    }

    /// <summary>
    /// Records what to do after the next login, then does the least work needed. A forced reconnect
    /// or a missing or disconnected client closes everything and reconnects after 0.3 seconds. A
    /// connected client that is not logged in just logs in again. A connected, logged-in client
    /// gets no action here beyond updating the flags.
    /// </summary>
    public void RetryConnection(bool forceReconnect, bool _startGameAfterConnection, bool _gotoRoomPageAfterLoggedIn)
    {
        showErrorDialog = true;
        startGameAfterConnection = _startGameAfterConnection;
        gotoRoomPageAfterLoggedIn = _gotoRoomPageAfterLoggedIn;
        if (gameUtil.HasInternetConnection())
        {
            // if need to reconnect first
            if (forceReconnect || gameUtil.smartFox == null || smartFox == null || !smartFox.IsConnected)
            {
                CloseServerConnection();
                ShowDialogLoading();
                StartCoroutine(ConnectToServer(0.3f));
            }
            else if (!gameUtil.isLoggedIn) // if has not logged in yet, try log in again
            {
                ShowDialogLoading();
                LoginToServer(false);
            }
        }
        else
        {
            ShowNoInternetConnectionMessage();
        }
    }

    /// <summary>
    /// With showErrorDialog false, the failure is silent: only the loading dialog is closed.
    /// </summary>
    void ShowConnectionFailedDialog()
    {
        if (showErrorDialog)
        {
            string message = Localization.Get("fail_to_connect");
            ShowServerErrorMessage(message);
        }
        else
        {
            dialogLoading.HideDialog(false);
        }
    }
    #endregion

    #region Respond to Server
    //----------------------------------------------
    //  Respond to Server
    //----------------------------------------------
    void GetMyInfoAfterLoggedIn(SFSObject loginOutData)
    {
        // These defaults are used when the payload has no avatar or gender key, or when no payload
        // is present.
        string avatarPhotoId = "avatar_red";
        string gender = "N";
        bool hiddenPromotionFromPlayer = false;
        int signInCardCount = 0;

        ShopUtil shopUtil = ShopUtil.GetInstance ();

        if (loginOutData != null)
        {
            gameUtil.myNickName = loginOutData.GetUtfString("pnn");

            if (loginOutData.ContainsKey("ps")) {
                gender = loginOutData.GetUtfString ("ps");
            }
            gameUtil.SaveGender (gender);

            if (loginOutData.ContainsKey("ppi")) {
                avatarPhotoId = loginOutData.GetUtfString ("ppi");
            }

            if (loginOutData.ContainsKey ("sv")) {
                gameUtil.serverVersion = loginOutData.GetUtfString ("sv");
            }

            if (loginOutData.ContainsKey ("ct") && guiRoomController != null && guiRoomController.gameObject != null) {
                guiRoomController.RefreshPlayerCount (loginOutData.GetInt ("ct"));
            }

            // When fb, fp, bd or bt is absent, a fixed false, zero or fallback date is saved
            // instead. This keeps an earlier account's values from carrying over on this device.
            if (loginOutData.ContainsKey ("fb")) {
                bool hasFeedback = loginOutData.GetBool ("fb");
                PrefsUtil.SaveValue ("fbl", hasFeedback); // fbl: feedback login
            } else {
                PrefsUtil.SaveValue ("fbl", false); // fbl: feedback login
            }

            if (loginOutData.ContainsKey ("fp")) {
                bool hasAddedPoints = loginOutData.GetBool ("fp");
                PrefsUtil.SaveValue ("fbd", hasAddedPoints); // fbd: feedback done
            } else {
                PrefsUtil.SaveValue ("fbd", false); // fbd: feedback done
            }

            if (loginOutData.ContainsKey ("bd")) {
                string lastGotRollDate = loginOutData.GetUtfString ("bd"); // bd: bonus date
                PrefsUtil.SaveValue ("bkd", lastGotRollDate); // bkd: bonus date
            } else {
                PrefsUtil.SaveValue ("bkd", "2014-01-01"); // bkd: bonus date
            }

            if (loginOutData.ContainsKey ("bt")) {
                int lastGotRollIndex = loginOutData.GetInt ("bt"); // bt: bonus type (index)
                PrefsUtil.SaveValue ("bkt", lastGotRollIndex); // bkt: bonus type (index)
            } else {
                PrefsUtil.SaveValue ("bkt", 0); // bkt: bonus type (index)
            }

            if (loginOutData.ContainsKey ("hps")) {
                hiddenPromotionFromPlayer = loginOutData.GetBool ("hps");
                // The ads flag is the inverse of hps.
                AdsUtil.GetInstance ().displayAds = !hiddenPromotionFromPlayer;
            }

            // Requires both ptd and prt. pbr and pos are then read without a presence check.
            if (loginOutData.ContainsKey ("ptd") && loginOutData.ContainsKey ("prt")) {
                shopUtil.InitPromotion (loginOutData.GetInt ("ptd"), loginOutData.GetInt ("prt"), loginOutData.GetUtfString ("pbr"), loginOutData.GetUtfString ("pos"));
            }

            ReferralData referralData = gameUtil.referralData;
            // The saved count is only lowered to match the server, never raised here. For example,
            // saved 5 and server 3 saves 3; saved 2 and server 3 leaves 2.
            if (loginOutData.ContainsKey ("rc")) {
                referralData.ReferralCount = loginOutData.GetShort ("rc");
                if (referralData.ReferralCount < PrefsUtil.GetInt ("rc", 0)) {
                    PrefsUtil.SaveValue ("rc", referralData.ReferralCount);
                }
            } else {
                referralData.ReferralCount = 0;
            }
            referralData.RefreshLastGetReferralCountTime ();

            if (loginOutData.ContainsKey ("re")) {
                referralData.HasEnteredReferralCode = loginOutData.GetBool ("re");
                referralData.RefreshLastGetEnteredReferralCodeTime ();
            } else {
                // A missing re key is treated as if a code was already entered.
                referralData.HasEnteredReferralCode = true;
            }

            if (loginOutData.ContainsKey ("hs")) {
                gameUtil.hasSystemMail = loginOutData.GetBool ("hs");
            } else {
                gameUtil.hasSystemMail = false;
            }

            // Only the presence of hm matters; its value is not read.
            if (loginOutData.ContainsKey ("hm")) {
                gameUtil.hasGlobalMail = true;
            } else {
                gameUtil.hasGlobalMail = false;
            }

            // The presence of egg alone gates reading all four counts, so the payload must carry
            // bom, shi and tom with it. throwItemsCountList needs at least four slots.
            if (loginOutData.ContainsKey ("egg")) {
                gameUtil.throwItemsCountList[0] = loginOutData.GetInt ("egg");
                gameUtil.throwItemsCountList [1] = loginOutData.GetInt ("bom");
                gameUtil.throwItemsCountList [2] = loginOutData.GetInt ("shi");
                gameUtil.throwItemsCountList [3] = loginOutData.GetInt ("tom");
            }

            if (loginOutData.ContainsKey ("pmt")) {
                ParsePunishments (loginOutData.GetUtfString ("pmt"));
            } else {
                gameUtil.punishements = null;
            }

            if (loginOutData.ContainsKey ("dm") && loginOutData.ContainsKey ("dmd")) {
                string myDailyMissionData = loginOutData.GetUtfString ("dmd");
                ParseDailyMissions (loginOutData.GetUtfString ("dm"), myDailyMissionData);
            }

            // VIP status is reset on every login and set again only when sc is present and greater
            // than zero.
            gameUtil.isVIP = false;
            if (loginOutData.ContainsKey ("sc")) {
                int subsStatus = loginOutData.GetByte ("sc");
                if (subsStatus > 0) {
                    gameUtil.isVIP = true;
                }
            }

            if (loginOutData.ContainsKey ("sic")) {
                signInCardCount = loginOutData.GetInt ("sic");
            }

            if (loginOutData.ContainsKey ("gop")) { // giveMeOriginalPID
                string orgPID = loginOutData.GetUtfString ("gop");
                // An empty id returned by the server is ignored, so any saved opd is kept.
                if (!string.IsNullOrEmpty (orgPID)) {
                    PrefsUtil.SaveValue ("opd", orgPID, true);
                }
            }
        }

        // Request methods check isLoggedIn, so from here on they send directly instead of
        // reconnecting.
        gameUtil.isLoggedIn = true;
        FriendUtil.GetInstance().needInitBuddyList = true;

        Player me = new Player(0, gameUtil.myId, gameUtil.myNickName, avatarPhotoId, 0, gender);
        gameUtil.me = me;
		
        PrefsUtil.SaveValue("nn", me.NickName, false);

        if (loginOutData != null)
        {
            // Records, coins and rank points come from the same payload object that was parsed
            // above.
            me.SetGameRecords(loginOutData, false);
            me.SetMyCoin(loginOutData);
            me.SetMyRankPoint(loginOutData);

            if (loginOutData.ContainsKey ("br")) {
                gameUtil.SetChessTypeRatios (loginOutData.GetUtfString ("br"));
            }

            if (loginOutData.ContainsKey ("zl")) { // zoneList
                string[] zonePlayerCountList = loginOutData.GetUtfStringArray ("zl");
                gameUtil.UpdateAvailableZones (zonePlayerCountList);
                // The room list is rebuilt only when the payload includes a zone list.
                guiRoomController.InitRoomList ();
            }

            me.SignInCardCount = signInCardCount;
            if (gameUtil.CurrentGamePage == GamePage.MainMenu) {
                guiMainMenu.AfterLoggedIn (me);
            }
        }
        else{
            // Without a payload, the coin count falls back to the locally saved value.
            me.coins = gameUtil.GetCoinsFromSave();
        }

        // Only the first matching branch runs for each login. Replayed requests pass false for
        // their reconnect argument, so a replay that finds the client offline again does not start
        // another reconnect.
        if (startGameAfterConnection)
        {
            PlayOnline(gameUtil.gameType);
        }
        else if (gotoRoomPageAfterLoggedIn) {
            gotoRoomPageAfterLoggedIn = false;
            gameUtil.GoToPage (guiMainMenu.gameObject, guiRooms.gameObject, GamePage.Rooms);
        }
        else if (reconnectType != ReconnectionType.None)
        {
            switch (reconnectType)
            {
                case ReconnectionType.GetDailyRewardData:
                    GetDailyRewardData(false);
                    break;
                case ReconnectionType.SignDailyReward:
                    SignDailyReward(false, false);
                    break;
                case ReconnectionType.ReSignInDailyReward:
                    SignDailyReward(true, false);
                    break;
                case ReconnectionType.GetReferralData:
                    // Whether the referral count is due is evaluated again now, not taken from the
                    // original call.
                    GetReferralData(gameUtil.referralData.IsTimeToGetReferralCount(), false);
                    break;
                case ReconnectionType.EnterReferralCode:
                    EnterReferralCode(false);
                    break;
                case ReconnectionType.MailReferralClicked:
                    MailReferralClicked(false);
                    break;
                case ReconnectionType.MailCoinsRewardClicked:
                    MailCoinsRewardClicked(false);
                    break;
                case ReconnectionType.MailReadClicked:
                    MailReadClicked(false, isGlobalMail);
                    break;
                case ReconnectionType.InitBuddyList:
                    InitBuddyList(false);
                    break;
                case ReconnectionType.SearchFriend:
                    SearchFriend(false, friendID);
                    break;
                case ReconnectionType.SendAddFriendRequest:
                    SendAddFriendRequest(false, friendID);
                    break;
                case ReconnectionType.GetFriendMessageCount:
                    GetFriendMessageCount(false);
                    break;
                case ReconnectionType.GetFriendMessages:
                    GetFriendMessages(false);
                    break;
                case ReconnectionType.AcceptFriendInvitation:
                    AcceptFriendInvitation(false, friendID);
                    break;
                case ReconnectionType.RejectFriendInvitation:
                    RejectFriendInvitation(false, friendID);
                    break;
                case ReconnectionType.RemoveFriendRequestMessage:
                    RemoveFriendRequestMessage(false, friendID);
                    break;
                case ReconnectionType.DeleteFriend:
                    DeleteFriend(false, friendID);
                    break;
                case ReconnectionType.ChallengeFriend:
                    ChallengeFriend(false, friendID);
                    break;
            }
        }
        else if (addFreeCoinsCount > 0)
        {
            AddFreeCoins(false, addFreeCoinsType, addFreeCoinsCount);
        }
        else{
            // The np flag marks a purchase whose reward was never confirmed. It is only checked
            // when no other post-login action ran.
            bool hasNotYetFinishedPurchase = PrefsUtil.GetBool ("np");
            if (hasNotYetFinishedPurchase) {
                SubmitNotYetFinishedPurchase ();
            }
        }

        string userIPAdress = string.Empty;
        if (loginOutData.ContainsKey ("ia")) { // ia: ipadress
            userIPAdress = loginOutData.GetUtfString ("ia");
        }
        StartCoroutine (StartTracking (hiddenPromotionFromPlayer, userIPAdress));
            
        // Seeds opd with the current id the first time, so later logins have an id to compare
        // against.
        if (gameUtil.myId != string.Empty && gameUtil.GetOriginalPID () == string.Empty) {
            PrefsUtil.SaveValue ("opd", gameUtil.myId, true);
        }

        // The buddy list starts a second after login, unless it is already initialised by then.
        StartCoroutine (InitBuddyListWithDelay());
    }

    /// <summary>
    /// Entries are separated by '#'. String.Split returns at least one element, so an empty string
    /// produces a single Punishment built from an empty entry.
    /// </summary>
    void ParsePunishments(string punishmentStr) {
        string[] punishStrs = punishmentStr.Split(new char[]{'#'});
        if (punishStrs != null && punishStrs.Length > 0) {
            gameUtil.punishements = new List<Punishment>();
            foreach (string punishStr in punishStrs) {
                Punishment punishment = new Punishment (punishStr);
                gameUtil.punishements.Add (punishment);
            }
        } else {
            gameUtil.punishements = null;
        }
    }

    void ParseDailyMissions(string dailyMissionStr, string myDailyMissionData) {
        MissionUtil missionUtil = MissionUtil.GetInstance ();
        missionUtil.InitMissions (dailyMissionStr, myDailyMissionData);
    }

    /// <summary>
    /// Waits half a second, then sets the Firebase analytics user id and logs a login event with
    /// the IP address and a hard-coded version string. It skips this when the object is inactive or
    /// no id is known.
    /// </summary>
    IEnumerator StartTracking(bool hasPurchased, string userIPAdress) {

        yield return new WaitForSeconds (0.5f);

        if (gameObject != null && gameObject.activeInHierarchy && gameUtil != null && !string.IsNullOrEmpty (gameUtil.myId)) {
            FirebaseAnalytics.SetUserId (gameUtil.myId);
            FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventLogin, new Parameter ("user_id", gameUtil.myId), new Parameter ("ip", userIPAdress), new Parameter ("version", "2.8.5"));
        }

        yield return null;
    }
    #endregion


    //----------------------------------------------
    //  Respond to Client
    //----------------------------------------------
    /// <summary>
    /// Play online
    /// </summary>
    public void PlayOnline(GameType gameType)
    {
        this.showErrorDialog = true;
        guiGate.ShowGate(true);

        if (gameUtil.HasInternetConnection())
        {
            gameUtil.isOnline = true;

            if (IsConnectedToServer())
            {
                if (gameUtil.isLoggedIn)
                {
                    gameUtil.gameType = gameType;

                    if (gameUtil.CurrentGamePage == GamePage.Lobby) {
                        guiLobby.PrepareToJoinRoom ();
                    }
                    else
                    {
                        // If neither the main menu nor the rooms page is active, currentPage stays
                        // null when passed to GoToPage.
                        GameObject currentPage = null;
                        if (this.guiMainMenu.gameObject.activeInHierarchy) {
                            currentPage = this.guiMainMenu.gameObject;
                        } else if (this.guiRooms.gameObject.activeInHierarchy) {
                            currentPage = this.guiRooms.gameObject;
                        }

                        if (this.guiLobby != null) {
                            gameUtil.GoToPage(currentPage, this.guiLobby.gameObject, GamePage.Lobby);
                        }
                    }
                }
                else
                {
                    startGameAfterConnection = true;
                    LoginError();
                }
            }
            else {
                // The arguments mean: force a reconnect, start the game after login, and do not go
                // to the rooms page. This sets startGameAfterConnection again.
                RetryConnection (true, true, false);
            }
        }
        else
        {
            ReportUtil.GetInstance().AddAction("?No Internet Connection");
            ShowNoInternetConnectionMessage();
        }
    }

    /// <summary>
    /// Login error
    /// </summary>
    public void LoginError()
    {
        if (showErrorDialog)
        {
            string message = Localization.Get("login_fail");
            ShowServerErrorMessage(message, false);
        }
    }

    /// <summary>
    /// Listeners are removed before Disconnect, so the CONNECTION_LOST event raised by
    /// disconnecting is not handled by OnConnectionLost. Both references are then cleared, which
    /// makes IsConnectedToServer report false.
    /// </summary>
    void CloseServerConnection()
    {
        if (gameUtil.smartFox != null)
        {
            RemoveServerListeners();

            if (gameUtil.smartFox.IsConnected)
            {
                gameUtil.smartFox.Disconnect();
            }
        }

        smartFox = null;
        gameUtil.smartFox = null;
    }

    /// <summary>
    /// Adopts the shared client and attaches the long-lived handlers. The LOGIN and LOGIN_ERROR
    /// handlers are not attached here; LoginToServer attaches them for each attempt. Calling this
    /// twice on the same client without RemoveServerListeners in between attaches the handlers
    /// again.
    /// </summary>
    void AddListeners()
    {
        if (gameUtil.smartFox != null)
        {
            smartFox = gameUtil.smartFox;
            smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            smartFox.AddEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
            smartFox.AddEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);

            smartFox.AddEventListener(SFSEvent.USER_FIND_RESULT, OnUserFindResult);

            smartFox.AddEventListener(SFSEvent.INVITATION, OnInvitation);
            smartFox.AddEventListener(SFSEvent.INVITATION_REPLY, OnInvitationReply);
            smartFox.AddEventListener(SFSEvent.INVITATION_REPLY_ERROR, OnInvitationReplyError);

            smartFox.AddEventListener(SFSBuddyEvent.BUDDY_LIST_INIT, OnBuddyListInit);
            smartFox.AddEventListener(SFSBuddyEvent.BUDDY_ERROR, OnBuddyError);
            smartFox.AddEventListener(SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, OnBuddyOnlineStateUpdate);
            smartFox.AddEventListener(SFSBuddyEvent.BUDDY_VARIABLES_UPDATE, OnBuddyVarsUpdate);
            smartFox.AddEventListener(SFSBuddyEvent.BUDDY_ADD, OnBuddyAdded);
            smartFox.AddEventListener(SFSBuddyEvent.BUDDY_REMOVE, OnBuddyRemoved);
        }
    }

    void RemoveServerListeners()
    {
        // Also removes the per-attempt login handlers, in case a login is still pending when the
        // connection closes.
        if (smartFox != null)
        {
            smartFox.RemoveEventListener(SFSEvent.CONNECTION, OnConnection);
            smartFox.RemoveEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            smartFox.RemoveEventListener(SFSEvent.LOGIN, OnLogin);
            smartFox.RemoveEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
            smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
            smartFox.RemoveEventListener(SFSEvent.PRIVATE_MESSAGE, OnPrivateMessage);
            smartFox.RemoveEventListener(SFSEvent.MODERATOR_MESSAGE, OnModeratorMessage);

            smartFox.RemoveEventListener(SFSEvent.USER_FIND_RESULT, OnUserFindResult);

            smartFox.RemoveEventListener(SFSEvent.INVITATION, OnInvitation);
            smartFox.RemoveEventListener(SFSEvent.INVITATION_REPLY, OnInvitationReply);
            smartFox.RemoveEventListener(SFSEvent.INVITATION_REPLY_ERROR, OnInvitationReplyError);

            smartFox.RemoveEventListener(SFSBuddyEvent.BUDDY_LIST_INIT, OnBuddyListInit);
            smartFox.RemoveEventListener(SFSBuddyEvent.BUDDY_ERROR, OnBuddyError);
            smartFox.RemoveEventListener(SFSBuddyEvent.BUDDY_ONLINE_STATE_UPDATE, OnBuddyOnlineStateUpdate);
            smartFox.RemoveEventListener(SFSBuddyEvent.BUDDY_VARIABLES_UPDATE, OnBuddyVarsUpdate);
            smartFox.RemoveEventListener(SFSBuddyEvent.BUDDY_ADD, OnBuddyAdded);
            smartFox.RemoveEventListener(SFSBuddyEvent.BUDDY_REMOVE, OnBuddyRemoved);
        }
    }

    /// <summary>
    /// Replies carry the command name without the prefix used on the request. For example, a
    /// request sent as ar.ra comes back as ra and goes to OnGetReferralDataResponse. Commands not
    /// listed here are forwarded to the lobby, but only while the lobby page is open; otherwise
    /// they are dropped.
    /// </summary>
    void OnExtensionResponse(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        if (cmd.Equals("ctz"))
        {
            OnGetUserCountResponse(evt);
        }
        else if (cmd.Equals("rd"))
        {
            OnGetDailyRewardDataResponse(evt);
        }
        else if (cmd.Equals("ds"))
        {
            OnGetDailyAwardRewardResponse(evt);
        }
        else if (cmd.Equals("rr"))
        {
            OnGetDailyAwardRewardReSignInResponse(evt);
        }
        else if (cmd.Equals("af"))
        {
            OnAddFreeCoinsResponse(evt);
        }
        else if (cmd.Equals("ra"))
        {
            OnGetReferralDataResponse(evt);
        }
        else if (cmd.Equals("er"))
        {
            OnEnterReferralCodeResponse(evt);
        }
        else if (cmd.Equals("gs")) {
            OnGetSystemMailsResponse (evt);
        }
        else if (cmd.Equals("mr")) {
            OnMailReferralClickedResponse (evt);
        }
        else if (cmd.Equals("mi")) {
            OnMailCoinsRewardClickedResponse (evt);
        }
        else if (cmd.Equals("md")) {
            OnMailReadClickedResponse (evt);
        }
        else if (cmd.Equals("dmr")) {
            OnDailyMissionGetReward (evt);
        }
        else if (cmd.Equals("gfr")) {
            OnGetFriendRecordsResponse (evt);
        }
        else if (cmd.Equals("sf")) {
            OnSearchFriendResponse (evt);
        }
        else if (cmd.Equals("sfi")) {
            OnSendFriendInvitationResponse (evt);
        }
        else if (cmd.Equals("gmc")) {
            OnGetFriendMessageCountResponse (evt);
        }
        else if (cmd.Equals("gfm")) {
            OnGetFriendMessagesResponse (evt);
        }
        else if (cmd.Equals("afi")) {
            OnAcceptFriendInvitationResponse (evt);
        }
        else if (cmd.Equals("rfi")) {
            OnRejectFriendInvitationResponse (evt);
        }
        else if (cmd.Equals("rfr")) {
            OnRemoveFriendRequestMessageResponse (evt);
        }
        else if (cmd.Equals("dfd")) {
            OnDeleteFriendResponse (evt);
        }
        else if (gameUtil.CurrentGamePage == GamePage.Lobby)
        {
            guiLobby.OnExtensionResponse(evt);
        }
    }

    void OnPrivateMessage(BaseEvent evt)
    {
        string msg = (string)evt.Params["message"];
        ISFSObject dataObj = (SFSObject)evt.Params["data"];
        User sender = (User)evt.Params["sender"];

        // Messages that echo back from this player are ignored. Only the /pg_rm message is acted
        // on, and only while in the lobby.
        if (smartFox != null && smartFox.MySelf != null && sender.Id != smartFox.MySelf.Id)
        {
            if (msg == "/pg_rm" && gameUtil.CurrentGamePage == GamePage.Lobby) {
                guiLobby.OnPlayAgainRoomInfoReceived (dataObj);
            }
        }
    }

    void OnModeratorMessage(BaseEvent evt)
    {
        string msg = (string)evt.Params["message"];
        // Moderator messages are shown as a plain alert; empty ones are skipped.
        if (dialogMessage != null && !string.IsNullOrEmpty(msg))
        {
            string[] buttonsNames = { Localization.Get("ok") };
            dialogMessage.ShowDialog(Localization.Get("alert_title"), msg, buttonsNames, (string button) =>
                {
                    dialogMessage.HideDialog();
                });
        }
    }

    IEnumerator ShowConnectionFailedDialogLater()
    {
        yield return new WaitForSeconds(0.5f);
        ShowConnectionFailedDialog();
    }

    #region Show Messages
    //----------------------------------------------
    // Show Messages
    //----------------------------------------------
    public void ShowServerErrorMessage(string message, bool reconnect = true)
    {
        dialogServerError.ReConnect = reconnect;
        dialogServerError.SetMessage(message);
        dialogServerError.ShowDialog();
    }

    public void ShowNoInternetConnectionMessage()
    {
        // Drops the shared client reference without disconnecting it. IsConnectedToServer reloads
        // from gameUtil, so it reports false afterwards and the next attempt creates a new client.
        gameUtil.isLoggedIn = false;
        gameUtil.smartFox = null;
        dialogNoInternet.ShowDialog();
    }
    #endregion

    #region Respond to Event from GameController
    //----------------------------------------------
    // Respond to Event from GameController
    //----------------------------------------------
    /// <summary>
    /// Pauses the event.
    /// </summary>
    public void OnPausedEvent(float secondsPaused)
    {
        if (isConnecting)
        {
            if (secondsPaused > 60)
            {
                FailedToConnectToServer(false);
            }
            else
            {
                connectionTimeUsed += secondsPaused;
            }
        }
        else if (gameUtil.CurrentGamePage == GamePage.Lobby)
        {
            guiLobby.OnPausedEvent(secondsPaused);
        }
    }
    #endregion

    //----------------------------------------------
    // Server Connection Status
    //----------------------------------------------
    public bool IsConnectedToServer()
    {
        // Reloads the local field from gameUtil, so later calls in this class use whatever client
        // is current.
        smartFox = gameUtil.smartFox;
        return smartFox != null && smartFox.IsConnected;
    }


    public void RefreshPlayerCount()
    {
        // Sends ctz with an empty body. The reply comes back as ctz and goes to
        // OnGetUserCountResponse.
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            smartFox.Send(new ExtensionRequest("ctz", new SFSObject()));
        }
    }

    void OnGetUserCountResponse(BaseEvent evt)
    {
        ISFSObject dataObj = (SFSObject)evt.Params["params"];
        // The count is applied only while the main menu is the current page.
        if ((dataObj != null) && (gameUtil.CurrentGamePage == GamePage.MainMenu) && (guiMainMenu != null))
        {
            int cnt = dataObj.GetInt("ct");
            guiRoomController.RefreshPlayerCount (cnt);
        }
    }

    #region buddy & friend

    #region challenge friend
    /// <summary>
    /// Looks the friend up by user name equal to the friend id as text, limited to one result. A
    /// null room searches the whole zone. OnUserFindResult handles the result.
    /// </summary>
    public void ChallengeFriend(bool needReconnect, long _friendID) {
        this.friendID = _friendID;
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            MatchExpression expr = new MatchExpression(UserProperties.NAME, StringMatch.EQUALS, this.friendID + string.Empty);
            Room room = null;
            smartFox.Send(new FindUsersRequest(expr, room, 1));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.ChallengeFriend;
            RetryConnection (false, false, false);
        }
    }

    void OnUserFindResult(BaseEvent evt) {
        List<User> users = (List<User>)evt.Params["users"];
        // Only a FriendInvitor game type moves to the lobby with the found user. An empty result
        // shows the not-online message, with '#' replaced by the friend's name from the friends
        // panel.
        if (users != null && users.Count > 0) {
            if (gameUtil.gameType == GameType.FriendInvitor) {
                FriendUtil.GetInstance ().friend = users [0];
                guiGate.ShowGate (true);
                gameUtil.GoToPage (guiFriends.gameObject, guiLobby.gameObject, GamePage.Lobby);
            }
        } else {
            string message = Localization.Get ("fd_not_online");
            message = message.Replace ("#", guiFriends.FriendName);
            string[] buttonsNames = { Localization.Get ("ok") };
            dialogMessage.ShowDialog (Localization.Get ("fd_challenge"), message, buttonsNames, (string button) => {
                dialogMessage.HideDialog();
            });
        }
    }

    void OnInvitation(BaseEvent evt)
    {
        // Invitations are refused automatically while connecting or already in the lobby.
        // Otherwise a yes/no dialog appears, with '#' replaced by the inviter's pnn parameter.
        gameUtil.firstOnlineConnect = false;

        Invitation invitation = (Invitation)evt.Params["invitation"];

        if (invitation != null) {
            if (isConnecting || gameUtil.CurrentGamePage == GamePage.Lobby) {
                RejectInvitation(invitation);
            } else {
                string message = Localization.Get ("fd_challenge_msg");
                message = message.Replace ("#", invitation.Params.GetUtfString("pnn"));
                string[] buttonsNames = { Localization.Get ("yes"), Localization.Get ("no") };
                dialogMessage.ShowDialog (Localization.Get ("fd_challenge"), message, buttonsNames, (string button) => {
                    if (button == buttonsNames[0]) {
                        AcceptInvitation(invitation);
                        dialogMessage.HideDialog();
                    } else {
                        RejectInvitation(invitation);
                        dialogMessage.HideDialog();
                    }
                });
            }
        }
    }

    void RejectInvitation(Invitation invitation) {
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn) {
            smartFox.Send(new InvitationReplyRequest(invitation, InvitationReply.REFUSE));
        }
    }

    /// <summary>
    /// The invitation is stored on FriendUtil for the lobby, and the page switches to the lobby
    /// even if the accept reply could not be sent because the client was offline.
    /// </summary>
    void AcceptInvitation(Invitation invitation)
    {
        gameUtil.gameType = GameType.FriendInvitee;
        gameUtil.currentRoomGroup = null;

        FriendUtil.GetInstance().invitation = invitation;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            smartFox.Send(new InvitationReplyRequest(invitation, InvitationReply.ACCEPT));
        }
        guiGate.ShowGate(true);

        gameUtil.GoToPage(gameUtil.CurrentGamePageObj, guiLobby.gameObject, GamePage.Lobby);

    }

    void OnInvitationReply(BaseEvent evt)
    {
        InvitationReply reply = (InvitationReply)evt.Params["reply"];
        User invitee = (User)evt.Params["invitee"];
        // Only a refusal is forwarded, so the lobby can react to the invitee declining.
        if (reply == InvitationReply.ACCEPT) {
            // handel challenge accept action from guifriend
        } else {
            guiLobby.FriendPlayInvitationRejected (invitee);
        }
    }

    void OnInvitationReplyError(BaseEvent evt) {
        Debug.Log ("on invitation reply error");
    }
    #endregion


    #region Free Coins
    /// <summary>
    /// Clears any pending request first, so a direct send and a pending replay cannot both happen.
    /// For type ads, no dialog is opened. Type and count are kept only when a reconnect is started,
    /// for GetMyInfoAfterLoggedIn to resend.
    /// </summary>
    public void AddFreeCoins(bool reconnectIfNeeded, string type, int coins)
    {
        addFreeCoinsType = string.Empty;
        addFreeCoinsCount = 0;
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            if (type != "ads") {
                if (this.dialogFreeCoins != null && !this.dialogFreeCoins.gameObject.activeInHierarchy) {
                    this.dialogFreeCoins.ShowDialog ();
                }
            }
            ISFSObject sendObj = new SFSObject();
            sendObj.PutUtfString("gt", type);
            sendObj.PutInt("con", coins);
            smartFox.Send(new ExtensionRequest("af", sendObj));
        }
        else if (reconnectIfNeeded)
        {
            addFreeCoinsType = type;
            addFreeCoinsCount = coins;
            RetryConnection(false, false, false);
        }
    }

    void OnAddFreeCoinsResponse(BaseEvent evt)
    {
        ISFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null)
        {
            bool success = dataObj.GetBool("sc");
            int coins = dataObj.GetInt("con");
            string type = dataObj.GetUtfString("gt");
            // The result is dropped if the free-coins dialog was closed before the reply arrived.
            if (this.dialogFreeCoins != null && this.dialogFreeCoins.gameObject.activeInHierarchy) {
                this.dialogFreeCoins.AddFreeCoinsToServerResult (type, coins, success);
            }
        }
    }
    #endregion

    #region Daily Reward
    //-----------------------
    // Daily Reward
    //-----------------------
    public void GetDailyRewardData(bool needReconnect)
    {
        // Clearing reconnectType first means a call made directly, and a call replayed after
        // login, both end with no request left pending.
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            smartFox.Send(new ExtensionRequest("dr.rd", new SFSObject()));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.GetDailyRewardData;
            RetryConnection (false, false, false);
        }
    }

    void OnGetDailyRewardDataResponse(BaseEvent evt)
    {
        if (this.dialogDailyReward != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            this.dialogDailyReward.OnGetDailyAwardDataResponse(dataObj);
        }
    }

    /// <summary>
    /// Sends the day's award data. cd is added only for indices 0 to 3. On a normal sign-in, the
    /// index is today's consecutive day; for example, -1 omits cd and 2 sends cd=2. On a
    /// re-sign-in, ir is set and the index is the gift chosen for re-sign-in. The two cases come
    /// back as ds and rr and are handled separately below.
    /// </summary>
    public void SignDailyReward(bool isReSignIn, bool needReconnect)
    {
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            if (this.dialogDailyReward != null && !this.dialogDailyReward.gameObject.activeInHierarchy) {
                this.dialogDailyReward.ShowDialog ();
            }
			
            string targetAwardDataStr = dialogDailyReward.TargetAwardDataStr;
            short todayConsecutiveSignDayID = dialogDailyReward.TodayConsecutiveSignDayID;
            ISFSObject alterObj = new SFSObject ();
            alterObj.PutUtfString ("ds", targetAwardDataStr);
            if (isReSignIn) {
                alterObj.PutBool ("ir", true);

                short consecutiveSignGiftToTakeForReSignIn = this.dialogDailyReward.ConsecutiveSignGiftToTakeForReSignIn;
                if (consecutiveSignGiftToTakeForReSignIn > -1 && consecutiveSignGiftToTakeForReSignIn < 4) {
                    alterObj.PutShort ("cd", consecutiveSignGiftToTakeForReSignIn);
                }

            } else if (todayConsecutiveSignDayID > -1 && todayConsecutiveSignDayID < 4) {
                alterObj.PutShort ("cd", todayConsecutiveSignDayID);
            }
            smartFox.Send(new ExtensionRequest("dr.ds", alterObj));
        }
        else if (needReconnect) {
            if (isReSignIn) {
                reconnectType = ReconnectionType.ReSignInDailyReward;
            } else {
                reconnectType = ReconnectionType.SignDailyReward;
            }
            RetryConnection (false, false, false);
        }
    }

    /// <summary>
    /// Both sign-in replies use the same dialog handler; the flag tells it whether this was a
    /// re-sign-in.
    /// </summary>
    void OnGetDailyAwardRewardResponse(BaseEvent evt)
    {
        if (this.dialogDailyReward != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            this.dialogDailyReward.OnGetDailyAwardRewardResponse(dataObj, false);
        }
    }

    void OnGetDailyAwardRewardReSignInResponse(BaseEvent evt)
    {
        if (this.dialogDailyReward != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            this.dialogDailyReward.OnGetDailyAwardRewardResponse(dataObj, true);
        }
    }
    #endregion reward

    #region Code sharing, get chess coins
    //-----------------------
    // Get Referral Data
    //-----------------------
    public void GetReferralData(bool isTimeToLoadCount, bool needReconnect)
    {
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject ();
            if (isTimeToLoadCount) {
                sendObj.PutBool("gt", true);
            }
            if (!gameUtil.referralData.LoadedConfig) {
                sendObj.PutBool("gc", true);
            }
            if (sendObj.Size () > 0) {
                smartFox.Send (new ExtensionRequest ("ar.ra", sendObj));
            }
            else if (guiReferral != null) {
                guiReferral.OnGetReferralDataResponse (null);
            }
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.GetReferralData;
            RetryConnection (false, false, false);
        }
    }

    void OnGetReferralDataResponse(BaseEvent evt)
    {
        if (this.guiReferral != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            guiReferral.OnGetReferralDataResponse(dataObj);
        }
    }

    //-----------------------
    // Enter Referral Code
    //-----------------------
    public void EnterReferralCode(bool needReconnect)
    {
        reconnectType = ReconnectionType.None;

        // The referee id is read from the referral panel, so without that panel nothing is sent,
        // even when connected.
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            if (this.guiReferral != null)
            {
                SFSObject sendObj = new SFSObject();
                sendObj.PutUtfString("ri", this.guiReferral.RefereeID);
                smartFox.Send(new ExtensionRequest("ar.er", sendObj));
            }
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.EnterReferralCode;
            RetryConnection (false, false, false);
        }
    }

    void OnEnterReferralCodeResponse(BaseEvent evt)
    {
        if (this.guiReferral != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            guiReferral.OnEnterReferralCodeResponse(dataObj);
        }
    }
    #endregion reward, code

    #region System Mail
    //-----------------------
    // Get System Mails
    //-----------------------
    public void GetSystemMails(bool needReconnect)
    {
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject ();
            smartFox.Send (new ExtensionRequest ("as.gs", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.GetSystemMailData;
            RetryConnection (false, false, false);
        }
    }

    void OnGetSystemMailsResponse(BaseEvent evt)
    {
        if (this.guiSystemMail != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            guiSystemMail.OnGetSystemMailsResponse(dataObj);
        }
    }
    //-----------------------
    // Mail referral clicked
    //-----------------------
    public void MailReferralClicked(bool needReconnect)
    {
        // Returns before touching the pending-request state when no mail is selected. A replay
        // after login therefore also depends on the mail panel still having a current mail.
        SystemMail mail = this.guiSystemMail.CurrentMail;
        if (mail == null) {
            return;
        }

        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject();
            // long.Parse throws on a friend id that is not numeric, before anything is sent.
            sendObj.PutLong("fi", long.Parse(mail.ReferralFriendID));
            sendObj.PutShort ("rr", mail.ReferralReward);
            if (mail.ReferralBonus > 0) {
                sendObj.PutShort ("rb", mail.ReferralBonus);
            }
            sendObj.PutUtfString ("mc", mail.CreatedTimeStr);
            // total count of mail before client claimed this mail, if count is 1 means it will be 0 after mail is claimed
            if (this.guiSystemMail != null && this.guiSystemMail.GetMailCount () == 1) {
                sendObj.PutBool ("im", true);
            }
            smartFox.Send(new ExtensionRequest("as.mr", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.MailReferralClicked;
            RetryConnection (false, false, false);
        }
    }

    void OnMailReferralClickedResponse(BaseEvent evt)
    {
        if (this.guiSystemMail != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            guiSystemMail.OnMailReferralClickedResponse(dataObj);
        }
    }

    //-----------------------
    // Mail coins reward claimed
    //-----------------------
    public void MailCoinsRewardClicked(bool needReconnect)
    {
        SystemMail mail = this.guiSystemMail.CurrentMail;
        if (mail == null) {
            return;
        }

        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject();
            sendObj.PutInt("ci", mail.CoinsReward);
            sendObj.PutUtfString ("mc", mail.CreatedTimeStr);
            // Same last-mail rule as the referral mail: im is sent when GetMailCount is 1.
            if (this.guiSystemMail != null  && this.guiSystemMail.GetMailCount () == 1) {
                sendObj.PutBool ("im", true);
            }
            smartFox.Send(new ExtensionRequest("as.mi", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.MailCoinsRewardClicked;
            RetryConnection (false, false, false);
        }
    }

    void OnMailCoinsRewardClickedResponse(BaseEvent evt)
    {
        if (this.guiSystemMail != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            guiSystemMail.OnMailCoinsRewardClickedResponse(dataObj);
        }
    }

    //-----------------------
    // Mail read clicked
    //-----------------------
    public void MailReadClicked(bool needReconnect, bool _isGlobalMail)
    {
        SystemMail mail = this.guiSystemMail.CurrentMail;
        if (mail == null) {
            return;
        }

        reconnectType = ReconnectionType.None;
        // Stored in a field so a replay after reconnect keeps the global-mail flag. It is cleared
        // once the request is actually sent.
        isGlobalMail = _isGlobalMail;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject();
            sendObj.PutUtfString ("mc", mail.CreatedTimeStr);
            if (this.guiSystemMail != null  && this.guiSystemMail.GetMailCount () == 1) {
                sendObj.PutBool ("im", true);
            }
            if (isGlobalMail) {
                sendObj.PutBool ("ig", true);
            }
            smartFox.Send(new ExtensionRequest("as.md", sendObj));
            isGlobalMail = false;
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.MailReadClicked;
            RetryConnection (false, false, false);
        }
    }

    void OnMailReadClickedResponse(BaseEvent evt)
    {
        if (this.guiSystemMail != null)
        {
            SFSObject dataObj = (SFSObject)evt.Params["params"];
            guiSystemMail.OnMailReaddClickedResponse(dataObj);
        }
    }
    #endregion mail

    #region "Friend Information"
    /// <summary>
    /// Runs one second after login and skips the request if the buddy manager is already
    /// initialised, for example by a panel that asked first.
    /// </summary>
    IEnumerator InitBuddyListWithDelay() {
        yield return new WaitForSeconds (1f);
        if (this.gameObject != null && this.gameObject.activeInHierarchy) {
            if (smartFox != null && smartFox.BuddyManager.Inited) {
                yield break;
            } else {
                InitBuddyList (false);
            }
        }
    }

    /// <summary>
    /// reconnectType is reset only when needReconnect is true. AcceptFriendInvitation and
    /// DeleteFriend call with false after setting it, so their pending action survives until
    /// OnBuddyListInit consumes it.
    /// </summary>
    public void InitBuddyList(bool needReconnect) {
        if (needReconnect) {
            reconnectType = ReconnectionType.None;
        }

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            smartFox.Send(new InitBuddyListRequest());
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.InitBuddyList;
            RetryConnection (false, false, false);
        }
    }

    /// <summary>
    /// With nothing pending, it syncs this player's buddy variables. Only the nickname, photo id
    /// and coin values that differ from the server are collected, and they are sent in a single
    /// request. It then refreshes friend messages if the friends panel is open, or otherwise stores
    /// the friend count. With a pending accept or delete, it replays that action instead and clears
    /// the pending state.
    /// </summary>
    void OnBuddyListInit(BaseEvent evt) {
        if (reconnectType == ReconnectionType.None) {
            Player me = gameUtil.me;
            if (me != null && smartFox != null) {
                List<BuddyVariable> buddyVars = new List<BuddyVariable>();

                BuddyVariable buddyVar = smartFox.BuddyManager.GetMyVariable(ReservedBuddyVariables.BV_NICKNAME);
                if (buddyVar != null && !buddyVar.IsNull()) {
                    if (buddyVar.GetStringValue() != me.NickName) {
                        buddyVars.Add(new SFSBuddyVariable(ReservedBuddyVariables.BV_NICKNAME, me.NickName));
                    }
                } else {
                    buddyVars.Add(new SFSBuddyVariable(ReservedBuddyVariables.BV_NICKNAME, me.NickName));
                }

                // The photo id is sent when it changed, or when the server has none and the local
                // id is above zero.
                int myPhotoID = gameUtil.GetPhotoIDInt(me.PhotoId);
                BuddyVariable myPhotoIdVar = smartFox.BuddyManager.GetMyVariable(ServerConstants.BUDDYVAR_PHOTO_ID);
                if (myPhotoIdVar != null && !myPhotoIdVar.IsNull()) {
                    if (myPhotoIdVar.GetIntValue() != myPhotoID) {
                        buddyVars.Add(new SFSBuddyVariable(ServerConstants.BUDDYVAR_PHOTO_ID, myPhotoID));
                    }
                } else if (myPhotoID > 0) {
                    buddyVars.Add (new SFSBuddyVariable (ServerConstants.BUDDYVAR_PHOTO_ID, myPhotoID));
                }

                // Coins are kept as a string variable. For example, 1500 is compared and sent as
                // "1500".
                long myCoin = gameUtil.GetCoinsFromSave ();
                BuddyVariable myCoinsVar = smartFox.BuddyManager.GetMyVariable(ServerConstants.BUDDYVAR_COINS);
                if (myCoinsVar != null && !myCoinsVar.IsNull()) {
                    if (myCoinsVar.GetStringValue() != myCoin + string.Empty) {
                        buddyVars.Add(new SFSBuddyVariable(ServerConstants.BUDDYVAR_COINS, myCoin + string.Empty));
                    }
                } else {
                    buddyVars.Add(new SFSBuddyVariable(ServerConstants.BUDDYVAR_COINS, myCoin + string.Empty));
                }

                if (buddyVars != null && buddyVars.Count > 0) {
                    smartFox.Send(new SetBuddyVariablesRequest(buddyVars));
                }
            }

            if (this.guiFriends.gameObject.activeInHierarchy) {
                this.guiFriends.GetFriendMessageCount();
            } else {
                List<Buddy> buddies = smartFox.BuddyManager.BuddyList;
                if (buddies != null) {
                    // The buddy count is cast to short for FriendUtil.
                    FriendUtil.GetInstance().friendCount = (short)buddies.Count;
                }
            }
        } else {
            if (reconnectType == ReconnectionType.AcceptFriendInvitation) {
                AcceptFriendInvitation (false, friendID);
            } else if (reconnectType == ReconnectionType.DeleteFriend) {
                DeleteFriend (false, friendID);
            }
            reconnectType = ReconnectionType.None;
        }
    }

    void OnBuddyError(BaseEvent evt) {
        Debug.Log("The following error occurred in the buddy list system: " +(string) evt.Params["errorMessage"]);
    }

    void OnBuddyOnlineStateUpdate(BaseEvent evt) {
        if (this.guiFriends.gameObject.activeInHierarchy) {
            this.guiFriends.OnBuddyListUpdate (evt);
        }
    }

    void OnBuddyMessage(BaseEvent evt) {
        Debug.Log ("OnBuddyMessage");
    }

    void OnBuddyVarsUpdate(BaseEvent evt) {
        if (this.guiFriends.gameObject.activeInHierarchy) {
            this.guiFriends.OnBuddyListUpdate (evt);
        }
    }

    void OnBuddyAdded(BaseEvent evt) {
    }

    void OnBuddyRemoved(BaseEvent evt) {
        if (this.guiFriends != null && this.guiFriends.gameObject.activeInHierarchy) {
            this.guiFriends.OnBuddyListUpdate (evt);
        }
    }

    void OnBuddyBlocked(BaseEvent evt) {
        Debug.Log ("OnBuddyBlocked");
    }


    /// <summary>
    /// Ids of 10000 or less are ignored without a request, but friendID is still overwritten. The
    /// response handler checks the same bound against the stored id. For example, 9999 sends
    /// nothing.
    /// </summary>
    public void SearchFriend(bool needReconnect, long _friendIDToSearch) {

        reconnectType = ReconnectionType.None;
        friendID = _friendIDToSearch;
        if (friendID > 10000) {
            if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
            {
                SFSObject sendObj = new SFSObject();
                sendObj.PutLong("si", friendID);
                smartFox.Send(new ExtensionRequest("fd.sf", sendObj));
            }
            else if (needReconnect) {
                reconnectType = ReconnectionType.SearchFriend;
                RetryConnection (false, false, false);
            }
        }
    }

    void OnSearchFriendResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null && friendID > 10000) {
            this.guiFriends.OnSearchFriendResponse(dataObj, friendID);
        }
    }

    #region "Send Initial Chat Message"
    public void SendAddFriendRequest(bool needReconnect, long _friendIDToAdd) {
        reconnectType = ReconnectionType.None;

        friendID = _friendIDToAdd;
        // Needs a valid id above 10000 and a built Player. The friend's name, photo and the
        // current friend count are read from the friends panel.
        if (friendID > 10000 && gameUtil.me != null) {
            if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
            {
                FriendUtil fUtil = FriendUtil.GetInstance ();
                fUtil.SendAddFriendRequest (smartFox, gameUtil, friendID, guiFriends.FriendName, guiFriends.FriendPhotoID, (short)guiFriends.GetFriendsCount());
            }
            else if (needReconnect) {
                reconnectType = ReconnectionType.SendAddFriendRequest;
                RetryConnection (false, false, false);
            }
        }
    }

    void OnSendFriendInvitationResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnSendFriendInvitationResponse (dataObj);
        }
    }

    #endregion

    #region "Messages"

    /// <summary>
    /// Both message requests send an empty body; the replies come back as gmc and gfm.
    /// </summary>
    public void GetFriendMessageCount(bool needReconnect) {
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject ();
            smartFox.Send (new ExtensionRequest ("fd.gmc", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.GetFriendMessageCount;
            RetryConnection (false, false, false);
        }
    }

    public void GetFriendMessages(bool needReconnect) {
        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject ();
            smartFox.Send (new ExtensionRequest ("fd.gfm", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.GetFriendMessages;
            RetryConnection (false, false, false);
        }
    }

    void OnGetFriendMessageCountResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnGetFriendMessageCountResponse(dataObj);
        }
    }

    void OnGetFriendMessagesResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnGetFriendMessagesResponse(dataObj);
        }
    }
    #endregion

    #region "Response messages"

    /// <summary>
    /// Accepting needs an initialised buddy manager. If it is not ready, the buddy list is
    /// initialised first, and OnBuddyListInit replays the accept with the stored friendID.
    /// </summary>
    public void AcceptFriendInvitation(bool needReconnect, long _friendID) {
        this.friendID = _friendID;

        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            if (smartFox.BuddyManager.Inited) {
                SFSObject sendObj = new SFSObject ();
                sendObj.PutLong("fi", this.friendID);
                smartFox.Send (new ExtensionRequest ("fd.afi", sendObj));
            } else {
                reconnectType = ReconnectionType.AcceptFriendInvitation;
                InitBuddyList (false);
            }
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.AcceptFriendInvitation;
            RetryConnection (false, false, false);
        }
    }

    void OnAcceptFriendInvitationResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            // The reply is matched to the friend through the stored friendID. A newer friend call
            // made before the reply arrives changes which id is passed on.
            this.guiFriends.OnAcceptFriendInvitationResponse(dataObj, this.friendID);
        }
    }

    public void RejectFriendInvitation(bool needReconnect, long _friendID) {
        this.friendID = _friendID;

        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject ();
            sendObj.PutLong("fi", this.friendID);
            smartFox.Send (new ExtensionRequest ("fd.rfi", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.RejectFriendInvitation;
            RetryConnection (false, false, false);
        }
    }

    void OnRejectFriendInvitationResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnRejectFriendInvitationResponse(dataObj, this.friendID);
        }
    }

    public void RemoveFriendRequestMessage(bool needReconnect, long _friendID) {
        this.friendID = _friendID;

        reconnectType = ReconnectionType.None;

        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject ();
            sendObj.PutLong("fi", this.friendID);
            smartFox.Send (new ExtensionRequest ("fd.rfr", sendObj));
        }
        else if (needReconnect) {
            reconnectType = ReconnectionType.RemoveFriendRequestMessage;
            RetryConnection (false, false, false);
        }
    }

    void OnRemoveFriendRequestMessageResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnRemoveFriendRequestMessageResponse(dataObj, this.friendID);
        }
    }
    #endregion

    #region "Manage friend"

    /// <summary>
    /// Follows the same pattern as AcceptFriendInvitation: the delete is deferred until the buddy
    /// list is initialised, then replayed from OnBuddyListInit.
    /// </summary>
    public void DeleteFriend(bool needReconnect, long _friendID) {
        this.friendID = _friendID;
        reconnectType = ReconnectionType.None;
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            if (smartFox.BuddyManager.Inited) {
                SFSObject sendObj = new SFSObject ();
                sendObj.PutLong("fi", this.friendID);
                smartFox.Send (new ExtensionRequest ("fd.dfd", sendObj));
            } else {
                reconnectType = ReconnectionType.DeleteFriend;
                InitBuddyList (false);
            }
        } 
        else if (needReconnect) {
            reconnectType = ReconnectionType.DeleteFriend;
            RetryConnection (false, false, false);
        }
    }

    void OnDeleteFriendResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnDeleteFriendResponse(dataObj);
        }
    }
    #endregion
    #endregion
    #endregion buddy

    #region "Load friend game records from server"
    /// <summary>
    /// Has no reconnect path; nothing is sent while offline. The parameter hides the friendID
    /// field, which is left unchanged.
    /// </summary>
    public void LoadFriendRecordsFromServer(long friendID) {
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject();
            sendObj.PutLong("fi", friendID);
            smartFox.Send(new ExtensionRequest("fd.gfr", sendObj));
        }
    }

    void OnGetFriendRecordsResponse(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiFriends.OnGetFriendRecordsResponse(dataObj);
        }
    }
    #endregion game records

    #region "Refresh coverphoto when loggedin successfully or after edit photo"
    //-----------------------------
    // Photo: cover photo (refresh cover photo when loggedin successfully or after edit photo)
    //-----------------------------
    public void RefreshCoverPhoto(UITexture imgPhoto, Texture2D defaultPhoto)
    {
        //switch player's cover photo, use the default image for the default avatar
        if (gameUtil.me != null) {
            string coverPhoto = gameUtil.me.PhotoId;

            // Nothing is loaded when no photo id is set, or when the texture already carries that
            // name. The default avatar key uses the supplied texture. Other ids load from a local
            // file when one exists, otherwise from the internet. Those loads run as coroutines, so
            // this object must be active.
            if (!string.IsNullOrEmpty(coverPhoto) && imgPhoto.mainTexture.name != coverPhoto)
            {
                if (coverPhoto == "avatar_red") {
                    imgPhoto.mainTexture = defaultPhoto;
                } else {
                    APIUtil api = APIUtil.GetInstance ();
                    if (this.gameObject.activeInHierarchy) {
                        if (api.IsPhotoExist (coverPhoto)) {
                            StartCoroutine (api.LoadPhotoFromFile (imgPhoto, coverPhoto));
                        } else {
                            StartCoroutine (api.LoadPhotoFromInternet (imgPhoto, coverPhoto));
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region For the user who purchased but didn't receive any reward due to not-yet-finished verification in server
    /// <summary>
    /// Resubmits the first shop item whose type matches the saved purchase. Nothing happens if the
    /// shop items or the purchase data are not available.
    /// </summary>
    void SubmitNotYetFinishedPurchase() {
        Debug.Log ("SubmitNotYetFinishedPurchase");
        ShopUtil util = ShopUtil.GetInstance ();
        MyPurchaseData myPurchaseData = util.GetPurchaseDataFromSave ();
        if (myPurchaseData != null) {
            ShopItem targetItem = null;

            if (util.shopItems != null && util.shopItems.Count > 0) {
                foreach (ShopItem item in util.shopItems) {
                    if (item.type == myPurchaseData.ShopItemType) {
                        targetItem = item;
                        break;
                    }
                }
            }

            if (targetItem != null) {
                MainController mainController = gameUtil.GetMainController ();
                if (mainController != null) {
                    mainController.TellServerBoughtCoin (targetItem, myPurchaseData, null, true);
                }
            }
        }
    }

    #endregion

    #region daily mission
    public void TellServerToObtainDailyMissionReward(int missionID, int targetRewardID) {
        // Sends mi.dmr only while logged in. The reply comes back as dmr and is passed to the
        // mission panel.
        if (smartFox != null && smartFox.IsConnected && gameUtil.isLoggedIn)
        {
            SFSObject sendObj = new SFSObject();
            sendObj.PutInt("mi", missionID);
            sendObj.PutInt("tr", targetRewardID);
            smartFox.Send(new ExtensionRequest("mi.dmr", sendObj));
        }
    }
    void OnDailyMissionGetReward(BaseEvent evt) {
        SFSObject dataObj = (SFSObject)evt.Params["params"];
        if (dataObj != null) {
            this.guiMission.OnDailyMissionGetReward(dataObj);
        }
    }
    #endregion

    #region Use Firebase Service: Analytics and Remote Config
    void InitFirebase() {
        // Runs once per process. The flag is only set after remote config is initialised, so if
        // the dependencies are unavailable it stays false and the next Start tries again. The
        // continuation runs when the dependency check finishes.
        if (!gameUtil.hasInitedFirebase) {
            FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
                dependencyStatus = task.Result;
                if (dependencyStatus == DependencyStatus.Available) {
                    InitializeFirebaseRemoteConfig();
                } else {
                    Debug.Log("Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
            });

        }
    }

    /// <summary>
    /// These defaults apply until a fetch succeeds and is activated. GetRemoteConfigValue relies on
    /// them, for example the reward video limit of 20.
    /// </summary>
    void InitializeFirebaseRemoteConfig() {
        // These are the values that are used if we haven't been able to fetch data from the
        // service yet, typically because the device doesn't have an internet connection.
        System.Collections.Generic.Dictionary<string, object> defaults =
        new System.Collections.Generic.Dictionary<string, object>();

        defaults.Add("exit_ads_pos", 0);
        defaults.Add("end_int_freq", 1);
        defaults.Add ("reward_video_limit", 20);
        defaults.Add ("bankrupt_packs_nr1", "12");
        defaults.Add ("bankrupt_packs_er1", "23");
        defaults.Add ("bankrupt_packs_sr1", "12");
        defaults.Add ("bankrupt_packs_sr2", "23");
        defaults.Add ("bankrupt_packs_sr3", "23");
        defaults.Add ("bankrupt_packs_sr4", "24");

        FirebaseRemoteConfig.SetDefaults(defaults);

        // It is recommended to fetch Firebase Remote Config when the game loads.
        FetchRemoteConfig();
        gameUtil.hasInitedFirebase = true;
    }

    // Start a fetch request
    private void FetchRemoteConfig() {
        // FetchComplete runs when the fetch task finishes, whether it succeeded or failed.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync();
        fetchTask.ContinueWith(FetchComplete);
    }

    /// <summary>
    /// Fetched values are activated only on success. The reward video limit is read in every case,
    /// so it picks up either the newly activated value, the value from an earlier activation, or
    /// the default of 20.
    /// </summary>
    private void FetchComplete(Task fetchTask) {
        // fetched data will NOT be active until ActivateFetched() is called
        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                FirebaseRemoteConfig.ActivateFetched();
                Debug.Log(String.Format("Remote data loaded and ready (last fetch time {0}).",
                    info.FetchTime));
                break;
            case LastFetchStatus.Failure:
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }

        AdsUtil adsUtil = AdsUtil.GetInstance();
        adsUtil.maxRewardVideoViewCount = gameUtil.GetRemoteConfigValue("reward_video_limit", 20);
    }
    #endregion
}
