/*
 * Shows or hides the tick on a consecutive-sign reward item according to whether its reward has
 * been taken.
 */
using UnityEngine;

public class DailyRewardConsectiveSignItem : MonoBehaviour {

	public GameObject content;
	public GameObject imgTick;

	public void RefreshTakenStatus (bool hasTaken) {
		if(hasTaken) {
			if(!imgTick.activeInHierarchy) {
				imgTick.SetActive(true);
			}
		}
		else {
			if(imgTick.activeSelf) {
				imgTick.SetActive(false);
			}
		}
	}
}
