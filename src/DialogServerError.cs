/*
 * An error dialog whose Yes retries the connection, unless ReConnect was set false beforehand. In
 * that case Yes leaves the lobby for the main menu and closes the gate, and No always takes that
 * leave path. Both buttons reset reconnect to true, so a false setting lasts for one answer.
 */
using UnityEngine;
using System.Collections;

public class DialogServerError : DialogBase
{
	public ConnectionController connectionController;
	public GUIMainMenu guiMainMenu;
	public GUILobby guiLobby;
	public GUIGate guiGate;
	public UILabel lblMessage;
	
	private bool reConnect = true;
	
	public bool ReConnect
	{
		set
		{
			reConnect = value;
		}
	}
	
	public void SetMessage(string message)
	{
		lblMessage.text = message;
	}
	
	public void BtnYesClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnYesClickedCoroutine());
	}
	private IEnumerator BtnYesClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		
		if (reConnect)
		{
			bool shouldShowGate = true;
			if (GameUtil.GetInstance().firstOnlineConnect)
			{
				shouldShowGate = false;
			}
			// The retry hides the gate on the first online connection and shows it otherwise.
			connectionController.RetryConnection(true, shouldShowGate, false);
			
			HideDialog(false);
		}
		else
		{
			HideDialog(false);
			
			GameUtil gameUtil = GameUtil.GetInstance();
			
			// Only the lobby page is sent back to the main menu; on other pages the dialog just
			// hides.
			if (gameUtil.CurrentGamePage == GamePage.Lobby)
			{
				gameUtil.GoToPage(guiLobby.gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
			}

			if (guiGate.gameObject.activeInHierarchy)
			{
				guiGate.HideGate(true);
			}
		}
		
		reConnect = true;
	}
	
	public void BtnNoClicked()
	{
		AudioUtil.GetInstance().PlayButtonClickSound();
		StartCoroutine(BtnNoClickedCoroutine());
	}
	private IEnumerator BtnNoClickedCoroutine()
	{
		yield return new WaitForSeconds(0.1f);
		GameUtil gameUtil = GameUtil.GetInstance();
		if (gameUtil.CurrentGamePage == GamePage.Lobby)
		{
			gameUtil.GoToPage(guiLobby.gameObject, guiMainMenu.gameObject, GamePage.MainMenu);
		}
		reConnect = true;
		
		if (guiGate.gameObject.activeInHierarchy)
		{
			guiGate.HideGate(true);
		}
		
		HideDialog(false);
	}
}
