/*
 * Connects Google Play billing callbacks to the shop. OnEnable subscribes the handler methods to
 * GoogleIABManager events, and OnDisable removes them. When a consume finishes, PurchaseProduct
 * buys ShopUtil.productToBuy with a random payload that it keeps in payLoadList.
 * purchaseSucceededEvent accepts a purchase only if its payload is in that list, then reports the
 * order to the server along with the data saved by the awaiting-verification callback. Inventory
 * results update ShopUtil prices and a visible GUIShop, and failures are tracked and shown in a
 * dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class GoogleIABEventListener : MonoBehaviour
	{
		
		/// <summary>
		/// Holds payloads issued by PurchaseProduct that have not been matched yet. Each one is
		/// removed when its purchase succeeds, so one payload validates only one purchase. OnEnable
		/// replaces the list with an empty one, which drops any payload still pending.
		/// </summary>
		private List<string> payLoadList;

		/// <summary>
		/// Set by purchaseCompleteAwaitingVerificationEvent and read by purchaseSucceededEvent, so
		/// that callback must come first or the server gets the previous values or empty ones.
		/// </summary>
		private string purchaseData = string.Empty;
		private string signature = string.Empty;

		void OnEnable()
		{
			payLoadList = new List<string> ();

			// Listens to all the events.  All event listeners MUST be removed in OnDisable
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		}

		void OnDisable()
		{
			// Remove all event handlers
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
		}

		void billingSupportedEvent()
		{
			// Starts an inventory query for the shop's item ids once billing is reported as
			// supported.
			GoogleIAB.queryInventory( ShopUtil.GetInstance().GetItemIdList() );
		}

		void billingNotSupportedEvent( string error ){
			Debug.Log("billingNotSupportedEvent: " + error);
		}

		void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus ){
			ShopUtil shopUtil = ShopUtil.GetInstance();
			shopUtil.billingSupported = true;

			// Update price:
			if (null != skus) {
				if (null != shopUtil) {
					shopUtil.UpdatePrices (skus);
				}
				// Refreshes the shop screen only when a GameObject named GUIShop exists and is
				// active in the hierarchy.
				GameObject go = GameObject.Find ("GUIShop");
				if (null != go
					&& go.gameObject.activeInHierarchy) {
					GUIShop s = go.GetComponent<GUIShop> ();
					if (null != s) {
						s.UpdatePrices ();
					}
				}
 		 	}
		}



		void queryInventoryFailedEvent( string error )
		{
			ShopUtil shopUtil = ShopUtil.GetInstance ();
			shopUtil.billingSupported = false;
		}


		void purchaseCompleteAwaitingVerificationEvent( string _purchaseData, string _signature )
		{
			purchaseData = _purchaseData;
			signature = _signature;
		}

		void purchaseSucceededEvent( GooglePurchase purchase )
		{
			ShopUtil shopUtil = ShopUtil.GetInstance ();

			// 判斷存在purchase的developerPayload在payLoadList的時候，移除payload，否則提示不合法操作
			if( purchase.developerPayload != string.Empty &&
				payLoadList.Contains( purchase.developerPayload ) ) {
				// The payload is removed before anything else, so a repeated success callback with
				// the same payload falls into the invalid branch.
				payLoadList.Remove( purchase.developerPayload );
				ShopItem itemBought = shopUtil.GetBoughtItem (purchase);
				// RB START
				shopUtil.timesRetried = 0;
				GameUtil.GetInstance ().TrackPurchaseEvent (itemBought, "purchase_success_store");
				// RB END
				// RB START - use member variable instead of purchase's.
				TellServerPurchased (itemBought, purchaseData, signature, purchase.orderId);
				// RB END
			} else {
				string[] buttons = { Localization.Get ("ok", true) };
				NativeDialogs.Instance.ShowMessageBox (Localization.Get ("shop", true), Localization.Get ("purchase_invalid", true), buttons, true, delegate(string button) {
				});
				GameUtil.GetInstance ().TrackEvent ("purchase_failed", "reason", "Invalid Payload");
			}
			// query inventory again
			GoogleIAB.queryInventory( shopUtil.GetItemIdList() );
		}

		public void TellServerPurchased ( ShopItem itemBought, string _purchaseData, string _signature, string _orderID )
		{
			ShopUtil shopUtil = ShopUtil.GetInstance ();
			MyPurchaseData myPurchaseData = new MyPurchaseData ( _orderID, itemBought.type, _purchaseData, _signature );
			if (null != myPurchaseData) {
				// The coroutine runs on this component, so deactivating or destroying its
				// GameObject stops the server report.
				StartCoroutine (shopUtil.TellServerBoughtCoin (itemBought, myPurchaseData, false));
			}
		}


		void purchaseFailedEvent( string error, int response )
		{
			// Only errors that contain "User cancel" count as cancellations; a null or empty error
			// is tracked as a failure. The dialog below appears in both cases.
			if( !string.IsNullOrEmpty(error) && error.Contains("User cancel") ) 
				GameUtil.GetInstance ().TrackEvent ("purchase_cancelled");
			else 
				GameUtil.GetInstance ().TrackEvent ("purchase_failed", "reason", "error");
			// query inventory again
			GoogleIAB.queryInventory( ShopUtil.GetInstance().GetItemIdList() );
			// restore productToPurchase, so button will refresh its status.
			ShopUtil shopUtil = ShopUtil.GetInstance ();
			shopUtil.PurchaseFailed ();

			string[] buttons = { Localization.Get ("ok", true) };
			NativeDialogs.Instance.ShowMessageBox (Localization.Get ("shop", true), Localization.Get("purchase_fail", true), buttons, true, delegate(string button) {
			});
		}
			

		void consumePurchaseSucceededEvent(GooglePurchase purchase)
		{
			// Both consume outcomes go on to PurchaseProduct, so the pending purchase starts
			// whether or not the earlier consume succeeded.
			PurchaseProduct ();
		}

		void consumePurchaseFailedEvent(string error)
		{
			PurchaseProduct ();
		}


		private void PurchaseProduct(){
			ShopUtil shopUtil = ShopUtil.GetInstance ();
			// An empty productToBuy means nothing is pending. Clearing it after starting the
			// purchase stops a later consume callback from buying the same product again.
			if (null != shopUtil && shopUtil.productToBuy != string.Empty) {
				string payload = GetGeneratePayload ();
				if( null == payLoadList){
					payLoadList = new List<string> ();
				}
				payLoadList.Add (payload);
				GoogleIAB.purchaseProduct (shopUtil.productToBuy, payload);
				shopUtil.productToBuy = string.Empty;
			}
		}

		private string GetGeneratePayload(){
			System.Text.StringBuilder builder = new System.Text.StringBuilder ();
			System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create ();
			byte[] buffer = new byte[1];
			// Builds 36 letters from A to Z. Rejected bytes add nothing, so the loop needs about
			// 36 × 256 / 234 ≈ 39 draws on average.
			while (builder.Length < 36) {
				rng.GetBytes (buffer);
				// 234 is the largest multiple of 26 that fits in a byte, so every letter is equally likely.
				if (buffer [0] < 234) {
					// For example, a byte of 27 gives 27 % 26 = 1, and 65 + 1 is 'B'.
					char c = (char)(65 + buffer [0] % 26);
					builder.Append (c);
				}
			}
			return builder.ToString ();
		}
	}
}
