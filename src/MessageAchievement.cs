/*
 * An achievement banner that shows the description for the given ID, slides in through MessageBase
 * and slides out after two seconds.
 */
using UnityEngine;
using System.Collections;

public class MessageAchievement : MessageBase
{
	public UILabel lblMessage;
	
	public void ShowMessage(int aid)
	{
		lblMessage.text = AchievementUtil.GetInstance().GetDescriptionByID(aid);
		DisplayMessage();
		StartCoroutine(AutoHide());
	}
	
	private IEnumerator AutoHide()
	{
		yield return new WaitForSeconds(2f);
		HideMessage();
	}
}
