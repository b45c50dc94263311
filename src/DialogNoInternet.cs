/*
 * Closes a no-internet notice and returns the menus to a usable state. After a short delay, Yes
 * switches from the lobby back to the main menu if only the lobby was showing, closes the gate
 * screen if it is open, and hides the dialog.
 */
using UnityEngine;
using System.Collections;

public class DialogNoInternet : DialogBase {
	public GUIMainMenu guiMainMenu;
	public GUILobby guiLobby;
	public GUIGate guiGate;

	public void BtnYesClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();

		StartCoroutine(BtnYesClickedCoroutine());
	}
	
	private IEnumerator BtnYesClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		if(!guiMainMenu.gameObject.activeInHierarchy && guiLobby.gameObject.activeInHierarchy){
			guiMainMenu.gameObject.SetActive(true);
			guiLobby.gameObject.SetActive(false);
		}

		if(guiGate.gameObject.activeInHierarchy){
			guiGate.HideGate(true);
		}

		HideDialog(false);
	}
}
