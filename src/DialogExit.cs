/*
 * Sets up the exit confirmation dialog each time it is enabled, choosing an ad layout or a plain
 * layout from AdsUtil.displayAds. In the ad layout a remote config value, exit_ads_pos, decides
 * where the ad sits and which background is used, and AdsExitUtil is asked to show the exit ad.
 * Yes removes the exit ads and quits the application. No tells the main menu the exit was
 * cancelled, hides the banner and closes the dialog. Both buttons use the AdsExitUtil reference
 * cached in OnEnable.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using Mopsicus.Plugins;
using Firebase.RemoteConfig;

public class DialogExit : DialogBase
{    
	public GUIMainMenu guiMainMenu;
	public Transform transContainerAds;
	public Transform transContainerNoAds;
	public Transform transDialogMessage;
	public Transform transBtnYes;
	public Transform transBtnNo;

	public UISprite imgDialogBG;
	public UISprite imgBtnYes;
	public UISprite imgBtnNo;

	/// <summary>
	/// Both singletons are fetched on the first OnEnable and kept for later openings and for the
	/// button handlers.
	/// </summary>
	AdsUtil adsUtil;
    AdsExitUtil adsExitUtil;

	void OnEnable() {
        if (adsUtil == null) {
            adsUtil = AdsUtil.GetInstance();
        }

        if (adsExitUtil == null)
        {
            adsExitUtil = AdsExitUtil.GetInstance();
        }

        if (adsUtil.displayAds) {
			if (!transContainerAds.gameObject.activeInHierarchy) {
				transContainerAds.gameObject.SetActive(true);
			}
			if (transContainerNoAds.gameObject.activeInHierarchy) {
				transContainerNoAds.gameObject.SetActive(false);
			}

			// exit_ads_pos gives four layouts: 0 keeps the ad on top with the default background,
			// 1 puts it on top with the standard background, 2 moves it to the bottom with the
			// default background, and 3 moves it to the bottom with the standard background; any
			// other value behaves like 0.
			var exitAdsPos = FirebaseRemoteConfig.GetValue("exit_ads_pos", null).LongValue;

            // set ad at bottom of dialog
            if (exitAdsPos == 2 || exitAdsPos == 3)
            {
                transDialogMessage.localPosition = new Vector3(0, 170f, transDialogMessage.localPosition.z);
                transBtnYes.localPosition = new Vector3(340f, -100f, transBtnYes.localPosition.z);
                transBtnNo.localPosition = new Vector3(-340f, -100f, transBtnNo.localPosition.z);
                // shorten btn height
                imgBtnYes.height = 80;
                imgBtnNo.height = 80;

                // Screens over 6 inches get the message at y 70 and the buttons at y -150, lower
                // than the 170 and -100 used on smaller screens.
                if (adsUtil.inches > 6)
                {
                    transDialogMessage.localPosition = new Vector3(0, 70f, transDialogMessage.localPosition.z);
                    transBtnYes.localPosition = new Vector3(340f, -150f, transBtnYes.localPosition.z);
                    transBtnNo.localPosition = new Vector3(-340f, -150f, transBtnNo.localPosition.z);
                }
            }
            else // set ad at top of dialog
            {
                // In the top layout only screens over 6 inches move the ad container, to y 100; on
                // smaller screens it keeps its position.
                if (adsUtil.inches > 6)
                {
                    transContainerAds.localPosition = new Vector3(0, 100, transContainerAds.localPosition.z);
                }
            }

            // change to standard background with small btns
            if (exitAdsPos == 1 || exitAdsPos == 3)
            {
                imgDialogBG.spriteName = "bg_standard";
                imgDialogBG.width = 450;
            }

			adsExitUtil.DisplayAds();
		}
		else {
			// Without ads only the plain container is shown, and the remote config value and
			// positions are left alone.
			if (transContainerAds.gameObject.activeInHierarchy) {
				transContainerAds.gameObject.SetActive(false);	
			}
			if (!transContainerNoAds.gameObject.activeInHierarchy) {
				transContainerNoAds.gameObject.SetActive(true);	
			}
		}
		
		GameUtil.GetInstance().TrackEvent("exit_dialog_view");
	}

	public void BtnYesClicked() {
        adsExitUtil.DestroyExitAds();
        Application.Quit();
	}

	public void BtnNoClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnNoClickedCoroutine());
    }

	/// <summary>
	/// The 0.1 s wait keeps the dialog up briefly after the click sound starts, then the cancel,
	/// banner hiding and closing run in that order.
	/// </summary>
	IEnumerator BtnNoClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		guiMainMenu.CancelExitDialog();
		adsExitUtil.HideBannerAds();
		HideDialog(false);
	}
}
