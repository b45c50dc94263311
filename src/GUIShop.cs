using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;

public class GUIShop : GUIBase
{
	public GUIMainMenu guiMainMenu;
	public DialogFreeCoins dialogFreeCoins;
	public DialogDailyReward dialogDailyReward;
	public DialogMessage2 dialogMessage2;
	public DialogPurchasing dialogPurchasing;
	
	public ShopItemController[] shopItemControllers;
	private List<ShopItem> shopItems;
	
	public ToolItemController[] toolItemControllers;
	
	public GameObject[] panels;
	public UISprite[] imgTabs;
	public UISprite[] imgText;

	public UILabel lblVIPWeeklyPrice;
	public UILabel lblPrivacyPolicy;
    public UILabel lblTermsOfUse;

    public UILabel lblVIPNote;
	
	public GamePage pageToGoBack = GamePage.Shop;

	private int[] shopItemPositions;
	private bool isBankrupted = false;
	private bool hasStarted = false;
	
	private ShopUtil shopUtil;
	
	void Start()
	{
		shopUtil = ShopUtil.GetInstance();

		if (!gameUtil.hasInitedGameCongfigsFromPHP) {
			shopUtil.InitFirstPurchaseBonus(shopUtil.GetFirstPurchaseBonusStr());
			shopUtil.InitBankruptBonusPacks(shopUtil.GetBankruptPackBonusStr());
		}

		InitList();
		SetThingsOnEnable();

		hasStarted = true;
			
		lblPrivacyPolicy.text = "[u]" + Localization.Get("privacy_policy") + "[/u]";
        lblTermsOfUse.text = "[u]" + Localization.Get("terms_of_use") + "[/u]";

		if (shopUtil.billingSupported == false && Localization.language == "SimplifiedChinese")
		{
			shopUtil.InitProducts(true);
		}

		string vipNote = Localization.Get("vip_note");
		vipNote = vipNote.Replace("#", "Play 商店");
		lblVIPNote.text = vipNote;

        if (shopUtil.targetBankruptPackType != string.Empty)
        {
            AutoBuyBankruptPack();
        }
	}

	void OnEnable()
	{
		if (shopItemPositions == null)
		{
			shopItemPositions = new int [] {
				0, -115, -230, -345, -460, -575, -690, -805, -920, -1035
			};
		}
		
		if (gameUtil == null)
		{
			gameUtil = GameUtil.GetInstance();
		}
		
		if (shopUtil == null)
		{
			shopUtil = ShopUtil.GetInstance();
		}

		if (shopUtil.IsLimitedTimePromotionExpired() && hasStarted)
		{
			HideLimitedTimePromotions();
		}

		RefreshBankruptBonusPacks();
		
		if (hasStarted)
		{
			SetThingsOnEnable();
		}
	}

	public void RefreshBankruptBonusPacks()
	{
		if (gameUtil == null)
		{
			gameUtil = GameUtil.GetInstance();
		}
		
		// show the bankrupt packs if the player has 200 coins or less on hand
		isBankrupted = (gameUtil.GetCoinsFromSave() <= 200);
		
		if (isBankrupted == true) 
		{
			shopItemControllers[6].gameObject.SetActive(true);
			shopItemControllers[7].gameObject.SetActive(true);
			shopItemControllers[8].gameObject.SetActive(true);
			shopItemControllers[9].gameObject.SetActive(true);

			if (hasStarted == true)
			{
				RefreshShopItemPositions();
			}
		}
		else if (shopItemControllers[6].gameObject.activeInHierarchy == true)
		{
			shopItemControllers[6].gameObject.SetActive(false);
			shopItemControllers[7].gameObject.SetActive(false);
			shopItemControllers[8].gameObject.SetActive(false);
			shopItemControllers[9].gameObject.SetActive(false);
			
			RefreshShopItemPositions();
		}
	}
	
	private void SetThingsOnEnable()
	{
		if (pageToGoBack == GamePage.DailyReward)
		{
			SwitchPanel(2);
		}
		else
		{
			SwitchPanel(0);
		}
	}


	#if UNITY_ANDROID

	void Update()
	{
		if (dialogFreeCoins.IsDisplaying == false && Input.GetKeyUp(KeyCode.Escape))
		{
			BtnBackClicked();
		}
	}

	#endif


	private void InitList()
	{
		if (shopUtil.shopItems != null && shopUtil.shopItems.Count > 9)
		{
			ShopItem shopItem;
			ShopItemController shopItemController;
			
			string coinUnit = Localization.Get("coin");
			
			bool needFirstPurchaseBonus = AdsUtil.GetInstance().displayAds;
			int currentFirstPurchaseBonus = 0;
			
			for (int i = 0; i < 10; i++)
			{
				if (i < shopItemControllers.Length)
				{
					currentFirstPurchaseBonus = 0;
					
					shopItem = shopUtil.shopItems[i];
					shopItemController = shopItemControllers[i];
					
					shopItemController.coin = shopItem.coins;
					shopItemController.lblCoins.text = shopItem.GetCoinsString(coinUnit);
					shopItemController.lblPrice.text = shopItem.GetPriceString();
					
					if (i < 6)
					{
						shopItemController.imgCoinPack.spriteName = "coin" + (i + 1);
						
						if (needFirstPurchaseBonus == true)
						{
							currentFirstPurchaseBonus = shopUtil.GetFirstPurchaseBonus(i);
							shopItemController.SetFirstPurchaseBonus(currentFirstPurchaseBonus);
						}
						
						shopItemController.SetLimitedTimePromotion(shopItem);
					}
					else if (i < 10)
					{
						shopItemController.imgCoinPack.spriteName = "coin_bp";
						shopItemController.SetBankruptBonus(shopItem);
						
						if (needFirstPurchaseBonus == true)
						{
							currentFirstPurchaseBonus = shopUtil.GetFirstPurchaseBonus(i);
							shopItemController.SetFirstPurchaseBonus(currentFirstPurchaseBonus);

							if (currentFirstPurchaseBonus > 0)
							{
								shopItemController.SetFirstPurchasePositionForBankruptBonusPack();
							}
						}
					}
					
					shopItemController.RefreshExhangeStr(shopItem, currentFirstPurchaseBonus, coinUnit);
					
					// using UIEventListener instead of UIEventTrigger to avoid infinitlely added listeners
					UIEventListener.Get(shopItemController.gameObject).onClick += ShopItemClicked;
				}
			}
			
			RefreshShopItemPositions();
			InitSubscriptionInfoDisplay();
			InitToolsInfoDisplay();
		}
	}

	private void RefreshShopItemPositions()
	{
		if (shopUtil.shopItems != null && shopUtil.shopItems.Count > 0)
		{
			ShopItem shopItem;
			ShopItemController shopItemController;
			
			for (int i = 0; i < 6; i++)
			{
				shopItem = shopUtil.shopItems[i];
				shopItemController = shopItemControllers[i];
				
				shopItemController.SetPosition(shopItemPositions, shopItem, isBankrupted);
			}
		}
	}

	private void InitSubscriptionInfoDisplay()
	{
		if (shopUtil.shopItems != null && shopUtil.shopItems.Count > 10)
		{
			ShopItem shopItem = shopUtil.shopItems[10];

			if (shopItem != null)
			{
				lblVIPWeeklyPrice.text = shopItem.GetPriceString();
			}
		}
	}

	private void InitToolsInfoDisplay()
	{
		if (shopUtil.shopItems != null && shopUtil.shopItems.Count > 11)
		{
			string signinCard = Localization.Get("card_count") + Localization.Get("signin_card");

			ShopItem shopItem = shopUtil.shopItems[11];

			if (shopItem != null)
			{
				toolItemControllers[0].Init(shopItem, signinCard);

				// using UIEventListener instead of UIEventTrigger to avoid infinitlely added listeners
				UIEventListener.Get(toolItemControllers[0].gameObject).onClick += ShopItemClicked;
			}
		}
	}
	
	private void HideLimitedTimePromotions()
	{
		ShopItemController shopItemController;
		for (int i = 0; i < shopItemControllers.Length; i++)
		{
			shopItemController = shopItemControllers[i];
			shopItemController.goLimitedTimePromotion.SetActive(false);
		}
		
		RefreshShopItemPositions();
	}
	
	private void ShopItemClicked(GameObject sender)
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(ShopItemClickedCoroutine(sender));
	}

	private IEnumerator ShopItemClickedCoroutine(GameObject sender)
	{
		yield return new WaitForSeconds(0.1f);

		if (this.shopUtil.billingSupported == true)
		{
			int coinIndex = int.Parse(sender.name);
			if (coinIndex < shopUtil.shopItems.Count)
			{
				BuyItem(shopUtil.shopItems[coinIndex]);
			}
		}
		else
		{
			Debug.Log ("billing not supported");
		}
	}

	public void BuyItem(ShopItem item)
	{
		if (shopUtil.IsLimitedTimePromotionExpired())
		{
			HideLimitedTimePromotions();

			string[] buttonNames = new string[]{Localization.Get("ok"), Localization.Get("cancel")};
			NativeDialogs.Instance.ShowMessageBox(Localization.Get("shop"), Localization.Get("promo_expire"), buttonNames, true, delegate(string button) {
				if (button == buttonNames[0])
				{
					BuyItem(item);
				}
			});
		}
		else
		{
			if (item != null)
			{
				shopUtil.productToBuy = item.id;

				FirebaseAnalytics.LogEvent("purchase_start",
			        new Parameter("item", item.id));

				Prime31.GoogleIAB.consumeProduct(item.id);

				shopUtil.dialogPurchasing = dialogPurchasing;
			}
		}
	}
	
	public void UpdatePrices()
	{
		if (shopUtil == null) { shopUtil = ShopUtil.GetInstance(); }
		
		if (shopUtil != null && shopUtil.shopItems != null && shopUtil.shopItems.Count > 0 && shopItemControllers != null)
		{
			for (int i = 0; i < shopUtil.shopItems.Count; i++)
			{
				if (i < shopItemControllers.Length)
				{	
					shopItemControllers[i].lblPrice.text = shopUtil.shopItems[i].GetPriceString();
				}
			}

			if (shopUtil.shopItems.Count > 10)
			{
				lblVIPWeeklyPrice.text = shopUtil.shopItems[10].GetPriceString();
			}
		}
	}

	public void RemoveFirstPurchaseItems()
	{
		for (int i = 0; i < shopUtil.shopItems.Count; i++)
		{
			if (i < shopItemControllers.Length)
			{
				ShopItemController controller = shopItemControllers[i];
				controller.HideFirstPurchaseBonus();
				controller.RefreshLimitedPromotionLabelPosition();
			}
		}
	}

	private void SwitchPanel(int panelIndex)
	{
		string tabActive = "tab_active";
		string tabInactive = "tab_inactive";

		for (int i = 0; i < panelIndex; i++)
		{
			imgTabs[i].spriteName = tabInactive;	
			imgText[i].color = Color.gray;
			panels[i].SetActive(false);
		}

		imgTabs[panelIndex].spriteName = tabActive;
		panels[panelIndex].SetActive(true);
		imgText[panelIndex].color = Color.white;

		for (int i = panelIndex + 1; i < 3; i++)
		{
			imgTabs[i].spriteName = tabInactive;	
			imgText[i].color = Color.gray;
			panels[i].SetActive(false);
		}
	}
	
	public void BtnTab1Clicked()
	{
		audioUtil.PlayButtonClickSound();
		SwitchPanel(0);
		guiGeneralPanelTop.ShowWhitePaperBackground(false);
	}
	
	public void BtnTab2Clicked()
	{
		audioUtil.PlayButtonClickSound();
		SwitchPanel(1);
		guiGeneralPanelTop.ShowWhitePaperBackground(true);
	}
	
	public void BtnTab3Clicked()
	{
		audioUtil.PlayButtonClickSound();
		SwitchPanel(2);
		guiGeneralPanelTop.ShowWhitePaperBackground(true);
	}

	public override void BtnBackClicked()
	{
		base.BtnBackClicked();
	}
	
	protected override IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		guiMainMenu.guiGeneralPanelTop.HideCurrentPage();
		gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);

		if (pageToGoBack == GamePage.DailyReward)
		{
			dialogDailyReward.ShowDialog(true);
		}
		
		pageToGoBack = GamePage.Shop;
	}

	public void BtnSupportMailClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnSupportMailClickedCoroutine());
	}
	
	private IEnumerator BtnSupportMailClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);

		gameUtil.SendEmail(true, string.Empty, shopUtil.orderIDCached);
	}

	public void BtnVIPMonthlyClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnVIPMonthlyClickedCoroutine());
	}

	private IEnumerator BtnVIPMonthlyClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);

		ShopItem tagetShopItem = null;
		foreach (ShopItem item in shopUtil.shopItems)
		{
			if (item.type.Equals("s2"))
			{
				tagetShopItem = item;
				break;
			}
		}
		
		if (tagetShopItem != null)
		{
			BuyItem(tagetShopItem);
		}
	}

	public void BtnPrivacyPolicyClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnPrivacyPolicyClickedCoroutine());
	}
	
	private IEnumerator BtnPrivacyPolicyClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);

		gameUtil.BrowsePrivacyPolicyWebPage();
	}

	public void BtnTermsOfUseClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnTermsOfUseClickedCoroutine());
	}
	
	private IEnumerator BtnTermsOfUseClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		gameUtil.BrowseTermsOfUseWebPage();
    }

    private void AutoBuyBankruptPack()
    {
        string targetBankruptPackType = shopUtil.targetBankruptPackType;
        shopUtil.targetBankruptPackType = string.Empty;

        ShopItem bankruptPack = shopUtil.GetShopItemByType(targetBankruptPackType);
        BuyItem(bankruptPack);
    }
}
