/*
 * Shows a friend's profile in a dialog. Init fills the ID, name and formatted coins at once,
 * resets the records, win rate and photo, starts the photo load and asks guiFriends to fetch the
 * friend's records. Those records arrive later through RefreshPlayerRecords. The photo is loaded
 * by coroutine, from a local file when one exists and otherwise from the internet. Both buttons
 * play a click sound and wait 0.1 s in a coroutine before acting; removal uses the playerID and
 * displayed name kept from Init.
 */
using UnityEngine;
using System.Collections;

public class DialogFriendInfo : DialogBase
{
    public GUIFriends guiFriends;

    public Texture2D defaultPhoto;
    public UITexture imgPhoto;
    public UILabel lblID;
    public UILabel lblName;
    public UILabel lblCoins;
    public UILabel lblRecords;
    public UILabel lblWinRate;

    /// <summary>
    /// Kept from Init so the remove button targets the friend currently shown.
    /// </summary>
    private long playerID;

    private GameUtil gameUtil;

    // Use this for initialization
    void Awake()
    {
        gameUtil = GameUtil.GetInstance();
    }

    public void Init(long id, string nickname, string photoID, long coins)
    {
        playerID = id;
        lblID.text = id + string.Empty;
        lblName.text = nickname;
        lblCoins.text = gameUtil.GetCoinsStr(coins);
        //clear then refresh
        lblRecords.text = "-";
        lblWinRate.text = "-";
        // Reset before LoadPhoto so its name comparison sees the default texture and the previous
        // friend's photo is not left on screen while loading.
        imgPhoto.mainTexture = defaultPhoto;
        LoadPhoto(photoID);
        guiFriends.LoadFriendRecordsFromServer(id);
    }

    public void RefreshPlayerRecords(string recordStr)
    {
        // Expects "win,draw,lose"; with fewer than three fields the "-" placeholders stay, and a
        // field that fails to parse counts as 0.
        string[] records = recordStr.Split(',');

        if (records != null && records.Length > 2)
        {
            int winCount = 0;
            int drawCount = 0;
            int loseCount = 0;

            int.TryParse(records[0], out winCount);
            int.TryParse(records[1], out drawCount);
            int.TryParse(records[2], out loseCount);

            string recordTxt = winCount + Localization.Get("win") + " " + loseCount + Localization.Get("lose") + " " + drawCount + Localization.Get("draw");

            lblRecords.text = recordTxt;

            if ((winCount + drawCount + loseCount) > 0 && winCount > 0)
            {
                // Rounds to one decimal: 2 wins of 3 games gives 0.6667 * 1000 = 666.7, rounded to
                // 667, divided by 10 gives "66.7%".
                lblWinRate.text = Mathf.Round((winCount * 1f / (winCount + drawCount + loseCount)) * 1000) / 10f + "%";
            }
            else
            {
                lblWinRate.text = "0%";
            }
        }
    }

    private void LoadPhoto(string photoId)
    {
        // Skips loading when the dialog is inactive in the hierarchy (Unity cannot start
        // coroutines there), when no photo ID is given, or when the texture already carries that
        // name.
        if (gameObject.activeInHierarchy
            && photoId != string.Empty
            && imgPhoto.mainTexture.name != photoId)
        {
            // This ID is shown with the default texture instead of being fetched.
            if (photoId == "avatar_red")
            {
                imgPhoto.mainTexture = defaultPhoto;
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

    public void BtnRemoveFriendClicked()
    {
        AudioUtil.GetInstance().PlayButtonClickSound();

        StartCoroutine(BtnRemoveFriendClickedCoroutine());
    }

    IEnumerator BtnRemoveFriendClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        guiFriends.DeleteFriend(playerID, lblName.text);
    }

    public void BtnCloseClicked()
    {
        AudioUtil.GetInstance().PlayButtonClickSound();

        StartCoroutine(BtnCloseClickedCoroutine());
    }

    IEnumerator BtnCloseClickedCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        HideDialog(false);
    }
}
