using UnityEngine;
using System.Collections;
using Sfs2X.Entities.Data;

// SKELETON (being written): the online game's exchange with the game server.
public class GameSFSController : MonoBehaviour {
	public GameController gameController;
	public DialogChat dialogChat;
	public DialogMessage2 dialogMessage2;
	public UISprite btnChatSprite;
	public bool HasChatOn { get; set; }

	public string GetOpponentPlayerID() { return string.Empty; }
	public double GetDaysDifferenceFromLastReportDate() { return 0; }
	public void CheckIsMyKingSurroundBy2Soldiers() { }
	public void ShowSystemMessage(string locKey, bool flag) { }
	public void SendAddFriendRequest() { }
	public void ShowEmotion(string emotionKey, bool isMe) { }
	public void SendEmotion(string emotionKey) { }
	public void ShowSentence(string sentence, bool isMe, bool isDefined) { }
	public void SendDefinedSentence(string sentenceId) { }
	public void SendPlayerInputMessage(string message) { }
	public void ReplyDrawRequest(bool accept) { }
	public void ResignNow() { }
	public void TellServerToPass(bool isAutoPass, bool byPlayer) { }
	public void LeaveRoom() { }
	public void ForceDrawGame(bool sendMessageToServer) { }
	public void RejoinNow() { }
	public IEnumerator RejoinWithDisconnection() { yield break; }
	public void ReportOpponent(bool speech, bool sexual, bool cheat, bool slow) { }
	public void TellServerThrowItem(ThrowItemType type, bool isTargetRightSide) { }
	public void TellServerBuyThrowItem(int itemIndex) { }
	public void TellOpponentIHaveLeftRoom() { }
	public void TellOpponentIWantToPlayAgain() { }
	public void AfterViewedEndGameInterstitial() { }
	public void RefreshPlayers(ISFSObject data, int n) { }

	// Contract with GameController.
	public void SendFlip(int x, int y) { }
	public void SendMove(int fromX, int fromY, int toX, int toY) { }
	public void OnGameEnded(int winnerIndex, EndGameType endType) { }
}
