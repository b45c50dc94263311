/*
 * A referral help dialog. On start it fills a localized template with values from the shared
 * referral data; it closes after a click and a 0.1 s delay. Without referral data the label keeps
 * its existing text.
 */
using UnityEngine;
using System.Collections;

public class DialogReferralHelp : DialogBase {
	public UILabel lblMessage;
	
	protected override void Start () {
		base.Start();
		GameUtil gameUtil = GameUtil.GetInstance();
		if (gameUtil.referralData != null)
		{
			ReferralData referralData = gameUtil.referralData;
			System.Text.StringBuilder message = new System.Text.StringBuilder(Localization.Get("refer_help"));
			
			// Placeholders #1 to #9 are filled in order with the player's reward, the referee's
			// reward, the referral limit, and bonus tiers 0 to 5. Each coin amount is formatted by
			// GetFormatedCoinString.
			message.Replace("#1", referralData.GetFormatedCoinString(referralData.MyReward));
			message.Replace("#2", referralData.GetFormatedCoinString(referralData.RefereeReward));
			message.Replace("#3", referralData.ReferralLimit.ToString());
			message.Replace("#4", referralData.GetFormatedCoinString(referralData.GetBonus(0)));
			message.Replace("#5", referralData.GetFormatedCoinString(referralData.GetBonus(1)));
			message.Replace("#6", referralData.GetFormatedCoinString(referralData.GetBonus(2)));
			message.Replace("#7", referralData.GetFormatedCoinString(referralData.GetBonus(3)));
			message.Replace("#8", referralData.GetFormatedCoinString(referralData.GetBonus(4)));
			message.Replace("#9", referralData.GetFormatedCoinString(referralData.GetBonus(5)));
			
			lblMessage.text = message.ToString();
		}
	}
	
	public void BtnCloseClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
	}
	private IEnumerator BtnCloseClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		HideDialog(false);
	}
}
