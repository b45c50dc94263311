using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The profile page. Each time it is shown it loads the player's recent online games from the web
/// API, makes one record row per game and shows the totals of those games. It shows the player's
/// photo, which a tap changes to a picture picked on the device.
/// </summary>
public class GUIProfile : GUIBase {
	public GUIMainMenu guiMainMenu;
	public DialogGameRecordDetail dialogGameRecordDetail;

	public GameObject itemGameRecordPrefab;
	public UIGrid gridGameRecords;

	public UILabel lblTotalRecords;
	public UILabel lblTotalCoinChange;
	public UILabel lblTotalRankPointChange;
	public UITexture imgPhoto;

	private List<ItemGameRecordController> recordItemList = new List<ItemGameRecordController>();

	private int totalWin = 0;
	private int totalDraw = 0;
	private int totalLose = 0;

	public bool HasChangedPhoto { get; set; }
	public int TotalCoinChange { get; set; }
	public int TotalRankPointChange { get; set; }

	void OnEnable() {
		imgPhoto.mainTexture = guiMainMenu.imgPhoto.mainTexture;
		StartCoroutine(LoadGameRecords());
	}

	void Update() {
		if(Input.GetKeyUp(KeyCode.Escape)){
			BtnBackClicked();
		}
	}

	/// <summary>
	/// Asks get_records.php for my recent games, newest first. An error or an empty reply leaves
	/// the list empty and the totals at zero.
	/// </summary>
	private IEnumerator LoadGameRecords() {
		RemoveGameRecordItems();
		ShowTotals();

		string url = APIUtil.APIServerUrl + "get_records.php?i=" + gameUtil.myId;
		WWW www = new WWW(url);

		yield return www;

		if(www.error == null){
			string text = www.text;
			if(text != null && !text.Equals(string.Empty)){
				JSONNode rootNode = JSON.Parse(text);

				if(rootNode != null){
					BuildGameRecords(rootNode["records"]);
				}
			}
		}

		ShowTotals();
	}

	/// <summary>
	/// Rows are named by their index, zero-padded, so the grid keeps the server's order. Index 0 is
	/// the latest game.
	/// </summary>
	private void BuildGameRecords(JSONNode records) {
		long myID = 0;
		long.TryParse(gameUtil.myId, out myID);

		for(int i = 0; i < records.Count; i++){
			JSONNode record = records[i];

			GameObject itemObj = GameObject.Instantiate(itemGameRecordPrefab) as GameObject;
			itemObj.transform.parent = gridGameRecords.transform;
			itemObj.transform.localPosition = Vector3.zero;
			itemObj.transform.localScale = itemGameRecordPrefab.transform.localScale;
			itemObj.name = string.Format("Record{0:D2}", i);

			ItemGameRecordController item = itemObj.GetComponent<ItemGameRecordController>();
			// Init adds this game to the totals.
			item.Init(this, gameUtil, (string)record["room"], record["pid1"].AsLong, record["pid2"].AsLong,
				(string)record["p1_result"], record["p1_coin_change"].AsInt, record["p1_coins"].AsLong,
				record["p2_coin_change"].AsInt, record["p2_coins"].AsLong, (string)record["reason"],
				(string)record["zone"], record["ratio"].AsInt, (string)record["created"], myID,
				record["duration"].AsInt, record["p1_rank_point"].AsLong, record["p1_rank_change"].AsInt,
				record["p2_rank_point"].AsLong, record["p2_rank_change"].AsInt, i);
			recordItemList.Add(item);
		}

		gridGameRecords.repositionNow = true;
	}

	/// <summary>
	/// Removes the old rows and zeroes the totals, because every Init adds to them.
	/// </summary>
	private void RemoveGameRecordItems() {
		for(int i = 0; i < recordItemList.Count; i++){
			Destroy(recordItemList[i].gameObject);
		}
		recordItemList.Clear();

		totalWin = 0;
		totalDraw = 0;
		totalLose = 0;
		TotalCoinChange = 0;
		TotalRankPointChange = 0;
	}

	/// <summary>
	/// Adds one game to the win/draw/lose totals; ItemGameRecordController.Init calls it with a 1
	/// in one place.
	/// </summary>
	public void SetTotalRecords(int win, int draw, int lose) {
		totalWin += win;
		totalDraw += draw;
		totalLose += lose;
	}

	/// <summary>
	/// Records read "wins lose draw" as elsewhere; the changes are blue when positive and red when
	/// negative, as in the rows.
	/// </summary>
	private void ShowTotals() {
		lblTotalRecords.text = totalWin + Localization.Get("win") + " " + totalLose + Localization.Get("lose") + " " + totalDraw + Localization.Get("draw");
		lblTotalCoinChange.text = GetChangeString(TotalCoinChange);
		lblTotalRankPointChange.text = GetChangeString(TotalRankPointChange);
	}

	private string GetChangeString(int change) {
		if(change > 0){
			return "[0000FF]+" + string.Format("{0:#,###0}", change) + "[-]";
		}else if(change < 0){
			return "[FF0000]" + string.Format("{0:#,###0}", change) + "[-]";
		}else{
			return "0";
		}
	}

	/// <summary>
	/// A row's info button: shows that game in the detail dialog.
	/// </summary>
	public void BtnInfoClicked(string date, string status, Color statusColor, string zone, string coinStr, string reason, long opponentID, int duration, bool isMeP1, long myRankPoint, int myRankPointChange, int itemIndex, string zoneCode) {
		dialogGameRecordDetail.Show(date, status, statusColor, zone, coinStr, reason, opponentID, duration, isMeP1, myRankPoint, myRankPointChange, itemIndex, zoneCode);
	}

	/// <summary>
	/// The photo's tap: asks the device for a picture; the picker answers with OnPhotoPicked. Off
	/// Android nothing happens.
	/// </summary>
	public void BtnPhotoClicked() {
		audioUtil.PlayButtonClickSound();
		AndroidCommonPlugins.GetInstance().PickPhoto(gameObject.name, "OnPhotoPicked");
	}

	/// <summary>
	/// The picked picture's file: shown here scaled, saved and uploaded as my new photo; the main
	/// menu reloads my photo when it is shown again.
	/// </summary>
	public void OnPhotoPicked(string path) {
		StartCoroutine(APIUtil.GetInstance().LoadPhotoFromFileWithRealPath(imgPhoto, path));
		HasChangedPhoto = true;
	}

	protected override IEnumerator BtnBackClickedCoroutine() {
		yield return new WaitForSeconds(0.1f);

		GoToMainMenu();
	}

	/// <summary>
	/// Also reached from DialogMenuMessage, possibly before this page has ever been shown.
	/// </summary>
	public void GoToMainMenu() {
		if(gameUtil == null){
			gameUtil = GameUtil.GetInstance();
		}

		guiGeneralPanelTop.HideCurrentPage();
		gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
	}
}
