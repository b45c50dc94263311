/*
 * Holds one referral row's indicator sprites, number labels and bonus label.
 */
using UnityEngine;

public class ReferralIndicatorRowController : MonoBehaviour {
	public UISprite[] imgReferIndicators;
	public UILabel[] lblReferIndicators;
	public UILabel lblReferBonusStr;
}
