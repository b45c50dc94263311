/*
 * A general two-button dialog. The caller supplies a title, a message, one or two button names and
 * a callback that receives the clicked button's name. ShowDialog lays out one centered button or
 * two side by side, and gives both buttons the same callback. SetOnClickAction2 can then replace
 * button 2's callback. Each click waits 0.1 seconds, calls the callback and hides the dialog. For
 * one-button dialogs, Escape, Backspace and a background click all act as button 1.
 */
using System;
using UnityEngine;
using System.Collections;

public class DialogMessage2 : DialogBase {
	public UILabel lblTitle;
	public UILabel lblMessage;

	public GameObject button1;
	public GameObject button2;

	public UILabel lblButton1;
	public UILabel lblButton2;

	private Action<string> onClickAction1;
	private Action<string> onClickAction2;
	private string[] buttonNames;

	void Update(){
		// This runs only while the dialog is active and button 2 is hidden, so two-button dialogs
		// need an explicit choice.
		if(isActive && !button2.gameObject.activeInHierarchy){
			if(Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Backspace)){
				Btn1Clicked();
			}
		}
	}

	/// <summary>
	/// This overload and the next show the dialog with _immediately set to false.
	/// </summary>
	public void ShowDialog(string title, string message, string[] _buttonNames, Action<string> _onClickAction){
		ShowDialog(title, message, _buttonNames, _onClickAction, false, false);
	}

	public void ShowDialog(string title, string message, string[] _buttonNames, Action<string> _onClickAction, bool _isMostTopDialog){
		ShowDialog(title, message, _buttonNames, _onClickAction, false, _isMostTopDialog);
	}

	/// <summary>
	/// Both buttons start with the same callback, which gets the clicked button's name. An empty
	/// _buttonNames leaves the old labels and layout in place, and a click passes the label's text.
	/// </summary>
	public void ShowDialog(string title, string message, string[] _buttonNames, Action<string> _onClickAction, bool _immediately, bool _isMostTopDialog){
		lblTitle.text = title;
		lblMessage.text = message;
		lblMessage.alignment = NGUIText.Alignment.Center;

		buttonNames = _buttonNames;
		// Both callbacks are reset on every show, so any SetOnClickAction2 or SetBtn2HideDialog
		// call must come after ShowDialog.
		onClickAction1 = _onClickAction;
		onClickAction2 = _onClickAction;

		if(buttonNames.Length > 0){
			lblButton1.text = buttonNames[0];
			if(buttonNames.Length > 1){
				lblButton2.text = buttonNames[1];
				button2.SetActive(true);
				// With two buttons, button 1 moves to x=93 and keeps its y and z. With one button
				// it is centered at x=0.
				button1.transform.localPosition = new Vector3(93f, button1.transform.localPosition.y, button1.transform.localPosition.z);
			}else{
				button2.SetActive(false);
				button1.transform.localPosition = new Vector3(0f, button1.transform.localPosition.y, button1.transform.localPosition.z);
			}
		}

		ShowDialog(_immediately, false, _isMostTopDialog);
	}

	public void Btn1Clicked(){
		StartCoroutine(Btn1ClickedCoroutine());
	}
	
	private IEnumerator Btn1ClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		if(onClickAction1 != null){
			// The callback runs before HideDialog, so a callback that opens this dialog again is
			// then closed by the hide that follows.
			onClickAction1(buttonNames.Length > 0 ? buttonNames[0] : lblButton1.text);
		}

		HideDialog(false);
	}

	public void Btn2Clicked(){
		StartCoroutine(Btn2ClickedCoroutine());
	}

	private IEnumerator Btn2ClickedCoroutine(){
		yield return new WaitForSeconds(0.1f);

		if(onClickAction2 != null){
			// With fewer than two button names it passes the label's text; SetBtn2HideDialog makes
			// button 2 just close.
			onClickAction2(buttonNames.Length > 1 ? buttonNames[1] : lblButton2.text);
		}

		HideDialog(false);
	}

	/// <summary>
	/// Button 1 keeps the callback set by ShowDialog.
	/// </summary>
	public void SetOnClickAction2(Action<string> _onClickAction){
		onClickAction2 = _onClickAction;
	}

	public void SetBtn2HideDialog(){
		SetOnClickAction2(null);
	}

	public void BackgroundClick(){
		if(!button2.activeInHierarchy){
			Btn1Clicked();
		}
	}
}
