/*
 * A tiered daily mission built from a config string and the player's saved progress. It tracks
 * progress toward the current tier's target and which tier's reward comes next. It drives one
 * MissionItemController row and sets the shared MissionUtil flag when a reward can be claimed. A
 * claim runs OnButtonClicked, then TellServerToObtainReward, then ConfirmRewardObtained, while
 * AddProgress adds one unit at a time. currentLevelValue is the total progress minus the targets
 * of all claimed tiers.
 */
using UnityEngine;

public class Mission {
	private int id;
	private string description;
	private int progress;
	private int progressLevel;
	private int[] targetValueList;
	private int currentLevelValue;
	private int currentLevelMaxValue;
	private int[] rewardCoinsList;
	private int rewardObtainedLevel;
	private bool hasRewardToObtain;
	private string descriptionRaw;
	private string roomGroupServerName;
	private MissionItemController missionItemController;
	private MissionUtil missionUtil;
	#region method
	private Mission() {
	}
	/// <summary>
	/// missionStr holds comma-separated targets and rewards joined by '#'; myMissionDataStr holds
	/// total progress and the count of claimed tiers. Rewards are multiplied by 100. For example,
	/// targets 3,5 with progress 6 and one claimed tier give 6-3 = 3 out of 5. Mismatched list
	/// lengths or too few fields leave the fields unset.
	/// </summary>
	public Mission(MissionUtil _missionUtil, int _id, string missionStr, string myMissionDataStr) {
		this.missionUtil = _missionUtil;
		if (string.IsNullOrEmpty(missionStr) == false) {
			this.id = _id;
			string[] missionMainArray = missionStr.Split('#');
			if (missionMainArray != null && missionMainArray.Length > 1) {
				string[] targetValueStrArray = missionMainArray[0].Split(',');
				string[] rewardCoinsStrArray = missionMainArray[1].Split(',');
				string[] missionDataStrArray = myMissionDataStr.Split(',');
				if ((targetValueStrArray != null && targetValueStrArray.Length > 0) && 
					(targetValueStrArray.Length == rewardCoinsStrArray.Length) && 
					(missionDataStrArray != null && missionDataStrArray.Length > 1)) {
					this.targetValueList = new int[targetValueStrArray.Length];
					this.rewardCoinsList = new int[rewardCoinsStrArray.Length];
					for (int index = 0; index < targetValueStrArray.Length; index++) {
						this.targetValueList[index] = int.Parse(targetValueStrArray[index]);
						this.rewardCoinsList[index] = (int.Parse(rewardCoinsStrArray[index]) * 100);
					}
					this.progress = int.Parse(missionDataStrArray[0]);
					this.rewardObtainedLevel = int.Parse(missionDataStrArray[1]);
					// When every tier is claimed the max stays 0, which HasRewardToObtain treats
					// as nothing to claim.
					currentLevelMaxValue = 0;
					this.progressLevel = rewardObtainedLevel;
					if (this.progressLevel < this.targetValueList.Length) {
						this.currentLevelMaxValue = this.targetValueList[this.progressLevel];
					}
					this.currentLevelValue = this.progress;
					for (int index = 0; index < this.progressLevel; index++) {
						this.currentLevelValue -= this.targetValueList[index];
					}
					SetRoomGroupServerName();
					this.descriptionRaw = Localization.Get("mission_daily_" + this.id, true);
					// The localized text has a '#' where the current tier's target is inserted.
					this.description = descriptionRaw.Replace("#", currentLevelMaxValue.ToString());
					this.hasRewardToObtain = HasRewardToObtain();
					if (this.hasRewardToObtain) {
						this.missionUtil.hasRewardToTake = true;
					}
				}
			}
		}
	}
	public int ID {
		get {
			return this.id;
		}
	}
	/// <summary>
	/// Maps ids 0 to 4 to room group names; any other id leaves the name unset.
	/// </summary>
	private void SetRoomGroupServerName() {
		switch (this.id) {
		case 0:
			this.roomGroupServerName = "SR1";
			break;
		case 1:
			this.roomGroupServerName = "SR2";
			break;
		case 2:
			this.roomGroupServerName = "SR3";
			break;
		case 3:
			this.roomGroupServerName = "SR4";
			break;
		case 4:
			this.roomGroupServerName = "ER1";
			break;
		}
	}
	/// <summary>
	/// Binds the UI row and refreshes it, and is called again after each progress or reward change.
	/// A fully claimed mission shows X in its text, an empty bar and a finished button. Otherwise
	/// the bar gets max+1 steps and the value current/max; for example, 3/5 gives 0.6.
	/// </summary>
	public void SetMissionItemController(MissionItemController _missionItemController) {
		this.missionItemController = _missionItemController;
		this.missionItemController.lblReward.text = GetRewardCoinAmount().ToString();
		if (this.HasObtainedAllRewards()) {
			description = descriptionRaw.Replace("#", "X");
			this.missionItemController.progressBar.numberOfSteps = 1;
			this.missionItemController.progressBar.value = 0;
			this.missionItemController.lblProgressBarValue.text = "-";
			SetButtonToObtainedAllRewards();
		} else {
			this.description = descriptionRaw.Replace("#", currentLevelMaxValue.ToString());
			this.missionItemController.progressBar.numberOfSteps = this.currentLevelMaxValue + 1;
			this.missionItemController.progressBar.value = (float)this.currentLevelValue * 1.0f / (float)this.currentLevelMaxValue * 1.0f;
			this.missionItemController.lblProgressBarValue.text = this.currentLevelValue + "/" + this.currentLevelMaxValue;
			this.hasRewardToObtain = HasRewardToObtain();
			missionItemController.SetButtonState(hasRewardToObtain);
			if (this.hasRewardToObtain) {
				this.missionUtil.hasRewardToTake = true;
			}
		}
		missionItemController.lblDescription.text = description;
	}
	/// <summary>
	/// Reward of the tier being worked on, shown on the row; 0 once every tier is claimed.
	/// </summary>
	private int GetRewardCoinAmount() {
		if (this.progressLevel < this.rewardCoinsList.Length) {
			return this.rewardCoinsList[this.progressLevel];
		}
		return 0;
	}
	/// <summary>
	/// Reward of the tier that was just claimed, because ConfirmRewardObtained has already advanced
	/// progressLevel; 0 before any claim.
	/// </summary>
	public int GetRewardCoinsForThisLevel() {
		int index = progressLevel - 1;
		if (index > -1 && index < this.rewardCoinsList.Length) {
			return this.rewardCoinsList[index];
		}
		return 0;
	}
	public bool IsSameRoomGroup(string targetRoomGroupServerName) {
		return roomGroupServerName.Equals(targetRoomGroupServerName);
	}
	/// <summary>
	/// The first time the current target is reached, this flags the reward and refreshes the row.
	/// Progress beyond the target keeps counting and carries into the next tier.
	/// </summary>
	public void AddProgress() {		
		this.progress++;
		this.currentLevelValue++;
		if (this.currentLevelValue >= this.currentLevelMaxValue && this.HasObtainedAllRewards() == false) {
			if (this.hasRewardToObtain == false) {
				this.hasRewardToObtain = true;
				this.missionUtil.hasRewardToTake = true;
				if (this.missionItemController != null) {
					SetMissionItemController(this.missionItemController);
				}
			}
		}
	}
	/// <summary>
	/// A max of 0 means all tiers are done, so nothing is claimable.
	/// </summary>
	private bool HasRewardToObtain() {
		if (this.currentLevelMaxValue > 0 && this.currentLevelValue >= this.currentLevelMaxValue) {
			return true;
		}
		return false;
	}
	private void SetButtonToObtainedAllRewards() {
		if (this.missionItemController != null) {
			this.missionItemController.SetButtonToFinished();
		}
	}
	private bool HasObtainedAllRewards() {
		return (this.progressLevel >= this.targetValueList.Length);
	}
	/// <summary>
	/// Claims the reward when one is ready; otherwise starts an online game in this mission's room
	/// group.
	/// </summary>
	public void OnButtonClicked(GUIRoomController guiRoomController, GUIMission guiMission) {
		if (this.HasObtainedAllRewards() == false) {
			if (this.hasRewardToObtain) {
				if (this.missionItemController != null) {
					this.missionItemController.SetButtonIsLoading(true);
				}
				this.TellServerToObtainReward();
			} else {
				if (guiRoomController != null) {
					guiRoomController.PlayOnlineGameFromMissionPage(guiMission, this.roomGroupServerName);
				}
			}			
		} else {
			SetButtonToObtainedAllRewards();
		}
	}
	/// <summary>
	/// Stores this mission as MissionUtil's current mission, then asks the server for the tier
	/// after the last claimed one.
	/// </summary>
	private void TellServerToObtainReward() {
		ConnectionController connectionController = GameUtil.GetInstance().GetConnectionController();
		if (connectionController != null) {
			MissionUtil.GetInstance().currentMission = this;
			connectionController.TellServerToObtainDailyMissionReward(this.id, this.rewardObtainedLevel + 1);
		}
	}
	/// <summary>
	/// Carries any surplus into the next tier: a current value of 6 with a target of 5 becomes 1.
	/// Also clears the shared reward flag and refreshes the row.
	/// </summary>
	public void ConfirmRewardObtained(int rewardCoins) {
		this.currentLevelValue -= this.targetValueList[this.progressLevel];
		this.rewardObtainedLevel++;
		this.progressLevel++;
		if (this.progressLevel < this.targetValueList.Length) {
			this.currentLevelMaxValue = this.targetValueList[this.progressLevel];
		}
		missionUtil.hasRewardToTake = false;
		if (this.missionItemController != null) {
			this.missionItemController.SetButtonIsLoading(false);
			SetMissionItemController(this.missionItemController);
			missionItemController.PlayCoinEffect();
		}
	}
	/// <summary>
	/// Returns to tier 0 with no progress; targetValueList needs at least one entry.
	/// </summary>
	public void ResetMyData() {
		this.progress = 0;
		this.rewardObtainedLevel = 0;
		this.currentLevelValue = 0;
		this.progressLevel = 0;
		this.currentLevelMaxValue = this.targetValueList[this.progressLevel];
		if (this.missionItemController != null) {
			SetMissionItemController(this.missionItemController);
			this.missionItemController.ResetButton();
		}
	}
	public void SetButtonNotToLoading() {
		if (this.missionItemController != null) {
			this.missionItemController.SetButtonToNoLoadingAfterFailedToGetReward();
		}
	}

	#endregion
}
