/*
 * Contract for a custom native template ad: read its template id, text and image bytes by asset
 * key, list its asset names, and report clicks and impressions.
 */
using System.Collections.Generic;

namespace GoogleMobileAds.Common {
	public interface ICustomNativeTemplateClient {
		string GetTemplateId();

		byte[] GetImageByteArray(string key);

		List<string> GetAvailableAssetNames();

		string GetText(string key);

		void PerformClick(string assetName);

		void RecordImpression();
	}
}
