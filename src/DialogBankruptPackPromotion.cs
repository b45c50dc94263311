/*
 * Promotes bankrupt coin packs for the current room group, or for room NR1 when none is set,
 * filling one shop item controller per pack. Clicking a pack records its type, carried in the
 * object name, as the shop target. It then loads the main menu scene on the shop page. More goes
 * to the shop without a target, and Cancel hands control back to the end-of-game dialog. Each
 * button waits 0.1 seconds after the click sound before acting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class DialogBankruptPackPromotion : DialogBase {
	public DialogEndedOnline dialogEndedOnline;
	public ShopItemController[] shopItemControllers;

	private ShopUtil shopUtil;

	protected override void Start() {
		base.Start ();

		shopUtil = ShopUtil.GetInstance ();

		InitShopItems ();
	}

	private void InitShopItems() {
		GameUtil gameUtil = GameUtil.GetInstance ();
		RoomGroup roomGroup = gameUtil.currentRoomGroup;
		ShopItem[] items;
		if (roomGroup != null) {
			items = shopUtil.GetBankruptPacksByRoom (roomGroup.serverName);
			gameUtil.TrackEvent("show_bk_pack_" + roomGroup.serverName.ToLower());
		} else {
			items = shopUtil.GetBankruptPacksByRoom ("NR1");
		}

		for (int i = 0; i < items.Length; i++) {
			ShopItem item = items[i];
			ShopItemController itemController = shopItemControllers[i];
			// The pack type is stored as the object name so ShopItemClicked can read it back from
			// the sender.
			itemController.gameObject.name = item.type;
			itemController.coin = item.coins;
			itemController.lblCoins.text = item.GetCoinsString (Localization.Get ("coin", true));
			itemController.lblPrice.text = item.GetPriceString ();
			itemController.imgCoinPack.spriteName = "coin_bp";
			itemController.SetBankruptBonus (item);

			// The first-purchase bonus is shown only when ads are enabled. A bonus above zero also
			// repositions the item.
			if (AdsUtil.GetInstance ().displayAds) {
				int firstPurchaseBonus = shopUtil.GetFirstPurchaseBonus (item);
				itemController.SetFirstPurchaseBonus (firstPurchaseBonus);

				if (firstPurchaseBonus > 0) {
					itemController.SetFirstPurchasePositionForBankruptBonusPack();
				}
			}

			// Handlers are added each time InitShopItems runs, and it is called once, from Start.
			UIEventListener.Get (itemController.gameObject).onClick += ShopItemClicked;
		}
	}

	private void ShopItemClicked(GameObject sender) {
		AudioUtil.GetInstance ().PlayButtonClickSound ();		
		StartCoroutine (ShopItemClickedCoroutine (sender));
	}

	private IEnumerator ShopItemClickedCoroutine(GameObject sender) {
		yield return new WaitForSeconds (0.1f);
		
		shopUtil.targetBankruptPackType = sender.name;		
		GoToShopPage ();
	}

	private void GoToShopPage() {		
		GameUtil gameUtil = GameUtil.GetInstance ();		
		gameUtil.targetMainMenuScenePage = GamePage.Shop;		
		SceneManager.LoadScene (GameUtil.SCENE_MAIN_MENU);
	}

	public void BtnMoreClicked() {
		AudioUtil.GetInstance ().PlayButtonClickSound ();		
		StartCoroutine (BtnMoreClickedCoroutine ());
	}
	
	private IEnumerator BtnMoreClickedCoroutine() {
		yield return new WaitForSeconds (0.1f);
		GoToShopPage ();
	}

	public void BtnCancelClicked() {
		AudioUtil.GetInstance ().PlayButtonClickSound ();		
		StartCoroutine (BtnCancelClickedCoroutine ());
	}
	
	private IEnumerator BtnCancelClickedCoroutine() {
		yield return new WaitForSeconds (0.1f);
		dialogEndedOnline.DialogBankruptPackPromotionClosed (); 
	}
}
