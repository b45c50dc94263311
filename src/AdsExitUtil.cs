/*
 * Singleton that manages one medium-rectangle AdMob banner for the exit screen. InitAds creates it
 * and hides it; DisplayAds creates it if needed and shows it. Its position comes from the Firebase
 * remote config value "exit_ads_pos". Load callbacks hide it again unless the exit dialog is open
 * and no game is running. They also record the load time that CheckExitScreenAdsCachedTime uses to
 * reload the ad after 40 minutes.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class AdsExitUtil {
	private BannerView bannerView;
	private static AdsExitUtil instance;
	private bool hasBannerAdsInited;
	public System.DateTime adsCachedTime;

	private AdsExitUtil() {
		// Starting one day ahead makes the elapsed time negative, so no refresh happens before the
		// first successful load.
		adsCachedTime = System.DateTime.Now.AddDays(1);
	}

	public static AdsExitUtil GetInstance() {
		if (instance == null) {
			instance = new AdsExitUtil();
		}
		return instance;
	}

	public void InitAds() {
		if (!hasBannerAdsInited) {
			CreateBannerAds();
			HideBannerAds();
		}
	}

	public void DisplayAds() {
		if (!hasBannerAdsInited) {
			CreateBannerAds();
		}
		ShowBannerAds();
	}

	private void CreateBannerAds() {
		AdsUtil.GetInstance().InitAdmobAds();
		
		int exitAdsPos = 0;
		// Example: 2 or 3 put the banner at the bottom; 0, 1, 4 or any other value keep it at the
		// top.
		exitAdsPos = (int)Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("exit_ads_pos").LongValue;
		
		AdPosition adPosition = AdPosition.Top;
		if (exitAdsPos > 1 && exitAdsPos < 4) {
			adPosition = AdPosition.Bottom;
		}

		if (AdsUtil.GetInstance().IsTablet) {
			bannerView = new BannerView("YOUR_ADMOB_EXIT_TABLET_AD_UNIT_ID", AdSize.MediumRectangle, adPosition);
		}
		else {
			bannerView = new BannerView("YOUR_ADMOB_EXIT_PHONE_AD_UNIT_ID", AdSize.MediumRectangle, adPosition);
		}

		if (bannerView != null) {
			bannerView.OnAdLoaded += HandleAdLoaded;
			bannerView.OnAdFailedToLoad += HandleAdFailedToLoad;
			bannerView.OnAdOpening += HandleOnAdOpened;
			bannerView.LoadAd(CreateAdRequest());
			// Set only when a banner was built, so a failed creation is retried by the next
			// InitAds or DisplayAds.
			hasBannerAdsInited = true;
		}
	}

	private void RefreshAds() {
		if (bannerView != null) {
			bannerView.LoadAd(CreateAdRequest());
		}
	}

	/// <summary>
	/// Loading finishes asynchronously, so the banner is hidden unless DialogExit is active and the
	/// Game object is not.
	/// </summary>
	private void HandleAdLoaded(object sender, System.EventArgs e) {
		adsCachedTime = System.DateTime.Now;
		if (!IsExitDialogActive()) {
			HideBannerAds();
		}
		else {
			if (IsInMatching()) {
				HideBannerAds();
			}
		}
	}

	private void HandleAdFailedToLoad(object sender, System.EventArgs e) {
		if (!IsExitDialogActive()) {			
			HideBannerAds();
		}
		else {
			if (IsInMatching()) {
				HideBannerAds();
			}
		}
	}

	private void HandleOnAdOpened(object sender, System.EventArgs args) {
		GameUtil.GetInstance().TrackEvent("exit_ads_clicked");
	}

	private bool IsInMatching() {
		// GameObject.Find returns only active objects, so an inactive Game object counts as not
		// matching.
		GameObject gamePlay = GameObject.Find("Game");
		if (gamePlay != null && gamePlay.activeInHierarchy) {
			return true;
		}
		return false;
	}

	private bool IsExitDialogActive() {
		GameObject dialogExit = GameObject.Find("DialogExit");
		if (dialogExit != null && dialogExit.activeInHierarchy) {
			return true;
		}
		return false;		
	}

	private AdRequest CreateAdRequest() {
		return new AdRequest.Builder().Build();
	}

	public void ShowBannerAds() {
		if (bannerView != null) {
			bannerView.Show();
		}
	}

	public void HideBannerAds() {
		if (bannerView != null) {
			bannerView.Hide();
		}
	}

	/// <summary>
	/// The banner is forgotten with hasBannerAdsInited, so the next DisplayAds creates a new one.
	/// </summary>
	public void DestroyExitAds() {
		if (bannerView != null) {
			bannerView.OnAdLoaded -= HandleAdLoaded;
			bannerView.OnAdFailedToLoad -= HandleAdFailedToLoad;
			bannerView.OnAdOpening -= HandleOnAdOpened;
			bannerView.Destroy();
			bannerView = null;
		}
		hasBannerAdsInited = false;
	}

	/// <summary>
	/// Example: loaded at 10:00 and checked at 10:41, 41 &gt; 40 so the ad reloads. Only a
	/// successful load resets adsCachedTime, so after a failure every later check reloads again.
	/// </summary>
	public void CheckExitScreenAdsCachedTime() {
		if ((System.DateTime.Now - adsCachedTime).TotalMinutes > 40) {
			RefreshAds();
		}
	}
}
