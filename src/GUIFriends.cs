/*
 * Runs the friends screen, which has two tabs: the friend list and the friend-request messages.
 * Every friend action goes out through the connection controller, and the replies come back
 * through the On...Response methods here. Enabling the screen either asks the controller to
 * initialize the buddy list or requests the message count; the count reply then rebuilds the
 * friend list from the SmartFox buddy list. Rows are FriendListItemController instances kept in
 * two lists, which also back IsFriend and the friend count. One friendName field carries the name
 * from the latest request into the message for its reply, and several timestamps throttle repeated
 * requests.
 */
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIFriends : GUIBase
{
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public DialogFriendSearch dialogFriendSearch;
	public DialogFriendInfo dialogFriendInfo;
	public DialogMessage2 dialogMessage;
	public GameObject friendListItemPrefab;
	public GameObject messageItemPrefab;
	public Texture2D defaultPhoto;

	/// <summary>
	/// These three arrays are indexed by tab ID and must hold at least two entries, because
	/// SwitchPanel walks indexes 0 and 1.
	/// </summary>
	public GameObject[] panels;
	public UISprite[] imgTabs;
	public UISprite[] imgText;

	public UILabel lblFriendsCount;
	public GameObject goMessageNotice;
	public UILabel lblMessageCount;
	public UILabel lblMyID;
	public GameObject lblNoFriend;
	public GameObject lblNoMessage;
	public GameObject btnAddFriend;
	public UIScrollView friendListScrollView;
	public UIGrid friendListGrid;
	public UIScrollView messageListScrollView;
	public UIGrid messageListGrid;

	/// <summary>
	/// Replaced by a new list on each rebuild. While it is still null, IsFriend and GetFriendsCount
	/// treat the player as having no friends.
	/// </summary>
	private List<FriendListItemController> friendItemList;
	/// <summary>
	/// Created in LoadFriendMessageList right before the messages request, so the reply handler has
	/// a list to add rows to.
	/// </summary>
	private List<FriendListItemController> messageItemList;

	/// <summary>
	/// 0 is the friend list tab and 1 the messages tab.
	/// </summary>
	private int tabId;
	private short messageCount;

	/// <summary>
	/// Shared by the delete, accept, reject, challenge and invite flows. Each request overwrites
	/// it, so a reply shows the name from the most recent request.
	/// </summary>
	private string friendName = string.Empty;
	private int friendPhotoID;

	private short myFriendRequestSentCount;

	private FriendUtil friendUtil;

	/// <summary>
	/// All throttle timestamps start at MinValue, so the first call of each always passes.
	/// </summary>
	private DateTime lastRefreshFriendListTime = DateTime.MinValue;
	private DateTime lastGetMessageCountTime = DateTime.MinValue;
	private DateTime lastGetMessageListTime = DateTime.MinValue;
	private DateTime lastChallengeTime = DateTime.MinValue;
	private DateTime lastDisplayFriendInfoTime = DateTime.MinValue;

	void Start()
	{
		// OnEnable runs before Start in Unity, so gameUtil has already been fetched here.
		lblMyID.text = Localization.Get("fd_my_id", true) + gameUtil.GetMySavedId();
		SwitchPanel(0);
	}

	void OnEnable()
	{
		// Every time the screen is shown, it returns to the friend list tab.
		if (this.tabId != 0)
		{
			SwitchPanel(0);
			this.tabId = 0;
		}
		if (this.gameUtil == null)
		{
			this.gameUtil = GameUtil.GetInstance();
		}
		if (this.friendUtil == null)
		{
			this.friendUtil = FriendUtil.GetInstance();
		}
		// The flag is cleared before any request. If the buddy manager is already initialized,
		// only the message count is needed; otherwise the controller initializes the buddy list.
		if (this.friendUtil.needInitBuddyList)
		{
			this.friendUtil.needInitBuddyList = false;
			if (this.gameUtil.smartFox != null && this.gameUtil.smartFox.BuddyManager.Inited)
			{
				this.GetFriendMessageCount();
			}
			else
			{
				this.connectionController.InitBuddyList(true);
			}
		}
		else
		{
			// The count reply calls RefreshFriendList, so this also refreshes the friend list.
			this.GetFriendMessageCount();
		}
	}

	void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			BtnBackClicked();
		}
	}

	public void OnBuddyListUpdate(BaseEvent evt)
	{
		RefreshFriendList();
	}

	public string FriendName
	{
		get
		{
			return this.friendName;
		}
		set
		{
			this.friendName = value;
		}
	}

	public int FriendPhotoID
	{
		get
		{
			return this.friendPhotoID;
		}
		set
		{
			this.friendPhotoID = value;
		}
	}

	public short MyFriendRequestSentCount
	{
		get
		{
			return this.myFriendRequestSentCount;
		}
		set
		{
			this.myFriendRequestSentCount = value;
		}
	}

	private void RefreshFriendList()
	{
		TimeSpan ts = DateTime.Now.Subtract(this.lastRefreshFriendListTime);
		// Rebuilds at most once every two seconds. Calls within that window keep the old rows, but
		// the add-friend button below is still updated.
		if (ts.TotalSeconds > 2)
		{
			this.lastRefreshFriendListTime = DateTime.Now;
			RemoveFriendListItems();
			this.friendItemList = new List<FriendListItemController>();
			BuildFriendList();
		}
		// friend invitation
		if (this.gameUtil.smartFox != null
			&& this.gameUtil.smartFox.BuddyManager.Inited)
		{
			this.btnAddFriend.SetActive(true);
		}
		else
		{
			this.btnAddFriend.SetActive(false);
		}
	}

	private void RemoveFriendListItems()
	{
		if (this.friendItemList != null && this.friendItemList.Count > 0)
		{
			for (int i = 0; i < this.friendItemList.Count; i++)
			{
				Destroy(this.friendItemList[i].gameObject);
			}
			this.friendItemList.Clear();
		}
	}

	private void BuildFriendList()
	{
		if (this.gameUtil.smartFox == null)
		{
			return;
		}
		List<Buddy> friendsList = this.gameUtil.smartFox.BuddyManager.BuddyList;
		int friendCount = 0;
		if (friendsList != null && friendsList.Count > 0)
		{
			this.lblNoFriend.SetActive(false);
			friendCount = friendsList.Count;
			this.friendUtil.friendCount = (short)friendCount;
			for (int i = 0; i < friendsList.Count; i++)
			{
				Buddy buddy = friendsList[i];
				GameObject item = Instantiate(friendListItemPrefab);
				if (item != null)
				{
					// Each row is parented to the grid and given the prefab's scale; repositionNow
					// has the grid lay the rows out again once all are added.
					item.transform.parent = this.friendListGrid.transform;
					item.transform.localScale = this.friendListItemPrefab.transform.localScale;
					FriendListItemController flic = item.GetComponent<FriendListItemController>();
					if (flic != null)
					{
						this.friendItemList.Add(flic);
						flic.InitForFriendList(this, this.gameUtil, buddy, this.defaultPhoto);
					}
				}
			}
			this.friendListGrid.repositionNow = true;
		}
		else
		{
			if (gameObject.activeInHierarchy)
			{
				this.lblNoFriend.SetActive(true);
			}
		}
		string strCount = Localization.Get("fd_count_msg", true);
		// Shows the label followed by the count and the maximum, e.g. 12 friends with a maximum of
		// 50 gives the label then " 12 / 50".
		strCount = strCount + " " + friendCount + " / " + this.friendUtil.MaxFriendCountAllowed;
		this.lblFriendsCount.text = strCount;
	}

	public void DeleteFriend(long friendID, string _friendName)
	{
		string content = Localization.Get("fd_delete_fd_msg", true);
		content = content.Replace("#", _friendName);
		string[] buttonsNames = new string[] { Localization.Get("ok", true), Localization.Get("cancel", true) };
		this.dialogMessage.ShowDialog(Localization.Get("fd_delete_fd_title", true), content,  buttonsNames, delegate(string button) {
			// The callback compares the pressed button's label with the localized ok text; any
			// other button only closes the dialog.
			if (button == buttonsNames[0])
			{
				DeleteFriendNow(friendID, _friendName);
				this.dialogMessage.HideDialog(false);
			}
			else  
			{
				this.dialogMessage.HideDialog(false);
			}
        });
	}

	private void DeleteFriendNow(long friendID, string _friendName)
	{
		this.friendName = _friendName;
		this.connectionController.DeleteFriend(true, friendID);
		//tracking
		this.gameUtil.TrackEvent("friend_delete", "friend", friendID);
	}

	public void OnDeleteFriendResponse(ISFSObject sfsObj)
	{
		// Only a failed delete shows a message here; a success, or a reply without the key, shows
		// nothing.
		if (sfsObj != null && sfsObj.ContainsKey("is"))
		{
			bool success = sfsObj.GetBool("is");
			if (!success)
			{
				// fail to delete the friend. show error message
				string content = Localization.Get("fd_delete_fd_0", true);
            	string[] buttonsNames = new string[] { Localization.Get("ok", true)};
            	this.dialogMessage.ShowDialog(Localization.Get("fd_delete_fd_title", true), content,  buttonsNames, delegate(string button) {
            	    this.dialogMessage.HideDialog(false);
            	});
			}
		}
	}

	public void DisplayFriendInfo(long playerID, string nickname, string photoID, long coins)
	{
		TimeSpan ts = DateTime.Now.Subtract(this.lastDisplayFriendInfoTime);
		if (ts.TotalSeconds > 2)
		{
			this.lastDisplayFriendInfoTime = DateTime.Now;
			this.dialogFriendInfo.ShowDialog();
			this.dialogFriendInfo.Init(playerID, nickname, photoID, coins);
		}
	}

	public void LoadFriendRecordsFromServer(long friendID)
	{
		this.connectionController.LoadFriendRecordsFromServer(friendID);
	}

	public void OnGetFriendRecordsResponse(ISFSObject sfsObj)
	{
		// Records are applied only while this screen and the info dialog are both visible, so a
		// reply that arrives after either closes is dropped.
		if (gameObject.activeInHierarchy && this.dialogFriendInfo.gameObject.activeInHierarchy)
		{
			if (sfsObj != null && sfsObj.ContainsKey("rd"))
			{
				string recordStr = sfsObj.GetUtfString("rd");
				if (!string.IsNullOrEmpty(recordStr) && recordStr.Length > 0)
				{
					this.dialogFriendInfo.RefreshPlayerRecords(recordStr);
				}
			}
		}
	}

	public void GetFriendMessageCount()
	{
		TimeSpan ts = DateTime.Now.Subtract(this.lastGetMessageCountTime);
		// The message count is requested at most once every five seconds.
		if (ts.TotalSeconds > 5)
		{
			this.lastGetMessageCountTime = DateTime.Now;
			this.connectionController.GetFriendMessageCount(true);
		}
	}

	public void OnGetFriendMessageCountResponse(ISFSObject sfsObj)
	{
		this.messageCount = 0;
		// A missing key leaves the count at 0, which hides the notice.
		if (sfsObj != null && sfsObj.ContainsKey("mc"))
		{
			this.messageCount = sfsObj.GetShort("mc");
		}
		if (this.messageCount > 0)
		{
			this.goMessageNotice.SetActive(true);
			this.lblMessageCount.text = this.messageCount.ToString();
		}
		else
		{
			this.goMessageNotice.SetActive(false);
			this.lblMessageCount.text = "0";
		}
		// update friend list
		RefreshFriendList();
	}

	private void LoadFriendMessageList()
	{
		TimeSpan ts = DateTime.Now.Subtract(this.lastGetMessageListTime);
		// Within the five-second window the old rows stay and no request is sent.
		if (ts.TotalSeconds > 5)
		{
			this.lastGetMessageListTime = DateTime.Now;
			RemoveMessageListItems();
			this.messageItemList = new List<FriendListItemController>();
			this.connectionController.GetFriendMessages(true);
		}
	}

	private void RemoveMessageListItems()
	{
		if (this.messageItemList != null && this.messageItemList.Count > 0)
		{
			for (int i = 0; i < this.messageItemList.Count; i++)
			{
				Destroy(this.messageItemList[i].gameObject);
			}
			this.messageItemList.Clear();
		}
	}

	public void OnGetFriendMessagesResponse(ISFSObject sfsObj)
	{
		// Replies that arrive while the friend list tab is shown are dropped.
		if (this.tabId == 1)
		{
			string messageList = string.Empty;
			if (sfsObj != null && sfsObj.ContainsKey("ml"))
			{
				messageList = sfsObj.GetUtfString("ml");
				if (!string.IsNullOrEmpty(messageList))
				{
					// Messages are separated by commas and their fields by #. For example,
					// "20000001#Bob#2,20000002#Ann#0#x" gives one invitation row and one rejection
					// row; entries with fewer than three fields are skipped.
					string[] sp = messageList.Split(new char[] { ',' });
					if (sp != null && sp.Length > 0)
					{
						this.lblNoMessage.SetActive(false);
						for (int i = 0; i < sp.Length; i++)
						{
							string[] spMessage = sp[i].Split(new char[] { '#' });
							if (spMessage != null && spMessage.Length > 2)
							{
								GameObject item = Instantiate(messageItemPrefab);
								if (item != null)
								{
									item.transform.parent = this.messageListGrid.transform;
									item.transform.localScale = this.messageItemPrefab.transform.localScale;
									FriendListItemController flic = item.GetComponent<FriendListItemController>();
									if (flic != null)
									{
										this.messageItemList.Add(flic);
										flic.InitForMessageList(this, this.defaultPhoto, spMessage);
									}
								}
							}
						}
						this.messageListGrid.repositionNow = true;
					}
					else
					{
						this.lblNoMessage.SetActive(true);
					}
				}
				else
				{
					this.lblNoMessage.SetActive(true);
				}
			}
		}
	}

	public void AcceptFriendInvitation(long friendID, string _friendName)
	{
		// Counts the built rows: with a maximum of 50 and 50 rows, 51 > 50 shows the limit dialog
		// and sends no request.
		if ((GetFriendsCount() + 1) > this.friendUtil.MaxFriendCountAllowed)
		{
			string msg = Localization.Get("fd_fd_count_max", true);
            string[] bNames = new string[] { Localization.Get("ok", true)};
            this.dialogMessage.ShowDialog(Localization.Get("fd_add_title", true), msg, bNames, delegate(string button) {
                this.dialogMessage.HideDialog(false);
            });
			return;
		}
		this.friendName = _friendName;
		this.connectionController.AcceptFriendInvitation(true, friendID);
	}

	public void OnAcceptFriendInvitationResponse(ISFSObject sfsObj, long friendID)
	{
		if (sfsObj != null && sfsObj.ContainsKey("rc"))
		{
			string msg = string.Empty;
			// A positive code means success. -2 and -3 each have their own message and any other
			// code gets the generic one, all prefixed with the localized error text.
			int code = sfsObj.GetShort("rc");
			if (code > 0)
			{
				msg = Localization.Get("fd_accept_1", true);
				msg = msg.Replace("#", this.friendName);
				RemoveMessageItem(friendID);
				// This refresh is still subject to the two-second throttle in RefreshFriendList.
				RefreshFriendList();
			}
			else
			{
				if (code == -2)
				{
					msg = Localization.Get("fd_accept_e1", true);
					msg = msg.Replace("#", this.friendName);
				}
				else if (code == -3)
				{
					msg = Localization.Get("fd_fd_count_max", true);
				}
				else
				{
					msg = Localization.Get("fd_accept_e", true);
				}
				msg = Localization.Get("error", true) + msg;
			}
            string[] buttonsNames = new string[] { Localization.Get("ok", true) };
            this.dialogMessage.ShowDialog(Localization.Get("fd_add_title", true), msg, buttonsNames, delegate(string button) {
                this.dialogMessage.HideDialog(false);
            });
			//tracking
			this.gameUtil.TrackEvent("friend_accept", "friend", friendID);
		}
	}

	public void RejectFriendInvitation(long friendID, string _friendName)
	{
		this.friendName = _friendName;
		this.connectionController.RejectFriendInvitation(true, friendID);
	}

	public void OnRejectFriendInvitationResponse(ISFSObject sfsObj, long friendID)
	{
		if (sfsObj != null && sfsObj.ContainsKey("is"))
		{
			string msg = string.Empty;
			bool success = sfsObj.GetBool("is");
			if (success)
			{
				msg = Localization.Get("fd_reject_1", true);
				msg = msg.Replace("#", this.friendName);
				// Only a successful reject removes the request row; on failure the row stays.
				RemoveMessageItem(friendID);
			}
			else
			{
				msg = Localization.Get("fd_reject_0", true);
				msg = msg.Replace("#", this.friendName);
			}
            string[] buttonsNames = new string[] { Localization.Get("ok", true) };
            this.dialogMessage.ShowDialog(Localization.Get("fd_reject_title", true), msg, buttonsNames, delegate(string button) {
                this.dialogMessage.HideDialog(false);
            });
			//tracking
			this.gameUtil.TrackEvent("friend_reject", "friend", friendID);
		}
	}

	public void RemoveMessage(long friendID)
	{
		this.connectionController.RemoveFriendRequestMessage(true, friendID);
	}

	public void OnRemoveFriendRequestMessageResponse(ISFSObject sfsObj, long friendID)
	{
		if (sfsObj != null && sfsObj.ContainsKey("is"))
		{
			bool success = sfsObj.GetBool("is");
			if (success)
			{
				// On success the row is dropped locally; on failure a dialog is shown and the row
				// stays. The tracking call runs in both cases.
				RemoveMessageItem(friendID);
			}
			else
			{
				string msg = Localization.Get("fd_remove_0", true);
                string[] buttonsNames = new string[] { Localization.Get("ok", true) };
                this.dialogMessage.ShowDialog(Localization.Get("fd_remove", true), msg, buttonsNames, delegate(string button) {
                    this.dialogMessage.HideDialog(false);
                });
			}
			//tracking
			this.gameUtil.TrackEvent("friend_remove", "friend", friendID);
		}
	}

	private void RemoveMessageItem(long friendID)
	{
		// Only the first row with a matching ID is destroyed, and the loop stops right after it.
		if (this.messageItemList != null && this.messageItemList.Count > 0)
		{
			for (int i = 0; i < this.messageItemList.Count; i ++)
			{
				if (this.messageItemList[i].PlayerID == friendID)
				{
					Destroy(this.messageItemList[i].gameObject);
					this.messageItemList.RemoveAt(i);
					this.messageListGrid.repositionNow = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Looks only at the built rows, not at the SmartFox buddy list directly.
	/// </summary>
	public bool IsFriend(long friendID)
	{
		if (this.friendItemList != null && this.friendItemList.Count > 0)
		{
			for (int i = 0; i < this.friendItemList.Count; i++)
			{
				if (this.friendItemList[i].PlayerID == friendID)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void OnSearchFriendResponse(ISFSObject sfsObj, long friendID)
	{
		// Activating the dialog runs its OnEnable, which clears the old result before this reply
		// is shown.
		if (!this.dialogFriendSearch.gameObject.activeInHierarchy)
		{
			this.dialogFriendSearch.gameObject.SetActive(true);
		}
		this.dialogFriendSearch.OnSearchFriendResponse(sfsObj, friendID);
	}

	public void OnSendFriendInvitationResponse(ISFSObject sfsObj)
	{
		// The search key is cleared and the search dialog closed before the result dialog appears.
		this.dialogFriendSearch.lblSearchKey.value = string.Empty;
		if (this.dialogFriendSearch.gameObject.activeInHierarchy)
		{
			this.dialogFriendSearch.gameObject.SetActive(false);
		}
		// A reply without a result code is passed to FriendUtil as 0.
		short resultCode = 0;
		if (sfsObj != null && sfsObj.ContainsKey("rc"))
		{
			resultCode = sfsObj.GetShort("rc");
		}
		string msg = this.friendUtil.GetOnSendFriendInvitationResponseMessage(resultCode, this.friendName);
        string[] buttonsNames = new string[] { Localization.Get("ok", true) };
        this.dialogMessage.ShowDialog(Localization.Get("fd_add_title", true), msg, buttonsNames, delegate(string button) {
            this.dialogMessage.HideDialog(false);
        });
		//tracking
		this.gameUtil.TrackEvent("friend_invite_send", "friend", this.friendName);
	}

	public int GetFriendsCount()
	{
		if (this.friendItemList != null && this.friendItemList.Count > 0)
		{
			return this.friendItemList.Count;
		}
		return 0;
	}

	public void ChallengeFriend(long friendID, string _friendName)
	{
		TimeSpan ts = DateTime.Now.Subtract(this.lastChallengeTime);
		// Five-second throttle. The game type is set and the room group cleared before the
		// challenge request goes out.
		if (ts.TotalSeconds > 5)
		{
			this.lastChallengeTime = DateTime.Now;

			this.friendName = _friendName;
			this.gameUtil.gameType = GameType.FriendInvitor;
			this.gameUtil.currentRoomGroup = null;
			this.connectionController.ChallengeFriend(true, friendID);
			//tracking
			this.gameUtil.TrackEvent("friend_challenge", "friend", friendID);
		}
	}

	private void SwitchPanel(int panelIndex)
	{
		string tabActive = "tab_active";
		string tabInactive = "tab_inactive";

		// Tabs before and after the chosen index are dimmed and their panels hidden; the upper
		// bound of 2 fixes the number of tabs.
		for (int i = 0; i < panelIndex; i++)
		{
			this.imgTabs[i].spriteName = tabInactive;
			this.imgText[i].color = Color.gray;
			this.panels[i].SetActive(false);
		}

		this.imgTabs[panelIndex].spriteName = tabActive;
		this.panels[panelIndex].SetActive(true);
        this.imgText[panelIndex].color = Color.white;

		for (int i = panelIndex + 1; i < 2; i ++)
		{
			this.imgTabs[i].spriteName = tabInactive;
			this.imgText[i].color = Color.gray;
			this.panels[i].SetActive(false);
		}
	}

	public void BtnTab1Clicked()
	{
		this.audioUtil.PlayButtonClickSound();
		if (this.tabId != 0)
		{
			tabId = 0;
			SwitchPanel(tabId);
		}
	}

	public void BtnTab2Clicked()
	{
		this.audioUtil.PlayButtonClickSound();
		if (this.tabId != 1)
		{
			tabId = 1;
			SwitchPanel(tabId);
			// Opening the messages tab hides the new-message notice and requests the list, subject
			// to the five-second throttle.
			goMessageNotice.SetActive(false);
			LoadFriendMessageList();
		}
	}

	public void BtnAddFriendClicked()
	{
		this.audioUtil.PlayButtonClickSound();
		StartCoroutine(BtnAddFriendClickedCoroutine());
	}

	IEnumerator BtnAddFriendClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		int friendCount = GetFriendsCount();
		// The same limit as in AcceptFriendInvitation: with a maximum of 50, having 50 rows shows
		// the limit dialog instead of the search dialog.
		if (friendCount > (this.friendUtil.MaxFriendCountAllowed - 1))
		{
			string msg = Localization.Get("fd_fd_count_max", true);
            string[] bNames = new string[] { Localization.Get("ok", true) };
            this.dialogMessage.ShowDialog(Localization.Get("fd_add_title", true), msg, bNames, delegate(string button) {
                this.dialogMessage.HideDialog(false);
            });
		}
		else
		{
			dialogFriendSearch.ShowDialog();
		}
	}

	protected override IEnumerator BtnBackClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		this.gameUtil.GoToPage(this.gameObject, this.guiMainMenu.gameObject, GamePage.MainMenu);
		this.guiMainMenu.guiGeneralPanelTop.HideCurrentPage();
	}
}
