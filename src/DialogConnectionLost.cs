/*
 * Dialog shown when the game connection is lost. Each time it is enabled, it saves disconnection
 * info, logs report actions and analytics, and pings two hosts one after the other, logging each
 * round-trip time. Yes asks GameSFSController to rejoin. No logs the cancel and loads the main
 * menu scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class DialogConnectionLost : DialogBase {

	public GameSFSController gameSFSController;

	private ReportUtil reportUtil;
	private GameUtil gameUtil;

	private string googleIP = "216.58.221.78";
	private string yahooTW = "106.10.139.246";

	void OnEnable() {
		if(reportUtil == null) {
			reportUtil = ReportUtil.GetInstance();
		}

		if(gameUtil == null) {
			gameUtil = GameUtil.GetInstance();
		}

		// For report
		PingTest1();

		SaveDisconnectionInfo();

		reportUtil.AddAction("?Show Con Lost Dialog");

		// GA Event
		gameUtil.TrackEvent("show_con_lost_dialog");

		reportUtil.UpdateToShowConnectionLostTime();
	}

	public void BtnYesClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();

		if(gameSFSController != null) {
			gameSFSController.RejoinNow();
		}
	}

	public void BtnNoClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();

		if(gameSFSController != null) {
			reportUtil.AddAction("?Cancel rejoin");

			// GA Event
			gameUtil.TrackEvent("rejoin_cancel");

			// Only reached when gameSFSController is set; otherwise No just plays the click sound.
			SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
		}
	}

	private void SaveDisconnectionInfo() {
		if(gameSFSController != null) {
			// Disconnection info is saved only when both the last room's name and the opponent's id
			// are known.
			string roomName = PrefsUtil.GetString("lrn", string.Empty);
			
			if(!string.IsNullOrEmpty(roomName)
			   && gameSFSController.gameController != null) {
				string otherPlayerID = gameSFSController.GetOpponentPlayerID();

				if(!string.IsNullOrEmpty(otherPlayerID)) {
					gameUtil.SetDisconnectionInfo(roomName, otherPlayerID);
				}
			}
		}
	}

	private void PingTest1() {
		if(this.gameObject != null && this.gameObject.activeInHierarchy) {
			StartCoroutine(GetPingTime(googleIP));
		}
	}

	private void PingTest2() {
		if(this.gameObject != null && this.gameObject.activeInHierarchy) {
			StartCoroutine(GetPingTime(yahooTW));
		}
	}

	/// <summary>
	/// Logs the start, then waits a frame at a time until the ping finishes or the dialog becomes
	/// inactive, and logs ping.time. Finishing the first host starts the second, so the two pings
	/// never overlap.
	/// </summary>
	public IEnumerator GetPingTime(string address) {
		string addressName = string.Empty;

		// Any address other than the first host gets the second host's label.
		if(address == googleIP) {
			addressName = "Google";
		}
		else {
			addressName = "Yahoo TW";
		}
		
		reportUtil.AddAction("?Start Ping " + addressName);

		// GA event
		gameUtil.TrackEvent("ping_start", "server", addressName);

		Ping ping = new Ping(address);

		while (!ping.isDone && this.gameObject.activeInHierarchy) {
			yield return null;
		}

		reportUtil.AddAction("?Ended Ping " + addressName + " " + ping.time);

		// GA event
		gameUtil.TrackEvent("ping_end", "time", ping.time);

		if(address == googleIP) {
			PingTest2();
		}
	}
}
