/*
 * Shows the first purchase bonus and either opens the shop or closes.
 */
using UnityEngine;
using System.Collections;

public class DialogFirstPurchase : DialogBase
{
	public GUIMainMenu guiMainMenu;
	public UILabel lblBonusCoins;
	
	protected override void Start ()
	{
		base.Start();
		int bonus = ShopUtil.GetInstance().GetFirstPurchaseBonus(1);
		// The #,### format groups thousands, so 12000 shows as 12,000; a bonus of 0 gives an empty
		// label because the format has no required digit.
		lblBonusCoins.text = string.Format("{0:#,###}", bonus);
	}
	
	public void BtnChargeClicked() {
		guiMainMenu.BtnShopClicked();
		HideDialog(false);

		GameUtil.GetInstance().TrackEvent("go_to_shop", "from", "first_purchase_dialog");
	}
	
	public void BtnCloseClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
    }
	
	IEnumerator BtnCloseClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);
		HideDialog(false);
	}
}
