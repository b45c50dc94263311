/*
 * After the dialog's base setup, waits 0.1 seconds and then loads the main-menu scene.
 */
using UnityEngine;
using System.Collections;

public class DialogLoadingScene : DialogBase {

	protected override void Start () {
		base.Start();

		StartCoroutine(LoadMainMenuScene());
	}

	IEnumerator LoadMainMenuScene(){
		yield return new WaitForSeconds(0.1f);
		UnityEngine.SceneManagement.SceneManager.LoadScene(GameUtil.SCENE_MAIN_MENU);
	}
}
