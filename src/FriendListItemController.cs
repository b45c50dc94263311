/*
 * Drives one row prefab that is used in both lists of the friends screen. InitForFriendList fills
 * the row from a SmartFox buddy, with coins, photo and an online light. InitForMessageList fills
 * it from one parsed friend-request message and sets the buttons for either an invitation or a
 * rejection notice. Both paths store the player ID and a photo key, which LoadPhoto turns into the
 * default texture or a file or internet load. The button handlers pass the stored ID and the shown
 * nickname back to GUIFriends, which does the server work.
 */
using UnityEngine;
using System;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

public class FriendListItemController : MonoBehaviour
{
    public UITexture imgPhoto;
    public Texture2D defaultPhoto;
    public UILabel lblNickName;
	public UILabel lblCoin;
    public UISprite imgOnlineStatus;
    public UILabel lblOnlineStatus;

    public GameObject goBtnAcceptInvitation;
    public UILabel lblMessage;
    public UILabel txtBtn2;

    /// <summary>
    /// Chooses what the second message button does: reject an invitation when true, remove a
    /// rejection notice when false.
    /// </summary>
    private bool isInvitationMessage = false;
    private long playerID;
	private long coins;
    private string photoId;
    private GUIFriends guiFriends;

    /// <summary>
    /// GUIFriends matches rows by this ID in IsFriend and RemoveMessageItem.
    /// </summary>
    public long PlayerID
    {
        get
        {
            return this.playerID;
        }
    }

    public void InitForFriendList(GUIFriends _guiFriends, GameUtil gameUtil, Buddy buddy, Texture2D defaultPhoto)
    {
        this.guiFriends = _guiFriends;
        if (buddy == null)
        {
            return;
        }
        // The buddy name is parsed as the numeric player ID; if it is not a number, playerID is
        // left at 0.
        long.TryParse(buddy.Name, out this.playerID);
        this.lblNickName.text = buddy.NickName;
		// gamecoins
		this.coins = 0;
        // Coins stay 0 when the buddy variable is missing, null, empty or not a number.
        BuddyVariable varCoins = buddy.GetVariable(ServerConstants.BUDDYVAR_COINS);
        if (varCoins != null && !varCoins.IsNull())
        {
            string strValue = varCoins.GetStringValue();
            if (!string.IsNullOrEmpty(strValue))
            {
                long.TryParse(strValue, out this.coins);
            }
        }
        this.lblCoin.text = gameUtil.GetCoinsStr(this.coins, false);
		// photo
        this.photoId = "avatar_red";
        BuddyVariable varPhotoID = buddy.GetVariable(ServerConstants.BUDDYVAR_PHOTO_ID);
        if (varPhotoID != null && !varPhotoID.IsNull())
        {
            int photoIDInt = varPhotoID.GetIntValue();
            // Any photo number from 0 up gives a key made of the buddy name, an underscore and the
            // number, e.g. name "20000001" with 3 gives "20000001_3". A value of -1 or a missing
            // variable keeps the default avatar key.
            if (photoIDInt > -1)
            {
                this.photoId = buddy.Name + "_" + photoIDInt;
            }
        }
        LoadPhoto(this.photoId);
        if (buddy.IsOnline)
        {
          this.imgOnlineStatus.spriteName = "light_green";
          this.lblOnlineStatus.text = Localization.Get("fd_online", true);
        }
        else
        {
          this.imgOnlineStatus.spriteName = "light_red";
          this.lblOnlineStatus.text = Localization.Get("fd_offline", true);
        }
    }

    public void InitForMessageList(GUIFriends _guiFriends, Texture2D defaultPhoto, string[] messageSplit)
    {
        this.guiFriends = _guiFriends;
        // The fields are, in order, player ID, nickname and photo number. GUIFriends only passes
        // arrays with at least three entries, so indexes 0 to 2 exist.
        long.TryParse(messageSplit[0], out this.playerID);
        string name = messageSplit[1];
        this.lblNickName.text = name;
        string photoId = "avatar_red";
        int photoIDInt = 0;
        int.TryParse(messageSplit[2], out photoIDInt);
        // Unlike the buddy path, photo number 0 keeps the default avatar here: "20000001#Bob#0"
        // shows the default, while "20000001#Bob#2" loads "20000001_2".
        if (photoIDInt > 0)
        {
            photoId = this.playerID + "_" + photoIDInt;
        }
        LoadPhoto(photoId);
        // Any fourth field marks a rejection notice; exactly three fields mean a pending
        // invitation.
        if (messageSplit.Length > 3)
        {
            // rejected message
            this.isInvitationMessage = false;
            this.goBtnAcceptInvitation.SetActive(false);
            this.txtBtn2.text = Localization.Get("fd_remove", true);
            string message = Localization.Get("fd_request_rejected", true);
            // The localized text carries a # placeholder that is replaced by the nickname.
            message = message.Replace("#", name);
            this.lblMessage.text = message;
        }
        else
        {
            // invitation
            this.isInvitationMessage = true;
            this.goBtnAcceptInvitation.SetActive(true);
            this.txtBtn2.text = Localization.Get("fd_reject", true);
            string message = Localization.Get("fd_request_msg", true);
            message = message.Replace("#", name);
            this.lblMessage.text = message;
        }
    }

   private void LoadPhoto(string photoId)
    {
        // Starting a coroutine needs an active GameObject, hence the hierarchy check; a texture
        // already named after the key is not loaded again.
        if (gameObject.activeInHierarchy && photoId != string.Empty
            && this.imgPhoto.mainTexture.name != photoId)
        {
            // "avatar_red" is the key used throughout for the default texture and is never
            // fetched.
            if (photoId == "avatar_red")
            {
                this.imgPhoto.mainTexture = defaultPhoto;
            }
            else
            {
                APIUtil apiUtil = APIUtil.GetInstance();
                // A photo already stored locally is read from file; otherwise it is downloaded.
                if (apiUtil.IsPhotoExist(photoId))
                {
                    StartCoroutine(apiUtil.LoadPhotoFromFile(imgPhoto, photoId));
                }
                else
                {
                    StartCoroutine(apiUtil.LoadPhotoFromInternet(imgPhoto, photoId));
                }
            }
        }
    }

    public void BtnChallengeClicked()
    {
        if (this.guiFriends != null)
        {
            this.guiFriends.ChallengeFriend(this.playerID, this.lblNickName.text);
        }
    }

    public void BtnMessageClicked()
    {

    }

    public void BtnPlayerInfoClicked()
    {
        // Passes the values captured at init, so the coins shown are those known when the row was
        // built.
        this.guiFriends.DisplayFriendInfo(this.playerID, this.lblNickName.text, this.photoId, this.coins);
    }

    public void BtnAcceptFriendInvitationClicked()
    {
        if (this.guiFriends != null)
        {
            this.guiFriends.AcceptFriendInvitation(this.playerID, this.lblNickName.text);
        }
    }

    public void BtnMessageItem2Clicked()
    {
        if (this.guiFriends != null)
        {
            if (this.isInvitationMessage)
            {
                this.guiFriends.RejectFriendInvitation(this.playerID, this.lblNickName.text);
            }
            else
            {
                this.guiFriends.RemoveMessage(this.playerID);
            }
        }
    }
}
