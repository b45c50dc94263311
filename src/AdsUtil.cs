/*
 * Wraps the Google Mobile Ads banner, interstitial and rewarded video behind one lazily created
 * instance, and initializes an ads plugin alongside MobileAds. GetInstance measures the screen
 * once to decide whether ads show at all and which ad sizes and units to use. Banners are built on
 * first display and rebuilt after DestroyBannerAds. One interstitialAd field is shared by the
 * end-game flow and the enter-room flow, and GameUtil's interstitialForFreeEnterRoom flag marks
 * which flow owns it. Rewarded video callbacks report back to the DialogFreeCoins set through
 * SetRefrencesForRewardVideo.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System;

public class AdsUtil
{

	/// <summary>
	/// Cleared by Init when the longer screen side is under 600 pixels. Banners, CacheInterstitial
	/// and DisplayInterstitial check it; the enter-room and rewarded flows do not.
	/// </summary>
	public bool displayAds = true;

	private bool hasAdmobInited = false;
	private bool isTablet = false;
	private bool isIPhoneXRatio = false;

	/// <summary>
	/// Screen diagonal in inches, filled by Init; the default only stands until then.
	/// </summary>
	public float inches = 5.0f;

	private	BannerView bannerView;

	private InterstitialAd interstitialAd;
		
	private RewardBasedVideoAd rewardBasedVideo;

	private bool hasBannerAdsInited = false;

	private InterstitialAd iapHouseAd;
	/// <summary>
	/// When set, the next rewarded video that finishes loading is shown at once and the flag is
	/// cleared.
	/// </summary>
	public bool autoPlayRewardBasedVideo = false;
	/// <summary>
	/// Counts every Show call on the rewarded video, whether or not the reward was earned;
	/// ExceedRewardedVideoViewCount compares it with maxRewardVideoViewCount.
	/// </summary>
	private int rewardedVideoViewedTimes = 0;
	public int maxRewardVideoViewCount = 20;
	/// <summary>
	/// Set by the rewarded callback, then read and reset when the video closes, which decides
	/// between granting coins and only resuming music.
	/// </summary>
	private bool hasViewedRewardVideo = false;

	private DialogFreeCoins dialogFreeCoins;

	private GameSFSController gameSFSController;
	public GameController gameController;

	private AndroidAdsPlugin androidAdsPlugin;

	public bool IsTablet
	{
		get {
			return isTablet;
		}
	}

	public bool IsIPhoneXRatio
	{
		get {
			return isIPhoneXRatio;
		}
	}
		
	private static AdsUtil instance;
	
	/// <summary>
	/// Creates and measures the instance on the first call and reuses it afterwards, so Init runs
	/// once.
	/// </summary>
	public static AdsUtil GetInstance()
	{
		if (instance == null) {
			instance = new AdsUtil ();
			instance.Init ();
		}
		return instance;
	}

	private void Init()
	{
		int width = Screen.width;
		int height = Screen.height;

		// Swaps so width is the longer side in either orientation; e.g. 720x1280 portrait becomes
		// 1280x720, and ads stay on.
		if (width < height) {
			width = height;
			height = Screen.width;
		}
		
		if (width < 600) {
			displayAds = false;
		}

		// Diagonal = sqrt((w/dpi)^2 + (h/dpi)^2); e.g. 1080x1920 at 440 dpi gives about 2.45 and
		// 4.36 inches, so roughly 5.0 inches, which is not a tablet.
		float Xinches = Mathf.Pow (Screen.width / Screen.dpi, 2);
		float Yinches = Mathf.Pow (Screen.height / Screen.dpi, 2);
		inches = Mathf.Sqrt (Xinches + Yinches);

		//if inches >6.5, tablet is used (iPad at least).
		if (inches > 6.5f) {
			isTablet = true;
		} else {
			isTablet = false;
		}

		// Uses the unswapped width, so the ratio can exceed 2.02 only when width is the longer
		// side; e.g. 2436x1125 gives about 2.17.
		float deviceRatio = (float)Screen.width / (float)Screen.height;
		if (deviceRatio > 2.02f) {
			isIPhoneXRatio = true;	
		} else {
			isIPhoneXRatio = false;
		}
	}
			
    public void InitAdmobAds()
    {
        // Guards so the plugin and MobileAds are initialized once per instance; banner creation,
        // CacheInterstitial and RequestRewardBasedVideo call this first.
        if (!hasAdmobInited)
        {
			androidAdsPlugin = AndroidAdsPlugin.GetInstance ();
			if (androidAdsPlugin != null) {
				androidAdsPlugin.MopubInit ("YOUR_MOPUB_AD_UNIT_ID");
			}
            MobileAds.Initialize("YOUR_ADMOB_APP_ID");

            hasAdmobInited = true;
        }
    }

	public void DisplayBannerAds(){
		if (displayAds) {
			//If bannerView has not be created, it means we need to create it.
			if (!hasBannerAdsInited) {
				CreateBannerAds ();
			}
			ShowBannerAds ();
		}
	}

	private AdRequest CreateAdRequest()
	{
		return new AdRequest.Builder()
			.Build();
	}

	/// <summary>
	/// Builds a bottom-anchored banner, picking the leaderboard unit only for tablets over 7.5
	/// inches, so a 7-inch tablet still gets the phone banner. It then starts loading and marks the
	/// banner as created, so DisplayBannerAds will not build another.
	/// </summary>
	private void CreateBannerAds(){
		InitAdmobAds();
		//append the right AD id.

		if (isTablet && inches > 7.5f) {
			//Only iPad Air/Pro 11
			bannerView = new BannerView ("YOUR_TABLET_BANNER_AD_UNIT_ID", AdSize.Leaderboard, AdPosition.Bottom);
		} else {
			//other phone
			bannerView = new BannerView ("YOUR_PHONE_BANNER_AD_UNIT_ID", AdSize.Banner, AdPosition.Bottom);
		}

		bannerView.LoadAd (CreateAdRequest ());
		if (bannerView != null) {
			bannerView.OnAdLoaded += OnBannerAdLoaded;
			bannerView.OnAdFailedToLoad += OnBannerAdFailedToLoad;
		}
		hasBannerAdsInited = true;
	}

	public void OnBannerAdLoaded(object sender, EventArgs e)
	{
	
		// Logs to ReportUtil only while a game is in progress; outside play the load result is
		// ignored.
		if (gameController != null && gameController.IsPlaying) {
			ReportUtil.GetInstance ().AddAction ("?Ads loaded");
		}
	}

	public void OnBannerAdFailedToLoad(object sender, AdFailedToLoadEventArgs e){

	
		if (gameController != null && gameController.IsPlaying) {
			ReportUtil.GetInstance ().AddAction ("?Ads failed to load");
		}
	}

	private void ShowBannerAds(){
		if (bannerView != null) {
			bannerView.Show ();
		}
	}

	public void HideBannerAds(){
		if (hasBannerAdsInited && bannerView != null) {
			bannerView.Hide();
		}
	}

	/// <summary>
	/// Unhooks handlers and destroys the banner, then clears hasBannerAdsInited so the next
	/// DisplayBannerAds builds a fresh one.
	/// </summary>
	public void DestroyBannerAds(){
		if (hasBannerAdsInited) {
			if (bannerView != null) {
				bannerView.OnAdLoaded -= OnBannerAdLoaded;
				bannerView.OnAdFailedToLoad -= OnBannerAdFailedToLoad;
			}
			if (bannerView != null) {
				bannerView.Destroy();
			}
			hasBannerAdsInited = false;
		}
	}

	public void CacheInterstitial(){
		InitAdmobAds();
		if (displayAds) {
			// Clearing the flag hands the shared interstitialAd to the end-game flow, so a pending
			// enter-room callback will neither show it nor open a room.
			GameUtil.GetInstance ().interstitialForFreeEnterRoom = false;
			// The interstitial held from before is released before it is replaced.
			if (interstitialAd != null) {
				interstitialAd.OnAdClosed -= OnEndGameInterstitialClose;
				interstitialAd.Destroy ();
			}
			if (isTablet) {
				interstitialAd = new InterstitialAd ("YOUR_TABLET_INTERSTITIAL_AD_UNIT_ID");
			} else {
				interstitialAd = new InterstitialAd ("YOUR_PHONE_INTERSTITIAL_AD_UNIT_ID");
			}

			if ( interstitialAd != null) {
				// Removing before adding keeps the close handler attached exactly once.
				interstitialAd.OnAdClosed -= OnEndGameInterstitialClose;
				interstitialAd.OnAdClosed += OnEndGameInterstitialClose;
				interstitialAd.LoadAd (new AdRequest.Builder ().Build ());
			}
		}
	}
		
	public void OnEndGameInterstitialClose(object sender, EventArgs args)
	{
		if (gameSFSController != null) {
			//After Admob interstitial ads has been closed, go back to Main Menu.
			gameSFSController.AfterViewedEndGameInterstitial ();
		}
	}

	/// <summary>
	/// Remembers the controller for the close callback. If an ad is loaded, music is muted, the ad
	/// is shown and the controller continues when it closes. Otherwise the controller continues at
	/// once, so the end-game flow proceeds either way.
	/// </summary>
	public void DisplayInterstitial(GameSFSController _gameSFSController, AudioSource bgAudio){
		gameSFSController = _gameSFSController;

		bool canShowAds = false;

		// Show Admob end-game interstitial Ads interval
		if ( displayAds && this.interstitialAd != null) {
			if(this.interstitialAd.IsLoaded()) {
				canShowAds = true;

				//Stop play menu bg music.
				AudioUtil.GetInstance ().StopGameBGMusic (bgAudio);

				this.interstitialAd.Show();
			}
		}

		if (!canShowAds) {
			gameSFSController.AfterViewedEndGameInterstitial ();
		}
	}
			
	/// <summary>
	/// Replaces the shared interstitial with an enter-room one. On load or failure, a callback
	/// hides the progress dialog, unhooks both load handlers so they fire once, and calls GoToRoom.
	/// The ad is shown only if it loaded while the flag is still set.
	/// </summary>
	public void LoadInterstitialForEnterRoom(){

		//We cache the Interstitial before free coins for enterRoom
		GameUtil.GetInstance ().interstitialForFreeEnterRoom = true;

		if (this.interstitialAd != null) {
			// Detaches from the previous ad so its late callbacks cannot run GoToRoom for this
			// request, and releases it.
			this.interstitialAd.OnAdLoaded -= this.InterstitialForEnterRoomLoaded;
			this.interstitialAd.OnAdFailedToLoad -= this.InterstitialForEnterRoomFailedToLoad;
			this.interstitialAd.OnAdClosed -= this.OnEndGameInterstitialClose;
			this.interstitialAd.Destroy();
		}

		this.interstitialAd = new InterstitialAd("YOUR_ENTER_ROOM_INTERSTITIAL_AD_UNIT_ID");

		if (this.interstitialAd != null) {
			this.interstitialAd.OnAdLoaded += this.InterstitialForEnterRoomLoaded;
			this.interstitialAd.OnAdFailedToLoad += this.InterstitialForEnterRoomFailedToLoad;
			this.interstitialAd.LoadAd (new AdRequest.Builder ().Build ());
		}
	}

	//This function will be called when the interstitial was cached for Free Coins in MainMenu.
	public void InterstitialForEnterRoomLoaded(object sender, EventArgs e)
	{
		//Hide Watting.
		NativeDialogs.Instance.HideProgressDialog();
		GameUtil gameUtil = GameUtil.GetInstance();
		//Only dislay interstitial for Free Coins(interstitialForFreeEnterRoom is true) when entering room.
		if (gameUtil.interstitialForFreeEnterRoom && this.interstitialAd != null
			&& this.interstitialAd.IsLoaded ()) {
			this.interstitialAd.Show();
		}

		if (this.interstitialAd != null) {
			this.interstitialAd.OnAdLoaded -= this.InterstitialForEnterRoomLoaded;
			this.interstitialAd.OnAdFailedToLoad -= this.InterstitialForEnterRoomFailedToLoad;
		}

		// Runs even when no ad was shown, but a room opens only if the flag is still set.
		GoToRoom ();
	}
		
	public void InterstitialForEnterRoomFailedToLoad(object sender, AdFailedToLoadEventArgs e)
	{
		//Hide Watting.
		NativeDialogs.Instance.HideProgressDialog();
		if (this.interstitialAd != null) {
			this.interstitialAd.OnAdLoaded -= this.InterstitialForEnterRoomLoaded;
			this.interstitialAd.OnAdFailedToLoad -= this.InterstitialForEnterRoomFailedToLoad;
		}

		GoToRoom ();
	}

	private void GoToRoom(){
		//Only go to rooms when the interstitial of going to rooms was loaded.
		GameUtil gameUtil = GameUtil.GetInstance ();
		// Clears the flag before opening the room so a second callback cannot open it twice. Does
		// nothing if CacheInterstitial cleared the flag meanwhile.
		if (gameUtil.interstitialForFreeEnterRoom) {
			gameUtil.interstitialForFreeEnterRoom = false;
			GameObject guiMainMenu = GameObject.Find ("GUIMainMenu");
			if (guiMainMenu != null) {
				GUIRoomController guiRoomController = guiMainMenu.GetComponent<GUIRoomController> ();
				if (guiRoomController != null) {
					guiRoomController.PlayOnline ();
				}
			}
		}
	}
		
	public void SetRefrencesForRewardVideo(DialogFreeCoins _dialogFreeCoins)
	{
		this.dialogFreeCoins = _dialogFreeCoins;
	}

	public void RequestRewardBasedVideo() {
		this.InitAdmobAds ();
		if (this.rewardBasedVideo == null) {
			this.rewardBasedVideo = RewardBasedVideoAd.Instance;
		}

		if (this.rewardBasedVideo != null) {
			// RewardBasedVideoAd.Instance is shared, so the handler is removed and re-added to
			// keep a single subscription across repeated requests.
			this.rewardBasedVideo.OnAdLoaded -= HandleRewardBasedVideoLoaded;
			this.rewardBasedVideo.OnAdLoaded += HandleRewardBasedVideoLoaded;
		}

		string rewardedVideoId = String.Empty;
		if (isTablet) {
			//iPad
			rewardedVideoId = "YOUR_TABLET_REWARDED_AD_UNIT_ID";
		} else {
			//phone
			rewardedVideoId = "YOUR_PHONE_REWARDED_AD_UNIT_ID";
		}
		// Loading completes through HandleRewardBasedVideoLoaded, which shows the video only if
		// autoPlayRewardBasedVideo was set.
		this.rewardBasedVideo.LoadAd(this.CreateAdRequest(), rewardedVideoId);
	}

	public void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
	{
		if (this.autoPlayRewardBasedVideo) {
			// Cleared before showing so one load triggers at most one automatic show.
			this.autoPlayRewardBasedVideo = false;

			this.ShowRewardBasedVideo ();
		}
	}

	public void HandleRewardBasedVideoRewarded(object sender, Reward args)
	{
		this.hasViewedRewardVideo = true;
	}

	public void HandleRewardBasedVideoClosed(object sender, EventArgs args) {

		// Coins are granted only if the rewarded event fired before closing; otherwise only the
		// music resumes.
		if (this.hasViewedRewardVideo) {
			this.hasViewedRewardVideo = false;
			//Add coins to Me when this user has viewed the whole video.
			if (this.dialogFreeCoins != null) {
				this.dialogFreeCoins.AddCoinsAfterPlayedVideo ();
			}

		} else {

			if (this.dialogFreeCoins != null) {
				this.dialogFreeCoins.UnPauseBackgorundMusic ();
			}
		}
		this.hasViewedRewardVideo = false;
	}


	/// <summary>
	/// Needs RequestRewardBasedVideo to have run first, since rewardBasedVideo is only assigned
	/// there. When no video is loaded yet, this only starts a request, and the video plays later if
	/// autoPlayRewardBasedVideo is set.
	/// </summary>
	public void ShowRewardBasedVideo() {
		if (this.rewardBasedVideo.IsLoaded ()) {
			if (this.dialogFreeCoins != null) {
				this.dialogFreeCoins.MuteBGMusic ();
			}
			// Counted at show time, before the user finishes or skips.
			this.rewardedVideoViewedTimes++;
			this.rewardBasedVideo.OnAdRewarded -= HandleRewardBasedVideoRewarded;
			this.rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
			this.rewardBasedVideo.OnAdClosed -= HandleRewardBasedVideoClosed;
			this.rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;
			this.autoPlayRewardBasedVideo = false;
			this.rewardBasedVideo.Show();
		} else {
			this.RequestRewardBasedVideo ();
		}
	}

	public bool ExceedRewardedVideoViewCount(){
		// True once the count reaches the max; with 20, the 20th show makes it true.
		if (this.rewardedVideoViewedTimes > this.maxRewardVideoViewCount - 1) {
			return true;
		}
		return false;
	}
}
