/*
 * A failed-match dialog whose text and buttons depend on whether the game is a friend invite, as
 * inviter or invitee, or ordinary matchmaking. Each time it is enabled it counts the showing, and
 * every second showing arms a full reconnect instead of a room rejoin. Button handlers play a
 * click and wait 0.1 s in a coroutine. They then route to the friends page, the main menu or a
 * retry, and hide the dialog.
 */
using UnityEngine;
using System.Collections;

public class DialogNoMatch : DialogBase
{
	public GUIMainMenu guiMainMenu;
	public GUILobby guiLobby;
	public GUIFriends guiFriends;
	public GUIGate guiGate;
	public ConnectionController connectionController;
	public UILabel lblMessage;
	public GameObject btnYes;
	public GameObject btnNo;
	
	/// <summary>
	/// Counts showings between reconnects. The first enable makes it 1; the second takes it past 1,
	/// sets shouldReconnect and resets the count to 0.
	/// </summary>
	private int retriedTimes = 0;
	private bool shouldReconnect = false;
	
	private GameUtil gameUtil;

	void OnEnable()
	{
		retriedTimes++;
		if (retriedTimes > 1)
		{
			shouldReconnect = true;
			retriedTimes = 0;
		}
		
		if (gameUtil == null)
		{
			gameUtil = GameUtil.GetInstance();
		}
		
		if (gameUtil.gameType == GameType.FriendInvitor)
		{
			lblMessage.text = Localization.Get("fd_invitor_fail");
		}
		else if (gameUtil.gameType == GameType.FriendInvitee)
		{
			lblMessage.text = Localization.Get("fd_invitee_fail");
		}
		else
		{
			lblMessage.text = Localization.Get("fail_find_match");
		}
		
		// Friend games have no No button, so Yes moves to x = 204. Otherwise No is shown and Yes
		// sits at x = 39, keeping its y and z.
		if (gameUtil.gameType == GameType.FriendInvitor || gameUtil.gameType == GameType.FriendInvitee)
		{
			btnNo.SetActive(false);
			btnYes.transform.localPosition = new Vector3(204f, 
			                                             btnYes.transform.localPosition.y, 
			                                             btnYes.transform.localPosition.z);
		}
		else
		{
			btnNo.SetActive(true);
			btnYes.transform.localPosition = new Vector3(39f, 
			                                             btnYes.transform.localPosition.y, 
			                                             btnYes.transform.localPosition.z);
		}
	}
	
	public void BtnYesClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnYesClickedCoroutine());
	}
	private IEnumerator BtnYesClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		if (gameUtil.gameType == GameType.FriendInvitor || gameUtil.gameType == GameType.FriendInvitee)
		{
			GameUtil.GetInstance().GoToPage(guiLobby.gameObject, guiFriends.gameObject, GamePage.Friends);
			if (guiGate.gameObject.activeInHierarchy)
			{
				guiGate.HideGate(true);
			}
		}
		else
		{
			// shouldReconnect is cleared only here, so an armed reconnect waits until a Yes in a
			// non-friend game uses it.
			if (shouldReconnect)
			{
				shouldReconnect = false;
				connectionController.RetryConnection(true, true, false);
			}
			else
			{
				guiLobby.ReJoinRoom();
			}
		}
		HideDialog(false);
	}
	
	public void BtnNoClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnNoClickedCoroutine());
	}
	private IEnumerator BtnNoClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		// Going back to the main menu also closes the gate if it is showing, like the friend
		// branch of Yes.
		GameUtil.GetInstance().GoToPage(guiLobby.gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
		if (guiGate.gameObject.activeInHierarchy)
		{
			guiGate.HideGate(true);
		}
		
		HideDialog(false);
	}
}
