/*
 * Fills one row of the player's game-record list from the raw record of a game between two
 * players, seen from the local player's side. Init works out which player is local, flips win and
 * loss when the local player was P2, and colors and labels the result. It also adds this row's
 * result, coin change and rank change to the profile screen's totals. The info button later passes
 * the stored row values to the profile screen to open the detail view.
 */
using UnityEngine;
using System.Collections;

public class ItemGameRecordController : MonoBehaviour {
	public UILabel lblDate;
	public UILabel lblStatus;
	public UILabel lblZone;
	public UILabel lblCoinResult;
	public UILabel lblRankPointChange;

	private GUIProfile guiProfile;
	private int itemIndex;

	private bool isMeP1;

	private string reason = string.Empty;
	private long opponentID;
	private int duration;

	private long myRankPoint;
	private int myRankPointChange;

	private string zoneCode;

	public void Init(GUIProfile _guiProfile, GameUtil gameUtil, string roomName, long pid1, long pid2, string p1Result, int p1CoinChange, long p1Coins, int p2CoinChange, long p2Coins, string _reason, string zone, int ratio, string createdTimeStr, long myID, int _duration, long p1RankPoint, int p1RankPointChange, long p2RankPoint, int p2RankPointChange, int _itemIndex){
		zoneCode = zone;

		guiProfile = _guiProfile;
		reason = _reason;

		duration = _duration;

		itemIndex = _itemIndex;

		// Any myID other than pid1, including one that matches neither player, is treated as P2.
		if(pid1 == myID){
			isMeP1 = true;
		}else{
			isMeP1 = false;
		}

		lblDate.text = createdTimeStr;
		string statusStr = string.Empty;
		Color statusColor = new Color(0f, 0f, 0f);
		if(isMeP1){
			opponentID = pid2;
			myRankPoint = p1RankPoint;
			myRankPointChange = p1RankPointChange;
		}else{
			opponentID = pid1;
			myRankPoint = p2RankPoint;
			myRankPointChange = p2RankPointChange;

			// Only W and L are swapped to the local player's view. D and any other value stay as
			// they are.
			if(p1Result == "W"){
				p1Result = "L";
			}else if(p1Result == "L"){
				p1Result = "W";
			}
		}

		// The status string is the localized win, draw or lose text. The detail dialog later
		// compares it with these same strings to rebuild the outcome.
		if(p1Result == "W"){
			statusColor = new Color(0f, 0f, 1f);
			statusStr = Localization.Get("win");
			// Each branch passes exactly one 1 in the win, draw or loss position for this row.
			guiProfile.SetTotalRecords(1, 0, 0);
		}else if(p1Result == "D"){
			statusColor = new Color(0.23f, 0.43f, 0.23f);
			statusStr = Localization.Get("draw");
			guiProfile.SetTotalRecords(0, 1, 0);
		}else{
			// Losses caused by disconnects or the server reason are shown in gray with a
			// disconnect label, but still count as losses.
			if(reason == "discon" || reason == "r_dis" || reason == "bds"){
				statusColor = new Color(0.7f, 0.7f, 0.7f);
				statusStr = Localization.Get("record_dis");
			}else{
				statusColor = new Color(1f, 0f, 0f);
				statusStr = Localization.Get("lose");
			}

			guiProfile.SetTotalRecords(0, 0, 1);
		}

		lblStatus.color = statusColor;
		lblStatus.text = statusStr;
		lblRankPointChange.color = statusColor;

		if(myRankPointChange > 0){
			lblRankPointChange.text = "+" + myRankPointChange;
		}else {
			lblRankPointChange.text = myRankPointChange.ToString();
		}

		string zoneStr = gameUtil.GetRoomGroupNameByCode(zone);
		// A ratio above 1 adds a multiplier, for example ratio 2 gives the zone name, " 2" and the
		// localized "times" text.
		if(ratio > 1){
			zoneStr = zoneStr + " " + ratio + Localization.Get("times");
		}
		lblZone.text = zoneStr;

		string coinResultStr = "[000000]";
		if(isMeP1){
			// The "{0:#,###0}" format adds group separators, for example 12345 becomes "12,345"
			// and 0 becomes "0".
			coinResultStr = coinResultStr + string.Format("{0:#,###0}", p1Coins) + " ([-]";
			coinResultStr += GetCoinChangeString(p1CoinChange);
			coinResultStr += "[000000])[-]";

			// These totals are added to, so calling Init twice for the same record counts it
			// twice.
			guiProfile.TotalCoinChange += p1CoinChange;
			guiProfile.TotalRankPointChange += p1RankPointChange;
		}else{
			coinResultStr = coinResultStr + string.Format("{0:#,###0}", p2Coins) + " ([-]";
			coinResultStr += GetCoinChangeString(p2CoinChange);
			coinResultStr += "[000000])[-]";

			guiProfile.TotalCoinChange += p2CoinChange;
			guiProfile.TotalRankPointChange += p2RankPointChange;
		}

		lblCoinResult.text = coinResultStr;
	}

	/// <summary>
	/// For example, 1500 becomes "[0000FF]+1,500[-]" and -200 becomes "[FF0000]-200[-]". Zero has
	/// no color tag.
	/// </summary>
	private string GetCoinChangeString(int coinChange){
		if(coinChange > 0){
			return "[0000FF]+" + string.Format("{0:#,###0}", coinChange) + "[-]";
		}else if(coinChange < 0){
			return "[FF0000]" + string.Format("{0:#,###0}", coinChange) + "[-]";
		}else{
			return string.Format("{0:#,###0}", coinChange) + "[-]";
		}
	}

	public void BtnInfoClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnInfoClickedCoroutine());
	}

	private IEnumerator BtnInfoClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		if(guiProfile != null){
			// The arguments are in the same order as the parameters of
			// DialogGameRecordDetail.Show.
			guiProfile.BtnInfoClicked(lblDate.text, lblStatus.text, lblStatus.color, lblZone.text, lblCoinResult.text, reason, opponentID, duration, isMeP1, myRankPoint, myRankPointChange, itemIndex, zoneCode);
		}
	}

}
