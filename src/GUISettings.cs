/*
 * Runs a three-tab settings screen: it loads the player's saved nickname, gender, coins, records,
 * rank and achievements into widgets, shows the current language, audio, vibration and chat
 * choices, and keeps the player's edits in target fields until confirm. Start wires the setting
 * rows and does the first load; later enables reload through SetThingsOnEnable. Row clicks are
 * turned into a left or right choice by where the click lands horizontally. Confirm validates the
 * nickname and gender and sends them to a server endpoint when they differ from the saved values.
 * It then writes language, vibration, chat and background music choices and moves on to the main
 * menu unless a validation message stops it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class GUISettings : GUIBase
{
	#region PUBLIC GUI
	public GUIMainMenu guiMainMenu;
	public GUIPrivacy guiPrivacy;
	
	public AudioSource bgAudio;

	public DialogMenuMessage dialogMenuMessage;
	public DialogLoading dialogLoading;
	public DialogMessage2 dialogMessage;
	public DialogGameRecord dialogGameRecord;
	public DialogFacebookLogin dialogFacebookLogin;
	public DialogLevelRule dialogLevelRule;

	/// <summary>
	/// Indexed by tab id; SwitchPanel walks indices 0 to 2, so panels, imgTabs and imgText each
	/// need at least three entries.
	/// </summary>
	public GameObject [] panels;
	public UISprite [] imgTabs; 
	public UISprite [] imgText; 
	public GameObject btnConfirm;
	
	public UILabel lblNickname;
	public UILabel lblID;
	public UILabel lblCoins;
	public UILabel lblRecords;
	public UILabel lblWinRate;
	public UISprite btnMaleBG;
	public UISprite btnFemaleBG;

	public GameObject btnFacebookLogIn;
	public GameObject btnFacebookLogout;
	public UISprite imgFBIcon;
	
	public GameObject panGender;

	public GameObject panRecords;
	public UISprite imgRank;
	public UISprite [] imgRankStarArr;
	public UILabel 	lblRankPoint;
	public GameObject itemAchievementPrefab;
	public Transform achievementParent;
	public UIGrid achievementGrid;
	public UILabel lblRatio1;
	public UILabel lblRatio2;
	public UILabel lblRatio3;
	public UILabel lblRatio4;
	
	public UISprite imgLangTCBG;
	public UISprite imgLangSCBG;
	
	public UISprite imgMusicOnBG;
	public UISprite imgMusicOffBG;
	public UISlider sliderMusic;

	public UISprite imgFXOnBG;
	public UISprite imgFXOffBG;
	public UISlider sliderFX;

	public UISprite imgVibrationOnBG;
	public UISprite imgVibrationOffBG;

	public UISprite imgChatOnBG;
	public UISprite imgChatOffBG;

	public UISprite imgBg1;
	public UISprite imgBg2;
	public UISprite imgBg3;
	public UISprite imgBg4;

	public UILabel 	lblVersion;
	#endregion
	
	/// <summary>
	/// Tab shown on enable; 0 is the settings tab. The TabId setter only stores it, so a new value
	/// takes effect on the next enable.
	/// </summary>
	private int tabId;
	
	public int TabId
	{
		set { tabId = value; }
	}

	/// <summary>
	/// Each row gets SettingRowClicked in Start; the row's GameObject name picks the setting, and
	/// click positions are measured in settingsRowsParent's local space.
	/// </summary>
	public GameObject [] settingRows;
	public Transform settingsRowsParent;

	/// <summary>
	/// Achievement items made so far, reused in order by later refreshes so the grid is not filled
	/// again with new copies.
	/// </summary>
	private List<GameObject> acListItemObjects = null;

	private bool hasStarted;

	/// <summary>
	/// The current fields hold the saved values and the target fields hold the on-screen edits;
	/// UpdatePersonalInfo compares them to decide whether a server call is needed. "N" means no
	/// gender chosen.
	/// </summary>
	private string currentNickname = string.Empty;
	private string targetNickname = string.Empty;
	private string currentSex = "N";
	private string targetGender = "N";
	private string userId = string.Empty;
	private string targetLanguageCode = "TraditionalChinese";

	/// <summary>
	/// Pending toggle states, set by the Set...Buttons methods; vibration and chat are written to
	/// prefs on confirm, while music and FX go straight to audioUtil.
	/// </summary>
	private bool isTargetMusicOn = true;
	private bool isTargetFXOn = true;
	private bool isTargetVibrationOn = true;
	private bool isTargetChatOn = true;

	void Start()
	{
		// Must exist before SetThingsOnEnable, which fills it through CreateAchievementList.
		acListItemObjects =  new List<GameObject>();

		SetThingsOnEnable();

		// Unity calls OnEnable before Start on first activation, so this flag keeps OnEnable from
		// loading until Start has done the first load; after that each re-enable reloads.
		hasStarted = true;

		lblVersion.text = "v2.8.5";

		for(int i = 0; i < settingRows.Length; i++)
		{
			UIEventListener.Get(settingRows[i].gameObject).onClick += SettingRowClicked;
		}

		// Only a 7-entry array is used; entries 6, 5, 4 and 0 go to the four ratio labels in that
		// order, so ratioArr[6] = 8 shows as 8 followed by the localized "times" text.
		int [] ratioArr = gameUtil.chessTypeRatios;

		if(ratioArr != null && ratioArr.Length==7)
		{
			string ratioText = Localization.Get("times", true);

			lblRatio1.text = ratioArr[6] + ratioText;
			lblRatio2.text = ratioArr[5] + ratioText;
			lblRatio3.text = ratioArr[4] + ratioText;
			lblRatio4.text = ratioArr[0] + ratioText;
		}
	}

	void OnEnable() 
	{
		if(hasStarted)
			SetThingsOnEnable();
	}

	/// <summary>
	/// The personal info and the achievement list are reloaded each time; the settings tab only
	/// when it is the one shown.
	/// </summary>
	void SetThingsOnEnable()
	{
		SwitchPanel(tabId);
		
		if(tabId==0)
			RefreshSettings();

		RefreshPersonalInfo();
		RefreshAchievements();
	}

	void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			BtnBackClicked();
		}
	}

	/// <summary>
	/// Reloads nickname ("nn") and gender ("sx", default "N") from prefs and resets the target
	/// values to them, so edits that were never confirmed are dropped on the next enable.
	/// </summary>
	void RefreshPersonalInfo()
	{
		currentNickname = PrefsUtil.GetString("nn");
		lblNickname.text = currentNickname;

		userId = gameUtil.GetMySavedId();
		lblID.text = userId;

		lblRecords.text = gameUtil.GetRecordsTextFromSave(lblWinRate);

		lblCoins.text = gameUtil.GetCoinsStr(gameUtil.GetCoinsFromSave());

		currentSex = PrefsUtil.GetString("sx", "N");
		SetSexButtons(currentSex);

		targetNickname = currentNickname;
		targetGender = currentSex;

		// Without gameUtil.me the rank widgets are left as they were.
		if(gameUtil.me != null)
			InitRankInfoDisplay();
	}
	
	void InitRankInfoDisplay()
	{
		if(gameUtil.me != null)
		{
			gameUtil.me.SetGameRecordDisplay(null, null, null, null, null, imgRank, false, true);
			
			string starCountText = string.Empty;
			// Returns the star count and writes the label text through the ref parameter.
			int starCount = gameUtil.me.GetRankStarCount(ref starCountText);
			
			lblRankPoint.text = starCountText;

			gameUtil.me.SetRankStars(imgRankStarArr, starCount);
		}
	}

	/// <summary>
	/// "M" and "F" each light one radio sprite; any other value, including "N", leaves both off.
	/// </summary>
	void SetSexButtons(string targetSex)
	{
		string imageNameOn = "radio_on";
		string imageNameOff = "radio_off";

		if(targetSex == "M")
		{
			btnMaleBG.spriteName = imageNameOn;
			btnFemaleBG.spriteName = imageNameOff;
		}
		else if(targetSex == "F")
		{
			btnMaleBG.spriteName = imageNameOff;
			btnFemaleBG.spriteName = imageNameOn;
		}
		else
		{
			btnMaleBG.spriteName = imageNameOff;
			btnFemaleBG.spriteName = imageNameOff;
		}
	}

	void RefreshAchievements()
	{
		CreateAchievementList();
	}

	/// <summary>
	/// Walks personalAchievements in order, pairing entry i with the next stored item or else
	/// instantiating a new one under achievementParent. In each item the label named LblName gets
	/// the description, and when the ID is in the achieved list from prefs key "acc" the sprite
	/// named ImgStatus is set to "tick_2"; the grid is repositioned at the end.
	/// </summary>
	void CreateAchievementList()
	{
		GameObject acListItemObject = null;
		
		UILabel [] acLabels = null;
		UISprite [] acSprites = null;

		bool reCreate = false;
		int acListIndex = 0;

		AchievementUtil achievementUtil = AchievementUtil.GetInstance();

		int [] achievementList = achievementUtil.personalAchievements;

		// With items from an earlier call, acListIndex walks them: 5 stored items and 7
		// achievements reuse items 0 to 4 and create two new ones.
		if(acListItemObjects.Count > 0)
		{
			reCreate = true;
		}

		int [] acAchievedArr = PrefsUtil.GetIntArray("acc");

		for(int i=0; i<achievementList.Length; i++)
		{
			if(reCreate && acListItemObjects.Count > acListIndex)
			{
				acListItemObject = acListItemObjects[acListIndex];
				acListIndex++;
			}
			else
			{
				acListItemObject = GameObject.Instantiate(itemAchievementPrefab) as GameObject;
				
				if(acListItemObject != null)
				{
					acListItemObject.transform.parent = achievementParent;
					// Assigning transform.parent keeps the world transform, so the local scale is
					// set back to 1.
					acListItemObject.transform.localScale = new Vector3(1,1,1);
					acListItemObjects.Add(acListItemObject);
				}
			}

			// Searches the item and its active children; the first label named LblName takes the
			// text.
			acLabels = acListItemObject.GetComponentsInChildren<UILabel>();

			if(acLabels != null)
			{
				for(int j=0;j<acLabels.Length;j++)
				{
					if(acLabels[j].name == "LblName")
					{
						acLabels[j].text = achievementUtil.GetDescriptionByID(achievementList[i]);
						break;
					}
				}
			}

			acSprites = acListItemObject.GetComponentsInChildren<UISprite>();
			
			if(acSprites != null)
			{
				for(int j=0;j<acSprites.Length;j++)
				{
					if(acSprites[j].name == "ImgStatus")
					{
							if(achievementUtil.HasPersonalAchievementAchieved(acAchievedArr, achievementList[i]))
							{
								acSprites[j].spriteName = "tick_2";
							}

						break;
					}
				}
			}
		}

		achievementGrid.Reposition();
	}

	/// <summary>
	/// Turns every tab below and above panelIndex inactive with gray text and activates only
	/// panelIndex; panelIndex 1 turns off 0 and 2. The upper loop stops at 3, so panelIndex must be
	/// 0, 1 or 2.
	/// </summary>
	void SwitchPanel(int panelIndex)
	{
		string activeImg = "tab_active";
		string inactiveImg = "tab_inactive";

		for(int i=0;i<panelIndex;i++)
		{
			imgTabs[i].spriteName = inactiveImg;
			imgText[i].color = Color.gray;
			panels[i].SetActive(false);
		}

		imgTabs[panelIndex].spriteName = activeImg;
		panels[panelIndex].SetActive(true);
		imgText[panelIndex].color = Color.white;

		for(int i=panelIndex+1;i<3;i++)
		{
			imgTabs[i].spriteName = inactiveImg;
			imgText[i].color = Color.gray;
			panels[i].SetActive(false);
		}
	}

	public void BtnTab1Clicked()
	{
		audioUtil.PlayButtonClickSound();

		GoToTab1();
	}

	/// <summary>
	/// Does nothing when already on tab 0, so settings reload only when arriving from another tab.
	/// </summary>
	void GoToTab1()
	{
		if(tabId != 0)
		{
			tabId = 0;
			SwitchPanel(tabId);
			RefreshSettings();
		}
	}

	public void BtnTab2Clicked()
	{
		audioUtil.PlayButtonClickSound();

		if(tabId != 1)
		{
			tabId = 1;
			SwitchPanel(tabId);
		}
	}

	public void BtnTab3Clicked()
	{
		audioUtil.PlayButtonClickSound();

		if(tabId != 2)
		{
			tabId = 2;
			SwitchPanel(tabId);
		}
	}

	/// <summary>
	/// Leaves this page first, then lets the main menu run its Facebook handler; logout below
	/// follows the same order.
	/// </summary>
	public void BtnFacebookLoginClicked()
	{
		GoToMainMenu();
		guiMainMenu.BtnFacebookClicked();
	}

	public void BtnFacebookLogoutClicked()
	{
		GoToMainMenu();
		guiMainMenu.BtnFacebookLogoutClicked();
	}

	public void BtnMaleClicked()
	{
		audioUtil.PlayButtonClickSound();
		targetGender = "M";
		SetSexButtons(targetGender);
	}

	public void BtnFemaleClicked()
	{
		audioUtil.PlayButtonClickSound();
		targetGender = "F";
		SetSexButtons(targetGender);
	}

	public void BtnRecordClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnRecordClickedCoroutine());
	}

	/// <summary>
	/// The dialog opens 0.1 s after the click sound was started; the login-info and level-rule
	/// dialogs work the same way.
	/// </summary>
	IEnumerator BtnRecordClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		dialogGameRecord.ShowDialog();
	}

	public void BtnLoginInfoClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnLoginInfoClickedCoroutine());
	}
	
	IEnumerator BtnLoginInfoClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		dialogFacebookLogin.ShowDialog();
	}

	public void BtnLevelRuleClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnLevelRuleClickedCoroutine());
	}

	IEnumerator BtnLevelRuleClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		dialogLevelRule.ShowDialog();
	}
	
	#region SETTINGS

	/// <summary>
	/// Copies the live language, audio state and prefs into the controls, with "hvb" and "cho"
	/// defaulting to true when unset. It also overwrites targetLanguageCode and the vibration and
	/// chat targets, dropping unconfirmed choices.
	/// </summary>
	void RefreshSettings()
	{
		string targetLanguage = Localization.language;
		targetLanguageCode = targetLanguage;
		SetLanguageButtons(targetLanguage);
		
		SetMusicSlider();
		SetFxSlider();

		SetVibrationButtons(PrefsUtil.GetBool("hvb", true));
		SetChatButtons(PrefsUtil.GetBool("cho", true));
	}

	// language & audio
	void SetLanguageButtons(string targetLanguage)
	{
		// Any language other than SimplifiedChinese shows the Traditional Chinese choice.
		if(targetLanguage == "SimplifiedChinese")
		{
			imgLangTCBG.gameObject.SetActive(false);
			imgLangSCBG.gameObject.SetActive(true);
		}
		else
		{
			imgLangTCBG.gameObject.SetActive(true);
			imgLangSCBG.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Takes a mute flag and stores its inverse as the on state; SetFXButtons works the same way.
	/// </summary>
	void SetMusicButtons(bool isMute)
	{
		isTargetMusicOn = !isMute;

		if(isMute)
		{
			imgMusicOnBG.gameObject.SetActive(false);
			imgMusicOffBG.gameObject.SetActive(true);
		}
		else
		{
			imgMusicOnBG.gameObject.SetActive(true);
			imgMusicOffBG.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The slider shows 0 while music is off, whatever volume is stored.
	/// </summary>
	void SetMusicSlider()
	{
		if(audioUtil.IsMusicOff)
		{
			sliderMusic.value = 0;
		}
		else
		{
			sliderMusic.value = audioUtil.VolumeMusic;
		}
	}
	
	void SetFXButtons(bool isMute)
	{
		isTargetFXOn = !isMute;

		if(isMute)
		{
			imgFXOnBG.gameObject.SetActive(false);
			imgFXOffBG.gameObject.SetActive(true);
		}
		else
		{
			imgFXOnBG.gameObject.SetActive(true);
			imgFXOffBG.gameObject.SetActive(false);
		}
	}

	void SetFxSlider()
	{
		if(audioUtil.IsFXOff)
		{
			sliderFX.value = 0;
		}
		else
		{
			sliderFX.value = audioUtil.VolumeFX;
		}
	}
	
	void SetVibrationButtons(bool hasVibration)
	{
		isTargetVibrationOn = hasVibration;

		if(hasVibration)
		{
			imgVibrationOnBG.gameObject.SetActive(true);
			imgVibrationOffBG.gameObject.SetActive(false);
		}
		else
		{
			imgVibrationOnBG.gameObject.SetActive(false);
			imgVibrationOffBG.gameObject.SetActive(true);
		}
	}
	
	void SetChatButtons(bool hasChat)
	{
		isTargetChatOn = hasChat;
		
		if(hasChat)
		{
			imgChatOnBG.gameObject.SetActive(true);
			imgChatOffBG.gameObject.SetActive(false);
		}
		else
		{
			imgChatOnBG.gameObject.SetActive(false);
			imgChatOffBG.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Converts the last UI click's world position into settingsRowsParent's local space and picks
	/// a side by x alone: between -122 and 48 is the left option, between 93 and 263 the right, and
	/// anything else, such as x = 70, is ignored. The row's GameObject name then picks the handler;
	/// rows with other names do nothing.
	/// </summary>
	void SettingRowClicked(GameObject sender)
	{
		Vector3 clickPoint = settingsRowsParent.InverseTransformPoint(UICamera.lastWorldPosition);

		bool isLeftButtonClicked = false;
		bool isRightButtonClicked = false;
		
		if(clickPoint.x > -122 &&  clickPoint.x < 48 )
		{
			isLeftButtonClicked = true;
		}
		else if(clickPoint.x > 93 &&  clickPoint.x < 263 )
		{
			isRightButtonClicked = true;
		}

		if(isLeftButtonClicked || isRightButtonClicked)
		{
			if(sender.name == "1_Language")
			{
				BtnLanguageClicked(isLeftButtonClicked, isRightButtonClicked);
			}
			else if(sender.name == "2_Vibrate")
			{
				BtnVibrateClicked(isLeftButtonClicked, isRightButtonClicked);
			}
			else if(sender.name == "3_Chat")
			{
				BtnChatClicked(isLeftButtonClicked, isRightButtonClicked);
			}
		}
	}
	
	void BtnLanguageClicked(bool isLeftButtonClicked, bool isRightButtonClicked)
	{
		audioUtil.PlayButtonClickSound();

		if(isLeftButtonClicked)
		{
			targetLanguageCode = "TraditionalChinese";
			SetLanguageButtons(targetLanguageCode);
		}
		else if(isRightButtonClicked)
		{
			targetLanguageCode = "SimplifiedChinese";
			SetLanguageButtons(targetLanguageCode);
		}

		// Language switches at once for preview; the confirm path re-applies targetLanguageCode,
		// which starts as the current language.
		Localization.language = targetLanguageCode;
	}
	
	/// <summary>
	/// Left turns music on, right turns it off; the new state goes to audioUtil.SetAudio together
	/// with the current FX state.
	/// </summary>
	void BtnAudioMusicClicked(bool isLeftButtonClicked, bool isRightButtonClicked)
	{
		audioUtil.PlayButtonClickSound();

		if(isLeftButtonClicked)
		{
			isTargetMusicOn = true;
			SetMusicButtons(false);
		}
		else if(isRightButtonClicked)
		{
			isTargetMusicOn = false;
			SetMusicButtons(!isTargetMusicOn);
		}

		audioUtil.SetAudio(bgAudio, isTargetMusicOn, isTargetFXOn);
	}
	
	/// <summary>
	/// Unlike the other handlers, the click sound is played after SetAudio has applied the new FX
	/// state.
	/// </summary>
	void BtnAudioSFClicked(bool isLeftButtonClicked, bool isRightButtonClicked)
	{
		if(isLeftButtonClicked)
		{
			isTargetFXOn = true;
			SetFXButtons(false);
		}
		else if(isRightButtonClicked)
		{
			isTargetFXOn = false;
			SetFXButtons(!isTargetFXOn);
		}
		
		audioUtil.SetAudio(bgAudio, isTargetMusicOn, isTargetFXOn);

		audioUtil.PlayButtonClickSound();
	}
	
	/// <summary>
	/// Choosing on calls Vibrate as immediate feedback; nothing is written to prefs until confirm.
	/// </summary>
	void BtnVibrateClicked(bool isLeftButtonClicked, bool isRightButtonClicked)
	{
		audioUtil.PlayButtonClickSound();

		if(isLeftButtonClicked)
		{
			isTargetVibrationOn = true;
			SetVibrationButtons(isTargetVibrationOn);
			Vibrate();
		}
		else if(isRightButtonClicked)
		{
			isTargetVibrationOn = false;
			SetVibrationButtons(isTargetVibrationOn);
		}
	}
	
	void BtnChatClicked(bool isLeftButtonClicked, bool isRightButtonClicked)
	{
		audioUtil.PlayButtonClickSound();

		if(isLeftButtonClicked)
		{
			isTargetChatOn = true;
			SetChatButtons(isTargetChatOn);
		}
		else if(isRightButtonClicked)
		{
			isTargetChatOn = false;
			SetChatButtons(isTargetChatOn);
		}
	}

	/// <summary>
	/// Applies the slider value to the background source and to audioUtil at once, and starts the
	/// source if it is not playing.
	/// </summary>
	public void ChangeVolumeMusic()
	{
		bgAudio.volume = sliderMusic.value;
		audioUtil.SetVolumeMusic(sliderMusic.value);
		if(!bgAudio.isPlaying)
			bgAudio.Play();
	}
	
	public void ChangeVolumeFX()
	{
		audioUtil.SetVolumeFX(sliderFX.value);
	}

	/// <summary>
	/// Looked up on the first vibration and kept; if GetInstance returns null, the next call looks
	/// it up again.
	/// </summary>
	AndroidCommonPlugins androidCommonPlugins = null;
	
	void Vibrate()
	{
		if(androidCommonPlugins == null)
			androidCommonPlugins = AndroidCommonPlugins.GetInstance();

		if(androidCommonPlugins != null)	
			androidCommonPlugins.Vibrate(100);
	}

	#endregion SETTINGS
	
	/// <summary>
	/// Checks run in order: non-empty user ID, gender "M" or "F", non-empty nickname, at most 15
	/// characters, no invalid character, then IsValidName. The first failing check shows its
	/// localized message and stops, so a 16-character nickname stops at the length check. Only a
	/// changed nickname or gender reaches the server; otherwise the page goes to the main menu.
	/// </summary>
	void UpdatePersonalInfo()
	{
		if(userId == string.Empty)
		{
			ShowMessageDialog(Localization.Get("userid_empty"));
			return;
		}
		
		if(targetGender!="M" && targetGender!="F")
		{
			ShowMessageDialog(Localization.Get("gender_empty"));
			return;
		}
		
		// The nickname is taken from the label text, so what the label shows is what gets
		// validated and sent.
		targetNickname = lblNickname.text;

		if(targetNickname == string.Empty)
		{
			ShowMessageDialog(Localization.Get("nickname_empty"));
			return;
		}

		if(targetNickname.Length > 15)
		{
			ShowMessageDialog(Localization.Get("nickname_too_long"));
			return;
		}

		if(gameUtil.HasInvalidChar(targetNickname))
		{
			ShowMessageDialog(Localization.Get("nickname_invalid_char"));
			return;
		}

		if(!gameUtil.IsValidName(targetNickname))
		{
			ShowMessageDialog(Localization.Get("nickname_invalid"));
			return;
		}

		if(targetNickname != currentNickname || targetGender != currentSex)
		{
			StartCoroutine(UpdatePersonalInfoToServer());
		}
		else
		{
			GoToMainMenu();
		}
	}
	
	/// <summary>
	/// Sends ID, nickname and gender as query parameters, with ID and nickname URL-escaped, and
	/// reads the "updated" field of the JSON reply. "1" means saved and "-1" means the nickname is
	/// taken; any other value, an empty body or a request error counts as a failure. The loading
	/// dialog is shown for the whole request.
	/// </summary>
	IEnumerator UpdatePersonalInfoToServer()
	{
		int updated = 0;

		if(targetGender == string.Empty)
			targetGender = "N";

		dialogLoading.ShowDialog(true);

		string url = APIUtil.APIServerUrl+ "update_pinfo.php?i="+ WWW.EscapeURL(userId) +"&n="+ WWW.EscapeURL(targetNickname) + "&s="+ targetGender + "&v="+ 86;

		WWW www = new WWW(url);
		yield return www;
		
		if (www.error == null)
		{
			string str = www.text;
			
			if(str!=null && !str.Equals(string.Empty))
			{
				JSONNode jsonObject = JSON.Parse(str);
				
				if(jsonObject!=null)
				{
					string updatedStr = (string) jsonObject["updated"];
					
					if(updatedStr=="1")
					{
						updated = 1;
					}
					else if(updatedStr=="-1")
					{
						updated = -1;
					}
				}
			}
		}
		else
        {
            Debug.Log("error "+www.error);
		}

		dialogLoading.HideDialog(true);

		if(updated>0)
		{
			// On success the new values are saved under "nn" and "sx" together with the "unm" and
			// "hrn" flags.
			PrefsUtil.SaveValue("nn", targetNickname);
			PrefsUtil.SaveValue("sx", targetGender);
			PrefsUtil.SaveValue("unm", true);

			PrefsUtil.SaveValue("hrn", true);
			// Reloading makes the current values equal the targets, so an immediate second confirm
			// sends nothing.
			RefreshPersonalInfo();
			if(guiMainMenu != null)
			{
				guiMainMenu.LoadMyInfoLocally();
			}
			gameUtil.myNickName = targetNickname;

			ShowMessageDialog(Localization.Get("update_succeed"), true);
		}
		else
		{
			if(updated==-1)
			{
				ShowMessageDialog(Localization.Get("nickname_used"));
			}
			else
			{
				ShowMessageDialog(Localization.Get("update_failed"));
			}
		}
	}

	public void BtnConfirmClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnConfirmClickedCoroutine());
	}

	/// <summary>
	/// A positive GetHoursRemainOfPunishment(2) blocks the personal-info update: the label goes
	/// back to the saved nickname and an alert shows the hours in place of "#", so 3 hours turns
	/// "#" into "3". Language, vibration, chat and music settings are applied either way.
	/// </summary>
	IEnumerator BtnConfirmClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);

        int hoursRemainOfPunishment = gameUtil.GetHoursRemainOfPunishment(2);
        if(hoursRemainOfPunishment > 0)
        {
            lblNickname.text = PrefsUtil.GetString("nn", string.Empty);
            string[] btnTextArray = new string[1] { Localization.Get("ok") };
            string message = Localization.Get("pun_msg_2");
            message = message.Replace("#", hoursRemainOfPunishment.ToString());
            dialogMessage.ShowDialog(Localization.Get("alert_title"), message, btnTextArray, delegate (string button) {
                dialogMessage.HideDialog();
            });
        }
        else
        {
            UpdatePersonalInfo();
        }

        if (Localization.language != targetLanguageCode)
        {
            Localization.language = targetLanguageCode;
        }

        audioUtil.PlayBGMusic(bgAudio);

		// Vibration and chat are written only here; leaving by Back keeps them unsaved, and the
		// next RefreshSettings reloads the stored values.
		PrefsUtil.SaveValue("hvb", isTargetVibrationOn);
		PrefsUtil.SaveValue("cho", isTargetChatOn);

		PrefsUtil.SaveValue("BGID", gameUtil.BgMusicId);

		audioUtil.PlayBGMusic(bgAudio);

		// With an active punishment the message dialog is shown first and the page switch is
		// deferred until after the settings are saved; otherwise UpdatePersonalInfo leaves the
		// screen once the personal info is unchanged or saved.
		if(hoursRemainOfPunishment > 0)
			GoToMainMenu();
    }

	/// <summary>
	/// Leaves for the main menu after 0.1 s without saving any pending choice.
	/// </summary>
	protected override IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		GoToMainMenu();
	}

	/// <summary>
	/// The flag is handed to the dialog with the message; only the successful update passes true.
	/// </summary>
	void ShowMessageDialog(string message, bool goToMainMenu = false)
	{
		dialogMenuMessage.SetMessage(message, goToMainMenu);
		dialogMenuMessage.ShowDialog();
	}
	
	public void BtnEmailClicked()
	{
		audioUtil.PlayButtonClickSound();

		// The room ID from ReportUtil goes into the email sent through gameUtil, then a report
		// upload starts as a coroutine.
		ReportUtil reportUtil = ReportUtil.GetInstance();
		string roomID = reportUtil.getRoomID();

		gameUtil.SendEmail(false, roomID, string.Empty);
		StartCoroutine(reportUtil.SendReportToServer(null, 0, null));
	}
	
	public void BtnWebClicked()
	{
		audioUtil.PlayButtonClickSound();
		Application.OpenURL("http://www.gamestudio.example");
	}

	public void BtnPrivacyPolicyClicked()
	{
		audioUtil.PlayButtonClickSound();
		gameUtil.GoToPage(gameObject, guiPrivacy.gameObject, GamePage.Privacy);
	}

    /// <summary>
    /// Switches from this page to the main menu page and hides the current page of the main menu's
    /// top panel.
    /// </summary>
    public void GoToMainMenu()
    {
        gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
        guiMainMenu.guiGeneralPanelTop.HideCurrentPage();
    }
}
