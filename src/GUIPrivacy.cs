/*
 * Shows the privacy policy text, fetched from the API server in the current language code, and
 * returns to the settings page after a short delay when back is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIPrivacy : MonoBehaviour {
    public GUISettings guiSettings;

	public UILabel lblContent;
    public UITexture imgBackground;

	void Start()
	{
		if (AdsUtil.GetInstance().IsIPhoneXRatio) {
			// Widens the background for iPhone X screen ratios.
			imgBackground.width = 1400;
		}
		
		StartCoroutine(LoadWebContent());
	}

	IEnumerator LoadWebContent()
	{
		string lang = GameUtil.GetInstance().GetCurrentLanguageCode();
		WWW www = new WWW(APIUtil.APIServerUrl + "privacy_policy.php?lang=" + lang);
		yield return www;
		// On a request error the label keeps its existing text.
		if (www.error == null)
		{
			lblContent.text = www.text;
		}
	}

	public void BtnBackClicked()
	{
		StartCoroutine(BtnBackClickedCoroutine());
	}

	private IEnumerator BtnBackClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
		GameUtil.GetInstance ().GoToPage (gameObject, guiSettings.gameObject, GamePage.Settings);
    }
}
