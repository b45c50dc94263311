/*
 * One store purchase record plus its retry count, converted to and from strings joined by a
 * multi-character separator. Records built from purchase data and signature, or from a receipt,
 * are written with ToSaveString. The two-string constructor restores a saved record together with
 * its retry entry. AddRetryCount rewrites the matching entry in the list kept through
 * ShopPrefsUtil.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyPurchaseData  {
	private int retryCount;
	
	private string orderID = string.Empty;
	private string shopItemType = string.Empty;
	private string purchaseData = string.Empty;
	private string signature = string.Empty;
	private string receipt = string.Empty;
	/// <summary>
	/// Separator for both save formats; a field that contains it would split into wrong parts.
	/// </summary>
	private string splitter = "-#-%";

	private MyPurchaseData () {}
	public MyPurchaseData(string _orderID, string _shopItemType, string _purchaseData, string _signature) {
		this.orderID = _orderID;
		this.shopItemType = _shopItemType;
		this.purchaseData = _purchaseData;
		this.signature = _signature;
	}
	public MyPurchaseData(string _orderID, string _shopItemType, string _receipt) {
		this.orderID = _orderID;
		this.shopItemType = _shopItemType;
		this.receipt = _receipt;
	}
	/// <summary>
	/// Rebuilds a record from ToSaveString output plus a ToRetryDataString entry. Both strings must
	/// pass the length checks and the first must split into at least four parts; otherwise every
	/// field stays empty and the retry count is 0. The receipt is not restored.
	/// </summary>
	public MyPurchaseData (string purchaseDataStr, string retryDataStr) {
		if (string.IsNullOrEmpty(purchaseDataStr) == false && purchaseDataStr.Length > 10 &&
			string.IsNullOrEmpty(retryDataStr) == false && retryDataStr.Length > 5) {
			string[] stackArray = purchaseDataStr.Split (new string[]{splitter}, System.StringSplitOptions.None);
			if (stackArray != null && stackArray.Length > 3 && retryDataStr != null && retryDataStr.Length > 1) {
				orderID = stackArray[0];
				shopItemType = stackArray[1];
				purchaseData = stackArray[2];
				signature = stackArray[3];
				GetRetryCountByString (retryDataStr);
			}
		}
	}
	public string OrderID {
		get { return orderID; }
	}
	public string ShopItemType {
		get { return shopItemType; }
	}
	public string PurchaseData {
		get { return purchaseData; }
	}
	public string Signature {
		get { return signature; }
	}
	public string Receipt {
		get { return receipt; }
	}
	public int RetryCount {
		get { return retryCount; }
	}
	/// <summary>
	/// Reads the count only when the entry is longer than 10 characters, splits into exactly two
	/// parts and its first part equals orderID. Otherwise, or when the number fails to parse, the
	/// count is 0.
	/// </summary>
	private int GetRetryCountByString (string retryCountStr) {
		retryCount = 0;
		if (retryCountStr.Length > 10) {
			string[] stackArray = retryCountStr.Split (new string[]{splitter}, System.StringSplitOptions.None);
			if (stackArray != null && stackArray.Length == 2 && stackArray[0] == orderID) {
				int.TryParse(stackArray[1], out retryCount);
				return retryCount;
			}
		}
		return retryCount;
	}
	/// <summary>
	/// Increments the count in memory, then rewrites only the first stored entry with the same
	/// order id. If no entry matches, nothing is saved.
	/// </summary>
	public void AddRetryCount () {
		retryCount++;
		List<string> retryDataListStr = ShopPrefsUtil.GetStringList("rd", false);
		if (string.IsNullOrEmpty(orderID) == false && retryDataListStr != null && retryDataListStr.Count > 0) {
			for (int index = 0; index < retryDataListStr.Count; index++) {
				string[] stackArray = retryDataListStr[index].Split (new string[]{splitter}, System.StringSplitOptions.None);
				if (stackArray != null && stackArray.Length == 2 && stackArray[0] == orderID) {
					string newRetryDataStr = ToRetryDataString();
					retryDataListStr[index] = newRetryDataStr;
					ShopPrefsUtil.SaveStringList("rd", retryDataListStr, false);
					break;
				}
			}
		}
	}
	/// <summary>
	/// The receipt is not part of this saved form.
	/// </summary>
	public string ToSaveString () {
		return orderID + splitter + shopItemType + splitter + purchaseData + splitter + signature;
	}
	public string ToRetryDataString () {
		return orderID + splitter + retryCount;
	}
}
