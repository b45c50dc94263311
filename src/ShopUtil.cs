/*
 * Runs in-app coin purchases on Google Play. GetInstance builds the single ShopUtil and its
 * product list, QueryProducts and UpdatePrices fill in store prices, and TellServerBoughtCoin
 * reports each purchase to the game server, saving it first so it can be resent. A confirmed
 * report goes through AfterCoinsUpdatedInServer, which removes the saved entry and credits coins
 * and bonuses; failures are retried and recorded in Firebase and the purchase log. Bonus tables,
 * promotions and bankrupt packs are read from comma strings and applied by position in shopItems,
 * so they depend on the order Init builds; CheckPurchaseLog later uploads and clears the log.
 */
using UnityEngine;
using System.Collections;
using Prime31;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using System;
using Firebase.Analytics;
using System.Security.Cryptography;

public class ShopUtil {
	public bool billingSupported;
	/// <summary>
	/// Built by Init. Many methods address items by index, so the list order is part of how this
	/// class works.
	/// </summary>
	public List<ShopItem> shopItems;
	public string productToBuy = string.Empty;
	/// <summary>
	/// Separates fields in saved retry strings; the first piece is compared as the order ID when
	/// saving or removing pending entries.
	/// </summary>
	public string purchaseDataSplitter = "-#-%";
	/// <summary>
	/// Counts in-session resends for the current failure run; it is reset to 0 only when the final
	/// error message is shown.
	/// </summary>
	public int timesRetried = 0;

	/// <summary>
	/// One bonus per shopItems position, filled by InitFirstPurchaseBonus; positions without a
	/// value hold 0.
	/// </summary>
	private List<int> firstPurchaseBonusList;

	/// <summary>
	/// -1 means no promotion; any value above -1 is sent as lpi with each purchase report.
	/// </summary>
	private int promotionID = -1;
	public bool hasRetrievedPromotionData = false;
	private DateTime promotionEndTime;	

	public string orderIDCached = string.Empty;
	private static ShopUtil instance;
	/// <summary>
	/// A saved purchase whose retry count goes above this is dropped without a message.
	/// </summary>
	private int maxRetryCount = 12;

	public DialogPurchasing dialogPurchasing;

	/// <summary>
	/// Separates the fields of one purchase log entry.
	/// </summary>
	private string purchaseLogDelimiter = "^";
   
	private static Dictionary<string, int> rh;

	public string targetBankruptPackType = string.Empty;

	public ShopUtil () {
	}
	/// <summary>
	/// Creates the shared instance on first use and runs Init once for it.
	/// </summary>
	public static ShopUtil GetInstance(){				
		if(instance == null){
			instance = new ShopUtil();
			instance.Init();
		}			
		return instance;
	}
	private void Init(){
		shopItems = new List<ShopItem>();
		// Positions matter: 0–5 are coin packs, 6–9 are bankrupt packs (b1, b3, b2, b4), then the
		// subscription and the tool pack. Bonus strings, promotion strings, InitBankruptBonusPacks
		// and IsLimitedTimePromotionExpired all index into this order.
		shopItems.Add(new ShopItem("battledarkchess.coin1", "c1", 7000, 0.99f, 1));
		shopItems.Add(new ShopItem("battledarkchess.coin2", "c2", 40000, 4.99f, 2));
		shopItems.Add(new ShopItem("battledarkchess.coin3", "c3", 100000, 9.99f, 3));
		shopItems.Add(new ShopItem("battledarkchess.coin4", "c4", 380000, 29.99f, 4));
		shopItems.Add(new ShopItem("battledarkchess.coin5", "c5", 650000, 49.99f, 5));
		shopItems.Add(new ShopItem("battledarkchess.coin6", "c6", 1500000, 99.99f, 6));

		shopItems.Add(new ShopItem("battledarkchess.bkr1", "b1", 40000, 4.99f, 1)); //order by price
		shopItems.Add(new ShopItem("battledarkchess.bkr3", "b3", 100000, 9.99f, 2));		
		shopItems.Add(new ShopItem("battledarkchess.bkr2", "b2", 380000, 29.99f, 3));
		shopItems.Add(new ShopItem("battledarkchess.bkr4", "b4", 1500000, 99.99f, 4));

		shopItems.Add(new ShopItem("battledarkchess.submon1", "s2", 1, 12.99f, 1));
		shopItems.Add(new ShopItem("battledarkchess.tool1", "t1", 2, 0.99f, 1));
	}
	public string GetFirstPurchaseBonusStr(){
		// Uses the saved "fpb" string and falls back to a built-in list of ten values when none is
		// saved.
		string bonusStr = PrefsUtil.GetString("fpb", string.Empty);
		if(bonusStr == string.Empty){
			bonusStr = "0,10000,30000,135000,260000,750000,10000,30000,135000,750000";			
		}
		return bonusStr;
	}
	public string GetBankruptPackBonusStr(){
		// Uses the saved "bpb" string and falls back to four values, one per bankrupt pack.
		string bonusStr = PrefsUtil.GetString("bpb", string.Empty);
		if(bonusStr == string.Empty){
			bonusStr = "2000,10000,38000,300000";			
		}
		return bonusStr;
	}
	private float GetUSDPrice(string itemTypeID){
		// Fixed USD price per type code; codes not listed here, such as t1, give 0.
		switch(itemTypeID){
			case "c1":
				return 0.99f;
			case "c2":
				return 4.99f;
			case "c3":
				return 9.99f;
			case "c4":
				return 29.99f;
			case "c5":
				return 49.99f;
			case "c6":
				return 99.99f;
			case "b1":
				return 4.99f;
			case "b2":
				return 29.99f;
			case "b3":
				return 9.99f;
			case "b4":
				return 99.99f;
			case "i1":
				return 29.99f;
			case "i2":
				return 49.99f;
			case "i3":
				return 99.99f;
			case "s2":
				return 12.99f;
		}
		return 0f;
	}
	
	public void InitProducts(bool isFromShop){
		// Initializes billing only while billingSupported is false; this method does not set the
		// flag.
		if(!billingSupported){
			string base64EncodedPublicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
			GoogleIAB.init( base64EncodedPublicKey, null);
			GoogleIAB.setAutoVerifySignatures( true );
		}
	}
	public string[] GetItemIdList(){
		// Returns product IDs in shopItems order, or null if the list was never built.
		if(shopItems != null){
			string[] itemIds = new string[shopItems.Count];
			for(int i=0; i < shopItems.Count; i++){
				itemIds[i] = shopItems[i].id;
			}
			return itemIds;
		}
		return null;
	}
	public void UpdatePrices(List<GoogleSkuInfo> productList){
		// For each store SKU, finds the shop item with the same ID and sets its price to the first
		// decimal number in the store price string after commas are removed, e.g. "$1,299.00"
		// becomes 1299. If no digits-dot-digits run is found, TryParse fails and the price becomes
		// 0. SKUs with no matching item are ignored.
		if(shopItems != null && productList != null && productList.Count > 0){
			string priceStr = string.Empty;
			foreach(GoogleSkuInfo item in productList){	
				for(int i=0; i < shopItems.Count; i++){
					if(shopItems[i].id == item.productId){
						priceStr = item.price;
						priceStr = priceStr.Replace(",", string.Empty);
						float.TryParse(Regex.Match(priceStr, @"[0-9]+\.[0-9]+").Value, out shopItems[i].price);
						shopItems[i].CurrencyCode = item.priceCurrencyCode;
						break;
					}
				}
			}
		}
	}
	public void QueryProducts(){
		GoogleIAB.queryInventory(GetItemIdList());
	}
	public ShopItem GetBoughtItem(GooglePurchase purchase) {		
		// Returns the shared list entry for the product after writing the purchase token onto it,
		// so the token stays on that entry until the next purchase of the same product.
		if(purchase != null){
			string productType = purchase.productId;
			ShopItem boughtItem = null;
			for(int i=0; i < shopItems.Count; i++){
				if(productType == shopItems[i].id){
					boughtItem = shopItems[i];
					boughtItem.token = purchase.purchaseToken;
					return boughtItem;
				}
			}
		}
		return null;
	}

	public IEnumerator TellServerBoughtCoin(ShopItem shopItem, MyPurchaseData purchaseData, bool isResend){
		// Coroutine that reports one purchase and decides what happens next. A first send saves
		// the purchase before posting, while a resend raises its retry count instead. Success
		// credits the player. HTTP errors and empty or unparseable replies are retried in this
		// session through RetrySubmitPurchase. A reply with a non-success status is not retried.
		// Every call with valid input writes to the purchase log.
		string pid = GameUtil.GetInstance().GetMySavedId();
		bool isSuccess = false;
		bool needRetry = false;
		string errorMsg = string.Empty;
		bool showMessage = true;
		string orderIDTmp = string.Empty;
		
		ShowPurchasingDialog();		
		if(shopItem != null && pid != string.Empty && purchaseData != null){		
			// Kept as a local copy because orderIDCached is shared and may be overwritten by
			// another report before the purchase log and the failure event are written.
			orderIDCached = purchaseData.OrderID;
			orderIDTmp = orderIDCached;
			if(!isResend){	//not resend, save to prefs
				PrefsUtil.SaveValue("np", true);//need to purchase , true
				SavePurchaseData(purchaseData);
			}else{//resend, retry counter plus one			
				purchaseData.AddRetryCount();
			}	
			// Past the limit, the saved entry is removed and no dialog is shown, but the failure
			// is still logged and sent to analytics.
			if(purchaseData.RetryCount > maxRetryCount){ //stop retrying
				showMessage = false;
				RemovePurchaseDataSaved(purchaseData);
				yield return null;
			}else{				
				WWWForm form = new WWWForm();		
				form.headers.Add("Authorization", "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("user:pass")));
			
				// The post carries the player ID, item type, raw purchase data, signature, retry
				// count and, during a promotion, its ID.
				form.AddField("pid", pid);			
				form.AddField("pt", shopItem.type); 
				form.AddField("data", purchaseData.PurchaseData);
				form.AddField("sig", purchaseData.Signature); //only sig is encoded.		
				form.AddField("rc", purchaseData.RetryCount);
				if(promotionID > -1){
					form.AddField("lpi", promotionID);
				}
							
				WWW www = new WWW(APIUtil.APIServerUrl + "pcoins_android_8.php", form);		
				yield return www;
				if(www.error == null){				
					string jsonStr = www.text;
					if(jsonStr != null && !jsonStr.Equals(string.Empty)){					
						JSONNode json = JSON.Parse(jsonStr);
						if(json != null){
							string status = (string)json["status"];	
							if(status != null && status == "success"){ //server returns and saves purchase data, dismiss dialog
								AfterCoinsUpdatedInServer(shopItem, purchaseData);
								isSuccess = true;
							}else{
								if(!string.IsNullOrEmpty(status)){
									errorMsg = "Server Bad: " + status;
								}else{
									errorMsg = "Invalid Own Server Response";
								}							
							}
							
						}else{ //invalid json returned
							needRetry = true;
							errorMsg = "Invalid JSON";						
						}
					}else{ //empty json data
						needRetry = true;
						errorMsg = "Empty JSON";					
					}
				}else{ //http error, retry
					needRetry = true;
					errorMsg = "www error: " + www.error;
				}
			}
			// Runs for every valid input, including a dropped entry, and uses the local order ID
			// copy.
			AddToPurchaseLog(pid, shopItem, orderIDTmp, isResend, isSuccess, errorMsg);
		}else{			
			errorMsg = "Wrong Purchase Data";
			yield return null;
		}
		
		if(isSuccess){
			//after the purchase is successful, inform the player
			HideDialogPurchasing();
			
			string[] closeBtn = new string[]{Localization.Get("ok")};
			NativeDialogs.Instance.ShowMessageBox(Localization.Get("shop"),
				Localization.Get("purchase_success"), closeBtn, true, delegate(string button) {
				});
		}else{
			if(isResend){
				// The suffix marks resends in the reported failure reason.
				errorMsg = errorMsg + " -resend";
			}
			if(purchaseData != null) {
				FirebaseAnalytics.LogEvent("purchase_failed", new Parameter[] {				
					new Parameter("order_id", orderIDTmp),
					new Parameter("reason", errorMsg),
					new Parameter("retry_cnt", (long)purchaseData.RetryCount)
				}); 
			} else {
				GameUtil.GetInstance().TrackEvent("purchase_failed", "reason", errorMsg);
			}	
			
			if(showMessage){
				// needRetry is set only for transport or parse failures. With timesRetried
				// counting 0 to 3, at most four automatic resends follow one failure run before
				// the error box appears.
				if(needRetry && timesRetried < 4){ //retry
					yield return new WaitForSeconds(0.5f);
					RetrySubmitPurchase(shopItem, purchaseData);
				}else{
					HideDialogPurchasing();
					timesRetried = 0;
					
					string[] closeBtn = new string[]{Localization.Get("ok")};
					NativeDialogs.Instance.ShowMessageBox(Localization.Get("shop"), 
						Localization.Get("purchase_error") + errorMsg + "; "
						+ Localization.Get("purchase_restart"), closeBtn, true, delegate(string button) {
						});
				}
			}
		}
	}


	private void RetrySubmitPurchase(ShopItem shopItem, MyPurchaseData purchaseData){
		// Starts the next attempt through MainController with isResend true, so
		// TellServerBoughtCoin raises the saved retry count instead of saving the purchase again.
		timesRetried++;
		MainController mainController = GameUtil.GetInstance().GetMainController();
		if(mainController != null){
			mainController.TellServerBoughtCoin(shopItem, purchaseData, this.dialogPurchasing, true);
		}
	}	
	
	private void SavePurchaseData(MyPurchaseData purchaseData){
		// Keeps two saved lists, purchase data and retry data, whose entries match by index. A new
		// purchase is added to both unless a retry entry already has its order ID. If the lists
		// have different lengths, both are cleared first. If either list is missing, both are
		// recreated.
		List<string> purchaseDataList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.PurchaseDataList);
		List<string> retryDataList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.RetryCountDataList);
		
		if(retryDataList != null && purchaseDataList != null){
			if(retryDataList.Count > 0 && retryDataList.Count == purchaseDataList.Count){
				string orderID = purchaseData.OrderID;
				//check if duplicate orderID, if match, does not add
				bool isMatch = false;
				for(int i=0; i < retryDataList.Count; i++){
					string[] dataArray = retryDataList[i].Split(new string[]{ purchaseDataSplitter }, System.StringSplitOptions.None);
					if(dataArray != null && dataArray.Length > 1){
						if(orderID == dataArray[0]){
							isMatch = true;
							break;
						}
					}
				}
				
				if(!isMatch){
					purchaseDataList.Add(purchaseData.ToSaveString());
					retryDataList.Add(purchaseData.ToRetryDataString());
					SavePurchaseDataWithoutChecking(purchaseDataList, retryDataList);
				}
			}else{
				if(retryDataList.Count != purchaseDataList.Count){
					retryDataList.Clear();
					purchaseDataList.Clear();
				}
				purchaseDataList.Add(purchaseData.ToSaveString());
				retryDataList.Add(purchaseData.ToRetryDataString());
				SavePurchaseDataWithoutChecking(purchaseDataList, retryDataList);
			}
		}else{
			retryDataList = new List<string>();
			purchaseDataList = new List<string>();
			purchaseDataList.Add(purchaseData.ToSaveString());
			retryDataList.Add(purchaseData.ToRetryDataString());
			SavePurchaseDataWithoutChecking(purchaseDataList, retryDataList);		
		}		
	}
	
	private void SavePurchaseDataWithoutChecking(List<string> purchaseDataList, List<string> retryDataList){		
		// Writes both lists; if either is null, nothing is written.
		if(purchaseDataList != null && retryDataList != null){
			ShopPrefsUtil.SaveStringList(ShopPrefsUtil.PurchaseDataList, purchaseDataList);		
			ShopPrefsUtil.SaveStringList(ShopPrefsUtil.RetryCountDataList, retryDataList);	
		}
	}
	
	public MyPurchaseData GetPurchaseDataFromSave(){		
		// Returns the oldest pending purchase, rebuilt from index 0 of both lists. Empty or
		// mismatched lists are cleared and saved. Null is returned in that case and when nothing
		// is stored.
		List<string> purchaseDataList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.PurchaseDataList);
		List<string> retryDataList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.RetryCountDataList);
		
		if(purchaseDataList != null && retryDataList != null){
			if(purchaseDataList.Count > 0 && purchaseDataList.Count == retryDataList.Count){
				MyPurchaseData purchaseDataNew = new MyPurchaseData(purchaseDataList[0], retryDataList[0]);
				return purchaseDataNew;
			}else{
				purchaseDataList.Clear();
				retryDataList.Clear();			
				SavePurchaseDataWithoutChecking(purchaseDataList, retryDataList);				
			}
		}
		return null;
	}
	
	//called only when coins are successfully updated in server 
	protected void AfterCoinsUpdatedInServer(ShopItem shopItem, MyPurchaseData purchaseData){
		// The new total starts from the saved balance and adds pack coins (tool packs add sign-in
		// cards instead). It adds the first-purchase bonus while ads are shown, and coins times
		// bonusRate rounded: 100000 coins at bonusRate 1.2 adds 120000.
		bool isUpdatePlayerCoins = false;
		
		RemovePurchaseDataSaved(purchaseData);	//server saved, remove it		
		
		if(shopItem != null){
			GameUtil gameUtil = GameUtil.GetInstance();
			AdsUtil adsUtil = AdsUtil.GetInstance();

			bool isToolPack = shopItem.IsToolPack();
			
			long savedCoinsNew = gameUtil.GetCoinsFromSave();
			if(!isToolPack){
				savedCoinsNew += shopItem.coins;
			} else {
				gameUtil.me.AddSignInCard(shopItem.toolCount);
			}
						
			if(adsUtil.displayAds){
				int bonus = 0;
				if(isUpdatePlayerCoins){
					bonus = GetIAPHouseAdsBonus(shopItem.id);
				}else{				
					bonus = GetFirstPurchaseBonus(shopItem);
				}
				if(bonus > 0){
					savedCoinsNew += bonus;
				}
			}
			
			if(shopItem.bonusRate > 0){
				int addOnCoins = Mathf.RoundToInt(shopItem.coins * shopItem.bonusRate);
				if(addOnCoins > 0){
					savedCoinsNew += addOnCoins;
				}
			}		
			
			// Saving before the UI refresh lets the main menu reload the new total from save.
			gameUtil.SaveCoins(savedCoinsNew);
			if(gameUtil.CurrentGamePage == GamePage.MainMenu){
				GUIMainMenu guiMainMenu = gameUtil.GetGUIMainMenu();
				if(guiMainMenu != null){
					guiMainMenu.LoadCoinsFromSave(gameUtil.me);
				}
			} else{
				GUIGeneralPanelTop guiGeneralPanelTop = gameUtil.GetGUIGeneralPanelTop();
				if(guiGeneralPanelTop != null){
					guiGeneralPanelTop.RefreshCoins();
				}
			}
			
			GUIShop guiShop = gameUtil.GetGUIShop();			
			if(adsUtil.displayAds && guiShop != null){
				guiShop.RemoveFirstPurchaseItems();			
			}
			
			if(guiShop != null){
				guiShop.RefreshBankruptBonusPacks();
			}
					
			// Clearing displayAds stops first-purchase bonuses for later purchases and goes with
			// hiding the first-purchase button.
			adsUtil.displayAds = false;
			ConnectionController connCon = gameUtil.GetConnectionController();
			if(connCon != null){
				connCon.guiMainMenu.RefreshFirstPurchaseButton(false);
			}

			if (shopItem != null && shopItem.IsSubscription()) {
				// A subscription purchase also marks the player as VIP and grants one sign-in
				// card.
				gameUtil.isVIP = true;
				if (gameUtil.me != null) {
					gameUtil.me.AddSignInCard(1);
				}
			}
			gameUtil.TrackPurchaseEvent(shopItem, "purchase_sucess_final");
		}
	}
	private void RemovePurchaseDataSaved(MyPurchaseData purchaseData){
		// Removes, from both lists, the entry at the index whose retry string starts with this
		// order ID, then saves. The "np" flag is cleared when the list, already updated in place,
		// is missing or empty.
		List<string> purchaseDataList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.PurchaseDataList);
		List<string> retryDataList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.RetryCountDataList);
		
		if(purchaseData != null && retryDataList != null && purchaseDataList != null){
			if(retryDataList.Count > 0 && retryDataList.Count == purchaseDataList.Count){
				string orderID = purchaseData.OrderID;
				//find the saved entry with this orderID and remove it
				for(int i=0; i < retryDataList.Count; i++){
					string[] dataArray = retryDataList[i].Split(new string[]{ purchaseDataSplitter }, System.StringSplitOptions.None);
					if(dataArray != null && dataArray.Length > 1){
						if(orderID == dataArray[0]){
							purchaseDataList.RemoveAt(i);
							retryDataList.RemoveAt(i);
							SavePurchaseDataWithoutChecking(purchaseDataList, retryDataList);
							break;
						}
					}
				}
			}
		}
		if(purchaseDataList == null || purchaseDataList.Count <= 0){
			PrefsUtil.SaveValue("np", false);//need to purchase switched to false
		}		
	}
	
	//coins is not added
	public void PurchaseFailed(){
		//hide dialog
		HideDialogPurchasing();
	}
	
	public ShopItem SuggestAShopItem(int coinsNeed){		
		// Returns the first item in list order whose coins cover the need, so coin packs are
		// chosen before bankrupt packs of the same size. For example, 50000 gives c3 (100000)
		// because c2 has only 40000. If no item covers it, the last list item is returned.
		if(shopItems != null){
			foreach(ShopItem shopItem in shopItems){
				if(shopItem.coins >= coinsNeed){
					return shopItem;
				}
			}
			if(shopItems.Count > 0){
				return shopItems[shopItems.Count - 1];
			}
		}	
		return null;
	}
	private void ShowPurchasingDialog(){
		if(dialogPurchasing != null){
			dialogPurchasing.gameObject.SetActive(true);
		}
	}
	private void HideDialogPurchasing(){				
		// Finds the dialog by its scene object name rather than through the dialogPurchasing
		// field, and acts only when the dialog is active.
		GameObject go = GameObject.Find("DialogPurchasing");
		if(go != null && go.activeInHierarchy){
			DialogPurchasing dialog = go.GetComponent<DialogPurchasing>();
			if(dialog != null){
				dialog.HideDiaolog();
			}
		}
	}
	public ShopItem GetShopItemByType(string type){
		if(shopItems != null){
			foreach(ShopItem item in shopItems){
				if(item.type == type){
					return item;
				}
			}
		}		
		return null;
	}
	public void InitFirstPurchaseBonus(string bonusStr){
        // Zero-fills one slot per shop item, then fills slots in order from the comma list. Extra
        // values are ignored, and values that don't parse become 0. With the default ten values
        // and twelve items, the subscription and tool slots stay 0.
        if (String.IsNullOrEmpty(bonusStr))
        {
            bonusStr = GetFirstPurchaseBonusStr();			
		}
		
		firstPurchaseBonusList = new List<int>();
		int size = shopItems.Count;
		for(int i=0; i < size; i++){
			firstPurchaseBonusList.Add(0);
		}
        if (!string.IsNullOrEmpty(bonusStr))
        {
            string[] arr = bonusStr.Split(","[0]);
			int num = 0;
            if (arr != null && arr.Length > 0)
            {
                for (int i = 0; i < arr.Length; i++)
                {
					if(i < firstPurchaseBonusList.Count){
						Int32.TryParse(arr[i], out num);					
						firstPurchaseBonusList[i] = num;
					}
                }
            }
        }
	}
	public bool HasFirstPurchaseBonus(){
		// True only when the slot of the last shop item holds a positive bonus.
		if(firstPurchaseBonusList != null && firstPurchaseBonusList.Count > 0 
			&& firstPurchaseBonusList[firstPurchaseBonusList.Count-1] > 0){
			return true;
		}
		return false;
	}
	public int GetFirstPurchaseBonus(int itemIndex){
		if(firstPurchaseBonusList != null && firstPurchaseBonusList.Count > itemIndex){
			return firstPurchaseBonusList[itemIndex];
		}
		return 0;
	}
	public int GetFirstPurchaseBonus(ShopItem shopItem){
		// Finds the item's position by product ID and returns that slot's bonus; unknown items
		// give 0.
		if(shopItem != null && firstPurchaseBonusList != null && firstPurchaseBonusList.Count > 0){
			for(int i=0; i < shopItems.Count; i++){
				if(shopItems[i].id == shopItem.id){
					return GetFirstPurchaseBonus(i);
				}
			}
		}
		return 0;
	}
	
	public int GetIAPHouseAdsBonus(string productID){
		// House-ad product IDs iap1 to iap3 use the bonus of coin4 to coin6; other IDs are looked
		// up as given.
		if(productID == "battledarkchess.iap1"){
			productID = "battledarkchess.coin4";
		}else if(productID == "battledarkchess.iap2"){
			productID = "battledarkchess.coin5";
		}else if(productID == "battledarkchess.iap3"){
			productID = "battledarkchess.coin6";
		}
		if(firstPurchaseBonusList != null && firstPurchaseBonusList.Count > 0){			
			for(int i=0; i < shopItems.Count; i++){
				if(shopItems[i].id == productID){
					return GetFirstPurchaseBonus(i);
				}
			}
		}
		return 0;
	}
	
	//if in limited time promotion, then use the promotion rates, e.g. 1000 coins now comes 120% bonus
	public void InitPromotion(int _promotionID, int minutesLeft, string bonusStr, string orderStr){
		// minutesLeft is lowered by one here and again for the end time, so 10 minutes gives an
		// end 8 minutes from now, and 1 or less leaves no promotion. bonusStr holds a percentage
		// per item position (120 gives bonusRate 1.2). orderStr holds "order-type" pairs per
		// position, such as "3-1" for orderID 3 and promotionType 1. Positions the strings leave
		// out keep their old values.
		promotionID = -1;
		minutesLeft--;
		if(minutesLeft > 0){		
			promotionID = _promotionID;
			promotionEndTime = DateTime.Now.AddMinutes(minutesLeft-1);
									
			if(!string.IsNullOrEmpty(bonusStr)){
				string[] arr = bonusStr.Split(","[0]);
				if(arr != null && arr.Length > 0){
					int bn = 0;
					for(int i=0; i < arr.Length; i++){
						if(i == shopItems.Count){
							break;
						}
						
						bn = 0;
						Int32.TryParse(arr[i], out bn);				
						shopItems[i].bonusRate = bn / 100f;				
					}
				}
			}
			if(!string.IsNullOrEmpty(orderStr)){
				string[] arr = orderStr.Split(","[0]);
				if(arr != null && arr.Length > 0){
					int bn = 0;
					for(int i=0; i < arr.Length; i++){
						if(i == shopItems.Count){
							break;
						}
						string[] orderWeights = arr[i].Split("-"[0]);
						if(orderWeights != null && orderWeights.Length > 0){
							bn = 0;					
							Int32.TryParse(orderWeights[0], out bn);									
							shopItems[i].orderID = bn;
							if(orderWeights.Length > 1){
								bn = 0;
								Int32.TryParse(orderWeights[1], out bn);
								shopItems[i].promotionType = (PromotionType)bn;
							}
						}
					}
				}
			}
		}
	}	
	
	public bool HasLimitedTimePromotion(){
		// Expires the promotion when checked: once the end time has passed, promotionID goes back
		// to -1. An ID of 0 is never reported as active.
		if(promotionID > 0){
			if(DateTime.Compare(promotionEndTime, DateTime.Now) > 0){
				return true;
			}else{
				promotionID = -1;				
			}
		}
		return false;
	}
	
	public bool IsLimitedTimePromotionExpired(){
		// On expiry, this also sets the first six items back to no bonus and orderID 1 to 6. It
		// returns true only on the call that detects expiry, because promotionID is reset there.
		if(promotionID > 0){
			if(DateTime.Compare(promotionEndTime, DateTime.Now) > 0){
				return false;
			}else{
				promotionID = -1;
				for(int i=0; i < 6; i++){
					ShopItem item = shopItems[i];
					item.bonusRate = 0;
					item.orderID = i+1;
				}
				return true;
			}
		}
		return false;
	}
		
	public void InitBankruptBonusPacks(string bankruptBonusPacksStr){
		// Needs exactly four comma values; any other count leaves the packs unchanged. Each value
		// is a bonus coin amount passed to SetBonusRateByBonusCoins.
		if(string.IsNullOrEmpty(bankruptBonusPacksStr)){
			bankruptBonusPacksStr = GetBankruptPackBonusStr();
		}
		if(!string.IsNullOrEmpty(bankruptBonusPacksStr)){
			string[] bankruptPacks = bankruptBonusPacksStr.Split(","[0]);
			if(bankruptPacks != null && bankruptPacks.Length == 4){
				int bonusCoins = 0;				
				for(int i=0; i < bankruptPacks.Length; i++){
					if(6+i < shopItems.Count){ //shopItems 6 to 9 are b1,b3,b2,b4						
						Int32.TryParse(bankruptPacks[i], out bonusCoins);						
						shopItems[6+i].SetBonusRateByBonusCoins(bonusCoins);
					}
				}
			}
		}
	}
	
	public ShopItem[] GetBankruptPacksByRoom(string roomGroupServerName){
		// Each known room group reads a two-character remote config value, with the default shown;
		// unknown groups get null.
		GameUtil gameUtil = GameUtil.GetInstance();
		if(roomGroupServerName == "NR1"){
			return GetBankruptPacksByStr(gameUtil.GetRemoteConfigValue("bankrupt_packs_nr1", "12"));
		}
		else if(roomGroupServerName == "ER1"){
			return GetBankruptPacksByStr(gameUtil.GetRemoteConfigValue("bankrupt_packs_er1", "23"));
		}else if(roomGroupServerName == "SR1"){
			return GetBankruptPacksByStr(gameUtil.GetRemoteConfigValue("bankrupt_packs_sr1", "12"));
		}else if(roomGroupServerName == "SR2"){
			return GetBankruptPacksByStr(gameUtil.GetRemoteConfigValue("bankrupt_packs_sr2", "23"));
		}else if(roomGroupServerName == "SR3"){
			return GetBankruptPacksByStr(gameUtil.GetRemoteConfigValue("bankrupt_packs_sr3", "23"));
		}else if(roomGroupServerName == "SR4"){
			return GetBankruptPacksByStr(gameUtil.GetRemoteConfigValue("bankrupt_packs_sr4", "24"));
		}
		else{
			return null;
		}
	}
	private ShopItem[] GetBankruptPacksByStr(string bankruptPacksStr){
		// Each character picks a pack through GetMappedBankruptPackType: "23" gives b3 and b2. A
		// string that isn't exactly two characters gives null.
		if(!string.IsNullOrEmpty(bankruptPacksStr) && bankruptPacksStr.Length == 2 && shopItems != null){
			ShopItem[] items = new ShopItem[2];
			for(int i=0; i < items.Length; i++){
				string bankruptType = GetMappedBankruptPackType(bankruptPacksStr[i].ToString());
				if(!string.IsNullOrEmpty(bankruptType)){
					foreach(ShopItem item in shopItems){
						if(item.type == bankruptType){
							items[i] = item;
							break;
						}
					}
				}				
			}
			return items;
		}
		return null;
	}
	private string GetMappedBankruptPackType(string originalType){
		// Unknown digits fall back to b1, so a bad config value still yields a pack.
		switch(originalType){
			case "1":
				return "b1";
			case "2":
				return "b3";
			case "3":
				return "b2";
			case "4":
				return "b4";
			default:
				return "b1";
		}
	}
	
	//log entry: orderID^type^date^result
	public void AddToPurchaseLog(string playerID, ShopItem shopItem, string purchaseOrderID, bool isResend, bool isSucess, string errorMessage){
		// A first report adds orderID^type^time^result. A resend instead finds the entry whose
		// leading characters equal the order ID and appends "~" plus the result, so one line
		// records every attempt. Errors are cut to 20 characters. Nothing is logged without an
		// order ID, a player ID and an item.
		if(!string.IsNullOrEmpty(purchaseOrderID)
			&& !string.IsNullOrEmpty(playerID) && shopItem != null){
			List<string> purchaseLogList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.PurchaseLogList);
			if(purchaseLogList == null){
				purchaseLogList = new List<string>();
			}
			int orderIDLength = purchaseOrderID.Length;
			string resultStr = string.Empty;
			if(isSucess){
				resultStr = "success";
			}else{
				resultStr = LimitErrorMessage(errorMessage);
			}
			if(!isResend){
				StringBuilder s = new StringBuilder();
				s.Append(purchaseOrderID);
				s.Append(purchaseLogDelimiter);
				s.Append(shopItem.type);
				s.Append(purchaseLogDelimiter);
				s.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
				s.Append(purchaseLogDelimiter);
				s.Append(resultStr);
				purchaseLogList.Add(s.ToString());	
			}else{
				for(int i=0; i < purchaseLogList.Count; i++){
					string log = purchaseLogList[i];
					string orderIDStr = log.Substring(0, orderIDLength);					
					if(orderIDStr == purchaseOrderID){
						log = log + "~" + resultStr;
						purchaseLogList[i] = log;
						break;
					}
				}
			}
			ShopPrefsUtil.SaveStringList(ShopPrefsUtil.PurchaseLogList, purchaseLogList);
		}
	}

	private string LimitErrorMessage(string errorMessage){
		if(!string.IsNullOrEmpty(errorMessage)){
			if(errorMessage.Length > 20){
				return errorMessage.Substring(0, 20);
			}else{
				return errorMessage;
			}
		}
		return string.Empty;
	}

	public IEnumerator CheckPurchaseLog(){
		// Uploads every log entry joined with backticks, with the trailing one removed. The stored
		// log is cleared on any non-empty reply, while HTTP errors or empty replies keep it for a
		// later call.
		List<string> purchaseLogList = ShopPrefsUtil.GetStringList(ShopPrefsUtil.PurchaseLogList);
		if(purchaseLogList != null && purchaseLogList.Count > 0){
			string pid = GameUtil.GetInstance().GetMySavedId();	
			StringBuilder sb = new StringBuilder();
			for(int i=0; i < purchaseLogList.Count; i++){
				sb.Append(purchaseLogList[i]);
				sb.Append("`");
			}
			if(sb.Length > 0){
				sb.Length = (sb.Length - 1);
			}

			WWWForm form = new WWWForm();
			form.AddField("pid", pid);
			string deviceType = "A";
			form.AddField("dev", deviceType);
			form.AddField("data", sb.ToString());
			WWW www = new WWW(APIUtil.APIServerUrl + "purchase_log_add.php", form);		
			yield return www;
			if(www.error == null){	
				string result = www.text;
				if(!string.IsNullOrEmpty(result)){
					purchaseLogList = new List<string>();
					ShopPrefsUtil.SaveStringList(ShopPrefsUtil.PurchaseLogList, purchaseLogList);
				}else{
					Debug.Log("failed to upload purchase log");
				}
			}else{
				Debug.Log("failed to upload purchase log");
			}
		}
	}
}
