/*
 * Drives the main menu screen. Start caches the singletons, refreshes the menu's state, plays
 * music and then may redirect straight to a rejoin, the lobby or the shop. Later enables replay
 * the same refresh through SetThingsOnEnable. Most buttons play a click sound, wait 0.1 s in a
 * coroutine, switch pages through both GoToPage calls and record a tracking event. AfterLoggedIn
 * runs once a player is known: it refreshes the display and then either redirects or prompts for a
 * name or a dialog. Two self-restarting coroutines, one for the title animation and one for the
 * server info, stop once the object becomes inactive.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class GUIMainMenu : MonoBehaviour {

    public DialogExit dialogExit;
    public PanNews panNews;
    public DialogLoading dialogLoading;
    public DialogNewVersionFound dialogNewVersionFound;
    public DialogName dialogName;
    public DialogDailyReward dialogDailyReward;
    public DialogFirstPurchase dialogFirstPurchase;
    public DialogSinglePlayer dialogSinglePlayer;
    public DialogLevelRule dialogLevelRule;
    public DialogFreeCoins dialogFreeCoins;

    public ConnectionController connectionController;

    public GUIRoomController guiRoomController;
    public GUIGeneralPanelTop guiGeneralPanelTop;
    public GUILobby guiLobby;
    public GUISettings guiSettings;
    public GUIRanking guiRanking;
    public GUIShop guiShop;
    public GUIGate guiGate;
    public GUIReferral guiReferral;
    public GUISystemMail guiSystemMail;
    public GUIFriends guiFriends;
    public GUIProfile guiProfile;
    public GUIMission guiMission;
    public DialogMessage2 dialogMessage;

    public UITexture imgBackground;
    public GameObject btnFirstCharge;
    public UISprite ImgFirstChargeGlow;
    public UISprite imgInPromotion;
    public GameObject imgNewMail;
    public GameObject imgMissionHasReward;
    
    public UILabel lblPlayerName;
    public UILabel lblCoins;
    public GameObject[] imgTitles;
    public UITexture imgPhoto;
    public Texture2D defaultPhoto;

    public AudioSource bgAudio;

    public GameObject btnReferral;
    public GameObject btnSubmitAdvise;
    public GameObject btnFriends;
    public GameObject btnShop;
    public GameObject btnFreeCoins;
    public GameObject btnNews;

    public UISprite imgRank;
    public GameObject imgVIP;

    /// <summary>
    /// Keeps Escape from reopening the exit dialog while it is already up. CancelExitDialog clears
    /// it.
    /// </summary>
    bool isDisplayingExitDialog = false;
    /// <summary>
    /// Unity runs OnEnable before Start, so this stays false on the first enable and
    /// SetThingsOnEnable runs only once, from Start.
    /// </summary>
    bool hasStarted = false;
    bool isToRedirect = false;
    GameUtil gameUtil;
    AudioUtil audioUtil;
    AdsUtil adsUtil;

    void OnEnable()
    {
        if (hasStarted)
        {
            this.SetThingsOnEnable();
        }

        // This is reset on every enable. Start runs after OnEnable, so a rejoin in RedirectPage
        // can still set it back to true.
        this.guiLobby.IsAutoClickPlay = false;
    }

    void Awake()
    {
        this.gameUtil = GameUtil.GetInstance();
        // Takes the flag and clears it, so the gate is shown once per request.
        if (this.gameUtil.showGate)
        {
            this.gameUtil.showGate = false;
            this.guiGate.ShowGate(true);
        }
    }

    // Use this for initialization
    void Start () {

        this.gameUtil = GameUtil.GetInstance();
        this.audioUtil = AudioUtil.GetInstance();
        this.adsUtil = AdsUtil.GetInstance();

        // This runs before hasStarted is set, which is why the first OnEnable skips its own call.
        this.SetThingsOnEnable();
        
        this.TuneResolution();
        this.audioUtil.PlayBGMusic(this.bgAudio);
        this.LoadMyInfoLocally();
        this.adsUtil.HideBannerAds();
        
        this.hasStarted = true;

        if (!this.gameUtil.firstOnlineConnect)
        {
            this.RefreshMyPhoto();
        }

        if (ShopUtil.GetInstance().HasFirstPurchaseBonus())
        {
            this.RefreshFirstPurchaseItems();
        }

        this.RedirectPage();

    }

    /// <summary>
    /// Hides five buttons and moves the free-coins and news buttons to fixed x positions, keeping
    /// their y and z.
    /// </summary>
    void HideObjectsForNonAndroidIOSVersion()
    {
        this.btnFriends.SetActive(false);
        this.btnSubmitAdvise.SetActive(false);
        this.btnShop.SetActive(false);
        this.btnReferral.SetActive(false);
        this.btnFirstCharge.SetActive(false);

        Vector3 freeCoinsPosition = this.btnFreeCoins.transform.localPosition;
        this.btnFreeCoins.transform.localPosition = new Vector3(-66.35f, freeCoinsPosition.y, freeCoinsPosition.z);

        Vector3 newsPosition = this.btnNews.transform.localPosition;
        this.btnNews.transform.localPosition = new Vector3(8f, newsPosition.y, newsPosition.z);
    }

    void SetThingsOnEnable()
    {
        // This re-fetches the singleton in case the cached reference is not set.
        if (this.gameUtil == null)
        {
            this.gameUtil = GameUtil.GetInstance();
        }
        this.gameUtil.SetCurrentGamePage(GamePage.MainMenu, this.gameObject);

        // While isToRedirect is set, the title animation, news, the periodic server refresh and
        // the badge refreshes are all skipped.
        if (!this.isToRedirect)
        {
            this.AnimateTitle();

            APIUtil apiUtil = APIUtil.GetInstance();
            if (apiUtil.HasPendingNews && apiUtil.HasNews())
            {
                this.StartCoroutine(this.ShowNewsLater());
            }

            this.StartCoroutine(this.RefreshServerInfo());

            this.RefreshShopPromotion();
            this.RefreshMailButton();
            this.RefreshMissionHasRewardToTake();
            this.RefreshVIPDisplay();
        }

        if (this.gameUtil.me != null)
        {
            // The saved coin count is copied into the player before the record display reads from
            // it.
            this.LoadCoinsFromSave(this.gameUtil.me);
            this.gameUtil.me.SetGameRecordDisplay(null, null, this.lblCoins, null, null, this.imgRank, false);
        }
        else
        {
            // Without a player, the coin label shows a dash instead of a number.
            this.lblCoins.text = "-";
        }

        // The flag is consumed here, so the photo is reloaded once per change.
        if (this.guiProfile.HasChangedPhoto)
        {
            this.guiProfile.HasChangedPhoto = false;
            this.RefreshMyPhoto();
        }

        if (this.isToRedirect)
        {
            this.guiProfile.HasChangedPhoto = true;
        }

    }

    void Update()
    {
        // Escape is ignored while the exit or daily reward dialog is active. Otherwise it leaves
        // an inner room list first, and only shows the exit dialog from the top level.
        if (Input.GetKeyUp(KeyCode.Escape) && !this.dialogExit.gameObject.activeInHierarchy && !this.dialogDailyReward.gameObject.activeInHierarchy)
        {
            if (this.guiRoomController.IsInInnerRoomList())
            {
                this.guiRoomController.BtnRoomBackClicked();
            }
            else
            {
                if (!this.isDisplayingExitDialog)
                {
                    this.isDisplayingExitDialog = true;
                    this.dialogExit.ShowDialog();
                }
            }
        }
    }

    public void CancelExitDialog()
    {
        this.isDisplayingExitDialog = false;
    }

    /// <summary>
    /// Returns true when the menu hands off to another screen. AfterLoggedIn then skips the name
    /// prompt and the dialogs. Nothing happens unless the SmartFox connection is up.
    /// </summary>
    bool RedirectPage()
    {
        bool isToRedirect = false;
        // Checks run in order: a pending rejoin after a lost connection, then saved data for a
        // last room, then a requested target page.
        if (this.gameUtil.smartFox != null && this.gameUtil.smartFox.IsConnected )
        {
            if (this.gameUtil.rejoinAfterConnectionLost)
            {
                isToRedirect = true;
                ReportUtil.GetInstance().AddAction("?Start rejoin without quit game");
                this.gameUtil.TrackEvent("rejoin_start", "when", "without_quit_game");

                // The flag is cleared so the rejoin runs only once. IsAutoClickPlay tells the
                // lobby to continue the game.
                this.gameUtil.rejoinAfterConnectionLost = false;
                this.guiLobby.IsAutoClickPlay = true;
                this.guiRoomController.RejoinLastRoom();
            }
            else
            {
                int gotLastRoomDataId = this.guiRoomController.GotLastRoomData(true);
                // A value of −1 means there is no saved room. Any other value is cast to GameType
                // to pick the game to rejoin.
                if (gotLastRoomDataId > -1)
                {
                    isToRedirect = true;
                    ReportUtil.GetInstance().AddAction("?Start rejoin after quit game");
                    this.gameUtil.TrackEvent("rejoin_start", "when", "after_quit_game");
                    this.guiRoomController.AutoRejoinGame((GameType)gotLastRoomDataId);
                }
                else
                {
                    if (this.gameUtil.targetMainMenuScenePage != GamePage.MainMenu)
                    {
                        if (this.gameUtil.targetMainMenuScenePage == GamePage.Lobby)
                        {
                            isToRedirect = true;
                            this.gameUtil.GoToPage(this.gameObject, this.guiLobby.gameObject, GamePage.Lobby);
                        }
                        else if (this.gameUtil.targetMainMenuScenePage == GamePage.Shop)
                        {
                            isToRedirect = true;
                            this.gameUtil.GoToPage(this.gameObject, this.guiShop.gameObject, GamePage.Shop);
                            this.guiGeneralPanelTop.GoToPage(this.guiShop, "txt_title_shop", false, 0f);
                        }
                        // Any target other than MainMenu is reset here. A target such as Settings
                        // causes no redirect but is still cleared, and the method then returns
                        // false.
                        this.gameUtil.targetMainMenuScenePage = GamePage.MainMenu;
                    }
                }
            }
        }
        return isToRedirect;
    }

    void TuneResolution()
    {
        if (this.adsUtil.IsIPhoneXRatio)
        {
            // Widens the background to 1400 on screens with the IPhoneX ratio.
            this.imgBackground.width = 1400;
        }
    }

    public void LoadMyInfoLocally()
    {
        // Shows the locally stored nickname, or an empty label if none is stored.
        string nickname = PrefsUtil.GetString("nn", "", false);
        this.lblPlayerName.text = nickname;
                    
    }

    public void LoadCoinsFromSave(Player player = null)
    {
        // The saved value wins: it is shown and also overwrites the given player's coins.
        long coins = this.gameUtil.GetCoinsFromSave();
        this.lblCoins.text = this.gameUtil.GetCoinsStr(coins);

        if (player != null)
        {
            player.coins = coins;
        }
    }

    void RemindPlayerToGetDailyAward()
    {
        bool showAlert = false;
        if (this.gameUtil != null && !this.gameUtil.isRejoin)
        {
            // The reminder is skipped during a rejoin, while the new-version dialog is showing,
            // when there is no reward, or once it has already been shown.
            if (this.gameUtil != null && !this.dialogNewVersionFound.IsDisplaying && this.gameUtil.HasDailyReward() && !this.gameUtil.hasDisplayedDailyAwardReminder)
            {
                showAlert = true;
            }

            if (showAlert)
            {
                // The flag is set before the dialog opens, so the reminder appears at most once
                // while the flag stays set.
                this.gameUtil.hasDisplayedDailyAwardReminder = true;
                this.dialogDailyReward.ShowDialog(true);
            }
        }

    }

    public void AfterLoggedIn(Player player)
    {
        if (player != null)
        {
            player.SetGameRecordDisplay(null, null, this.lblCoins, null, null, this.imgRank, false);
            this.RefreshMyPhoto();

            if (ShopUtil.GetInstance().HasFirstPurchaseBonus())
            {
                this.RefreshFirstPurchaseItems();
            }

            this.RefreshShopPromotion();
            this.RefreshMailButton();
            this.RefreshMissionHasRewardToTake();
            this.RefreshVIPDisplay();
        }

        // A null player leaves the name as it is; the page redirect and the dialogs still run.
        if (!this.RedirectPage())
        {
        
            // A name prompt is wanted, but if GetHoursRemainOfPunishment returns more than zero,
            // the current nickname is kept and the prompt is skipped.
            if (player != null && this.NeedUpdateName(player.ID))
            {
                int hoursRemainOfPunishment = this.gameUtil.GetHoursRemainOfPunishment(2);
                if (hoursRemainOfPunishment > 0)
                {
                    this.lblPlayerName.text = player.NickName;
                }
                else
                {
                    // Opening the name dialog returns early, so ShowDialogAfterLogin does not run
                    // in this path.
                    this.lblPlayerName.text = "";
                    this.dialogName.gameObject.SetActive(true);
                    return;
                }
            }
            else if (player != null)
            {
                this.lblPlayerName.text = player.NickName;
            }

            // This runs only when there is no redirect and no name dialog.
            this.ShowDialogAfterLogin();

        }
        else if (player != null)
        {
            // During a redirect, only the name label is updated.
            this.lblPlayerName.text = player.NickName;
        }
        
    }

    /// <summary>
    /// Returns true only when no rename flag is stored, the stored nickname is empty or equal to
    /// playerID, and the two stored counts add up to more than 2. For example, 2 and 1 give 3,
    /// which is true; 1 and 1 give 2, which is false.
    /// </summary>
    bool NeedUpdateName(string playerID)
    {
        bool hasRenamed = PrefsUtil.GetBool("hrn", false, false);
        if (!hasRenamed)
        {
            string nickname = PrefsUtil.GetString("nn", "", false);
            if (nickname == "" || nickname == playerID)
            {
                int winCount = PrefsUtil.GetInt("wno", 0, false);
                int loseCount = PrefsUtil.GetInt("lno", 0, false);
                if ((winCount + loseCount) > 2)
                {
                    return true;
                }
            }
        }
        return false;
    }

    void RefreshFirstPurchaseItems()
    {
        // The button and its glow are shown or hidden together, following AdsUtil.displayAds.
        bool canDisplayFirstPurchase = AdsUtil.GetInstance().displayAds;
        this.RefreshFirstPurchaseButton(canDisplayFirstPurchase);
        this.ImgFirstChargeGlow.gameObject.SetActive(canDisplayFirstPurchase);
    }

    public void RefreshFirstPurchaseButton(bool shouldDisplay)
    {
        if (shouldDisplay)
        {
            this.btnFirstCharge.SetActive(true);
        }
        else
        {
            this.btnFirstCharge.SetActive(false);
        }
    }


    void RefreshMyPhoto()
    {
        if (this.connectionController != null)
        {
            // Without a connectionController, the photo is left unchanged.
            this.connectionController.RefreshCoverPhoto(this.imgPhoto, this.defaultPhoto);
        }
    }

    public void ShowDialogAfterLogin()
    {
        // The Facebook bind message takes precedence, so the daily reward reminder is not shown in
        // the same call.
        if (gameUtil.isNewFacebookAccountBinded)
        {
            gameUtil.isNewFacebookAccountBinded = false;
            string[] buttonsNames3 = { Localization.Get("ok") };
            NativeDialogs.Instance.ShowMessageBox(Localization.Get("instruction"), Localization.Get("facebook_bind_new"), buttonsNames3, false, (button) =>
            {

            });
        }
        else
        {
            this.RemindPlayerToGetDailyAward();
        }
    }

    public void BtnSettingsClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnSettingsClickedCoroutine());
    }

    IEnumerator BtnSettingsClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        this.gameUtil.TrackEvent("main_menu_btn", "button", "settings");

        this.gameUtil.GoToPage(this.gameObject, this.guiSettings.gameObject, GamePage.Settings);
        // Unlike the other pages, this passes an already localized title string.
        this.guiGeneralPanelTop.GoToPage(this.guiSettings, Localization.Get("txt_title_setting"), true);
    }

    public void BtnRankingClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnRankingClickedCoroutine());
    }

    IEnumerator BtnRankingClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.GoToRankingPage();
    }

    private void GoToRankingPage()
    {
        // Offline, a no-connection message is shown instead, but the event below is still tracked.
        if (this.gameUtil.HasInternetConnection())
        {

            this.gameUtil.GoToPage(this.gameObject, this.guiRanking.gameObject, GamePage.Ranking);
            this.guiGeneralPanelTop.GoToPage(this.guiRanking, "txt_title_rank", false);
        }
        else
        {
            this.connectionController.ShowNoInternetConnectionMessage();
        }

        this.gameUtil.TrackEvent("main_menu_btn", "button", "ranking");
    }

    public void BtnPlayerEditClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnPlayerEditClickedCoroutine());
    }

    IEnumerator BtnPlayerEditClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        // Resets the settings page to tab 0 before showing it. The top panel is not switched here.
        this.guiSettings.TabId = 0;

        this.gameUtil.GoToPage(this.gameObject, this.guiSettings.gameObject, GamePage.Settings);
    }

    public void BtnShopClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnShopClickedCoroutine());
    }

    IEnumerator BtnShopClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        this.gameUtil.TrackEvent("go_to_shop", "from", "main_menu");

        this.gameUtil.GoToPage(this.gameObject, this.guiShop.gameObject, GamePage.Shop);
        this.guiGeneralPanelTop.GoToPage(this.guiShop, "txt_title_shop", false, 0f);
    }

    public void BtnProfileClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnProfileClickedCoroutine());
    }

    IEnumerator BtnProfileClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        this.gameUtil.GoToPage(this.gameObject, this.guiProfile.gameObject, GamePage.Profile);
        this.guiGeneralPanelTop.GoToPage(this.guiProfile, "txt_title_profile", true);

        this.gameUtil.TrackEvent("main_menu_btn", "button", "profile");
    }

    public void BtnFriendsClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnFriendsClickedCoroutine());
    }

    IEnumerator BtnFriendsClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        this.gameUtil.GoToPage(this.gameObject, this.guiFriends.gameObject, GamePage.Friends);
        this.guiGeneralPanelTop.GoToPage(this.guiFriends, "txt_title_friend", true);

        this.gameUtil.TrackEvent("main_menu_btn", "button", "friends");
    }

    public void BtnNewsClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnNewsClickedCoroutine());
    }

    IEnumerator BtnNewsClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.ShowNews();
    }

    public void ShowNews()
    {
        this.panNews.ShowNews();
        this.gameUtil.TrackEvent("main_menu_btn", "button", "news");
    }

    IEnumerator ShowNewsLater()
    {
        // The 1 s delay gives the menu time to appear. The activity check drops the news if the
        // menu was left in the meantime.
        yield return new WaitForSeconds(1f);

        if (this.gameObject != null && this.gameObject.activeInHierarchy)
        {
            this.ShowNews();
        }
    }

    public void BtnFirstChargeClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.dialogFirstPurchase.ShowDialog();
        // The glow stays hidden until RefreshFirstPurchaseItems shows it again.
        this.ImgFirstChargeGlow.gameObject.SetActive(false);

        this.gameUtil.TrackEvent("main_menu_btn", "button", "first charge");
    }

    /// <summary>
    /// Needs at least four entries in imgTitles. Each title scales up to 1.2 over 1 s, and a second
    /// tween back to 1 starts 0.5 s after that. Start times are staggered 0.2 s apart, from 1.0 s
    /// to 1.6 s.
    /// </summary>
    void AnimateTitle()
    {
        this.imgTitles[0].transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 1f).SetDelay(1f);
        this.imgTitles[0].transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetDelay(1.5f);

        this.imgTitles[1].transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 1f).SetDelay(1.2f);
        this.imgTitles[1].transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetDelay(1.7f);

        this.imgTitles[2].transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 1f).SetDelay(1.4f);
        this.imgTitles[2].transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetDelay(1.9f);

        this.imgTitles[3].transform.DOScale(new Vector3(1.2f, 1.2f, 1f), 1f).SetDelay(1.6f);
        this.imgTitles[3].transform.DOScale(new Vector3(1f, 1f, 1f), 0.5f).SetDelay(2.1f);

        this.StartCoroutine(this.AnimateTitleLater());
    }

    IEnumerator AnimateTitleLater()
    {
        // Restarts the animation every 3 s. The loop ends once the menu is inactive, and the next
        // enable starts it again.
        yield return new WaitForSeconds(3f);

        if (this.gameObject != null && this.gameObject.activeInHierarchy)
        {
            this.AnimateTitle();
        }
    }

    public void BtnMissionClicked()
    {
        audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnMissionClickedCoroutine());
    }

    IEnumerator BtnMissionClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        this.gameUtil.GoToPage(this.gameObject, this.guiMission.gameObject, GamePage.Mission);
        this.guiGeneralPanelTop.GoToPage(this.guiMission, "txt_title_mission", true);

        this.gameUtil.TrackEvent("main_menu_btn", "button", "mission");
    }

    private void RefreshMissionHasRewardToTake()
    {
        MissionUtil mUtil = MissionUtil.GetInstance();
        this.imgMissionHasReward.SetActive(mUtil.hasRewardToTake);
    }

    void RefreshVIPDisplay()
    {
        // The active checks only change the VIP image when it does not already match isVIP.
        if (this.gameUtil.isVIP)
        {
            if (!this.imgVIP.activeInHierarchy)
            {
                this.imgVIP.SetActive(true);
            }
        }
        else
        {
            if (this.imgVIP.activeInHierarchy)
            {
                this.imgVIP.SetActive(false);
            }
        }
    }

    public void BtnFacebookClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnFacebookClickedCoroutine());
    }

    IEnumerator BtnFacebookClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        string[] buttonsNames = { Localization.Get("ok"), Localization.Get("cancel") };
        // The callback starts the login, and SetBtn2HideDialog makes the second button just close
        // the dialog.
        this.dialogMessage.ShowDialog(Localization.Get("facebook_login_title"), Localization.Get("facebook_login_body"), buttonsNames, (button) =>
        {
            this.FacebookLogin();
        });
        this.dialogMessage.SetBtn2HideDialog();
        this.dialogMessage.lblMessage.alignment = NGUIText.Alignment.Left;
    }

    public void FacebookLogin()
    {
        // The loading dialog stays up until FacebookLoginResult either retries the connection or
        // hides it.
        this.dialogLoading.ShowDialog();
        FacebookController fController = this.gameUtil.GetFacebookController();
        if (fController != null)
        {
            fController.Login(this);
        }

        this.gameUtil.TrackEvent("facebook_login_start");
    }

    public void FacebookLoginResult(int resultCode)
    {
        // A code of 1 reconnects. A code of 0 shows a login error, and any other code is reported
        // as a cancellation.
        if (resultCode == 1)
        {
            this.connectionController.RetryConnection(true, false, false);
        }
        else
        {
            // After a failed or cancelled login, logout is called before the message is shown.
            this.FacebookLogout();

            this.dialogLoading.HideDialog();

            string[] buttonsNames3 = { Localization.Get("ok") };
            string message = string.Empty;
            if (resultCode == 0)
            {
                message = Localization.Get("sn_login_error");
            }
            else
            {
                message = Localization.Get("sn_login_cancelled");
            }

            NativeDialogs.Instance.ShowMessageBox("Facebook", message, buttonsNames3, true, (button) =>
            {
                
            });
        }
    }

    public void BtnFacebookLogoutClicked()
    {
        this.audioUtil.PlayButtonClickSound();

        string[] buttonsNames = { Localization.Get("ok"), Localization.Get("cancel") };
        this.dialogMessage.ShowDialog(Localization.Get("facebook_logout_title"), Localization.Get("facebook_logout_body"), buttonsNames, (button) =>
        {
            this.FacebookLogout();
        });
        this.dialogMessage.SetBtn2HideDialog();
        this.dialogMessage.lblMessage.alignment = NGUIText.Alignment.Left;
    }

    public void FacebookLogout()
    {
        FacebookController fController = this.gameUtil.GetFacebookController();
        if (fController != null)
        {
            fController.Logout(this);
        }
    }

    IEnumerator RefreshServerInfo()
    {
        // Runs every 30 s. A new coroutine is started only while the menu is active, so the chain
        // ends when the menu is left.
        yield return (new WaitForSeconds(30));

        if (this.gameObject != null && this.gameObject.activeInHierarchy)
        {
            this.RefreshServerInfoNow();
            this.StartCoroutine(this.RefreshServerInfo());
        }
    }

    void RefreshServerInfoNow()
    {
        // The player count is refreshed only when logged in and a connectionController is set.
        if (this.gameUtil.isLoggedIn && this.gameObject != null && this.gameObject.activeInHierarchy
            && this.connectionController != null)
        {
            this.connectionController.RefreshPlayerCount();
        }
    }

    void RefreshShopPromotion()
    {
        ShopUtil shopUtil = ShopUtil.GetInstance();
        if (shopUtil.HasLimitedTimePromotion())
        {
            this.imgInPromotion.gameObject.SetActive(true);
        }
        else
        {
            // Hides the promotion tag only if it is currently shown.
            if (this.imgInPromotion.gameObject.activeInHierarchy)
            {
                this.imgInPromotion.gameObject.SetActive(false);
            }
        }
    }

    public void BtnFreeCoinsClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnFreeCoinsClickedCoroutine());
    }

    IEnumerator BtnFreeCoinsClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.dialogFreeCoins.ShowDialog();

        this.gameUtil.TrackEvent("main_menu_btn", "button", "free coins");
    }

    public void BtnReferralClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnReferralClickedCoroutine());
    }

    IEnumerator BtnReferralClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        int winCount = PrefsUtil.GetInt("wno", 0, false);
        // The referral page unlocks at 3 stored wins. With fewer, "%" in the message is replaced
        // by the wins still needed, so 1 win shows 2.
        if (winCount >= 3)
        {
            this.gameUtil.GoToPage(this.gameObject, this.guiReferral.gameObject, GamePage.Referral);
            this.guiGeneralPanelTop.GoToPage(this.guiReferral, "txt_title_referral", true);
        }
        else
        {
            string[] buttonsNames = { Localization.Get("ok") };
            string message = Localization.Get("refer_unlock");
            message = message.Replace("%", (3 - winCount).ToString());
            this.dialogMessage.ShowDialog(Localization.Get("alert_title"), message, buttonsNames, (button) =>
            {
                this.dialogMessage.HideDialog();
            });
        }

        // This is tracked whether or not the page opened.
        this.gameUtil.TrackEvent("main_menu_btn", "button", "referral");
    }

    void RefreshMailButton()
    {
        this.imgNewMail.SetActive(this.gameUtil.hasSystemMail);
    }

    public void BtnSystemMailClicked()
    {
        this.audioUtil.PlayButtonClickSound();
        this.StartCoroutine(this.BtnSystemMailClickedCoroutine());
    }

    IEnumerator BtnSystemMailClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.gameUtil.GoToPage(this.gameObject, this.guiSystemMail.gameObject, GamePage.SystemMail);
        // Places the board at y = 20, matching the 20 passed to the top panel on the next line.
        this.guiSystemMail.panelBoard.transform.localPosition = new Vector3(0f, 20f, 0f);
        this.guiGeneralPanelTop.GoToPage(this.guiSystemMail, Localization.Get("txt_title_mail"), true, 20f);

        this.gameUtil.TrackEvent("main_menu_btn", "button", "system mails");
    }

    public void BtnSwitchServerClicked()
    {
        // Switches between two fixed server addresses. Any other address is left as it is, and the
        // connection is restarted either way.
        if (this.connectionController.GetServerAddress() == "game-server.example")
        {
            this.connectionController.SetServerAddress("192.168.1.187");
        }
        else if (this.connectionController.GetServerAddress() == "192.168.1.187")
        {
            this.connectionController.SetServerAddress("game-server.example");
        }

        this.connectionController.StartConnection();
    }

}
