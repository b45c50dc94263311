/*
 * Shows the room selection screen. It builds a grid once from gameUtil.availableRoomGroups, two
 * room groups per grid item, and shows the coin balance and a switch between normal and
 * competition pages. A tap maps back to a room group by grid item and screen half, and
 * RoomSelected stores the choice in gameUtil and checks coins. Some room types first show a note,
 * up to three times each. PlayOnline asks for confirmation before a high-ranked room not recently
 * played at that rank or above, then hands off to the connection controller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIRooms : MonoBehaviour {
	
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public GUILobby guiLobby;
	public GUIShop guiShop;
	public GUIFriends guiFriend;
	public DialogLoading dialogLoading;
	public DialogFreeCoins dialogFreeCoins;
	public DialogCoinsNotEnough dialogCoinsNotEnough;
	public DialogMessage dialogMessage;
	public DialogMessage2 dialogMessage2;
	public DialogNote dialogNote;
	public DialogCompetition dialogCompetition;
	public UILabel lblCoins;
	public GameObject itemRoomPrefab;
	public UIGrid roomsGrid;
	/// <summary>
	/// Set once the grid is built, so later enables don't add duplicate items.
	/// </summary>
	private bool initedRoomList;

	//new match page
	public UILabel lblCurrentPage;
	public GameObject matchPage_Normal;
	public GameObject matchPage_Competition;
	public UITexture ImgTri;
	public GameObject matchPageList;

	private GameUtil gameUtil;
	private AudioUtil audioUtil;

	void Awake()
	{
		gameUtil = GameUtil.GetInstance();
		audioUtil = AudioUtil.GetInstance();
	}
	
	void OnEnable()
	{
		RefreshCoins();

		// If the groups aren't loaded yet, the grid and default page wait for a later enable.
		if(!initedRoomList && gameUtil.availableRoomGroups != null)
		{
			InitRoomList();
			SetPage(MatchPage.Normal);
		}
	}

	void Update()
	{
		// Escape hides the loading dialog when it is showing; otherwise it goes back unless the
		// free-coins dialog is open.
		if(!dialogFreeCoins.IsDisplaying && Input.GetKeyUp(KeyCode.Escape) && !dialogLoading.IsDisplaying)
		{
			BtnBackClicked();
		}
		else if(dialogLoading.IsDisplaying && Input.GetKeyUp(KeyCode.Escape))
		{
			dialogLoading.HideDialog(true);
		}
	}

	public void RefreshCoins()
	{
		long total = gameUtil.GetCoinsFromSave();
		lblCoins.text = gameUtil.GetCoinsStr(total, false);
	}

	private void SetPage(MatchPage _page)
	{
		
		switch(_page)
		{
		case MatchPage.Normal:
		
			lblCurrentPage.text = Localization.Get("room_normal");
			matchPage_Normal.gameObject.SetActive(true);
			matchPage_Competition.gameObject.SetActive(false);
			break;

		case MatchPage.Competition:

			lblCurrentPage.text = Localization.Get("room_competition");
			matchPage_Normal.gameObject.SetActive(false);
			matchPage_Competition.gameObject.SetActive(true);
			break;

		}
	}

	private void ShowMatchPageList(bool b)
	{
		if (b)
		{
			matchPageList.gameObject.SetActive (true);
			// The triangle sits at 0 degrees while the list is open and turns 180 degrees when
			// closed.
			ImgTri.transform.eulerAngles = new Vector3 (0, 0, 0);
		}
		else 
		{
			matchPageList.gameObject.SetActive (false);
			ImgTri.transform.eulerAngles = new Vector3 (0, 0, 180);
		}

	}

	private void InitRoomList()
	{
		if(initedRoomList)
			return;

		List<RoomGroup> myRooms = gameUtil.availableRoomGroups;
		if(roomsGrid != null && myRooms != null && myRooms.Count > 0)
		{
			RoomGroup r = null;
			RoomGroup r2 = null;
			GameObject obj;
			RoomItemController itemController;

			int roomBG = 0;
			int gridIndex = 0;

			// The loop advances i twice per pass, making one grid item per pair. Five groups give
			// items 0 to 2, and the last item has no right group because r2 stays null.
			for(int i = 0; i < myRooms.Count; ++i)
			{
				r = myRooms[i];
				i++;
				if(i < myRooms.Count)
				{
					r2 = myRooms[i];
				}
				
				obj = Instantiate(itemRoomPrefab) as GameObject;
				if(obj != null)
				{
					obj.transform.parent = roomsGrid.transform;
					obj.transform.localScale = new Vector3(1f, 1f, 1f);
					// The item name holds its grid index, which RoomButtonClicked turns back into
					// a list index.
					obj.name = gridIndex.ToString();
					UIEventListener.Get(obj).onClick += RoomButtonClicked;
					gridIndex++;
				
					itemController = obj.GetComponent<RoomItemController>();
					if(itemController != null)
					{
						// The background index goes 0, 2, then stays at 3 for every later item.
						// SetZoneDisplay gives the right half the next index, also capped at 3.
						if(roomBG > 3)
						{
							roomBG = 3;
						}
						itemController.SetZoneDisplay(gameUtil, r, r2, roomBG);
						roomBG += 2;
					}
				}
				r = null;
				r2 = null;
			}
			roomsGrid.Reposition();
			initedRoomList = true;
		}
	}

	private void RoomButtonClicked(GameObject sender)
	{
		audioUtil.PlayButtonClickSound();

		// Item n covers groups 2n and 2n + 1, and a tap right of world x 0 picks the right one.
		// Tapping the right half of item 2 with five groups gives index 5, which the bounds check
		// ignores.
		int index = int.Parse(sender.name) * 2;
		if(UICamera.lastWorldPosition.x > 0)
		{
			index++;
		}
		if(gameUtil.availableRoomGroups != null && index < gameUtil.availableRoomGroups.Count)
			StartCoroutine(RoomSelected(GameType.QuickPlay, gameUtil.availableRoomGroups[index], 0.1f));
	}

	public IEnumerator RoomSelected(GameType gameType, RoomGroup zone, float delay)
	{
		// A zero or negative delay still waits one frame.
		if(delay <= 0f)
			yield return null;
		else
			yield return new WaitForSeconds(delay);
		
		// The choice is stored before the coin check, so it stays set even when the
		// not-enough-coins dialog appears.
		gameUtil.gameType = gameType;
		gameUtil.currentRoomGroup = zone;
		
		long coins = gameUtil.GetCoinsFromSave();
		
		if(coins >= zone.coinsRequired)
		{
			if(zone.roomType == "O")
			{
				// Rooms of type O, C and E show their note on the first three selections, counted
				// per type in prefs; after that they go straight to PlayOnline. DialogNoteClosed
				// is the entry point that continues after the note.
				int _dcu = PrefsUtil.GetInt("dcu");
				if(_dcu < 3)
				{
					PrefsUtil.SaveValue("dcu", _dcu + 1);
					dialogNote.SetMessage(Localization.Get("zone_no_record_note"), gameObject);
					dialogNote.ShowDialog();
				}
				else
				{
					PlayOnline();
				}
			}
			else if(zone.roomType == "C")
			{
				int _dca = PrefsUtil.GetInt("dca");
				if(_dca < 3)
				{
					PrefsUtil.SaveValue("dca", _dca + 1);
					dialogNote.SetMessage(Localization.Get("zone_cannon_note"), gameObject);
					dialogNote.ShowDialog();
				}
				else
				{
					PlayOnline();
				}
			}
			else if(zone.roomType == "E")
			{
				int _dea = PrefsUtil.GetInt("dea");
				if(_dea < 3)
				{
					PrefsUtil.SaveValue("dea", _dea + 1);
					dialogNote.SetMessage(Localization.Get("zone_eat_add_note"), gameObject);
					dialogNote.ShowDialog();
				}
				else
				{
					PlayOnline();
				}
			}
			else
			{
				PlayOnline();
			}
		}
		else
		{
			dialogCoinsNotEnough.ShowDialog();
		}
	}

	public void RoomCompetitionClicked()
	{
		audioUtil.PlayButtonClickSound();
		
		dialogCompetition.ShowDialog();
	}

	public void DialogNoteClosed()
	{
		PlayOnline();
	}


	public void PlayOnline()
	{
		gameUtil.isRejoin = false;
		gameUtil.firstOnlineConnect = false;

		// Without a current room group, the request is sent with no confirmation.
		if(gameUtil.currentRoomGroup != null)
		{
			string zoneName = gameUtil.currentRoomGroup.serverName;
			int zoneRank = GetRoomRank(zoneName);
			
			//if zone rank > 2, ask for confirmation unless the player recently played that room or a higher level room.
			if(zoneRank > 2 && !PlayedThatRoomOrHigherLevelRoomInLast10Rounds(zoneRank))
			{
				string[] btns;
				btns = new string[2] {Localization.Get("ok"), Localization.Get("cancel")};
				
				string messageStr = Localization.Get("room_enter_con");
				messageStr = messageStr.Replace("#", gameUtil.currentRoomGroup.displayName);
				
				dialogMessage2.ShowDialog(Localization.Get("alert_title"),messageStr, btns, delegate(string button) {
					// The tapped button is matched by its localized label.
					if(button == Localization.Get("ok"))
					{
						dialogMessage2.HideDialog(false);
						connectionController.PlayOnline(gameUtil.gameType);
					}
					else
					{
						dialogMessage2.HideDialog(false);
					}
				});
			}
			else
			{
				connectionController.PlayOnline(gameUtil.gameType);
			}
		}
		else
		{
			connectionController.PlayOnline(gameUtil.gameType);
		}
		
	}
	
	/// <summary>
	/// check if the player played that room or higher level room in last 10 rounds
	/// </summary>
	private bool PlayedThatRoomOrHigherLevelRoomInLast10Rounds(int currentRoomRank)
	{
		// The rpl history holds room group names; any entry ranked at or above the current room
		// counts. Example: for SR3 (rank 4) with SR2 and NR1 in the history (ranks 3 and 1), this
		// returns false.
		string[] arrPreviousRooms =  RejoinDataUtil.GetStringArray("rpl");
		if(arrPreviousRooms != null && arrPreviousRooms.Length > 0)
		{
			int roomRank = 0;
			for(int i = 0; i < arrPreviousRooms.Length; i++)
			{
				roomRank = GetRoomRank(arrPreviousRooms[i]);
				if(roomRank >= currentRoomRank)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
 
	
	
	private int GetRoomRank(string roomGroupName)
	{
		// Unknown names rank 1, so as the current room they never need confirmation. SR2, ER1 and
		// WC1 share rank 3.
		switch(roomGroupName)
		{
		case "NR1":
			return 1;
			
		case "SR1":
			return 2;
			
		case "SR2":
			return 3;
			
		case "ER1":
			return 3;
		case "WC1":
			return 3;
		case "SR3":
			return 4;
			
		case "SR4":
			return 5;
		default:
			return 1;
		}
	}
	
	public void BtnShopClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnShopClickedCoroutine());
	}
	
	private IEnumerator BtnShopClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		gameUtil.TrackEvent("go_to_shop", "from", "rooms");
		gameUtil.GoToPage(gameObject, guiShop.gameObject, GamePage.Shop);
	}
	

	public void FreeCoinsClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(FreeCoinsClickedCoroutine());
	}
	
	private IEnumerator FreeCoinsClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		dialogFreeCoins.ShowDialog();
	}
	
	public void BtnFriendPlayClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnFriendPlayClickedCoroutine());
	}
	
	private IEnumerator BtnFriendPlayClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
	}
	
	public void BtnFriendClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnFriendClickedCoroutine());
	}
	
	private IEnumerator BtnFriendClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		gameUtil.GoToPage(gameObject, guiFriend.gameObject, GamePage.Friends);
	}
	
	public void BtnBackClicked()
	{
		audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnBackClickedCoroutine());
	}
	
	private IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		gameUtil.GoToPage(gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
	}

	public void BtnMatchPageClicked()
	{
		audioUtil.PlayButtonClickSound();
		ShowMatchPageList (true);
	}

	public void BtnMatch_NormalClicked()
	{
		audioUtil.PlayButtonClickSound();
		ShowMatchPageList (false);
		SetPage (MatchPage.Normal);
	}

	public void BtnMatch_CompetitionClicked()
	{
		audioUtil.PlayButtonClickSound ();
		ShowMatchPageList (false);
		SetPage (MatchPage.Competition);
	}


	public void BtnCloseMatchListClicked()
	{
		audioUtil.PlayButtonClickSound ();
		ShowMatchPageList (false);
	}
}
