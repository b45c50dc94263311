/*
 * Lists native ad types; CustomTemplate, with value 0, is the only member.
 */
namespace GoogleMobileAds.Api {
	public enum NativeAdType {
		CustomTemplate = 0,
	}
}
