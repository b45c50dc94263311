using UnityEngine;
using System.Collections;
using DG.Tweening;

public class GUIGate : MonoBehaviour {
	public GUILobby guiLobby;
	public GUIMainMenu guiMainMenu;
	public GameObject btnBack;
	public UILabel lblStatus;
	public UITexture imgBackground;

	private string statusText;
	private int dotCount;
	private float timeLeftToChangeDots;
	private float timeToChangeDots = 0.5f;
	private bool isBackButtonActive;

	#region defaults

	void Start () {
		if (AdsUtil.GetInstance ().IsIPhoneXRatio) {
			imgBackground.width = 1400;
		}
	}

	void OnEnable() {
		isBackButtonActive = false;
	}

	#endregion

	#region public methods & private methods

	/// <summary>
	/// Show the gate with the loading message
	/// </summary>
	/// <param name="isImmediately">Appear Immediately</param>
	public void ShowGate(bool isImmediately = true) {
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		statusText = Localization.Get("loading_nd");
		SetLabelPosition();

		// A slide-out still running from HideGate(false) must not move or disable the gate now shown.
		StopCoroutine ("DisableWithDelay");
		DOTween.Kill ("DialogRejoin_ShowOut");
		StartCoroutine (ShowGateCoroutine (isImmediately));
	}

	/// <summary>
	/// Sets the message.
	/// </summary>
	/// <param name="message">Message.</param>
	public void SetMessage(string message) {
		statusText = message;
		SetLabelPosition();
	}

	/// <summary>
	/// Sets the label position.
	/// </summary>
	private void SetLabelPosition () {
		// Shifts the label left by 9 units per character so longer text stays centred; e.g. 10
		// characters gives x = -60 - 90 = -150.
		float x = (-60f) - (statusText.Length*9f);
		lblStatus.transform.localPosition = new Vector3(x, lblStatus.transform.localPosition.y, lblStatus.transform.localPosition.z);
	}

	/// <summary>
	/// Show gate as a tween with a coroutine
	/// </summary>
	/// <returns>The gate coroutine.</returns>
	/// <param name="isImmediately">Appear Immediately</param>
	private IEnumerator ShowGateCoroutine(bool isImmediately) {
		if (!isImmediately) {
			// Starts 740 units above rest so the 0.2s slide ends at the origin; the 0.5s wait
			// outlasts the tween.
			this.transform.localPosition = new Vector3 (0f, 740f, 0f);
			this.transform.DOLocalMove (new Vector3 (0f, 0f, 0f), 0.2f).SetEase(Ease.OutSine).SetDelay (0f);

			yield return new WaitForSeconds (0.5f);
		} else {
			// Anything above 10 units counts as still off screen and is snapped back to rest.
			if (this.transform.localPosition.y > 10f) {
				this.transform.localPosition = new Vector3 (0f, 0f, 0f);
			}

			yield return null;
		}
	}

	/// <summary>
	/// Hides the gate.
	/// </summary>
	/// <param name="isImmediately">Disappear Immediately</param>
	public void HideGate(bool isImmediately = true) {
		// Snaps back first so a slide-out always starts from the rest position.
		if (transform.localPosition.y > 10f) {
			transform.localPosition = new Vector3 (0f, 0f, 0f);
		}

		if (btnBack.activeInHierarchy) {
			btnBack.SetActive(false);
		}
		isBackButtonActive = false;

		if (!isImmediately) {
			// This tween and the 0.75s wait in DisableWithDelay share a length; if one changes,
			// change the other or the object is disabled mid-slide.
			base.transform.DOLocalMove (new Vector3 (0f, 740f, 0f), 0.75f).SetEase(Ease.InSine).SetDelay (0f).SetId("DialogRejoin_ShowOut");
			StartCoroutine ("DisableWithDelay");
		} else {
			gameObject.SetActive (false);
			// Parked at 740 so the next animated show starts from the same spot.
			this.transform.localPosition = new Vector3 (0f, 740f, 0f);
		}
	}

	/// <summary>
	/// Disables the gate with delay.
	/// </summary>
	/// <returns>The with delay.</returns>
	private IEnumerator DisableWithDelay() {
		yield return new WaitForSeconds (0.75f);
		this.gameObject.SetActive (false);
	}

	#region update region

	/// <summary>
	/// Raises the update event.
	/// </summary>
	private void Update() {
		UpdateDots ();

		// The flag is cleared on every enable and hide of the back button and set only by
		// ShowBackButton, so Escape works only while the button shows.
		if (isBackButtonActive) {
			if (Input.GetKeyUp (KeyCode.Escape)) {
				BtnBackClicked ();
			}
		}
	}

	/// <summary>
	/// Update the dot animation
	/// </summary>
	private void UpdateDots() {
		timeLeftToChangeDots -= Time.deltaTime;
		if (timeLeftToChangeDots < 0f) {
			timeLeftToChangeDots = timeToChangeDots;
	
			string dotStr = string.Empty;
			// Cycles ".", "..", "..." then one tick with no dots, each shown for timeToChangeDots
			// seconds.
			if (dotCount >= 3) {
				dotCount = 0;
			} else {
				if (dotCount == 0) {
					dotStr = ".";
				} else if (dotCount == 1) {
					dotStr = "..";
				} else if (dotCount == 2) {
					dotStr = "...";
				}
				dotCount ++;
			}

			lblStatus.text = statusText + dotStr;
		}
	}

	#endregion

	#endregion

	#region button event listeners

	/// <summary>
	/// Handle on click event of back button.
	/// </summary>
	public void BtnBackClicked() {
		// With the lobby up, it handles the back step itself; otherwise the main menu is brought
		// back.
		if (guiLobby.gameObject.activeInHierarchy) {
			guiLobby.BtnBackClicked();
		} else {
			guiMainMenu.gameObject.SetActive(true);
		}

		HideGate ();
	}

	/// <summary>
	/// Show the back button
	/// </summary>
	public void ShowBackButton(){
		btnBack.SetActive (true);
		isBackButtonActive = true;
	}

	/// <summary>
	/// Hide the back button
	/// </summary>
	public void HideBackButton(){
		btnBack.SetActive (false);
		isBackButtonActive = false;
	}
	#endregion
}
