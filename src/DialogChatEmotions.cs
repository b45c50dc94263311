/*
 * Attached to one emotion button. Pressing raises its sprite depth from 4 to 5 as feedback and
 * releasing lowers it again. A click passes the button's ID to DialogChat.EmotionClicked.
 */
using UnityEngine;

public class DialogChatEmotions : MonoBehaviour {
	
	public DialogChat dialogChat;

	public int ID;

	private UISprite Img;

	// Use this for initialization
	void Start () {
		// The UISprite and the UIEventTrigger must both be on this same GameObject.
		Img = this.gameObject.GetComponent<UISprite>();

		UIEventTrigger eventTrigger = this.gameObject.GetComponent<UIEventTrigger>();
		
		EventDelegate.Add(eventTrigger.onPress, OnEmotionPressed);
		EventDelegate.Add(eventTrigger.onRelease, OnEmotionReleased);
	}
	
	public void OnEmotionPressed() {
		Img.depth = 5;
	}
	
	public void OnEmotionReleased() {
		Img.depth = 4;
	}

	public void OnEmotionClicked() {
		dialogChat.EmotionClicked(ID);
	}
}
