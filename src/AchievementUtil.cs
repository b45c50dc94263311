/*
 * Singleton that keeps the personal achievement IDs the player has earned as an integer array
 * saved under "acc". It checks IDs against fixed global and personal tables and maps an ID to a
 * localization key and a badge sprite. AchievedPersonalAchievement reads the saved list, appends a
 * new ID, saves it and then shows the message; IDs already in the list are ignored.
 */
using UnityEngine;

public class AchievementUtil {
	private static AchievementUtil instance;

	private int[] globalAchievements = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
	public int[] personalAchievements = new int[] { 1, 3, 4, 5, 6, 7, 8, 9, 10,
		11};

	public static AchievementUtil GetInstance() {
		if (instance == null) {
			instance = new AchievementUtil();
		}
		return instance;
	}

	public bool HasGlobalAchievement(int aID) {
		for (int i = 0; i < globalAchievements.Length; i++) {
			if (globalAchievements[i] == aID) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// With reLoadList true, the array passed in is replaced by the saved list; a null or empty
	/// list gives false.
	/// </summary>
	public bool HasPersonalAchievementAchieved(int[] achievedList, int aID, bool reLoadList = false) {
		if (reLoadList) {
			achievedList = GetAchievedPersonalAchievementList();
		}

		if (achievedList != null && achievedList.Length > 0) {
			for (int i = 0; i < achievedList.Length; i++) {
				if (achievedList[i] == aID) {
					return true;
				}
			}
		}
		return false;
	}

	public void AchievedPersonalAchievement(MessageAchievement messageAchievement, int aID) {
		int[] achievedList = GetAchievedPersonalAchievementList();
		if (achievedList == null) {
			achievedList = new int[] { aID };
			PrefsUtil.SaveIntegerArray("acc", achievedList, false);
			if (messageAchievement != null) {
				messageAchievement.ShowMessage(aID);
			}
		}
		else {
			if (!HasPersonalAchievementAchieved(achievedList, aID, false)) {
				// Arrays have a fixed size, so a copy one longer is built with the new ID last.
				int[] tmpList = new int[achievedList.Length + 1];
				for (int i = 0; i < achievedList.Length; i++) {
					tmpList[i] = achievedList[i];
				}
				tmpList[tmpList.Length - 1] = aID;
				PrefsUtil.SaveIntegerArray("acc", tmpList, false);
				if (messageAchievement != null) {
					messageAchievement.ShowMessage(aID);
				}
			}			
		}
	}

	public int[] GetAchievedPersonalAchievementList() {
		return PrefsUtil.GetIntArray("acc", false);
	}
	
	/// <summary>
	/// Example: personal ID 4 looks up "ap_4"; global ID 4 looks up "ag_4".
	/// </summary>
	public string GetDescriptionByID(int aID, bool isPersonalAchievement = true) {
		if (isPersonalAchievement) {
			return Localization.Get("ap_" + aID);
		}

		return Localization.Get("ag_" + aID);
	}

	/// <summary>
	/// Badges cycle by ID modulo 3: ID 1 gives badge_1, 5 gives badge_2, 9 gives badge_3. Any other
	/// remainder, including a negative one, gives badge_3.
	/// </summary>
	public string GetSpriteNameByID(int aID) {
		int rem = aID % 3;
		string spriteName = string.Empty;
		if (rem == 1) {			
			spriteName = "badge_1";
		}
		else if (rem == 2) {
			spriteName = "badge_2";
		}
		else {
			spriteName = "badge_3";
		}
		return spriteName;
	}
}
