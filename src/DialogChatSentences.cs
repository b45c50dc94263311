using UnityEngine;

/// <summary>
/// One preset-sentence button: its background turns grey while pressed and white again on release,
/// drag or click. A click sends the button's ID to DialogChat.SentenceClicked.
/// </summary>
public class DialogChatSentences : MonoBehaviour {

	public DialogChat dialogChat;
	
	public int ID;
	
	public UISprite ImgBg;

	public void OnSentencesPressed() {
		ImgBg.color = Color.grey;
	}
	
	public void OnSentencesReleased() {
		ImgBg.color = Color.white;
	}
	
	public void OnSentencesDrag() {
		ImgBg.color = Color.white;
	}
	
	public void OnSentencesClicked() {
		ImgBg.color = Color.white;

		dialogChat.SentenceClicked(ID);
	}
}
