/*
 * Chat panel with three tabs: emotions, preset sentences and free text. Start sets the emotion
 * images' sprite names, hides images beyond the name list, and fills the sentence labels from
 * "sentence_1" onward. A picked emotion or sentence is shown locally and sent through
 * GameSFSController; then the panel slides away and an analytics event is tracked. Show and Hide
 * slide the panel vertically and switch banner ads off and back on, and incoming typed messages
 * are passed to DialogChatInput.
 */
using UnityEngine;
using DG.Tweening;

public class DialogChat : MonoBehaviour {
	
	public GameController gameController;
	public GameSFSController gameSFSController;

	public DialogChatInput dialogChatInput;

	public GameObject imgBackground;
	public UISprite imgBtnEmotions;
	public UISprite imgBtnSentences;
	public UISprite imgBtnChat;

	public GameObject tabEmotions;
	public GameObject tabSentences;
	public GameObject tabChat;

	public UISprite[] imgEmotions;
	public UILabel[] lblSentences;
	
	private GameObject objectHit;
	private Vector3 touchPoint = new Vector3();

	private int currentTabId = 0;

	private string[] emotionNames;
	private GameUtil gameUtil;

	// Use this for initialization
	void Start () {
		gameUtil = GameUtil.GetInstance();

		// An emotion's position in this array is the ID used by both EmotionClicked overloads and
		// by the tracked event.
		emotionNames = new string[] {"e415","e106","e418","e105","e412","e00e","e421","e41d",
									"e40f","e107","e40e","e411","e416","e13c","e022","e023",
									"clown",
									"biggrin","tongue","kiss","slick","hehe","bomb","sosad",
									"good","devil","love","cry","adore","angry","frown","dead"};

		// imgEmotions must have at least as many entries as emotionNames.
		for(int i = 0; i < emotionNames.Length; i++) {
			imgEmotions[i].spriteName = emotionNames[i];
		}

		if(emotionNames.Length < imgEmotions.Length) {
			for(int i = emotionNames.Length; i < imgEmotions.Length; i++) {
				imgEmotions[i].gameObject.SetActive(false);
			}
		}

		if(lblSentences != null) {
			for(int i = 0; i < lblSentences.Length; i++) {
				lblSentences[i].text = Localization.Get("sentence_" + (i+1));
			}
		}
	}

	public void Show() {
		gameController.HideBannerAdsNow();
		imgBackground.SetActive(true);
		this.gameObject.SetActive(true);

		float tweenY = 0f;
		if(GameUtil.GetInstance().isIpadRatio) {
			tweenY = -40f;
		}

		// Slides up to local y 0, or to -40 on iPad-ratio screens.
		transform.DOLocalMoveY(tweenY, 0.4f).SetEase(Ease.InOutExpo);
	}

	/// <summary>
	/// The object and background are only deactivated when the 0.3 s slide down ends, in
	/// AfterHidden, which also brings banner ads back.
	/// </summary>
	public void Hide() {
		transform.DOLocalMoveY(-600f, 0.3f).SetEase(Ease.InOutExpo).OnComplete(AfterHidden);
	}

	private void AfterHidden() {
		gameController.DisplayBannerAdsNow();
		imgBackground.SetActive(false);
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Skips the tween and the banner-ad restore, snapping straight to y -440.
	/// </summary>
	public void HideImmediately() {
		transform.localPosition = new Vector3(transform.localPosition.x, -440f, transform.localPosition.z);
		imgBackground.SetActive(false);
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Maps a hit point in panel space onto an 8 by 4 grid of 100-unit cells, with the first column
	/// centred at x -352 and the bottom row at y -252. Rows are counted from the top. E.g. local
	/// (-152, 48) gives col 2, row 0, id 2.
	/// </summary>
	private void EmotionClicked(Vector3 hitPos) {
		Vector3 pos3D = transform.InverseTransformPoint(hitPos);
		
		int col = Mathf.RoundToInt((pos3D.x+352)/100);
		int row = 3-Mathf.RoundToInt((pos3D.y+252)/100);
		
		if(col > -1 && col < 8 && row > -1 && row < 4) {
			int id = row*8+col;

			// Grid cells past the last emotion name are ignored.
			if(id < emotionNames.Length) {
				string emotionKey = emotionNames[id];
				
				gameSFSController.ShowEmotion(emotionKey, true);
				gameSFSController.SendEmotion(emotionKey);
				
				Hide();

				// TrackEvent
				gameUtil.TrackEvent("chat_emoji", "message", id);
			}
		}
	}

	public void EmotionClicked(int id) {
		if(id < emotionNames.Length) {
			string emotionKey = emotionNames[id];
			
			gameSFSController.ShowEmotion(emotionKey, true);
			gameSFSController.SendEmotion(emotionKey);
			
			Hide();
			
			// TrackEvent
			gameUtil.TrackEvent("chat_emoji", "type", id);
		}
	}

	/// <summary>
	/// Two columns split at x 0, and six 60-unit rows counted from the top; the sentence number is
	/// col + row*2 + 1. E.g. local (40, 74) gives col 1, row 0, "sentence_2".
	/// </summary>
	private void SentenceClicked(Vector3 hitPos) {
		Vector3 pos3D = transform.InverseTransformPoint(hitPos);

		int col = 0;
		if(pos3D.x > 0) {
			col = 1;
		}
		int row = 5-Mathf.RoundToInt((pos3D.y+226)/60);

		// Only rows 0 to 5 hold sentences.
		if(row > -1 && row < 6) {
			string userSentenceId = "sentence_" + (col+row*2+1);

			gameSFSController.ShowSentence(userSentenceId, true, true);
			gameSFSController.SendDefinedSentence(userSentenceId);
			
			Hide();

			// TrackEvent
			gameUtil.TrackEvent("chat_sentence", "message", userSentenceId);
		}
	}

	public void SentenceClicked(int id) {
		string userSentenceId = "sentence_" + id;
		
		gameSFSController.ShowSentence(userSentenceId, true, true);
		gameSFSController.SendDefinedSentence(userSentenceId);
		
		Hide();

		// TrackEvent
		gameUtil.TrackEvent("chat_sentence", "message", id);
	}

	/// <summary>
	/// currentTabId is 0 for emotions, 1 for sentences and 2 for chat. Each tab handler sets its
	/// own button to "tab_active" at depth 4 and the others to "tab_inactive" at depth 0, then
	/// shows only its tab; clicking the current tab does nothing.
	/// </summary>
	public void BtnTabEmotionsClicked() {
		if(currentTabId != 0) {
			currentTabId = 0;
			
			imgBtnEmotions.spriteName = "tab_active";
			imgBtnEmotions.depth = 4;
			
			imgBtnSentences.spriteName = "tab_inactive";
			imgBtnSentences.depth = 0;

			imgBtnChat.spriteName = "tab_inactive";
			imgBtnChat.depth = 0;
			
			tabEmotions.SetActive(true);
			tabSentences.SetActive(false);
			tabChat.SetActive(false);
		}
	}

	public void BtnTabSentencesClicked() {
		if(currentTabId != 1) {
			currentTabId = 1;
			
			imgBtnEmotions.spriteName = "tab_inactive";
			imgBtnEmotions.depth = 0;
			
			imgBtnSentences.spriteName = "tab_active";
			imgBtnSentences.depth = 4;

			imgBtnChat.spriteName = "tab_inactive";
			imgBtnChat.depth = 0;
			
			tabEmotions.SetActive(false);
			tabSentences.SetActive(true);
			tabChat.SetActive(false);
		}
	}

	public void ReceivedInputMessage(string opponentName, string message) {
		dialogChatInput.ReceivedMessage(opponentName, message);
	}

	public void BtnTabChatClicked() {
		if(currentTabId != 2) {
			currentTabId = 2;
			
			imgBtnEmotions.spriteName = "tab_inactive";
			imgBtnEmotions.depth = 0;
			
			imgBtnSentences.spriteName = "tab_inactive";
			imgBtnSentences.depth = 0;

			imgBtnChat.spriteName = "tab_active";
			imgBtnChat.depth = 4;
			
			tabEmotions.SetActive(false);
			tabSentences.SetActive(false);
			tabChat.SetActive(true);
		}
	}
}
