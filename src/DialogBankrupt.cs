/*
 * Bankrupt notice that puts the saved coin count into the "#" placeholder before the base dialog
 * animates in. On confirm it plays a click and shows the loading-scene dialog 0.1 seconds later.
 */
using UnityEngine;
using System.Collections;

public class DialogBankrupt : DialogBase {
	public DialogLoadingScene dialogLoadingScene;
	public UILabel lblMessage;
	
	protected override void Start(){
		UpdateMessage ();		
		base.Start ();
	}
	
	private void UpdateMessage() {
		long coins = GameUtil.GetInstance ().GetCoinsFromSave ();
		string message = Localization.Get ("bankrupt_msg", true);
		message = message.Replace ("#", coins.ToString ());		
		lblMessage.text = message;
	}
	
	public void BtnConfirmClicked() {
		AudioUtil.GetInstance ().PlayButtonClickSound ();
		StartCoroutine (BtnConfirmClickedCoroutine ());
	}
	
	private IEnumerator BtnConfirmClickedCoroutine() {
		yield return new WaitForSeconds (0.1f);		
		dialogLoadingScene.ShowDialog (true);
	}
}
