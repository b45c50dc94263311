/*
 * A one-button notice. SetMessage fills the label and remembers an optional page object; after Yes
 * and a 0.1 s wait, that object receives a DialogNoteClosed message and the dialog hides.
 */
using UnityEngine;
using System.Collections;

public class DialogNote : DialogBase {
	public UILabel lblMessage;
	
	private GameObject pageObj;
	
	public void SetMessage(string _message, GameObject _pageObj)
	{
		pageObj = _pageObj;
		lblMessage.text = _message;
	}
	
	public void BtnYesClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnYesClickedCoroutine());
	}
	private IEnumerator BtnYesClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		if (pageObj != null)
		{
			pageObj.SendMessage("DialogNoteClosed");
			HideDialog(false);
		}
		else
		{
			HideDialog(false);
		}
	}
}
