/*
 * Shown when a game connection is lost. Enabling it records the disconnection for reporting and,
 * where possible, saves the room and opponent for a later rejoin. It also starts a one-second
 * auto-rejoin timer and runs two ping tests, one after the other. Update animates the dots label.
 * Both the timer and the End button go through BtnEndClickedCoroutine, which asks the game
 * controller to rejoin.
 */
using UnityEngine;
using System.Collections;

public class DialogNetworkDelay : DialogBase {
	public GameSFSController gameSFSController;
	public GameObject btnEnd;

	public UILabel lblDots;

	private int dotCount;
	private float timeLeftToChangeDots;
	private float timeToChangeDots = 0.5f;

	private ReportUtil reportUtil;
	private GameUtil gameUtil;

	/// <summary>
	/// These two ping targets are also used as keys. GetPingTime compares the address with the
	/// first one to pick its report label and to decide whether to chain the second ping.
	/// </summary>
	private string googleIP = "216.58.221.78";
	private string yahooTW = "106.10.139.246";

	private void OnEnable () {
		if(reportUtil == null){
			reportUtil = ReportUtil.GetInstance();
		}
		if(gameUtil == null){
			gameUtil = GameUtil.GetInstance();
		}

		StartCoroutine(AutoRejoin());
		SaveDisconnectionInfo();

		reportUtil.AddAction(ReportUtil.REPORT_ACTION_SHOW_DIALOG_DISCONNECT);
		gameUtil.TrackEvent("show_net_delay_dialog");

		reportUtil.UpdateToShowConnectionLostTime();

		PingTest1();
	}

	void Update(){
		UpdateDots();
	}

	/// <summary>
	/// The same half-second cycle as the loading dialog, but the label shows only the dots: ".",
	/// "..", "..." and then empty.
	/// </summary>
	private void UpdateDots(){
		timeLeftToChangeDots -= Time.deltaTime;
		
		if(timeLeftToChangeDots < 0){
			timeLeftToChangeDots = timeToChangeDots;
			string text = string.Empty;
			
			if(dotCount >= 3){
				dotCount = 0;
			}else{
				if(dotCount == 0){
					text = ".";
				}else if(dotCount == 1){
					text = "..";
				}else if(dotCount == 2){
					text = "...";
				}
				
				dotCount++;
			}
			
			lblDots.text = text;
		}
	}

	/// <summary>
	/// With the 0.1-second delay in BtnEndClickedCoroutine, a rejoin starts about 1.1 seconds after
	/// the dialog appears unless it was closed first.
	/// </summary>
	private IEnumerator AutoRejoin(){
		yield return new WaitForSeconds(1f);
		if(gameObject != null && gameObject.activeInHierarchy){
			StartCoroutine(BtnEndClickedCoroutine());
		}
	}

	public void BtnEndClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnEndClickedCoroutine());
	}
	
	private IEnumerator BtnEndClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);
		
		if(gameObject != null && gameObject.activeInHierarchy && gameSFSController != null && gameSFSController.gameObject.activeInHierarchy){
			// The rejoin coroutine is started on this component, so deactivating this dialog also
			// stops it.
			StartCoroutine(gameSFSController.RejoinWithDisconnection());
		}
	}

	private void SaveDisconnectionInfo(){
		string roomName = PrefsUtil.GetString("lrn", string.Empty, false);
		// Nothing is saved unless a last room name is stored, the controller has a game controller
		// and an opponent ID is found.
		if(!string.IsNullOrEmpty(roomName) && gameSFSController.gameController != null){
			string opponentPlayerID = gameSFSController.GetOpponentPlayerID();
			if(!string.IsNullOrEmpty(opponentPlayerID)){
				gameUtil.SetDisconnectionInfo(roomName, opponentPlayerID);
			}
		}
	}

	private void PingTest1(){
		if(gameObject != null && gameObject.activeInHierarchy){
			StartCoroutine(GetPingTime(googleIP));
		}
	}

	private void PingTest2(){
		if(gameObject != null && gameObject.activeInHierarchy){
			StartCoroutine(GetPingTime(yahooTW));
		}
	}
	
	/// <summary>
	/// Each test reports its start, waits frame by frame until the ping finishes or the dialog
	/// becomes inactive, and then reports ping.time. Only the first address chains the second, so
	/// at most two pings run per enable.
	/// </summary>
	public IEnumerator GetPingTime(string address) {
		string addressName = string.Empty;
		if(address == googleIP){
			addressName = "Google";
		}else{
			addressName = "Yahoo TW";
		}

		reportUtil.AddAction(ReportUtil.REPORT_ACTION_START_PING + addressName);
		gameUtil.TrackEvent("ping_start", "server", addressName);

		Ping ping = new Ping(address); 
		while (!ping.isDone && gameObject.activeInHierarchy) {
			yield return null;
		}

		reportUtil.AddAction(ReportUtil.REPORT_ACTION_END_PING + addressName + " " + ping.time);
		gameUtil.TrackEvent("ping_end", "time", ping.time);

		if(address == googleIP){
			PingTest2();
		}
	}
}
