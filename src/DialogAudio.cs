/*
 * Drives a slide-in audio settings panel with two background-track choices and on/off toggles for
 * music and sound effects. Each choice goes through the shared audio helper and then closes the
 * panel. OnEnable refreshes the toggle sprites, which also reloads the volumes to restore when a
 * channel is turned back on, and highlights the current track. Show slides the panel in, and any
 * click on a UI object slides it out. The panel and its backdrop are deactivated only after that
 * tween finishes.
 */
using UnityEngine;
using DG.Tweening;

public class DialogAudio : MonoBehaviour {
	public GameController gameController;
	public GameSFSController gameSFSController;
	public AudioSource bgAudio;
	public GameObject imgBackground;
	public UISprite imgMusicOnOff;
	public UISprite imgSFXOnOff;
	public UILabel lblBGMusic1;
	public UILabel lblBGMusic2;
	public Transform tfAll;
	
	private GameObject objectHit;
	private GameUtil gameUtil; 
	private AudioUtil audioUtil;
	/// <summary>
	/// These hold the volumes restored when a channel is switched back on. Each refresh overwrites
	/// them from saved preferences.
	/// </summary>
	private float origVolumeMusic = 0.7f;
	private float origVolimeFX = 1f;

	#region MonoBehaviour methods
	private void Awake() {
		audioUtil = AudioUtil.GetInstance ();
		gameUtil = GameUtil.GetInstance ();
	}
	
	private void OnEnable() {
		RefreshMusicButton ();
		RefreshSFXButton ();
		RefreshBGMusicIndication ();
	}
	
	private void Update() {
		if (Input.GetMouseButtonDown (0)) {
			// Any mouse press while a UI object is selected hides the panel, including presses on
			// the panel's own buttons.
			objectHit = UICamera.selectedObject;			
			if (objectHit != null) {
				Hide();
			}
		}
	}
	#endregion

	public void SetPosition(float btnAudioPosX) {
		// A button left of centre (x < 0) places the panel at x = -740; otherwise it goes to x =
		// 30.
		if (btnAudioPosX < 0) {
			tfAll.localPosition = new Vector3(-740, 0, 0);
		} else {
			tfAll.localPosition = new Vector3(30, 0, 0);
		}
	}

	private void RefreshMusicButton() {
		if (audioUtil.IsMusicOff) {
			imgMusicOnOff.spriteName = "ig_music_off";
		} else {
			imgMusicOnOff.spriteName = "ig_music_on";
		}

		origVolumeMusic = PrefsUtil.GetFloat ("lvlm", 0.7f, false);
	}

	private void RefreshSFXButton() {
		if (audioUtil.IsFXOff) {
			imgSFXOnOff.spriteName = "ig_fx_off";
		} else {
			imgSFXOnOff.spriteName = "ig_fx_on";
		}

		origVolimeFX = PrefsUtil.GetFloat ("lvlf", 1f, false);
	}

	private void RefreshBGMusicIndication() {
		lblBGMusic1.color = Color.black;
		lblBGMusic2.color = Color.black;
		
		// Both labels are reset to black first, so only the matching track turns blue. Any id
		// other than 1 or 2 leaves both labels black.
		switch(gameUtil.BgMusicId) {
		case 1:
			lblBGMusic1.color = new Color(0.2f, 0.5f, 1f);
			break;
		case 2:
			lblBGMusic2.color = new Color(0.2f, 0.5f, 1f);
			break;
		}
	}
	
	public void Show() {
		imgBackground.SetActive (true);
		gameObject.SetActive (true);
		
		// show animation
		float newPosY = 0f;
		// On iPad-ratio screens the panel stops 40 units lower, at y = -40.
		if (GameUtil.GetInstance ().isIpadRatio) {
			newPosY = -40f;
		}
		transform.DOLocalMoveY(newPosY, 0.4f).SetEase(Ease.InOutExpo);
	}	

	private void Hide() {		
		transform.DOLocalMoveY(-500, 0.3f).SetEase(Ease.InOutExpo).OnComplete(AfterHidden);
	}

	private void AfterHidden() {
		imgBackground.SetActive (false);
		gameObject.SetActive (false);
	}
	
	public void BtnMusic1Clicked() {		
		gameUtil.BgMusicId = 1;
		audioUtil.PlayGameBGMusic (bgAudio);
		RefreshBGMusicIndication ();
		PrefsUtil.SaveValue ("BGID", gameUtil.BgMusicId, false);
		Hide ();
	}
	
	public void BtnMusic2Clicked() {		
		gameUtil.BgMusicId = 2;
		audioUtil.PlayGameBGMusic (bgAudio);
		RefreshBGMusicIndication ();
		PrefsUtil.SaveValue ("BGID", gameUtil.BgMusicId, false);
		Hide ();
	}
	
	public void BtnMusicOnOffClicked() {
		if (audioUtil.IsMusicOff) {
			audioUtil.IsMusicOff = false;
			// Turning music on restores the saved volume. Turning it off sets the volume to 0 but
			// keeps origVolumeMusic for later.
			audioUtil.SetVolumeMusic(origVolumeMusic);
		} else {
			audioUtil.IsMusicOff = true;
			audioUtil.SetVolumeMusic(0);
		}
		RefreshMusicButton ();
		audioUtil.PlayGameBGMusic (bgAudio);
		audioUtil.PlayButtonClickSound ();
		Hide ();

		gameUtil.TrackEvent("set_music", "type", (!audioUtil.IsMusicOff).ToString());
	}
	
	public void BtnSFXOnOffClicked() {
		if (audioUtil.IsFXOff) {
			audioUtil.IsFXOff = false;
			audioUtil.SetVolumeFX(origVolimeFX);
		} else {
			audioUtil.IsFXOff = true;
			audioUtil.SetVolumeFX(0);
		}
		RefreshSFXButton ();
		audioUtil.PlayButtonClickSound ();
		Hide ();

		gameUtil.TrackEvent("set_fx", "type", (!audioUtil.IsFXOff).ToString());
	}

}
