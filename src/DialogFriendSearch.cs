/*
 * Runs the friend-search dialog. A click is throttled, and the typed text is checked as a player
 * ID. A valid ID that is neither the player's own nor a current friend is sent to the server
 * through the connection controller. The reply comes back through
 * GUIFriends.OnSearchFriendResponse into OnSearchFriendResponse here, which either fills the
 * single FriendSearchItem or shows an error line. Pressing add on that item calls AddFriend, which
 * stores the name and photo on GUIFriends before the request is sent, so the invitation reply can
 * show them.
 */
using UnityEngine;
using System;
using System.Collections;

public class DialogFriendSearch : DialogBase
{
    public ConnectionController connectionController;
    public GUIFriends guiFriends;
    public UILabel lblMyID;
    public UIInput lblSearchKey;
    public UILabel lblError;
    public FriendSearchItem friendSearchItem;
    public Texture2D defaultPhoto;

    private GameUtil gameUtil;
    private string friendName = string.Empty;
    /// <summary>
    /// MinValue makes the first click always pass the two-second throttle in OnSearchClicked.
    /// </summary>
    private DateTime lastSearchTime = DateTime.MinValue;

    void Awake()
    {
        this.gameUtil = GameUtil.GetInstance();
    }

    protected override void Start()
    {
        base.Start();
        // myID
        this.lblMyID.text = this.gameUtil.GetMySavedId();
    }

    void OnEnable()
    {
        // Runs each time the dialog is shown, including when GUIFriends activates it to deliver a
        // search reply, so the old result and error are hidden before anything new appears.
        this.Init();
    }

    private void Init()
    {
        this.RemoveSearchResult();
    }

    public void SearchPlayerByID(long searchID)
    {
        // Checked against the rows GUIFriends has built, so a friend not yet shown in its list is
        // not caught here.
        if (this.guiFriends.IsFriend(searchID))
        {
            this.ShowErrorMessage(Localization.Get("fd_already_fd", true));
            return;
        }

        if (this.gameUtil.smartFox == null || (this.gameUtil.smartFox != null && !this.gameUtil.smartFox.BuddyManager.Inited))
        {
            // Need to connect SFS first
            return;
        }
        else
        {
            this.gameUtil.firstOnlineConnect = false;
            this.connectionController.SearchFriend(true, searchID);
        }
    }

    private void ShowErrorMessage(string message)
    {
        // The localized error prefix goes in front of the given message; RemoveSearchResult is
        // what hides the label again.
        this.lblError.text = Localization.Get("error_2", true) + message;
        this.lblError.gameObject.SetActive(true);
    }

    private void RemoveSearchResult()
    {
        // search error
        this.lblError.gameObject.SetActive(false);
        this.friendSearchItem.gameObject.SetActive(false);
    }

    public void OnSearchFriendResponse(Sfs2X.Entities.Data.ISFSObject sfsObj, long friendID)
    {
        // Both the nickname and the photo keys must be present for a hit; a reply missing either
        // is treated as player not found.
        if (sfsObj.ContainsKey("nn") && sfsObj.ContainsKey("pi"))
        {
            // This player exists!
            this.friendSearchItem.gameObject.SetActive(true);
            this.friendName = sfsObj.GetUtfString("nn");
            if (string.IsNullOrEmpty(this.friendName))
            {
                // An empty nickname falls back to the ID as text, e.g. 20000001 becomes
                // "20000001".
                this.friendName = friendID + string.Empty;
            }
            string photoId = sfsObj.GetUtfString("pi");
            this.friendSearchItem.Init(this, friendID, this.friendName, photoId, this.defaultPhoto);
        }
        else
        {
            // This player does NOT exist!
            this.ShowErrorMessage(Localization.Get("fd_not_found", true));
        }
    }

    public void AddFriend(long friendID, string _friendName, int _friendPhotoID)
    {
        this.gameUtil.firstOnlineConnect = false;
        // The name stored on GUIFriends is the one kept from the last search reply, and GUIFriends
        // later puts it into the invitation result message.
        this.guiFriends.FriendName = this.friendName;
        this.guiFriends.FriendPhotoID = _friendPhotoID;
        this.connectionController.SendAddFriendRequest(true, friendID);
        //tracking
        this.gameUtil.TrackEvent("friend_add_request", "friend", friendID);
    }

    public void OnSearchClicked()
    {
        TimeSpan ts = DateTime.Now.Subtract(this.lastSearchTime);
        // Clicks less than two seconds apart are dropped, e.g. a second click 1.5 s after the
        // first does nothing and does not reset the timer.
        if (ts.TotalSeconds > 2)
        {
            this.lastSearchTime = DateTime.Now;
            AudioUtil.GetInstance().PlayButtonClickSound();
            StartCoroutine(OnSearchClickedCoroutine());
        }
    }

    IEnumerator OnSearchClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.RemoveSearchResult();
        if (!string.IsNullOrEmpty(this.lblSearchKey.value))
        {
            long searchID = 0;
            // A non-numeric key leaves searchID at 0, which then fails the range check below.
            long.TryParse(this.lblSearchKey.value, out searchID);
            // Both bounds are exclusive: 18000001 and 99999998 pass, while 18000000, 99999999 and
            // 12345 show the invalid-key error.
            if (searchID > 18000000 && searchID < 99999999)
            {
                // The own ID is compared as a string, so it only matches if the saved ID is the
                // plain decimal form of the number.
                if (searchID + string.Empty == this.gameUtil.GetMySavedId())
                {
                    this.PromptInvalidSearchKey();
                }
                else
                {
                    this.SearchPlayerByID(searchID);
                }
            }
            else
            {
                this.PromptInvalidSearchKey();
            }
        }
        else
        {
            this.PromptInvalidSearchKey();
        }
    }

    private void PromptInvalidSearchKey()
    {
        this.ShowErrorMessage(Localization.Get("fd_search_error", true));
    }

    public void OnCloseClicked()
    {
        AudioUtil.GetInstance().PlayButtonClickSound();
        StartCoroutine(BtnCloseClickedCoroutine());
    }

    IEnumerator BtnCloseClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.HideDialog(false);
    }
}
