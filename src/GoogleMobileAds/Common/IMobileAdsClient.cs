/*
 * Contract for global ad setup: initialize with an app id, set volume and mute, and set iOS pause
 * on background.
 */
namespace GoogleMobileAds.Common {
	public interface IMobileAdsClient {
		void Initialize(string appId);

		void SetApplicationVolume(float volume);

		void SetApplicationMuted(bool muted);

		void SetiOSAppPauseOnBackground(bool pause);
	}
}
