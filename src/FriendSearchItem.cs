/*
 * Shows the one search result in the friend-search dialog. When add is pressed it waits briefly,
 * then passes the stored ID, name and numeric photo ID back to DialogFriendSearch.AddFriend.
 */
using UnityEngine;
using System.Collections;

public class FriendSearchItem : MonoBehaviour
{
    public UITexture imgPhoto;
    public UILabel lblName;

    private DialogFriendSearch dialogFriendSearch;
    private long playerID;
    private string playerName;
    private int photoID;
	
	public void Init(DialogFriendSearch _dialogFriendSearch, long _playerID, string nickname, string photoId, Texture2D defaultPhoto)
    {
        this.dialogFriendSearch = _dialogFriendSearch;
        this.playerID = _playerID;
        this.playerName = nickname;
        // The numeric photo ID is kept for AddFriend, which hands it on to GUIFriends.
        this.photoID = GameUtil.GetInstance().GetPhotoIDInt(photoId);
        this.lblName.text = this.playerName;
        // Same photo choice as the friend-list rows. The dialog activates this item before calling
        // Init, which starting the load coroutine requires.
        if (photoId != string.Empty
            && this.imgPhoto.mainTexture.name != photoId)
        {
            if (photoId == "avatar_red")
            {
                this.imgPhoto.mainTexture = defaultPhoto;
            }
            else
            {
                APIUtil apiUtil = APIUtil.GetInstance();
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

    public void OnAddFriendClicked()
    {
        AudioUtil.GetInstance().PlayButtonClickSound();
        StartCoroutine(OnAddFriendClickedCoroutine());
    }

    IEnumerator OnAddFriendClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        this.dialogFriendSearch.AddFriend(this.playerID, this.playerName, this.photoID);
    }
}
