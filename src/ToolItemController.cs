/*
 * Fills one tool-pack entry's pack, price and exchange labels from a shop item.
 */
using UnityEngine;

public class ToolItemController : MonoBehaviour
{
	public UILabel lblPack;
	public UILabel lblExchange;
	public UILabel lblPrice;
	
	public UISprite imgPackIcon;

	public void Init(ShopItem shopItem, string toolName)
	{
		if (shopItem != null)
		{
			lblPack.text = Localization.Get("signin_card") + " x " + shopItem.toolCount;
			lblPrice.text = GetPriceString(shopItem);
			lblExchange.text = shopItem.GetExchangeStringForTools(toolName);
		}
	}


	private string GetPriceString(ShopItem shopItem)
	{
		// Two decimals with grouping: 1234.5 shows as the currency code plus '1,234.50'.
		return shopItem.CurrencyCode + " " +  string.Format("{0:#,##0.00}", shopItem.price);
	}
}
