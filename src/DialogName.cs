/*
 * Lets a new player pick a nickname and saves it to the server. Start loads the saved user ID and
 * gender and pre-fills a generated name, which the Change button can regenerate. Done runs
 * IsRightName, which also copies the input into targetNickname. Only then does it start the upload
 * coroutine, which reads that field. On success the nickname and flags are saved locally, the main
 * menu is refreshed and this dialog closes. On failure it stays open for another try.
 */
using UnityEngine;
using System.Collections;

public class DialogName : MonoBehaviour {
	public GameObject imgBackground;
	public GUIMainMenu guiMainMenu;

	public DialogMenuMessage dialogMenuMessage;

	public DialogLoading dialogLoading;

	public UIInput txtNickname;

	private string userId;
	private string targetNickname;

	private GameUtil gameUtil;

	private string targetGender = "N";

	void Start () {
		imgBackground.SetActive(true);

		gameUtil = GameUtil.GetInstance();

		userId = gameUtil.GetMySavedId();
		// The gender defaults to "N" when no preference is saved.
		targetGender = PrefsUtil.GetString("sx", "N", false);

		txtNickname.value = NameGenerator.GetInstance().GetName();
	}

	IEnumerator UpdatePersonalInfoToServer(){
		// The result is 1 for saved, -1 for a name already in use, and 0 for every other outcome,
		// including request errors, empty bodies and unparsed JSON.
		int updated = 0;

		dialogLoading.ShowDialog(true);

		// The user ID and nickname are URL-escaped. The gender and the fixed number 86 are
		// appended as they are.
		string url = APIUtil.APIServerUrl + "update_pinfo.php" + "?i=" + WWW.EscapeURL(userId) + "&n=" + WWW.EscapeURL(targetNickname) + "&s=" + targetGender
			+ "&v=" + 86;

		WWW www = new WWW(url);

		yield return www;
		
		// check for errors
		if (www.error == null){
			string jo = www.text;
			
			if(jo != null && !jo.Equals(string.Empty)){
				SimpleJSON.JSONNode rootNode = SimpleJSON.JSON.Parse(jo);
				if(rootNode != null){
					string updatedStr = (string)rootNode["updated"];
					if(updatedStr == "1"){
						updated = 1;
					}else if(updatedStr == "-1"){ //Nickname is used.
						updated = -1;
					}
				}
			}
		} else {
			Debug.Log("error " + www.error);
		}

		// The loading dialog is hidden on every path, including failures, before any result
		// message is shown.
		dialogLoading.HideDialog(true);

		if(updated > 0){
			// These three preference writes happen only on success.
			PrefsUtil.SaveValue("nn", targetNickname, false);
			
			//My name is saved to server.
			PrefsUtil.SaveValue("unm", true, false);
			PrefsUtil.SaveValue("hrn", true, false);

			if(guiMainMenu != null){
				guiMainMenu.LoadMyInfoLocally();
				guiMainMenu.ShowDialogAfterLogin();
			}

			gameUtil.myNickName = targetNickname;

			ShowMessageDialog(Localization.Get("update_succeed"));
			gameObject.SetActive(false);
		}else if(updated == -1){
			ShowMessageDialog(Localization.Get("nickname_used"));
		}else{
			ShowMessageDialog(Localization.Get("update_failed"));
		}
	}

	/// <summary>
	/// The checks run in order and stop at the first failure, which shows its own message. For
	/// example, a 16-character name fails the length check before the character checks run.
	/// </summary>
	private bool IsRightName(){
		// Only an empty string is caught here, not a null ID.
		if(userId == string.Empty){
			ShowMessageDialog(Localization.Get("userid_empty"));
			return false;
		}

		targetNickname = txtNickname.value;

		if(targetNickname == string.Empty){
			ShowMessageDialog(Localization.Get("nickname_empty"));
			return false;
		}else if(targetNickname.Length > 15){
			ShowMessageDialog(Localization.Get("nickname_too_long"));
			return false;
		}

		if(!gameUtil.IsValidName(targetNickname)){
			ShowMessageDialog(Localization.Get("nickname_invalid"));
			return false;
		}else if(gameUtil.HasInvalidChar(targetNickname)){
			ShowMessageDialog(Localization.Get("nickname_invalid_char"));
			return false;
		}

		return true;
	}

	private void ShowMessageDialog(string message){
		dialogMenuMessage.SetMessage(message, false);
		dialogMenuMessage.ShowDialog();
	}

	public void OnChangeClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		txtNickname.value = NameGenerator.GetInstance().GetName();
	}

	public void OnDoneClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		if(IsRightName()){
			StartCoroutine(UpdatePersonalInfoToServer());
		}
	}
}
