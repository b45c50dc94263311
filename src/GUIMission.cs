/*
 * Builds the daily-mission rows from MissionUtil the first time the page is enabled, and refreshes
 * the existing rows on later enables. Each row and its Mission are linked both ways. The row also
 * gets this page and the room controller, so it can start a game or request a reward. Server
 * reward replies arrive in OnDailyMissionGetReward, which credits the coins and updates the coin
 * displays elsewhere, or restores the row button and reports a failure.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

public class GUIMission : GUIBase {
	public GUIMainMenu guiMainMenu;
	public GUIShop guiShop;

	public GUIRoomController guiRoomController;
	public CoinEffectController coinEffectController;
	public DialogMessage2 dialogMessage;

	public GameObject itemMissionPrefab;
	public UIGrid uiGridDailyMission;

	/// <summary>
	/// Stays null until the first OnEnable; whether it is null decides between building the rows
	/// and refreshing them.
	/// </summary>
	private List<MissionItemController> missionItemControllerList;
	private MissionUtil missionUtil;
	
	void OnEnable () {
		if (missionItemControllerList == null) {
			missionUtil = MissionUtil.GetInstance ();

			BuildDailyMissions ();
		} else {
			RefreshDailyMissions();
		}
	}

	void Update () {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			BtnBackClicked ();
		}
	}

	private void BuildDailyMissions()
	{
		// The reset check runs before DailyMissionList is read, so the rows are built from the
		// data as it stands after any reset.
		missionUtil.CheckToResetMyDailyMissionData ();

		Mission[] dailyMissionList = missionUtil.DailyMissionList;
		missionItemControllerList = new List<MissionItemController> ();
		foreach (Mission mission in dailyMissionList) {
			if (mission == null) continue;
			GameObject itemObj = GameObject.Instantiate (itemMissionPrefab) as GameObject;
			if (itemObj != null) {
				itemObj.transform.parent = uiGridDailyMission.transform;
				itemObj.transform.localPosition = Vector3.zero;
				itemObj.transform.localScale = itemMissionPrefab.transform.localScale;
				// Names the row by its two-digit mission ID; for example, ID 7 becomes "07".
				itemObj.name = string.Format ("{0:D2}", mission.ID);

				MissionItemController missionItemController = itemObj.GetComponent<MissionItemController> ();
				if (missionItemController != null) {
					mission.SetMissionItemController(missionItemController);
					missionItemController.InitObjectReference (guiRoomController, this, mission);
					missionItemControllerList.Add (missionItemController);
				}
			}
		}
		// Asks the grid to lay out the newly parented rows.
		uiGridDailyMission.repositionNow = true;
	}

	private void RefreshDailyMissions()
	{
		missionUtil.CheckToResetMyDailyMissionData ();
		// Each row re-registers with its mission through RefreshContent.
		foreach (MissionItemController missionItemController in missionItemControllerList) {
			missionItemController.RefreshContent();
		}
	}

	public void PlayCoinEffect(int rewardedCoins)
	{
		coinEffectController.Play (rewardedCoins);
	}

	public void HidePage()
	{
		guiGeneralPanelTop.HideCurrentPage ();
		gameObject.SetActive (false);
	}

	public void OnDailyMissionGetReward(ISFSObject sfsObj)
	{
		int rewardedCoins = 0;
		// The amount is read from key "rc". A null reply or a missing key leaves it at 0, which
		// falls into the failure branch below.
		if (sfsObj != null && sfsObj.ContainsKey ("rc")) {
            rewardedCoins = sfsObj.GetInt("rc");
			if (missionUtil != null && missionUtil.currentMission != null && rewardedCoins > 0) {
				missionUtil.currentMission.ConfirmRewardObtained (rewardedCoins);
				gameUtil.AddCoins(rewardedCoins);

				if (guiShop != null) {
					guiShop.guiGeneralPanelTop.RefreshCoins();
				}
				if (guiMainMenu != null && guiMainMenu.gameObject.activeInHierarchy) {
					guiMainMenu.LoadCoinsFromSave();
				}

				gameUtil.TrackEvent("d_mission_reward_taken", "amount", rewardedCoins);
                
                if (guiShop != null)
                {
                    guiShop.RefreshBankruptBonusPacks();
                }
            }
		}

		// A missing, zero or negative amount takes the current mission's button out of its loading
		// state and shows a one-button failure dialog.
		if (rewardedCoins <= 0) {	// failed
			if (missionUtil != null && missionUtil.currentMission != null) {
				missionUtil.currentMission.SetButtonNotToLoading();
			}

			if (dialogMessage != null)
			{
				string[] buttons = { Localization.Get ("ok") };
				dialogMessage.ShowDialog (Localization.Get ("alert_title"), Localization.Get ("mission_get_reward_failed"), buttons, (button) => {
					dialogMessage.HideDialog (false);
				});
			}
		}
	}

	protected override IEnumerator BtnBackClickedCoroutine()
	{
		// Waits 0.1 s, then switches to the main menu page and hides its current top-panel page.
		yield return new WaitForSeconds(0.1f);
		gameUtil.GoToPage (gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
		guiMainMenu.guiGeneralPanelTop.HideCurrentPage ();
	}
}
