/*
 * Tells the player a new version exists and offers to open a store link. Display sets the text and
 * layout according to whether the update is forced. When it is forced, the No button is removed
 * and either button ends by quitting the app. An optional update can be dismissed.
 */
using UnityEngine;
using System.Collections;

public class DialogNewVersionFound : DialogBase {
	public UILabel lblMessage;
	
	public GameObject btnYes;
	public GameObject btnNo;

	private string link;
	private bool forceUpdate = false;

	public void Display(string _link, bool _forceUpdate){
		link = _link;
		forceUpdate = _forceUpdate;

		if(forceUpdate){
			lblMessage.text = Localization.Get("new_version_f");
		}else{
			lblMessage.text = Localization.Get("new_version");
		}

		// The buttons are laid out after the dialog is shown. A forced update hides No and moves
		// Yes to x=204. Otherwise No is restored and Yes goes back to x=38, but only if No was
		// hidden.
		ShowDialog(false, false, true);
		if(forceUpdate){
			btnNo.SetActive(false);
			btnYes.transform.localPosition = new Vector3(204f, btnYes.transform.localPosition.y, btnYes.transform.localPosition.z);
		}else if(!btnNo.activeInHierarchy){
			btnNo.SetActive(true);
			btnYes.transform.localPosition = new Vector3(38f, btnYes.transform.localPosition.y, btnYes.transform.localPosition.z);
		}
	}

	public void BtnYesClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();
		
		StartCoroutine(BtnYesClickedCoroutine());
	}
	
	private IEnumerator BtnYesClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		// An empty link is replaced with a fixed store link before opening.
		if(link == string.Empty){
			link = "market://details?id=com.example.app";
		}

		Application.OpenURL(link);
		HideDialog(true);

		if(forceUpdate){
			Application.Quit();
		}
	}
	
	public void BtnNoClicked(){
		AudioUtil.GetInstance().PlayButtonClickSound();
		
		StartCoroutine(BtnNoClickedCoroutine());
	}
	
	private IEnumerator BtnNoClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		if(forceUpdate){
			Application.Quit();
		}else{
			HideDialog(false);
		}
	}
}
