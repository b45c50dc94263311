using UnityEngine;
using System.Collections;

/// <summary>
/// Competition dialog: the sign-up button only shows a "competition time not yet" message. The
/// close button, or the Escape key while the dialog is active, hides it after 0.1 s.
/// </summary>
public class DialogCompetition : DialogBase {

	public DialogMessage dialogMessage;

	// Use this for initialization
	protected override void Start () {
		base.Start();
	}
	
	// Update is called once per frame
	void Update () {
		// android back button
		if(Input.GetKeyUp(KeyCode.Escape) && gameObject.activeInHierarchy) {
			// 模擬按了關閉按鈕
			BtnCloseClicked();
		}
	}
	
	public void BtnSignClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		
		dialogMessage.SetMessage(DialogMessageType.CompetitionTimeNotYet, string.Empty, null);
		dialogMessage.ShowDialog();
	}

	public void BtnCloseClicked() {
		AudioUtil.GetInstance().PlayButtonClickSound();
		
		StartCoroutine(BtnCloseClickedCoroutine());
	}
	
	IEnumerator BtnCloseClickedCoroutine() {
		yield return new WaitForSeconds(0.1F);
		
		HideDialog(false);
	}
}
