/*
 * Runs the lobby. It sorts the available room groups into leisure, ratio and challenge lists,
 * fills the matching room cards, and switches between the main menu and the room-list pages.
 * Picking a room goes through RoomSelected, which checks coins and may show a note for the first
 * few visits, and then through PlayOnline, which may ask for confirmation before handing off to
 * ConnectionController. The room lists are built once from GameUtil.availableRoomGroups. It also
 * shows estimated player counts, and handles fast start, rejoining a previous game and offline
 * play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GUIRoomController : MonoBehaviour {
	public ConnectionController connectionController;
	public DialogMessage2 dialogMessage2;
	public DialogNote dialogNote;
	public DialogTutorial dialogTutorial;
	public DialogCoinsNotEnough dialogCoinsNotEnough;

	public GameObject LobbyBtnPage; // Button Page
	public GameObject LobbyMainMenu; // Main Menu Page

	public GameObject LobbyRoomLeisure; // Leisure Room List Page
	public GameObject LobbyRoomRatio; // Ratio Room List Page
	public GameObject LobbyRoomChallenge;	// Challenge Room List Page

	/// <summary>
	/// Slot 0 shows the leisure group and slot 1 the single-player card, so at least two entries
	/// are needed.
	/// </summary>
	public ItemRoomController[] leisureRoomControllers;

	/// <summary>
	/// InitRoomList hides the cards beyond the number of ratio groups.
	/// </summary>
	public ItemRoomController[] ratioRoomControllers;

	public ItemRoomController[] challengeRoomControllers;

	public UILabel lblPlayerCountLeisureRooms;
    public UILabel lblPlayerCountRatioRooms;
    public UILabel lblPlayerCountChallengeRooms;

	/// <summary>
	/// Guards InitRoomList so the lists are built only once per instance.
	/// </summary>
	bool initedRoomList = false;
	private RoomGroup leisureRoomGroup;
	/// <summary>
	/// Stays null until InitRoomList runs; the page buttons use that null to request a reconnect
	/// instead of opening the list.
	/// </summary>
	private List<RoomGroup> ratioRoomGroups;
	private List<RoomGroup> challengeRoomGroups;
	/// <summary>
	/// The room group ID that fast start enters, loaded from rejoin data in Start.
	/// </summary>
	private string lastRoomGroupID;

	private GameUtil gameUtil;
	private AudioUtil audioUtil;

	void Awake () {
		gameUtil = GameUtil.GetInstance ();
		audioUtil = AudioUtil.GetInstance ();
	}

	void Start () {
		InitPlayerCountDisplay ();
		SetFastPlayRoomInfo ();
	}

	void OnEnable () {
		// To handle error record : main menu drag / quit popup -> failed to display room list
		if (!initedRoomList && gameUtil.availableRoomGroups != null) {
			// If the groups have not arrived yet, the lists stay empty until InitRoomList is
			// called again.
			InitRoomList ();
		}
	}

	void SetFastPlayRoomInfo () {
		lastRoomGroupID = RejoinDataUtil.GetString ("lgi");
		// Both an empty stored ID and "FD" become "NR1", so fast start never targets "FD".
		if (string.IsNullOrEmpty (lastRoomGroupID) || lastRoomGroupID == "FD"){
			lastRoomGroupID = "NR1";
		}
	}

    /// <summary>
    /// Requires gameUtil.availableRoomGroups to be non-null. Type "N" sets the single leisure
    /// group, and a later "N" replaces an earlier one. "S" goes to the ratio list, "C" and "E" go
    /// to the challenge list, and any other type is skipped. For example, types N, S, S, C give one
    /// leisure group and two ratio cards at x = -140 and 140. They also give one challenge card,
    /// centred at x = 0, provided there are more challenge slots than groups.
    /// </summary>
    public void InitRoomList()
    {
        if (!initedRoomList)
        {
            leisureRoomGroup = null;
            // Both lists are created even when they end up empty, so they are not null after this
            // method runs.
            ratioRoomGroups = new List<RoomGroup>();
            challengeRoomGroups = new List<RoomGroup>();

            RoomGroup roomGroup;
            string roomType = string.Empty;
            for (int i = 0; i < gameUtil.availableRoomGroups.Count; i++)
            {
                roomGroup = gameUtil.availableRoomGroups[i];
                roomType = roomGroup.roomType;
                if (roomType == "N")
                {
                    leisureRoomGroup = roomGroup;
                }
                else if (roomType == "S")
                {
                    ratioRoomGroups.Add(roomGroup);
                }
                else if (roomType == "C" || roomType == "E")
                {
                    challengeRoomGroups.Add(roomGroup);
                }
            }

            if (leisureRoomGroup != null)
            {
                leisureRoomControllers[0].Init(leisureRoomGroup);
                leisureRoomControllers[1].Init(null);
            }

            if (ratioRoomGroups != null && ratioRoomGroups.Count > 0)
            {
                for (int i = 0; i < ratioRoomGroups.Count; i++)
                {
                    // Groups beyond the number of cards are not shown.
                    if (i < ratioRoomControllers.Length)
                    {
                        ratioRoomControllers[i].Init(ratioRoomGroups[i]);
                    }
                }

                if (ratioRoomGroups.Count < ratioRoomControllers.Length)
                {
                    for (int i = ratioRoomGroups.Count; i < ratioRoomControllers.Length; i++)
                    {
                        ratioRoomControllers[i].gameObject.SetActive(false);
                    }
                }

                SetPositionOfRooms(ratioRoomControllers, ratioRoomGroups.Count);
            }

            if (challengeRoomGroups != null && challengeRoomGroups.Count > 0)
            {
                for (int i = 0; i < challengeRoomGroups.Count; i++)
                {
                    if (i < challengeRoomControllers.Length)
                    {
                        challengeRoomControllers[i].Init(challengeRoomGroups[i]);
                    }
                }
                if (challengeRoomGroups.Count < challengeRoomControllers.Length)
                {
                    for (int i = challengeRoomGroups.Count; i < challengeRoomControllers.Length; i++)
                    {
                        challengeRoomControllers[i].gameObject.SetActive(false);
                    }
                    // Challenge cards are repositioned only when some slots are hidden; when every
                    // slot is filled they keep their scene positions.
                    SetPositionOfRooms(challengeRoomControllers, challengeRoomGroups.Count);
                }
            }

            initedRoomList = true;
        }
    }

    /// <summary>
    /// Sets only the x of each card and keeps y and z. One card is centred, two sit at -140 and
    /// 140, and three sit at -250, 0 and 250. Any other count leaves the positions untouched.
    /// </summary>
    private void SetPositionOfRooms(ItemRoomController[] roomControllers, int roomCount)
    {
        Vector3 position;

        if (roomCount == 1)
        {
            position = roomControllers[0].transform.localPosition;
            roomControllers[0].transform.localPosition = new Vector3(0f, position.y, position.z);
        }
        else if (roomCount == 2)
        {
            position = roomControllers[0].transform.localPosition;
            roomControllers[0].transform.localPosition = new Vector3(-140f, position.y, position.z);

            position = roomControllers[1].transform.localPosition;
            roomControllers[1].transform.localPosition = new Vector3(140f, position.y, position.z);
        }
        else if (roomCount == 3)
        {
            position = roomControllers[0].transform.localPosition;
            roomControllers[0].transform.localPosition = new Vector3(-250f, position.y, position.z);

            position = roomControllers[1].transform.localPosition;
            roomControllers[1].transform.localPosition = new Vector3(0f, position.y, position.z);

            position = roomControllers[2].transform.localPosition;
            roomControllers[2].transform.localPosition = new Vector3(250f, position.y, position.z);
        }
    }

    /// <summary>
    /// Stores the raw count in GameUtil, then builds the displayed figures. Outside the developer
    /// version, the count is doubled minus 0 or 1 and kept at least 1. Each label shows a share of
    /// that figure, rounded up with a minimum of 1: 43% for leisure, 49% for ratio and 8% for
    /// challenge. For example, 10 players become 19 or 20, and either way the labels read 9, 10 and
    /// 2.
    /// </summary>
    public void RefreshPlayerCount(int playerCount)
    {
        if (gameUtil != null)
        {
            gameUtil.totalPlayerCount = playerCount;
        }

        if (gameUtil != null && gameUtil.isDeveloperVersion)
        {
            // keep playerCount as totalPlayerCount
        }
        else
        {
            // Random.Range with int bounds excludes the upper bound, so this subtracts 0 or 1.
            int newPlayerCount = playerCount * 2 - UnityEngine.Random.Range(0, 2);  // random : 0 ~ 1
            if (newPlayerCount < 1)
            {
                newPlayerCount = 1;
            }
            playerCount = newPlayerCount;
        }

        string playerText = " " + Localization.Get("player_online");
        int roomPlayerCount = Mathf.CeilToInt(playerCount * 0.43f);
        if (roomPlayerCount < 1)
        {
            roomPlayerCount = 1;
        }
        lblPlayerCountLeisureRooms.text = roomPlayerCount + playerText;

        roomPlayerCount = Mathf.CeilToInt(playerCount * 0.49f);
        if (roomPlayerCount < 1)
        {
            roomPlayerCount = 1;
        }
        lblPlayerCountRatioRooms.text = roomPlayerCount + playerText;

        roomPlayerCount = Mathf.CeilToInt(playerCount * 0.08f);
        if (roomPlayerCount < 1)
        {
            roomPlayerCount = 1;
        }
        lblPlayerCountChallengeRooms.text = roomPlayerCount + playerText;
    }

    private void InitPlayerCountDisplay()
    {
        if (gameUtil == null)
        {
            gameUtil = GameUtil.GetInstance();
        }

        // Shows whatever total GameUtil already holds until RefreshPlayerCount is called with a
        // newer count.
        RefreshPlayerCount(gameUtil.totalPlayerCount);
    }

    /// <summary>
    /// A delay of zero or less still waits one frame. The game type and group are stored in
    /// GameUtil before the coin check, so they remain set even when entry is refused. With enough
    /// coins, types "O", "C" and "E" each show a note dialog on the first three entries, counted in
    /// separate prefs. From the fourth entry on, and for all other types, control goes straight to
    /// PlayOnline. A null zone or too few coins shows the not-enough-coins dialog.
    /// </summary>
    public IEnumerator RoomSelected(GameType gameType, RoomGroup zone, float delay)
    {
        if (delay <= 0)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }
        gameUtil.gameType = gameType;
        gameUtil.currentRoomGroup = zone;
        long coins = gameUtil.GetCoinsFromSave();
        if (zone != null && coins >= zone.coinsRequired)
        {
            // first few times entering a special room -> display content note
            if (zone.roomType == "O")
            {
                int count = PrefsUtil.GetInt("dcu", 0);
                if (count < 3)
                {
                    PrefsUtil.SaveValue("dcu", count + 1);
                    dialogNote.SetMessage(Localization.Get("zone_no_record_note"), gameObject);
                    dialogNote.ShowDialog();
                }
                else
                {
                    PlayOnline();
                }
            }
            else if (zone.roomType == "C")
            {
                int count = PrefsUtil.GetInt("dca", 0);
                if (count < 3)
                {
                    PrefsUtil.SaveValue("dca", count + 1);
                    dialogNote.SetMessage(Localization.Get("zone_cannon_note"), gameObject);
                    dialogNote.ShowDialog();
                }
                else
                {
                    PlayOnline();
                }
            }
            else if (zone.roomType == "E")
            {
                int count = PrefsUtil.GetInt("dea", 0);
                if (count < 3)
                {
                    PrefsUtil.SaveValue("dea", count + 1);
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

    /// <summary>
    /// Calls PlayOnline, which uses the group that RoomSelected already stored in GameUtil.
    /// </summary>
    public void DialogNoteClosed()
    {
        PlayOnline();
    }
    
	/// <summary>
	/// Clears the rejoin and first-connect flags, then connects with the stored game type. Rooms
	/// ranked above 2 (SR2, ER1, WC1, SR3, SR4) first need a confirm dialog, unless a room of equal
	/// or higher rank is in the "rpl" list. For example, entering SR3 (rank 4) skips the dialog if
	/// the list holds SR4, but not if it holds only SR1 and SR2.
	/// </summary>
	public void PlayOnline()
	{
        gameUtil.isRejoin = false;
        gameUtil.firstOnlineConnect = false;

        if (gameUtil.currentRoomGroup != null) {
            string roomServerName = gameUtil.currentRoomGroup.serverName;
            int currentRoomRank = GetRoomRank(roomServerName);
            if (currentRoomRank > 2 && !PlayedThatRoomOrHigherLevelRoomInLast10Rounds(currentRoomRank))
            { // >= SR2
                string[] buttons = { Localization.Get ("ok"), Localization.Get ("cancel") };
                string content = Localization.Get("room_enter_con");
                // The "#" placeholder in the localized text is replaced by the group's display
                // name.
                content = content.Replace("#", gameUtil.currentRoomGroup.displayName);
                dialogMessage2.ShowDialog (Localization.Get ("alert_title"), content, buttons, (button) => {
                    dialogMessage2.HideDialog (false);
                    // Compares the clicked label with the localized OK text to tell the buttons
                    // apart; only OK connects.
                    if (button == Localization.Get ("ok")) {
                        connectionController.PlayOnline(gameUtil.gameType);
                    }
                });
                // Returns so that connecting waits for the dialog choice instead of starting
                // immediately.
                return;
            }
        }
        connectionController.PlayOnline(gameUtil.gameType);
	}

	private bool PlayedThatRoomOrHigherLevelRoomInLast10Rounds(int currentRoomRank)
	{
		// Any stored room ranked at or above the current one counts; a null or empty list means
		// none.
		string[] rooms = RejoinDataUtil.GetStringArray("rpl");
		if (rooms != null && rooms.Length > 0)
		{
			int lastRoomRank = 0;
			for (int i = 0; i < rooms.Length; i++)
			{
				lastRoomRank = GetRoomRank(rooms[i]);
				if (lastRoomRank >= currentRoomRank)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Ranks by server name from 1 to 5. SR2, ER1 and WC1 share rank 3, and any unlisted name
	/// counts as 1.
	/// </summary>
	private int GetRoomRank(string roomGroupName)
	{
		switch (roomGroupName) {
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
		}
		return 1;
	}

	/// <summary>
	/// True while the room-list button page is showing, whichever list is open.
	/// </summary>
	public bool IsInInnerRoomList()
    {
        if (LobbyBtnPage.gameObject.activeInHierarchy)
        {
            return true;
        }
        return false;
	}
	
	public void BtnRoomLeisureClicked()
	{
		audioUtil.PlayButtonClickSound ();

		// The tutorial opens on page 0 when the "dpt" pref is unset, and the list page still opens
		// after the delay.
		if (!HasDisplayTutorial()) {
			DisplayTutorial();
		}

		StartCoroutine(BtnRoomLeisureClickedCoroutine());
	}

	private IEnumerator BtnRoomLeisureClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		// Null means InitRoomList has not run or found no "N" group, so a reconnect is requested
		// instead.
		if (leisureRoomGroup != null)
		{
			LobbyBtnPage.SetActive(true);
			LobbyRoomLeisure.SetActive(true);
			LobbyMainMenu.SetActive(false);
		}
		else
		{
			connectionController.RetryConnection(true, false, false);
		}
	}

	public void BtnRoomRatioClicked()
	{
        audioUtil.PlayButtonClickSound ();

		if (!HasDisplayTutorial()) {
			DisplayTutorial();
		}

		StartCoroutine(BtnRoomRatioClickedCoroutine());
	}

	private IEnumerator BtnRoomRatioClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		// This is null only before InitRoomList runs; an empty list after that still opens the
		// page.
		if (ratioRoomGroups != null)
		{
			LobbyBtnPage.SetActive(true);
			LobbyRoomRatio.SetActive(true);
			LobbyMainMenu.SetActive(false);
		}
		else
		{
			connectionController.RetryConnection(true, false, false);
		}
	}

    public void BtnRoomChallengeClicked()
    {
        audioUtil.PlayButtonClickSound();

        if (!HasDisplayTutorial()) {
            DisplayTutorial();
        }

        StartCoroutine(BtnRoomChallengeClickedCoroutine());
    }

    private IEnumerator BtnRoomChallengeClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        if (challengeRoomGroups != null)
        {
            LobbyBtnPage.SetActive(true);
            LobbyRoomChallenge.SetActive(true);
            LobbyMainMenu.SetActive(false);
        }
        else
        {
            connectionController.RetryConnection(true, false, false);
        }
    }

	public void BtnLeisureRoom1Clicked()
	{
		audioUtil.PlayButtonClickSound ();

		if (leisureRoomGroup != null)
        {
			StartCoroutine (RoomSelected (GameType.QuickPlay, leisureRoomGroup, 0.1f));
        }
	}

    /// <summary>
    /// Each ratio button uses the group at the same list position as its card.
    /// </summary>
    public void BtnRatioRoom1Clicked()
    {
        audioUtil.PlayButtonClickSound();

		if (ratioRoomGroups != null && ratioRoomGroups[0] != null)
        {
			StartCoroutine (RoomSelected (GameType.QuickPlay, ratioRoomGroups[0], 0.1f));
        }
    }

    public void BtnRatioRoom2Clicked()
    {
        audioUtil.PlayButtonClickSound();

		if (ratioRoomGroups != null && ratioRoomGroups[1] != null)
        {
			StartCoroutine (RoomSelected (GameType.QuickPlay, ratioRoomGroups[1], 0.1f));
        }
    }

    public void BtnRatioRoom3Clicked()
    {
        audioUtil.PlayButtonClickSound();

		if (ratioRoomGroups != null && ratioRoomGroups[2] != null)
        {
			StartCoroutine (RoomSelected (GameType.QuickPlay, ratioRoomGroups[2], 0.1f));
        }
    }

    public void BtnRatioRoom4Clicked()
    {
        audioUtil.PlayButtonClickSound();

        if (ratioRoomGroups != null && ratioRoomGroups[3] != null)
        {
            StartCoroutine(RoomSelected(GameType.QuickPlay, ratioRoomGroups[3], 0.1f));
        }
    }

    public void BtnChallengeRoom1Clicked()
	{
		audioUtil.PlayButtonClickSound ();

		if (challengeRoomGroups != null && challengeRoomGroups[0] != null) {
			StartCoroutine (RoomSelected (GameType.QuickPlay, challengeRoomGroups [0], 0.1f));
		}
	}

	public void BtnChallengeRoom2Clicked()
	{
        audioUtil.PlayButtonClickSound();

        if (challengeRoomGroups != null && challengeRoomGroups[1] != null)
        {
			StartCoroutine (RoomSelected (GameType.QuickPlay, challengeRoomGroups [1], 0.1f));
        }
    }

	/// <summary>
	/// Enters the last room group from rejoin data. When that group is "NR1" and the tutorial flag
	/// is unset, only the tutorial shows, and no room is entered on this click. An ID with no
	/// matching group enters nothing but still logs the event.
	/// </summary>
	public void BtnFastStartClicked()
    {
		audioUtil.PlayButtonClickSound ();

		if (string.IsNullOrEmpty (lastRoomGroupID)) {
			lastRoomGroupID = "NR1";
		}
		RoomGroup lastRoomGroup = gameUtil.GetRoomGroupByID(lastRoomGroupID);
		if (lastRoomGroup != null) {
			if (lastRoomGroup.serverName == "NR1" && !HasDisplayTutorial ()) {
				DisplayTutorial();
			} else {
				StartCoroutine(RoomSelected (GameType.QuickPlay, lastRoomGroup, 0.1f));
			}
		}
        gameUtil.TrackEvent ("main_menu_btn", "button", "fast start");
    }

	/// <summary>
	/// Opens the lobby from the mission page and enters the named group straight away; the zero
	/// delay still waits one frame. RoomSelected then re-stores the same group it is given.
	/// </summary>
	public void PlayOnlineGameFromMissionPage(GUIMission guiMission, string roomGroupServerName)
	{
		gameObject.SetActive (true);
		guiMission.HidePage ();

		GameUtil.GetInstance ().SetCurrentRoomGroupByID(roomGroupServerName);
		StartCoroutine(RoomSelected (GameType.QuickPlay, gameUtil.currentRoomGroup, 0f));
	}
	
	public void BtnRoomBackClicked()
	{
        audioUtil.PlayButtonClickSound ();
		StartCoroutine (BtnRoomBackClickedCoroutine ());
	}

	/// <summary>
	/// Hides all three list pages and the button page, returning to the lobby main menu.
	/// </summary>
	private IEnumerator BtnRoomBackClickedCoroutine ()
	{
        yield return new WaitForSeconds (0.1f);
        LobbyBtnPage.SetActive (false);
		LobbyRoomLeisure.SetActive (false);
		LobbyRoomRatio.SetActive (false);
        LobbyRoomChallenge.SetActive(false);
        LobbyMainMenu.SetActive (true);
    }

	public void BtnRoomRulesClicked()
    {
        audioUtil.PlayButtonClickSound();
		StartCoroutine (BtnRoomRulesClickedCoroutine ());
    }

	/// <summary>
	/// Opens the rules page for the visible list: page 2 for ratio, 3 for challenge, 0 otherwise.
	/// </summary>
	private IEnumerator BtnRoomRulesClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		if (LobbyRoomRatio.activeInHierarchy)
		{
			dialogTutorial.ShowPage(2, true);
		}
		else if (LobbyRoomChallenge.activeInHierarchy)
		{
			dialogTutorial.ShowPage(3, true);
		}
		else
		{
			dialogTutorial.ShowPage(0, true);
		}
		dialogTutorial.ShowDialog();
	}

	/// <summary>
	/// Without room groups, it requests a reconnect with its third flag set, unlike the page
	/// buttons.
	/// </summary>
	public void RejoinLastRoom()
	{
		if (gameUtil.availableRoomGroups != null) {
			int lastGameType = GotLastRoomData ();
			// A result of -1 from GotLastRoomData means there is no complete rejoin record, so
			// nothing happens.
			if (lastGameType > -1) {
				AutoRejoinGame ((GameType)lastGameType);
			}
		} else {
			connectionController.RetryConnection(true, false, true);
		}
	}

	/// <summary>
	/// Sets isRejoin, which PlayOnline in this class clears for normal entries.
	/// </summary>
	public void AutoRejoinGame(GameType gametype) {
		gameUtil.isRejoin = true;
		connectionController.PlayOnline(gametype);
	}
	
	/// <summary>
	/// Returns the stored game type only when GameUtil reports a last room ID and the stored type,
	/// room nick and group ID are all present; otherwise it returns -1.
	/// </summary>
	public int GotLastRoomData(bool checkAutoRejoinOnQuitGame = false)
    {
		int lastGameType = RejoinDataUtil.GetInt ("lgt", -1);
		string lastRoomNick = PrefsUtil.GetString ("lrn");
		string lastRoomGroupID = RejoinDataUtil.GetString ("lgi");

		if (gameUtil.GetLastRoomID(true, checkAutoRejoinOnQuitGame) > -1 && lastGameType > -1 && lastRoomNick != string.Empty && lastRoomGroupID != string.Empty)
        {
			return lastGameType;
        }
        return -1;
    }

	private bool HasDisplayTutorial()
	{
		return PrefsUtil.GetBool ("dpt", false);
	}

	/// <summary>
	/// Passes false as the second argument, unlike the rules button, and does not set the "dpt"
	/// flag itself.
	/// </summary>
	private void DisplayTutorial()
	{
		dialogTutorial.ShowPage (0, false);
		dialogTutorial.ShowDialog ();
	}

	private bool HasDisplayTutorialCannon()
    {
        return PrefsUtil.GetBool("dpcr", false);
    }

	public void BtnPlayLocallyClicked()
	{
        audioUtil.PlayButtonClickSound ();
		StartCoroutine (PlayLocallyCoroutine ());
    }

	/// <summary>
	/// Waits 0.1 s, clears the first-connect flag, marks the game offline and loads the game scene.
	/// </summary>
	private IEnumerator PlayLocallyCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
        if (gameUtil.firstOnlineConnect)
        {
            gameUtil.firstOnlineConnect = false;
        }
        gameUtil.isOnline = false;
		SceneManager.LoadScene (GameUtil.SCENE_GAME);
    }
}
