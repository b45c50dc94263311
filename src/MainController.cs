/*
 * Drives app-wide startup and lifecycle work from one scene object. Start launches InitThings, a
 * staged timeline that initializes analytics, tweening, update checks, shop products, remote bonus
 * configs, local notifications, ads and purchase-log checks. Pausing stores the current time under
 * the lvt key, and resuming while logged in reads it back to tell the active game or connection
 * controller how long the app was away. Quitting disconnects SmartFox, ends the Android Flurry
 * session, unbinds the Google billing service and restores the screen sleep setting.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class MainController : MonoBehaviour 
{
    public DialogNewVersionFound dialogNewVersionFound;

    /// <summary>
    /// Only set by InitFlurry on Android, so it stays null elsewhere and the quit handler checks
    /// for that.
    /// </summary>
    FlurryAgent flurryAgent;
    GameUtil gameUtil;
    
    private void Awake() 
    {
        // Runs in Awake so the frame rate cap and the no-sleep setting apply before this object's
        // Start.
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    
    // Use this for initialization
    private void Start () 
    {
        gameUtil = GameUtil.GetInstance();
        StartCoroutine(InitThings());
    }

    private void OnApplicationPause(bool isPaused) 
    {
        if(isPaused) 
        {
            // Stored in an invariant fixed format so CheckTimePaused can parse it back regardless
            // of the device culture.
            PrefsUtil.SaveValue("lvt", System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), false);

            ReportUtil reportUtil = ReportUtil.GetInstance();
            
            reportUtil.AddAction("?App Paused");
            gameUtil.TrackEvent("app_paused");

            reportUtil.UpdateFirstGoBackgroundTime();
        }
        else
        {
            //Means App resumed
            if(gameUtil != null && gameUtil.isLoggedIn == true)
            {
                CheckTimePaused();
            }
            
            ReportUtil.GetInstance().AddAction("?App Resumed");
            GameUtil.GetInstance().TrackEvent("app_resumed");
        }
    }

    void OnApplicationQuit()
    {
        // Each shutdown step is guarded on its own, so a missing connection or analytics object
        // does not stop the later steps.
        if(gameUtil != null && gameUtil.smartFox != null && gameUtil.smartFox.IsConnected)
        {
            gameUtil.smartFox.Disconnect();
        }
        
        if(flurryAgent != null && Application.platform == RuntimePlatform.Android)
        {
            flurryAgent.onEndSession();
        }

        Prime31.GoogleIAB.unbindService();

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
    
    private IEnumerator InitThings() 
    {
        // Timeline from Start: Flurry and DOTween at once, tracking and update check at 0.5 s,
        // products at 1.5 s, configs at 5.5 s, notifications at 10.5 s, ads at 15.5 s and the
        // purchase log at 35.5 s.
        StartCoroutine(InitFlurry());
        
        DOTween.Init();

        yield return new WaitForSeconds(0.5f);
        
        ReportUtil.GetInstance().AddAction("?App started after quit");
        GameUtil.GetInstance().TrackEvent("app_start_after_quit");

        StartCoroutine(APIUtil.GetInstance().CheckUpdate(dialogNewVersionFound));

        yield return new WaitForSeconds(1.0f);
        
        InitInAppProducts();
        
        yield return new WaitForSeconds(4.0f);
        
        InitGameConfigsFromPHP();
        
        yield return new WaitForSeconds(5.0f);
        
        StartCoroutine(InitNotifications());
        
        yield return new WaitForSeconds(5.0f);
        
        // Ads start only if, 15.5 seconds in, this object is still active, ads are enabled and the
        // player has logged in.
        if(this.gameObject != null && this.gameObject.activeInHierarchy && AdsUtil.GetInstance().displayAds && gameUtil.isLoggedIn)
        {
            AdsExitUtil.GetInstance().InitAds();
        }
        
        yield return new WaitForSeconds(20.0f);

        StartCoroutine(ShopUtil.GetInstance().CheckPurchaseLog());
    }
    
    private IEnumerator InitFlurry() 
    {
        if(Application.platform == RuntimePlatform.Android)
        {
            if(flurryAgent == null)
            {
                flurryAgent = FlurryAgent.Instance;
            }
            
            // The Flurry session is started one second after Init, and only on Android.
            flurryAgent.Init("YOUR_FLURRY_API_KEY");            
            
            yield return new WaitForSeconds(1.0f);
            
            flurryAgent.onStartSession();
        }
    }
    
    private void InitInAppProducts()
    {
        // Products are not initialized when the localization language is SimplifiedChinese.
        if(Localization.language != "SimplifiedChinese")
        {
            ShopUtil.GetInstance().InitProducts(false);
        }
    }
    
    private void CheckTimePaused() 
    {
        // An empty value means no pause time has been saved yet, so nothing is reported.
        string lastTimeVisit = PrefsUtil.GetString("lvt", string.Empty, false);

        if(!lastTimeVisit.Equals(string.Empty)) 
        {
            System.DateTime lastTimeVisitDateTime = System.DateTime.Parse(lastTimeVisit, System.Globalization.CultureInfo.InvariantCulture);
            System.TimeSpan currentTimeSpan = System.DateTime.Now - lastTimeVisitDateTime;
            
            // For example, a time saved 150 seconds before resuming yields 150.0, sent to the game
            // controller while in a game and otherwise to the connection controller; a null
            // controller is skipped.
            float totalSecondsPaused = (float)currentTimeSpan.TotalSeconds;
            
            if(gameUtil.CurrentGamePage == GamePage.InGame)
            {
                GameController gameController = gameUtil.GetGameController();
                if(gameController != null)
                {
                    gameController.OnPausedEvent(totalSecondsPaused);
                }
            }
            else
            {
                ConnectionController connectionController = gameUtil.GetConnectionController();
                if(connectionController != null)
                {
                    connectionController.OnPausedEvent(totalSecondsPaused);
                }
            }
        }
    }
    
    private IEnumerator InitNotifications() 
    {
        //Once 5 local notifications have been received, don't schedule more
        int recievedCount = PrefsUtil.GetInt("rnc", 0, false);
        
        // The saved count is checked first; the live count from AndroidGCM then replaces it and is
        // saved back.
        if(recievedCount < 5)
        {
            AndroidGCM androidGCM = AndroidGCM.GetInstance();
            if(androidGCM != null)
            {
                recievedCount = androidGCM.GetLocalNotificationReceviedCount();
                PrefsUtil.SaveValue("rnc", recievedCount, false);
                
                // Notifications already received are not scheduled again: ids 1 to 5 use 1, 3, 7,
                // 14 and 21 times 1440, so a count of 2 schedules only ids 3, 4 and 5, each one
                // second after the last.
                int time = 1440;               //24 * 60
                if(recievedCount < 5)
                {
                    if(recievedCount < 1)
                    {
                        // Random.Range with integers excludes the upper bound, so the key ends in
                        // 1 to 4.
                        string message = "notifi_msg" + Random.Range(1, 5);
                        message = Localization.Get(message);
                        androidGCM.AddLocalNotification(message, time * 1, 1);
                    }

                    if(recievedCount < 2)
                    {
                        yield return new WaitForSeconds(1.0f);
                        string message = "notifi_msg" + Random.Range(1, 5);
                        message = Localization.Get(message);
                        androidGCM.AddLocalNotification(message, time * 3, 2);
                    }

                    if(recievedCount < 3)
                    {
                        yield return new WaitForSeconds(1.0f);
                        string message = "notifi_msg" + Random.Range(1, 5);
                        message = Localization.Get(message);
                        androidGCM.AddLocalNotification(message, time * 7, 3);
                    }

                    if(recievedCount < 4)
                    {
                        yield return new WaitForSeconds(1.0f);
                        string message = "notifi_msg" + Random.Range(1, 5);
                        message = Localization.Get(message);
                        androidGCM.AddLocalNotification(message, time * 14, 4);
                    }
                    
                    if(recievedCount < 5)
                    {
                        yield return new WaitForSeconds(1.0f);
                        string message = "notifi_msg" + Random.Range(1, 5);
                        message = Localization.Get(message);
                        androidGCM.AddLocalNotification(message, time * 21, 5);
                    }
                }
            }
        }
        
        yield return null;
    }
    
    /// <summary>
    /// The purchasing dialog is handed to ShopUtil before its coroutine starts, and the coroutine
    /// runs on this object.
    /// </summary>
    public void TellServerBoughtCoin(ShopItem itemBought, MyPurchaseData purchaseData, DialogPurchasing dialogPurchasing, bool isResend)
    {
        ShopUtil shopUtil = ShopUtil.GetInstance();
        
        shopUtil.dialogPurchasing = dialogPurchasing;
        StartCoroutine(shopUtil.TellServerBoughtCoin(itemBought, purchaseData, isResend));
    }

    private void InitGameConfigsFromPHP()
    {
        //For purchase first bonus and bankrupt bonus packs
        string lastTimeCheckConfig = PrefsUtil.GetString("luc", string.Empty, false);

        // Configs are fetched when none was ever recorded or the last recorded fetch is over 24
        // hours old; otherwise ShopUtil initializes both bonuses with empty strings.
        if(lastTimeCheckConfig.Equals(string.Empty) == false)
        {
            System.DateTime lastTimeVisitDateTime = System.DateTime.Parse(lastTimeCheckConfig, System.Globalization.CultureInfo.InvariantCulture);
            System.TimeSpan currentTimeSpan = System.DateTime.Now - lastTimeVisitDateTime;
            
            float totalHoursPaused = (float)currentTimeSpan.TotalHours;
            
            //if more than 1 day from last config check, then get new configs
            if(totalHoursPaused > 24.0f)    //24 hours
            {
                StartCoroutine(RealodConfigsFromPHP());
            }
            else
            {
                ShopUtil shopUtil = ShopUtil.GetInstance();
                
                shopUtil.InitFirstPurchaseBonus(string.Empty);
                shopUtil.InitBankruptBonusPacks(string.Empty);
            }
        }
        else
        {
            StartCoroutine(RealodConfigsFromPHP());
        }
        
        // Set as soon as the request or local init is issued; a started reload finishes later.
        gameUtil.hasInitedGameCongfigsFromPHP = true;
    }
    
    private IEnumerator RealodConfigsFromPHP()
    {
        ShopUtil shopUtil = ShopUtil.GetInstance();
        
        // Current ShopUtil values are the fallback if the request or parsing fails.
        string firstPurchaseBonsStr   = shopUtil.GetFirstPurchaseBonusStr();
        string bankruptPackBonusStr   = shopUtil.GetBankruptPackBonusStr();
        
        string url = APIUtil.APIServerUrl + "get_config.php";
        WWW www = new WWW(url);
        
        yield return www;
        
        if(www.error == null)
        {
            string text = www.text;
            if(text != null && !text.Equals(string.Empty))
            {
                var rootNode = SimpleJSON.JSON.Parse(text);
                
                if(rootNode != null)
                {
                    firstPurchaseBonsStr   = (string)rootNode["fp_bonus"];
                    PrefsUtil.SaveValue("fpb", firstPurchaseBonsStr, false);
                    
                    bankruptPackBonusStr   = (string)rootNode["bk_bonus"];
                    PrefsUtil.SaveValue("bpb", bankruptPackBonusStr, false);
                }
            }
            
            // The check time is saved on any error-free response, even with an empty body, so a
            // failed request is retried on the next start.
            PrefsUtil.SaveValue("luc", System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), false);
        }
        
        // Both bonuses are initialized on every path, with server values or the fallbacks.
        shopUtil.InitFirstPurchaseBonus(firstPurchaseBonsStr);
        shopUtil.InitBankruptBonusPacks(bankruptPackBonusStr);
    }
}
