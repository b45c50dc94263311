/*
 * Fills a gift's label from a DailyRewardReward: the count for ID 0 (coins), and "0" for any other
 * ID.
 */
using UnityEngine;

public class DailyRewardConsecutiveSignGift : MonoBehaviour {

	public UISprite ImgIcon;
	public UILabel lblContent;
	public UITexture ImgLine;

	public void SetContent(DailyRewardReward reward) {
		if(reward.ID == 0) {
			// coin
			lblContent.text = reward.Count.ToString();
		}
		else {
			// ticket
			lblContent.text = "0";
		}
	}
}
