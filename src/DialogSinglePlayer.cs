/*
 * A mode picker for local play. Each versus button records in the shared isVSLocallyWithAI flag
 * whether the opponent is the computer, then hides the dialog right away. Close hides it after a
 * 0.1 s wait without changing the flag.
 */
using UnityEngine;
using System.Collections;

public class DialogSinglePlayer : DialogBase {
	public GUIMainMenu guiMainMenu;
	
	private GameUtil gameUtil;
	
	void Awake()
	{
		gameUtil = GameUtil.GetInstance();
	}
	
	protected override void Start () {
		base.Start();
	}
	
	public void BtnVSPlayerClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		gameUtil.isVSLocallyWithAI = false;
		HideDialog(true);
	}
	
	public void BtnVSCompClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		gameUtil.isVSLocallyWithAI = true;
		HideDialog(true);
	}
	
	public void BtnCloseClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnCloseClickedCoroutine());
	}
	private IEnumerator BtnCloseClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		HideDialog(true);
	}
}
