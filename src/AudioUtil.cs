/*
 * Keeps the game's music and sound-effect settings in one lazily created instance and plays clips
 * loaded from Resources under audio/. GetInstance loads on/off flags and volumes from PrefsUtil
 * once; the property setters, SetAudio and the SetVolume methods write them back. Effects play as
 * one-shot clips at the world origin and are skipped while effects are off, while background music
 * drives an AudioSource the caller passes in. StopGameBGMusic and ResumeGameBGMusic work as a pair
 * that mutes and restores volume without stopping playback.
 */
using UnityEngine;

public class AudioUtil{

	private bool isMusicOff = false;
	private bool isFXOff = false;
	/// <summary>
	/// Defaults apply until Init reads prefs, and stay in place when the matching channel is stored
	/// as off.
	/// </summary>
	private float volumeMusic = 0.7f;
	private float volumeFX = 1.0f;

	/// <summary>
	/// Volume captured by StopGameBGMusic so ResumeGameBGMusic can restore it; only meaningful
	/// while hasStopPlayBackgroundMusic is true.
	/// </summary>
	private float currentMusicVolume;
	private bool hasStopPlayBackgroundMusic = false;

	private AudioClip audioButtonClick;

	private const string StartMenuBg = "BG1";
	private const string BG1 = "BG2";
	private const string BG2 = "SacredGround";

	private const string DefaultChat = "Plop1";

	private const string GetCoins = "GetCoins";

	private const string ThrowItem = "ThrowItem";
	private const string EggCrack = "EggCrack";
	private const string BombExplosion = "BombExplosion";
	private const string ShitGet = "ShitGet";
	private const string TomatoBreak = "TomatoBreak";
	private const string Sign = "FallingGrass";

	private Vector3 audioPlayPosition = new Vector3(0.0f, 0.0f, 0.0f);

	public AudioUtil()
	{
	}

	public bool IsMusicOff
	{
		get{
			return isMusicOff;
		}
		// Persists under "imo" at once, so every assignment through the property is saved.
		set{
			isMusicOff = value;
			//save one key
			PrefsUtil.SaveValue("imo", this.isMusicOff, false);
		}
	}

	public bool IsFXOff
	{
		get{
			return isFXOff;
		}
		set{
			isFXOff = value;
			PrefsUtil.SaveValue("ifo", this.isFXOff, false);
		}
	}

	public float VolumeMusic
	{
		get{
			return volumeMusic;
		}
		set{
			volumeMusic = value;
			PrefsUtil.SaveValue("vlm", volumeMusic, false);
		}
	}

	public float VolumeFX
	{
		get{
			return volumeFX;
		}
		set{
			volumeFX = value;
			PrefsUtil.SaveValue("vlf", volumeFX, false);
		}
	}

	private void Init(){
		// If "imo" was never saved, the single older "imu" flag sets both music and effects; once
		// "imo" exists, both newer keys are read.
		if (!PrefsUtil.HasKey ("imo")) {
			//use old keys
			bool isOff = PrefsUtil.GetBool ("imu", false, false);
			isMusicOff = isOff;
			isFXOff = isOff;
		} else {
			isMusicOff = PrefsUtil.GetBool ("imo", false, false);
			isFXOff = PrefsUtil.GetBool ("ifo", false, false);
		}

		// Stored volumes are read only for enabled channels, so a muted channel keeps its default.
		if (!isMusicOff) {
			volumeMusic = PrefsUtil.GetFloat("vlm", volumeMusic, false);
		}

		if (!isFXOff) {
			volumeFX = PrefsUtil.GetFloat("vlf", volumeFX, false);
		}
	}
		
	private static AudioUtil instance;
	
	public static AudioUtil GetInstance()
	{
		if (instance == null) {
			instance = new AudioUtil ();
			instance.Init ();
		}
		return instance;
	}

	public void PlaySoundEffect(AudioClip audioClip) {

		if (!isFXOff) {
			if (audioClip != null) {
				AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition,  this.volumeFX);
			}
		}
	}

	public void PlayButtonClickSound(string str){
		
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/" + str) as AudioClip;
			if (audioClip != null) {
				AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition,  this.volumeFX);
			}
		}
	}

	public void PlayButtonClickSound(){
		
		if (!isFXOff) {
			// Caches the click clip after the first load; the string overload and the other
			// effects load from Resources on every call.
			if (audioButtonClick == null) {
				audioButtonClick = Resources.Load ("audio/ButtonClick") as AudioClip;
			}

			if (audioButtonClick != null) {
				AudioSource.PlayClipAtPoint (audioButtonClick, audioPlayPosition, this.volumeFX);
			}
		}
	}

	public void PlayThrowItemSound(){
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/Animation/" + AudioUtil.ThrowItem) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, this.volumeFX); 
		}
	}

	public void PlayEggCrackSound(){
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/Animation/" + AudioUtil.EggCrack) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, this.volumeFX); 
		}
	}

	public void PlayBombExplosionSound(){
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/Animation/" + AudioUtil.BombExplosion) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, this.volumeFX); 
		}
	}

	public void PlayShitGetSound(){
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/Animation/" + AudioUtil.ShitGet) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, this.volumeFX); 
		}
	}

	public void PlayTomatoBreakSound(){
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/Animation/" + AudioUtil.TomatoBreak) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, this.volumeFX); 
		}
	}

	public void PlaySignDailyRewardSound(){
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/" + AudioUtil.Sign) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, this.volumeFX); 
		}
	}

	//Play Background Music of menu.
	public void PlayBGMusic(AudioSource bgAudio) {
		if (bgAudio != null) {
			if (isMusicOff) {
				if (bgAudio.isPlaying) {
					bgAudio.Stop();
				}
			} else {
				// Re-reads the stored volume on each call, so values saved through PrefsUtil take
				// effect the next time.
				this.volumeMusic = PrefsUtil.GetFloat ("vlm", 0.7f);
				bgAudio.volume = this.volumeMusic;
				AudioClip audioClip = Resources.Load ("audio/" + AudioUtil.StartMenuBg) as AudioClip;


				if (audioClip != null) {
					// Restarts only when the clip differs (or none is set yet), so returning to the
					// menu does not restart the same track.
					if (bgAudio.clip == null || bgAudio.clip.name != audioClip.name) {
						bgAudio.clip = audioClip;
						bgAudio.Play();
					} else if (!bgAudio.isPlaying) {
						bgAudio.Play();
					}
				}
			}

		}
	}

	//Play in-game background music.
	public void PlayGameBGMusic(AudioSource bgAudio) {

		if (isMusicOff) {
			if (bgAudio.isPlaying) {
				bgAudio.Stop();
			}
		} else {
			this.volumeMusic = PrefsUtil.GetFloat ("vlm", 0.7f);
			bgAudio.volume = this.volumeMusic;

			GameUtil gameUtil = GameUtil.GetInstance();
			AudioClip audioClip = null;
			// BgMusicId 1 and any unknown id use the BG1 constant; 2 uses BG2.
			switch (gameUtil.BgMusicId) {
				case 1: audioClip = Resources.Load ("audio/" + AudioUtil.BG1) as AudioClip;break;
				case 2: audioClip = Resources.Load ("audio/" + AudioUtil.BG2) as AudioClip;break;
				default: audioClip = Resources.Load ("audio/" + AudioUtil.BG1) as AudioClip;break;
			}

			// Unlike PlayBGMusic, this reassigns and restarts the clip on every call, even when
			// the same track is already playing.
			if (audioClip != null) {
				bgAudio.clip = audioClip;
				bgAudio.Play();
			}
		}
	}

	/// <summary>
	/// Mutes by volume instead of stopping, so the track keeps its position; acts only while music
	/// is on and playing.
	/// </summary>
	public void StopGameBGMusic(AudioSource bgAudio) {
		if (!isMusicOff && bgAudio.isPlaying) {
			currentMusicVolume = bgAudio.volume;
			bgAudio.volume = 0.0f;
			hasStopPlayBackgroundMusic = true;
		}
	}

	public void ResumeGameBGMusic(AudioSource bgAudio) {
		// Restores only after a matching stop, so calling it on its own leaves the volume
		// unchanged.
		if (hasStopPlayBackgroundMusic && !isMusicOff && bgAudio.isPlaying) {
			bgAudio.volume = currentMusicVolume;
			hasStopPlayBackgroundMusic = false;
		}
	}

	//Play user chat voice.
	public void PlayDefaultChatSound() {
		if (!isFXOff) {
			// Refreshes volumeFX from prefs before playing, so later effects also use this value.
			volumeFX = PrefsUtil.GetFloat ("vlf", 1.0f);
			AudioClip audioClip = Resources.Load ("audio/" + AudioUtil.DefaultChat) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, volumeFX); 
		}
	}

	public void PlayGetCoinsSound() {
		if (!isFXOff) {
			AudioClip audioClip = Resources.Load ("audio/SlotMachine/" + AudioUtil.GetCoins) as AudioClip;
			AudioSource.PlayClipAtPoint (audioClip, audioPlayPosition, volumeFX); 
		}
	}

	public void PlayCountDownSound(AudioSource asCountDown) {
		if (!isFXOff && asCountDown != null) {
			volumeFX = PrefsUtil.GetFloat ("vlf", 1.0f);
			asCountDown.volume = volumeFX;
			asCountDown.Play();
		}
	}

	public void StopCountDownSound(AudioSource asCountDown) {
		if (asCountDown != null && asCountDown.isPlaying) {
			asCountDown.Stop();
		}
	}

	/// <summary>
	/// Each flag flips only when the current state disagrees with the request. E.g. music off with
	/// isMusicToOn true toggles music on, and PlayBGMusic then starts the menu track. Effects only
	/// change state; nothing is played.
	/// </summary>
	public void SetAudio(AudioSource bgAudio, bool isMusicToOn, bool isFXToOn) {
		if (this.isMusicOff == isMusicToOn) {
			IsMusicOff = !isMusicOff;
			PlayBGMusic(bgAudio);
		}

		if (isFXOff == isFXToOn) {
			IsFXOff = !isFXOff;
		}
	}

	public void SetVolumeMusic(float volume){

		this.volumeMusic = volume;

		// A volume of 0 or less counts as muting; e.g. 0.0 turns music off while still storing 0
		// as the volume.
		if (this.volumeMusic > 0.0f) {
			this.IsMusicOff = false;
		} else {
			this.IsMusicOff = true;
		}

		PrefsUtil.SaveValue ("imo", IsMusicOff); 
		PrefsUtil.SaveValue ("vlm", volume); 
	}

	public void SetVolumeFX(float volume){
		this.volumeFX = volume;

		// Sets the field directly rather than through the IsFXOff property, then saves "ifo" and
		// the volume below.
		if (this.volumeFX > 0.0f) {
			this.isFXOff = false;
		} else {
			this.isFXOff = true;
		}

		PrefsUtil.SaveValue ("ifo", this.isFXOff);
		PrefsUtil.SaveValue ("vlf", volume); 
	}
}
