using UnityEngine;
using System.Collections;

public class GUIGeneralPanelTop : MonoBehaviour {
	public GameObject goBackground;
	public GameObject imgBGWithPaper;
	public GameObject imgBGWithOutPaper;
	public UISprite imgTitle;
	public UILabel lblCoins;
	public GUIShop guiShop;
	public UITexture imgBackground;

	private GUIBase currentPage;
	private GameUtil gameUtil;
	private AudioUtil audioUtil;

	#region defaults

	void Awake() {
		gameUtil = GameUtil.GetInstance ();
		audioUtil = AudioUtil.GetInstance();

		// Wider background for the tall-screen ratio; this is done once, in Awake.
		if (AdsUtil.GetInstance ().IsIPhoneXRatio) {
			imgBackground.width = 1400;
		}
	}

	void OnEnable() {
		// Re-reads the balance from the save each time the bar appears, since coins may have
		// changed while it was hidden.
		RefreshCoins();
	}
	#endregion

	#region public methods & private methods
	
	/// <summary>
	/// Sets the title.
	/// </summary>
	/// <param name="title">Title.</param>
	public void SetTitle(string title) {
		imgTitle.spriteName = title;
	}

	/// <summary>
	/// Shows either the background with paper or the one without.
	/// </summary>
	/// <param name="isShow">If set to <c>true</c> is show.</param>
	public void ShowFgPanel(bool isShow) {
		if (isShow) {
			imgBGWithPaper.SetActive(true);
			imgBGWithOutPaper.SetActive(false);
		} else {
			imgBGWithPaper.SetActive(false);
			imgBGWithOutPaper.SetActive(true);
		}
	}

	/// <summary>
	/// Show White Paper BG
	/// </summary>
	/// <param name="isToShow">Is to show.</param>
	public void ShowWhitePaperBackground(bool isToShow){
		if (isToShow) {
			imgBGWithPaper.SetActive(true);
		} else {
			imgBGWithPaper.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the target page.
	/// </summary>
	/// <param name="targetPage">Target page.</param>
	public void GoToPage(GUIBase targetPage, string title, bool isShowFg = true, float offset = 0f) {
		currentPage = targetPage;
		gameObject.SetActive(true);
		
		this.SetTitle(title);
		this.ShowFgPanel(isShowFg);
		this.goBackground.transform.localPosition = new Vector3(0f, offset, 0f);
	}

	/// <summary>
	/// Hides the current page.
	/// </summary>
	public void HideCurrentPage() {
		gameObject.SetActive(false);
		this.goBackground.transform.localPosition = new Vector3(0f, 0f, 0f);
	}

	/// <summary>
	/// Refreshs the coins.
	/// </summary>
	public void RefreshCoins() {
		// Skipped while inactive; OnEnable refreshes again when the bar next appears.
		if (gameObject.activeInHierarchy) {
			// Can be called from elsewhere before Awake has set this.
			if (gameUtil == null) {
				gameUtil = GameUtil.GetInstance();
			}

			long coins = gameUtil.GetCoinsFromSave();
			lblCoins.text = gameUtil.GetCoinsStr(coins, false);
		}
	}

	#endregion
	
	#region button event listeners
	/// <summary>
	/// Raises the btn shop clicked event.
	/// </summary>
	public void BtnShopClicked() {
		audioUtil.PlayButtonClickSound();

		StartCoroutine(this.BtnShopClickedCoroutine());
	}

	/// <summary>
	/// Buttons the shop clicked coroutine.
	/// </summary>
	private IEnumerator BtnShopClickedCoroutine() {
		// Short delay after the click sound before the page switch.
		yield return new WaitForSeconds (0.1f);

		// Opening the shop from the shop does nothing.
		if (gameUtil.CurrentGamePage != GamePage.Shop) {
			gameUtil.TrackEvent("go_to_shop", "from", "top_bar");
			// Hidden before the page switch, then shown again by GoToPage with the shop title and
			// the paperless background.
			this.HideCurrentPage();

			// Relies on currentPage having been set by an earlier GoToPage call.
			gameUtil.GoToPage(currentPage.gameObject, guiShop.gameObject, GamePage.Shop);

			this.GoToPage(guiShop, "txt_title_shop", false);
		}
	}

	/// <summary>
	/// Raises the btn back clicked event.
	/// </summary>
	public void BtnBackClicked() {
		if (this.currentPage != null) {
			currentPage.BtnBackClicked();
		}
	}
	#endregion
}
