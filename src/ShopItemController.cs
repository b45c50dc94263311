/*
 * Drives one coin-pack entry in the shop. It fills the coin, exchange and price labels, shows
 * first-purchase, limited-time promotion and bankrupt-pack badges, and sets the entry's vertical
 * slot from the item's orderID. SetLimitedTimePromotion lays out its label by whether the
 * first-purchase badge is already active, so SetFirstPurchaseBonus must run before it.
 * SetFirstPurchaseBonus and SetBankruptBonus only ever show their badges; hiding happens
 * elsewhere.
 */
using UnityEngine;

public class ShopItemController : MonoBehaviour 
{
	public UILabel lblCoins;
	public UILabel lblExchange;
	public UILabel lblPrice;
	
	public UISprite imgCoinPack;
	
	public GameObject goFirstPurchase;
	public UILabel lblFirstPurchaseBonus;

	public GameObject goLimitedTimePromotion;
	public UILabel lblLimitedTimePromotionRate;
	public UISprite imgLimitedTimePromotionType;
	public UILabel lblLimitedTimePromotionType;
	public UILabel lblLimitedTImeBonusCoins;

	public GameObject goBankruptPack;
	public UILabel lblBankruptBonusCoins;

	/// <summary>
	/// Coin count of the pack, set by the caller; nothing in this class reads it.
	/// </summary>
	public int coin;
	
	void Awake()
	{
		// Starts with the badge hidden, so only a positive SetFirstPurchaseBonus shows it.
		HideFirstPurchaseBonus();
	}

	public void RefreshExhangeStr(ShopItem shopItem, int firstPurchaseBonus, string coinUnit)
	{
		if (shopItem != null)
		{
			lblExchange.text = shopItem.GetExchangeStringForCoins(firstPurchaseBonus, coinUnit);
		}
	}
	
	public void HideFirstPurchaseBonus()
	{
		goFirstPurchase.SetActive(false);
	}
	
	public void SetFirstPurchaseBonus(int bonusCoins)
	{
		if (bonusCoins > 0)
		{
			goFirstPurchase.SetActive(true);
			// Resets the badge to y 0, undoing an earlier shift to -20.2 from the promotion or
			// bankrupt layouts.
			goFirstPurchase.transform.localPosition = new Vector3(goFirstPurchase.transform.localPosition.x, 0.0f, goFirstPurchase.transform.localPosition.z);
			// '#,###' groups thousands, so 12000 becomes '12,000'.
			lblFirstPurchaseBonus.text = string.Format("{0:#,###}", bonusCoins) + " " + Localization.Get("coin");
		}
	}

	/// <summary>
	/// Moves the badge down to -20.2 and the bankrupt bonus label up to 8.3 so that both fit in the
	/// entry.
	/// </summary>
	public void SetFirstPurchasePositionForBankruptBonusPack()
	{
		goFirstPurchase.transform.localPosition = new Vector3(goFirstPurchase.transform.localPosition.x, -20.2f, goFirstPurchase.transform.localPosition.z);
		lblBankruptBonusCoins.transform.localPosition = new Vector3(lblBankruptBonusCoins.transform.localPosition.x, 8.3f, lblBankruptBonusCoins.transform.localPosition.z);
	}

	public void SetLimitedTimePromotion(ShopItem shopItem)
	{
		if (shopItem != null && shopItem.bonusRate > 0f)
		{
			goLimitedTimePromotion.SetActive(true);
			
			// Shows the rate as a whole percentage: 0.25 gives '25'.
			lblLimitedTimePromotionRate.text = string.Format ("{0:###}", shopItem.bonusRate * 100);
			// Bonus coins are coins times rate, rounded: 10000 coins at 0.25 give '2,500'.
			lblLimitedTImeBonusCoins.text = Localization.Get("shop_give") + " " + string.Format("{0:#,###}", Mathf.RoundToInt(shopItem.coins * shopItem.bonusRate)) + " " + Localization.Get("coin");

			if (shopItem.promotionType == PromotionType.Popular)
			{
				imgLimitedTimePromotionType.spriteName = "promotion_icon_1";
				lblLimitedTimePromotionType.text = Localization.Get("shop_popular");
				imgLimitedTimePromotionType.gameObject.SetActive(true);
			}
			else if (shopItem.promotionType == PromotionType.Suggested)
			{
				imgLimitedTimePromotionType.spriteName = "promotion_icon_2";
				lblLimitedTimePromotionType.text = Localization.Get("shop_suggested");
				imgLimitedTimePromotionType.gameObject.SetActive(true);
			}
			else
			{
				imgLimitedTimePromotionType.gameObject.SetActive(false);
			}
			
			// activeInHierarchy is also false while a parent is inactive; in that case the label
			// takes the no-badge position.
			if (goFirstPurchase.activeInHierarchy == true)
			{
				goFirstPurchase.transform.localPosition = new Vector3(goFirstPurchase.transform.localPosition.x, -20.2f, goFirstPurchase.transform.localPosition.z);
				lblLimitedTImeBonusCoins.transform.localPosition = new Vector3(lblLimitedTImeBonusCoins.transform.localPosition.x, 8.3f, lblLimitedTImeBonusCoins.transform.localPosition.z);
			}
			else
			{
				lblLimitedTImeBonusCoins.transform.localPosition = new Vector3(lblLimitedTImeBonusCoins.transform.localPosition.x, -7.0f, lblLimitedTImeBonusCoins.transform.localPosition.z);
			}
		}
		else 
		{
			goLimitedTimePromotion.SetActive(false);
		}
	}
	
	/// <summary>
	/// Restores the no-badge label position after the first-purchase badge has been hidden.
	/// </summary>
	public void RefreshLimitedPromotionLabelPosition()
	{
		lblLimitedTImeBonusCoins.transform.localPosition = new Vector3(lblLimitedTImeBonusCoins.transform.localPosition.x, -7.0f, lblLimitedTImeBonusCoins.transform.localPosition.z);
	}

	public void SetBankruptBonus(ShopItem shopItem)
	{
		// With no positive rate, the bankrupt badge is left in its current state.
		if (shopItem != null && shopItem.bonusRate > 0f)
		{
			goBankruptPack.SetActive(true);

			lblBankruptBonusCoins.text = Localization.Get("shop_give") + " " + string.Format("{0:#,###}", Mathf.RoundToInt(shopItem.coins * shopItem.bonusRate)) + " " + Localization.Get("coin");
		}
	}
	
	public void SetPosition(int[] shopItemPositions, ShopItem shopItem, bool isBankrupted)
	{
		if (shopItemPositions != null && shopItem != null)
		{
			int targetPosition = 0;
			
			int shopItemOrderID = shopItem.orderID;

			// Bankrupted lists use index orderID + 3 and normal lists use orderID - 1, so orderID
			// 1 takes slot 0 normally and slot 4 when bankrupted.
			if (isBankrupted)
			{
				if (shopItemOrderID > 0 && (shopItemOrderID + 3) < shopItemPositions.Length)
				{
					targetPosition = shopItemPositions[shopItemOrderID + 3];
				}
			}
			else if (shopItemOrderID > 0 && shopItemOrderID <= shopItemPositions.Length)
			{
				targetPosition = shopItemPositions[shopItemOrderID - 1];
			}
			
			// An orderID outside the allowed range falls back to y 0.
			transform.localPosition = new Vector3(transform.localPosition.x, targetPosition, transform.localPosition.z);
		}
	}
}
