/*
 * Dialog shown while a rejoin is attempted. It cycles dots after a localized message every half
 * second and, 30 seconds after each enable, shows an end button if the dialog is still active.
 */
using UnityEngine;
using System.Collections;

public class DialogConnectionRetry : DialogBase {

	public GameSFSController gameSFSController;

	public UILabel lblMessage;
	public GameObject btnEnd;

	private string message;
	private int dotCount = 0;

	// 一個 dot 秒變化
	private float timeToChangeDots = 0.5F;
	// 剩餘幾秒變化一個 dot
	private float timeLeftToChangeDots;

	private GameUtil gameUtil;

	void OnEnable() {
		// The end button starts hidden on every enable, and each enable starts its own 30 s wait.
		if(btnEnd.activeInHierarchy) {
			btnEnd.SetActive(false);
		}

		StartCoroutine(EnableEndButton());
	}

	protected override void Start() {
		base.Start();

		message = Localization.Get("conn_try_rejoin");
	}

	// Update is called once per frame
	void Update () {
		UpdateDots();
	}

	IEnumerator EnableEndButton() {
		yield return new WaitForSeconds(30);

		if(this.gameObject != null && this.gameObject.activeInHierarchy) {
			btnEnd.SetActive(true);
		}
	}

	/// <summary>
	/// Cycles the label through one, two and three dots, then none, one step per 0.5 s. When
	/// dotCount reaches 3 it resets to 0 and the bare message is shown. Since timeLeftToChangeDots
	/// starts at 0, the first Update refreshes the label at once.
	/// </summary>
	private void UpdateDots() {
		timeLeftToChangeDots -= Time.deltaTime;

		if(timeLeftToChangeDots < 0f) {
			timeLeftToChangeDots = timeToChangeDots;

			string dotsStr = string.Empty;
			if(dotCount >= 3) {
				dotCount = 0;
			} else {
				if(dotCount == 0) {
					dotsStr = ".";
				} else if(dotCount == 1) {
					dotsStr = "..";
				} else if(dotCount == 2) {
					dotsStr = "...";
				}

				dotCount++;
			}

			lblMessage.text = message + dotsStr;
		}
	}

	public void BtnEndClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnEndClickedCoroutine());
	}

	IEnumerator BtnEndClickedCoroutine() {
		yield return new WaitForSeconds(0.1F);

		if(gameSFSController != null && gameSFSController.gameObject.activeInHierarchy) {
		}
	}
}
