/*
 * Dialog shown when the player lacks coins for the current room group. Each time it is enabled, it
 * works out the shortfall, shows it, and asks ShopUtil for a shop item to suggest. Rooms costing 1
 * to 60 coins also offer a watch-ads button that grants the entry fee. Otherwise only the buy
 * button is shown, centred. Buy opens the shop page and, if an item was suggested, buys it after a
 * short delay.
 */
using UnityEngine;
using System.Collections;

public class DialogCoinsNotEnough : DialogBase {
	
	public ConnectionController connectionController;

	public GUIGeneralPanelTop guiGeneralPanelTop;
	public GUIMainMenu guiMainMenu;
	public GUIShop guiShop;

	public GameObject btnBuy;
	public GameObject btnViewAdsToEnter;

	public UILabel lblMessage;
	public UILabel lblCoins;
	public UILabel lblPrice;

	private ShopItem itemSuggested;

	private GameUtil gameUtil;
	private ShopUtil shopUtil;

	void OnEnable() {
		if(gameUtil == null) {
			gameUtil = GameUtil.GetInstance();
		}

		if(shopUtil == null) {
			shopUtil = ShopUtil.GetInstance();
		}

		itemSuggested = null;

		RoomGroup roomGroup = gameUtil.currentRoomGroup;
		if(roomGroup != null) {
			long myCoins = gameUtil.GetCoinsFromSave();
			// Both values are cast to int before subtracting; e.g. a 500-coin room with 120 saved
			// coins gives a shortfall of 380.
			int diffCoins = (int)roomGroup.coinsRequired - (int)myCoins;
			
			lblMessage.text = Localization.Get("coins_ne_1") + gameUtil.GetCoinsStr(diffCoins, false) + Localization.Get("coins_ne_2");

			// Suggest a item
			itemSuggested = shopUtil.SuggestAShopItem(diffCoins);

			// With no suggestion, the coin and price labels keep whatever text they held before.
			if(itemSuggested != null) {
				lblCoins.text = itemSuggested.GetCoinsString(Localization.Get("coin"));
				lblPrice.text = itemSuggested.GetPriceString();
			}
			
			if(roomGroup.coinsRequired > 0 && roomGroup.coinsRequired <= 60) {
				if(!btnViewAdsToEnter.activeInHierarchy) {
					btnViewAdsToEnter.SetActive(true);
				}
				
				// In the two-button layout the buy button moves right to x 132; ShowOneButtonOnly
				// moves it back to x 0.
				if(btnBuy.transform.localPosition.x < 130f) {
					btnBuy.transform.localPosition = new Vector3(132f, btnBuy.transform.localPosition.y, btnBuy.transform.localPosition.z);
				}
			}
			else {
				ShowOneButtonOnly();
			}
		}
	}

	private void ShowOneButtonOnly() {
		if(btnViewAdsToEnter.activeInHierarchy) {
			btnViewAdsToEnter.SetActive(false);
		}
		
		if(btnBuy.transform.localPosition.x > 10f) {
			btnBuy.transform.localPosition = new Vector3(0f, btnBuy.transform.localPosition.y, btnBuy.transform.localPosition.z);
		}
	}

	public void BtnBuyClicked() {
		if(this.gameObject.activeInHierarchy) {
			AudioUtil.GetInstance().PlayButtonClickSound();
			
			StartCoroutine(BtnBuyClickedCoroutine());
		}
	}

	IEnumerator BtnBuyClickedCoroutine() {
		yield return new WaitForSeconds(0.1F);
		
		gameUtil.GoToPage(guiMainMenu.gameObject, guiShop.gameObject, GamePage.Shop);
		guiGeneralPanelTop.GoToPage(guiShop, "txt_title_shop", false);

		// 直接把對方推薦的 item 購買掉
		if(itemSuggested != null && this.gameObject.activeInHierarchy) {
			// 延遲啟動 BuyItem coroutine，這樣做的目的是為了呈現出一種介面連動的假象
			StartCoroutine(BuyItem());

			// TrackEvent
			gameUtil.TrackEvent("buy_coin", "type", "suggested_coin_" + itemSuggested.coins);
		}
	}

	/// <summary>
	/// Buys the itemSuggested cached when the dialog was enabled, hiding this dialog before
	/// guiShop.BuyItem runs.
	/// </summary>
	IEnumerator BuyItem() {
		yield return new WaitForSeconds(0.5F);

		HideDialog();

		guiShop.BuyItem(itemSuggested);
	}

	public void BtnViewAdsToEnterClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();

		long myCoins = gameUtil.GetCoinsFromSave();

		// 前面已經擋過 coinsRequired 不能大於 60 這一狀況，但為保險起見再擋一次
		if(myCoins <= 60) {
			if(gameUtil.currentRoomGroup != null && gameUtil.currentRoomGroup.coinsRequired <= 60) {
				int coins = (int)gameUtil.currentRoomGroup.coinsRequired;

				gameUtil.AddCoins(coins);
				connectionController.AddFreeCoins(true, "ads", coins);
			}
		}

		if(this.gameObject.activeInHierarchy) {
			StartCoroutine(BtnViewAdsToEnterClickedCoroutine());
		}
	}
	
	/// <summary>
	/// Shows a loading progress dialog, then after another 0.1 s requests the enter-room
	/// interstitial and hides this dialog.
	/// </summary>
	IEnumerator BtnViewAdsToEnterClickedCoroutine() {
		yield return new WaitForSeconds(0.1F);
		
		NativeDialogs.Instance.ShowProgressDialog(string.Empty, Localization.Get("loading"), false);

		yield return new WaitForSeconds(0.1F);
		
		//播放 ads
		AdsUtil.GetInstance().LoadInterstitialForEnterRoom();
		
		HideDialog();
	}

	public void BtnCloseClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		
		if(this.gameObject.activeInHierarchy) {
			StartCoroutine(BtnCloseClickedCoroutine());
		}
	}
	
	IEnumerator BtnCloseClickedCoroutine() {
		yield return new WaitForSeconds(0.1F);
		
		HideDialog(false);
	}
}
