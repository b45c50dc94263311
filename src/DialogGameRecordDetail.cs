/*
 * Fills a game-record detail popup from one record's values, then makes the popup visible. Show
 * copies the ready-made strings into labels and looks up the opponent's name in saved rejoin data.
 * It formats the duration and rank points and picks the P1/P2 label for each side. GetReasonStr
 * works out the outcome from the localized status text and stores it in the shared isWon field.
 * The note object for the ER1 zone depends on that field. The OK button hides the popup after a
 * short delay.
 */
using UnityEngine;
using System.Collections;

public class DialogGameRecordDetail : MonoBehaviour {
	public UILabel lblDate;
	public UILabel lblZone;
	public UILabel lblStatus;
	public UILabel lblOpponentName;
	public UILabel lblDuration;
	public UILabel lblReason;
	public UILabel lblPlayerColor;
	public UILabel lblOpponentColor;
	public UILabel lblCoinResult;
	public UILabel lblRankPoint;
	public GameObject goLblNoteEatAddRoom;

	/// <summary>
	/// Shared between GetReasonStr, which writes it, and Show, which reads it. It starts true but
	/// is set again on every Show.
	/// </summary>
	private bool isWon = true;

	public void Show(string dateStr, string statusStr, Color statusColor, string zoneStr, string coinStr, string reason, long opponentID, int duration, bool isMeP1, long myRankPoint, int myRankPointChange, int itemIndex, string zoneCode){
		lblDate.text = dateStr;
		lblStatus.color = statusColor;
		lblStatus.text = statusStr;
		lblZone.text = zoneStr;
		lblCoinResult.text = coinStr;
		lblOpponentName.text = GetOpponentName(opponentID.ToString());
		lblDuration.text = GetDurationString(duration);

		if(isMeP1){
			lblPlayerColor.text = Localization.Get("record_p1");
			lblOpponentColor.text = Localization.Get("record_p2");
		}else{
			lblPlayerColor.text = Localization.Get("record_p2");
			lblOpponentColor.text = Localization.Get("record_p1");
		}

		// This call must run before the isWon check below, since GetReasonStr sets isWon (false
		// on a draw).
		lblReason.text = GetReasonStr(reason, lblStatus.text, itemIndex);

		// Positive changes get a blue "+" prefix, for example 12 becomes "[0000FF]+12[-]". Zero
		// and negative changes are red, for example "[FF0000]-5[-]", and 0 shows as a red "0".
		string rankPointChangeStr = myRankPointChange.ToString();
		if(myRankPointChange > 0){
			rankPointChangeStr = "[0000FF]+" + rankPointChangeStr + "[-]";
		}else{
			rankPointChangeStr = "[FF0000]" + rankPointChangeStr + "[-]";
		}

		// NGUI color tags make the base text black and reopen black after the colored change. For
		// example, 1500 and -5 render as "rank 1500(-5)" with only "-5" in red.
		lblRankPoint.text = "[000000]" + Localization.Get("rank_point") + " " + myRankPoint + "([-]" + rankPointChangeStr + "[000000])[-]";

		// The note is shown only when the game was won and the zone code passes IsEatRatioRoom.
		// Losses and draws hide it.
		if(isWon && IsEatRatioRoom(zoneCode)){
			goLblNoteEatAddRoom.SetActive(true);
		}else{
			goLblNoteEatAddRoom.SetActive(false);
		}

		if(!gameObject.activeInHierarchy){
			gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The test is an exact, case-sensitive string match on "ER1" and nothing else.
	/// </summary>
	private bool IsEatRatioRoom(string zoneCode){
		if(zoneCode == "ER1"){
			return true;
		}else{
			return false;
		}
	}

	/// <summary>
	/// Each saved entry is read as "id_name" and split on underscores, so only the text between the
	/// first and second underscore is returned as the name. Empty entries and entries with no
	/// underscore are skipped. If no entry matches, the numeric ID string itself is shown.
	/// </summary>
	private string GetOpponentName(string opponentID){
		string[] unamesArray = RejoinDataUtil.GetStringArray("onl", false);
		if(unamesArray != null && unamesArray.Length > 0){
			for(int i = 0; i < unamesArray.Length; i++){
				if(!string.IsNullOrEmpty(unamesArray[i])){
					string[] nameInfo = unamesArray[i].Split(new char[]{'_'});
					if(nameInfo != null && nameInfo.Length > 1){
						if(nameInfo[0] == opponentID){
							return nameInfo[1];
						}
					}
				}
			}
		}
		return opponentID;
	}

	/// <summary>
	/// The duration is in whole seconds. For example, 125 gives m=2 and s=5, so it shows "2" +
	/// minute unit + "5" + second unit. 60 gives 1 minute 0 seconds, and anything up to 59 shows
	/// seconds only.
	/// </summary>
	private string GetDurationString(int duration){
		if(duration > 59){
			int m = Mathf.FloorToInt((float)duration / 60f);
			int s = duration % 60;
			return m + Localization.Get("time_m") + s + Localization.Get("time_s");
		}else{
			return duration + Localization.Get("time_s");
		}
	}

	/// <summary>
	/// The outcome is found by comparing statusText with the localized "draw" and "win" strings, so
	/// the caller must pass exactly those strings. Any other status, including the gray disconnect
	/// status, counts as a loss.
	/// </summary>
	private string GetReasonStr(string reason, string statusText, int itemIndex){
		if(statusText == Localization.Get("draw")){
			isWon = false;
			return Localization.Get("record_draw");
		}

		if(statusText == Localization.Get("win")){
			isWon = true;
		}else{
			isWon = false;
		}

		// For each reason, a win puts the opponent prefix before the event, since the opponent
		// caused the end. A loss puts the "me" prefix before it.
		if(reason == "nor_end"){
			if(isWon){
				return Localization.Get("record_opponent") + Localization.Get("record_eat_all");
			}else{
				return Localization.Get("record_me") + Localization.Get("record_eat_all");
			}
		}else if(reason == "nor_tiup"){
			if(isWon){
				return Localization.Get("record_opponent") + Localization.Get("times_up");
			}else{
				return Localization.Get("record_me") + Localization.Get("times_up");
			}
		}else if(reason == "resign"){
			if(isWon){
				return Localization.Get("record_opponent") + Localization.Get("record_resign");
			}else{
				return Localization.Get("record_me") + Localization.Get("record_resign");
			}
		}else if(reason == "discon"){
			// Only the first record in the list (itemIndex 0) gets the combined "disconnect or
			// kill" wording. Other rows say kill only.
			string reasonStr = Localization.Get("record_kill");
			if(itemIndex == 0){
				reasonStr = Localization.Get("record_discon") + Localization.Get("or") + Localization.Get("record_kill");
			}

			if(isWon){
				return Localization.Get("record_opponent") + reasonStr;
			}else{
				return Localization.Get("record_me") + reasonStr;
			}
		}else if(reason == "r_dis"){
			if(isWon){
				return Localization.Get("record_opponent") + Localization.Get("record_discon");
			}else{
				return Localization.Get("record_me") + Localization.Get("record_discon");
			}
		}else if(reason == "bds"){
			return Localization.Get("record_serverp");
		}

		// An unrecognized reason leaves the reason label blank, but isWon has already been set
		// above.
		return string.Empty;
	}

	public void BtnOkClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnOkClickedCoroutine());
	}

	/// <summary>
	/// Deactivating the object also stops any other coroutines running on this component.
	/// </summary>
	private IEnumerator BtnOkClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		gameObject.SetActive(false);
	}

}
