using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Opens the records saved on this device: the Game scene as a replay, with the save board open.
/// </summary>
public class DialogGameRecord : DialogBase
{
	public void BtnOpenRecordsClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();

		GameUtil gameUtil = GameUtil.GetInstance();
		gameUtil.isReplay = true;
		gameUtil.isReplayAfterPlaying = false;
		gameUtil.replayId = -1;
		gameUtil.isOnline = false;
		SceneManager.LoadScene(GameUtil.SCENE_GAME);
	}
}
