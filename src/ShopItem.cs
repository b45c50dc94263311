/*
 * Describes a purchasable pack (coins, price, type code and bonus) with helpers that format the
 * coins, the price and exchange-rate text. The CurrencyCode setter maps HKD, TWD, USD and CNY to
 * display prefixes and keeps any other value as given; the default is "US$". Type "t1" marks a
 * tool pack whose tool count equals its coins.
 */
using UnityEngine;

public class ShopItem
{
    public string id;
    public string type;
    public int coins;
    public float price;
    public int toolCount;
    private string currencyCode;
    public int orderID;
    public float bonusRate;
    public PromotionType promotionType;

    public string token = string.Empty;
    
    public ShopItem(string _id, string _type, int _coins, float _price, int _orderID)
    {
        id = _id;
        type = _type;
        coins = _coins;
        price = _price;
        currencyCode = "US$";//prefix
        orderID = _orderID;

        if(_type == "t1")
        {
            toolCount = coins;
        }
    }

    public string CurrencyCode
    {
        get { return currencyCode; }
        set
        {
            currencyCode = value;

            switch(currencyCode)
            {
                case "HKD":
                    currencyCode = "HK$";
                    break;
                case "TWD":
                    currencyCode = "NT$";
                    break;
                case "USD":
                    currencyCode = "US$";
                    break;
                case "CNY":
                    currencyCode = "RMB";
                    break;
            }
        }
    }

    public string GetCoinsString(string coinUnit)
    {
        // "#,###" prints nothing for 0; 12000 gives "12,000".
        return string.Format("{0:#,###}", coins) + " " + coinUnit;
    }

    public string GetPriceString()
    {
        return currencyCode + " " + string.Format("{0:#,##0.00}", price);
    }

    public string GetExchangeStringForCoins(int firstPurchaseBonus, string coinUnit)
    {
        int coinsToCount = coins;

        if (bonusRate > 0)
        {
            // Example: 1000 coins, bonusRate 0.2, a first-purchase bonus of 500 and price 2.99
            // give 1700 coins, 1700 / 2.99 = 568.56, floored to "US$1.00=568" plus the unit.
            coinsToCount += Mathf.RoundToInt(coins * bonusRate);
        }

        if (firstPurchaseBonus > 0)
        {
            coinsToCount += firstPurchaseBonus;
        }

        return currencyCode + "1.00=" + string.Format("{0:#,###}", Mathf.Floor(coinsToCount / price)) + coinUnit;
    }

    public string GetExchangeStringForTools(string toolName)
    {
        return "1" + toolName + "=" + currencyCode + string.Format("{0:0.00}", (price / toolCount));
    }

    public bool IsBankruptPack()
    {
        if (this.type == "b1" ||
            this.type == "b2")
        {
            return true;
        }

        return false;
    }

    public bool IsSubscription()
    {
        if (this.type == "s2")
        {
            return true;
        }

        return false;
    }

    public bool IsToolPack()
    {
        if (this.type == "t1")
        {
            return true;
        }

        return false;
    }
    
    public void SetBonusRateByBonusCoins(int bonusCoins)
    {
        // The rate is bonus over base: 200 bonus on 1000 coins gives 0.2, which
        // GetExchangeStringForCoins turns back into 200.
        bonusRate = bonusCoins * 1.0f / coins;
    }
}
