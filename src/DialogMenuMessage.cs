/*
 * Shows a simple message popup from the profile screen. When SetMessage asked for it, the Yes
 * button also sends the profile screen back to the main menu before the popup hides.
 */
using UnityEngine;
using System.Collections;

public class DialogMenuMessage : DialogBase {
	public GUIProfile guiProfile;
	public UILabel lblMessage;

	private bool goToMainMenu = false;

	/// <summary>
	/// Because the flag defaults to false, every call without it clears an earlier request to go to
	/// the main menu.
	/// </summary>
	public void SetMessage(string message, bool _goToMainMenu = false){
		lblMessage.text = message;
		goToMainMenu = _goToMainMenu;
	}

	public void BtnYesClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnYesClickedCoroutine());
	}

	private IEnumerator BtnYesClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		// The return to the main menu is skipped when no profile screen is assigned, but the
		// dialog still hides.
		if(goToMainMenu && guiProfile != null){
			guiProfile.GoToMainMenu();
		}

		HideDialog(false);
	}
}
