/*
 * Handles Facebook login and links the Facebook profile to the game's player record on the game
 * server. Login asks for permissions. On success the profile is read through the Graph API, with
 * up to five attempts one second apart. BindFacebookAccount then posts the trimmed profile fields,
 * and AfterBindedFacebook stores the returned player id in prefs and reports the result to the
 * menu. When the server answers status "N", the profile picture is also downloaded and uploaded.
 * On startup, a user who is already logged in and has no "fse" pref gets their email pushed to the
 * server. Logout restores the original player id and reconnects.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using SimpleJSON;

public class FacebookController : MonoBehaviour
{
    /// <summary>
    /// Set only by Login. Callbacks report a status to this menu and skip reporting while it is
    /// null or inactive.
    /// </summary>
    private GUIMainMenu guiMainMenu;
    GameUtil gameUtil;
    // The profile request is retried each second; after this many failures in a row the login
    // is reported as failed.
    private const int GET_MY_INFO_TRIES = 5;
    /// <summary>
    /// Counts consecutive failed profile requests for the current login; LoginCallback resets it.
    /// </summary>
    private int getMyInfoFailures;

    /// <summary>
    /// gameUtil is assigned here, and every other method relies on it, so they must run after
    /// Start.
    /// </summary>
    void Start()
    {
        gameUtil = GameUtil.GetInstance();
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    void InitCallback()
    {

        Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
        if (FB.IsInitialized)
        {
            FB.ActivateApp();

            if (FB.IsLoggedIn)
            {
                // Both AfterBindedFacebook and UpdateEmail set "fse" to true, so this email push
                // repeats on each launch until one of them succeeds.
                bool fse = PrefsUtil.GetBool("fse", false, false);
                if (!fse)
                {
                    ForceUpdateEmail();
                }
            }
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    void OnHideUnity(bool isGameShown)
    {

    }

    public void Login(GUIMainMenu _guiMainMenu)
    {
        guiMainMenu = _guiMainMenu;
        var perms = new List<string>() { "public_profile", "email" };
        FB.LogInWithReadPermissions(perms, LoginCallback);
        gameUtil.TrackEvent("fb_login_start");
    }

    /// <summary>
    /// loginStatus is 1 when logged in, 0 on an error or an empty response, and -1 when cancelled
    /// or when raw text came back without a login. On success the menu is not told here; it hears
    /// later from AfterBindedFacebook or FailedToBindFacebook.
    /// </summary>
    private void LoginCallback(ILoginResult result)
    {
        int loginStatus = 0;
        if (FB.IsLoggedIn)
        {
            loginStatus = 1;
            // Resetting here keeps failures from an earlier login attempt from using up this
            // attempt's retries.
            getMyInfoFailures = 0;
            FB.API("/me?fields=name,first_name,last_name,email", HttpMethod.GET, GetUserFBInfoCallback);
            gameUtil.TrackEvent("fb_login_success", "fb_id", AccessToken.CurrentAccessToken.UserId);
        }
        else
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                loginStatus = 0;
                Debug.Log("Login error: " + result.Error);
                gameUtil.TrackEvent("fb_login_failed", "reason", result.Error);
            }
            else if (result.Cancelled)
            {
                loginStatus = -1;
                Debug.Log("Cancelled Response:" + result.RawResult);
                gameUtil.TrackEvent("fb_login_cancelled");
            }
            else if (!string.IsNullOrEmpty(result.RawResult))
            {
                loginStatus = -1;
                Debug.Log("Success Response:\n" + result.RawResult);
            }
            else
            {
                loginStatus = 0;
                Debug.Log("Empty Response");
                gameUtil.TrackEvent("fb_login_failed", "reason", "Empty Response");
            }

            // Only the not-logged-in branches report from here.
            if (guiMainMenu != null && guiMainMenu.gameObject.activeInHierarchy)
                guiMainMenu.FacebookLoginResult(loginStatus);
        }
    }

    /// <summary>
    /// With GET_MY_INFO_TRIES at 5, failures 1 to 4 each schedule a retry and the fifth reports
    /// failure, so there are at most five requests per login. A null result, empty raw text or an
    /// inactive object falls through both branches, so the menu is never notified.
    /// </summary>
    private void GetUserFBInfoCallback(IResult result)
    {
        if (result != null && result.Error != null)
        {
            if (++getMyInfoFailures < GET_MY_INFO_TRIES)
            {
                StartCoroutine(GetMyInfoAgain());
            }
            else
            {
                FailedToBindFacebook();
            }
            return;
        }
        else if (result != null && result.RawResult != string.Empty && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(BindFacebookAccount(JSON.Parse(result.RawResult)));
        }
    }

    /// <summary>
    /// The resent query uses this same callback, so the failure count keeps adding up across
    /// retries.
    /// </summary>
    IEnumerator GetMyInfoAgain()
    {
        yield return new WaitForSeconds(1);
        FB.API("/me?fields=name,first_name,last_name,email", HttpMethod.GET, GetUserFBInfoCallback);
    }

    /// <summary>
    /// Name is cut to 45 characters, first and last names to 64, and email to 64. A missing email
    /// becomes empty, and gender is always sent as "N".
    /// </summary>
    public IEnumerator BindFacebookAccount(JSONNode jNode)
    {
        if (jNode != null && this.gameObject.activeInHierarchy)
        {
            string name = (string)jNode["name"];
            string firstName = (string)jNode["first_name"];
            string lastName = (string)jNode["last_name"];
            string email = (string)jNode["email"];
            string gender = "N";

            if (name.Length > 45)
                name = name.Substring(0, 45);

            if (firstName.Length > 64)
                firstName = firstName.Substring(0, 64);

            if (lastName.Length > 64)
                lastName = lastName.Substring(0, 64);

            if (email != null)
            {
                if (email.Length > 64)
                    email = email.Substring(0, 64);
            }
            else
            {
                email = string.Empty;
            }

            // The form pairs the original player id with the Facebook user id. A reply with no
            // network error goes to AfterBindedFacebook, and an error reports failure.
            WWWForm form = new WWWForm();
            form.AddField("opid", gameUtil.GetOriginalPID());
            form.AddField("fbid", AccessToken.CurrentAccessToken.UserId);
            form.AddField("name", name);
            form.AddField("fname", firstName);
            form.AddField("lname", lastName);
            form.AddField("email", email);
            form.AddField("gender", gender);
            form.AddField("photo", "Y");
            WWW www = new WWW(APIUtil.APIServerUrl + "bind_facebook_2.php", form);
            yield return www;
            if (www.error == null)
            {
                string strUser = www.text;
                AfterBindedFacebook(strUser);
            }
            else
            {
                FailedToBindFacebook();
            }
        }
        else
        {
            // Yields once before reporting failure, so the failure is still reported one frame
            // later rather than at once.
            yield return null;
            FailedToBindFacebook();
        }
    }

    /// <summary>
    /// Expects JSON with status, pid, name and photo_id; a null or empty reply, or text that does
    /// not parse, reports failure.
    /// </summary>
    private void AfterBindedFacebook(string jsonString)
    {
        if (jsonString != null && !jsonString.Equals(string.Empty))
        {
            JSONNode jNode = JSON.Parse(jsonString);
            if (jNode != null)
            {
                string status = (string)jNode["status"];
                string pid = (string)jNode["pid"];
                string name = (string)jNode["name"];
                string gender = "N";
                int photoID = jNode["photo_id"].AsInt;

                if (string.IsNullOrEmpty(name))
                    name = string.Empty;

                // For status "N" the pid is stored only under "opd" and myId stays unchanged; any
                // other status makes pid the current id and saves it with the name.
                if (status == "N")
                {
                    PrefsUtil.SaveValue("opd", pid, true);
                }
                else
                {
                    gameUtil.myId = pid;
                    PrefsUtil.SaveValue("id", pid, false);
                    PrefsUtil.SaveValue("nn", name, false);
                    PrefsUtil.SaveValue("ivo", pid, true);
                }
                // gender is fixed to "N" above, so "sx" is always saved as "N".
                if (gender != "M" && gender != "F")
                    gender = "N";
                PrefsUtil.SaveValue("sx", gender, false);

                if (FB.IsLoggedIn)
                {
                    PrefsUtil.SaveValue("fid", AccessToken.CurrentAccessToken.UserId, true);
                }
                if (gameUtil.referralData != null)
                {
                    gameUtil.referralData.Reset();
                }

                // Unlike FailedToBindFacebook, this reports success without checking that the menu
                // is active.
                if (guiMainMenu != null)
                    guiMainMenu.FacebookLoginResult(1);

                // Only status "N" triggers the photo download, and photo_id from the reply is
                // passed along as the number for the new photo.
                if (status == "N")
                {
                    gameUtil.isNewFacebookAccountBinded = true;
                    StartCoroutine(DownloadMyFacebookPhoto(photoID));
                }
                else
                {
                    gameUtil.isNewFacebookAccountBinded = false;
                }

                // Setting "fse" stops InitCallback from pushing the email on later launches.
                // lastLoadSystemMailTime is reset to DateTime.MinValue, the earliest possible
                // time.
                PrefsUtil.SaveValue("fse", true, false);
                gameUtil.CleanDailyRewardCachedData();
                gameUtil.lastLoadSystemMailTime = DateTime.MinValue;
            }
            else
            {
                FailedToBindFacebook();
            }
        }
        else
        {
            FailedToBindFacebook();
        }
    }

    /// <summary>
    /// Reports status 0, and only to a menu that exists and is active.
    /// </summary>
    private void FailedToBindFacebook()
    {
        if (guiMainMenu != null && guiMainMenu.gameObject.activeInHierarchy)
            guiMainMenu.FacebookLoginResult(0);
    }

    IEnumerator DownloadMyFacebookPhoto(int photoID)
    {
        if (FB.IsLoggedIn)
        {
            // Fetches a 200 by 200 picture for the current Facebook user; if the texture is
            // missing or the request fails, nothing is uploaded.
            string path = "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture?height=200&width=200";
            WWW www = new WWW(path);
            yield return www;

            if (www != null && www.error == null && www.texture != null)
            {
                // Example: myId "123" and photoID 4 give "123_4".
                string photoId = gameUtil.myId + "_" + photoID;
                StartCoroutine(SaveAndUploadPhoto(www.texture, photoId, photoID));
            }
        }
        else
        {
            yield return null;
        }
    }

    public IEnumerator SaveAndUploadPhoto(Texture2D texture, string photoId, int newPhotoId)
    {
        if (texture != null)
        {
            // The file is saved through APIUtil first, and the bytes it returns are what get
            // uploaded.
            byte[] bytes = APIUtil.GetInstance().SavePhotoToFile(texture, photoId, true);
            string userID = string.Empty;
            // The live player object's ID takes priority; the saved id is used only when that
            // object is null.
            if (gameUtil.me == null)
            {
                userID = gameUtil.GetMySavedId();
            }
            else
            {
                userID = gameUtil.me.ID;
            }
            // If there are no bytes or no id, the upload is skipped; the upload's result is only
            // logged.
            if (bytes != null && !string.IsNullOrEmpty(userID))
            {
                WWWForm postForm = new WWWForm();
                postForm.AddBinaryData("photo", bytes, photoId + ".png", "image/png");
                postForm.AddField("pid", userID);
                postForm.AddField("npid", newPhotoId);
                WWW upload = new WWW(APIUtil.APIServerUrl + "save_photo.php", postForm);
                yield return upload;
                if (upload != null && upload.error == null)
                {
                    Debug.Log("upload done");
                }
                else
                {
                    Debug.Log("Error during upload");
                }
            }
            else
            {
                yield return null;
            }
            bytes = null;
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// A plain method wrapper, so callers outside a coroutine can start the upload.
    /// </summary>
    public void SaveAndUploadPhotoNow(Texture2D texture)
    {
        StartCoroutine(SaveAndUploadPhoto(texture));
    }

    /// <summary>
    /// Asks get_photo.php for the next photo number first. Example: myId "123" with reply "7" gives
    /// photoId "123_7" and newPhotoId 7.
    /// </summary>
    public IEnumerator SaveAndUploadPhoto(Texture2D texture)
    {
        if (texture != null)
        {
            WWWForm form = new WWWForm();
            form.AddField("pid", gameUtil.myId);
            WWW www = new WWW(APIUtil.APIServerUrl + "get_photo.php", form);
            yield return www;
            if (www.error == null)
            {
                string str = www.text;
                if (str != string.Empty)
                {
                    string photoId = gameUtil.myId + "_" + str;
                    if (gameUtil.me != null)
                    {
                        // me.PhotoId is updated before the upload starts, whatever the upload's
                        // outcome.
                        gameUtil.me.PhotoId = photoId;
                    }

                    int newPhotoId = 0;
                    // A reply that is not a number fails TryParse and leaves newPhotoId at 0.
                    int.TryParse(str, out newPhotoId);
                    StartCoroutine(SaveAndUploadPhoto(texture, photoId, newPhotoId));
                }
            }
            else
            {
                Debug.Log("error: " + www.error);
            }
        }
    }

    public void Logout(GUIMainMenu guiMainMenu)
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }
        // "fid" is cleared even when the SDK was not logged in.
        PrefsUtil.SaveValue("fid", string.Empty, true);

        if (gameUtil.referralData != null)
        {
            gameUtil.referralData.Reset();
        }

        // The switch back and reconnect happen only when myId is non-empty and differs from the
        // original id. That happens after a bind with a status other than "N".
        if (gameUtil.myId != string.Empty && gameUtil.myId != gameUtil.GetOriginalPID())
        {
            gameUtil.myId = gameUtil.GetOriginalPID();
            PrefsUtil.SaveValue("id", gameUtil.myId, false);
            PrefsUtil.SaveValue("ivo", gameUtil.myId, true);

            ConnectionController cntrller = gameUtil.GetConnectionController();
            if (cntrller != null)
            {
                cntrller.RetryConnection(true, false, false);
            }
        }
        gameUtil.CleanDailyRewardCachedData();
        gameUtil.lastLoadSystemMailTime = DateTime.MinValue;

        gameUtil.TrackEvent("fb_logout");

    }

    private void ForceUpdateEmail()
    {
        FB.API("/me?fields=email", HttpMethod.GET, GetUserEmailCallback);
    }

    /// <summary>
    /// Errors are only logged here; unlike the profile request, there is no retry.
    /// </summary>
    private void GetUserEmailCallback(IResult result)
    {
        if (result != null && result.Error != null)
        {
            Debug.Log("Failed to get email: " + result.Error);
        }
        else if (result != null && result.RawResult != string.Empty && this.gameObject.activeInHierarchy)
        {
            StartCoroutine(UpdateEmail(JSON.Parse(result.RawResult)));
        }
    }


    /// <summary>
    /// Does nothing without a saved player id or a parsed response; the email is cut to 64
    /// characters, or sent empty if missing.
    /// </summary>
    private IEnumerator UpdateEmail(JSONNode jNode)
    {
        string myId = gameUtil.GetMySavedId();
        if (!string.IsNullOrEmpty(myId))
        {
            if (jNode != null && this.gameObject.activeInHierarchy)
            {
                string email = (string)jNode["email"];
                if (email != null)
                {
                    if (email.Length > 64)
                        email = email.Substring(0, 64);
                }
                else
                {
                    email = string.Empty;
                }

                WWWForm form = new WWWForm();
                form.AddField("pid", gameUtil.GetMySavedId());
                form.AddField("email", email);
                WWW www = new WWW(APIUtil.APIServerUrl + "update_email.php", form);
                yield return www;
                if (www.error == null)
                {
                    string str = www.text;
                    if (!string.IsNullOrEmpty(str))
                    {
                        // "fse" is set only on a non-empty reply, so a failed update is tried
                        // again at the next init.
                        PrefsUtil.SaveValue("fse", true, false);
                    }
                }
            }
        }
        else
        {
            yield return null;
        }
    }
}
