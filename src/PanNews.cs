/*
 * Popup that shows the news held by APIUtil, or a "no_news" title, opening with a scale and move
 * tween, and opens links tapped in the content. Links other than app store pages get the player's
 * ID and escaped nickname added as query parameters.
 */
using UnityEngine;
using DG.Tweening;

public class PanNews : MonoBehaviour {
	public GameObject btnNews;
	public UILabel lblTitle;
	public UILabel lblContent;

	public void ShowNews() {
		// Opens only when hidden, so repeated calls don't restart the tween.
		if (!gameObject.activeInHierarchy) {
			APIUtil apiUtil = APIUtil.GetInstance();
			if (apiUtil.HasNews()) {
				lblTitle.text = apiUtil.newsTitle;
				lblContent.text = apiUtil.newsContent;
				// Showing the news clears APIUtil's pending flag.
				apiUtil.HasPendingNews = false;
			}
			else {
				lblTitle.text = Localization.Get("no_news");
			}

			// Starts at 1% scale and tweens to full size at the origin in 0.4 seconds.
			transform.localScale = new Vector3(0.01f, 0.01f, transform.localScale.z);
			gameObject.SetActive(true);
			transform.DOLocalMove(new Vector3(0, 0, 0), 0.4f).SetEase(Ease.InOutBack);
			transform.DOScale(new Vector3(1, 1, 1), 0.4f).SetEase(Ease.InOutBack);
		}
	}

	public void OnLinkClicked() {
		string strUrl = lblContent.GetUrlAtPosition(UICamera.lastWorldPosition);
		if (!string.IsNullOrEmpty(strUrl)) {
			if ((!strUrl.Contains("play.google.com")) && (!strUrl.Contains("itunes.apple.com"))) {
				Player me = GameUtil.GetInstance().me;
				if (me != null) {
					// Example: a link without a query gets "?id=<ID>&nn=<escaped nickname>"; one
					// that already has "?" gets "&id=…" instead.
					if (strUrl.Contains("?")) {
						strUrl += "&";
					}
					else {
						strUrl += "?";
					}
					strUrl = strUrl + "id=" + me.ID;
					strUrl = strUrl + "&nn=" + WWW.EscapeURL(me.NickName);
				}
			}
			Application.OpenURL(strUrl);
		}
	}

	public void BtnCloseClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		gameObject.SetActive(false);
		// Parks the panel at y 350, the point the next open tween moves from.
		transform.localPosition = new Vector3(0, 350, transform.localPosition.z);
	}
}
