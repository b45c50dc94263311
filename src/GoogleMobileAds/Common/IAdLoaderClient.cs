/*
 * Contract for an ad loader: LoadAd takes an AdRequest, and two events signal a load failure or a
 * loaded custom native template.
 */
using System;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common {
	public interface IAdLoaderClient {
		event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

		void LoadAd(AdRequest request);
	}
}
