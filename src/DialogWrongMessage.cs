/*
 * A message dialog that answers itself. Two seconds after start, it clicks Yes if still active.
 * Yes cancels that pending call, sets the shared rejoin and gate flags and loads the main menu
 * scene, but only when gameSFSController is assigned.
 */
using UnityEngine;

public class DialogWrongMessage : DialogBase
{
	public GameSFSController gameSFSController;
	
	protected override void Start () {
		base.Start();
		
		Invoke("AutoClickYes", 2f);
	}
	
	private void AutoClickYes()
	{
		if (gameObject.activeInHierarchy)
		{
			BtnYesClicked();
		}
	}
	
	public void BtnYesClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		CancelInvoke("AutoClickYes");
		
		if (gameSFSController != null)
		{
			GameUtil gameUtil = GameUtil.GetInstance();
			gameUtil.rejoinAfterConnectionLost = true;
			gameUtil.showGate = true;
			UnityEngine.SceneManagement.SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
		}
	}
}
