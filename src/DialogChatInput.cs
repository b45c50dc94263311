/*
 * Free-text chat. OnSubmit strips symbols from the typed line and filters it, appends it to the
 * text list in player 1's color with an HH:mm stamp, clears the input and sends it through
 * GameSFSController. ReceivedMessage appends an opponent's line in player 2's color.
 */
using System;
using UnityEngine;

public class DialogChatInput : MonoBehaviour {

	public GameSFSController gameSFSController;

	public UITextList textList;
	
	public UIInput chatInput;
	
	public Color player1Color;
	public Color player2Color;

	private GameUtil gameUtil;

	// Use this for initialization
	void Start () {
		gameUtil = GameUtil.GetInstance();
		chatInput.label.maxLineCount = 1;
	}

	public void OnSubmit() {		
		if(textList != null) {
			string message = chatInput.value;
			// NGUI functionality:
			message = NGUIText.StripSymbols(message);

			if(!String.IsNullOrEmpty(message)) {
				// 髒話過濾
				message = gameUtil.FilterMessage(message);

				// NGUI color markup: "[rrggbb]" opens the color and "[-]" closes it.
				textList.Add("[" + EncodeColor(player1Color) + "][" + LocalTime() + "]" + gameUtil.me.NickName + ": " + message + "[-]"); 
				chatInput.value = string.Empty;
				chatInput.isSelected = false;
				
				gameSFSController.SendPlayerInputMessage(message);

				// GA event
				GameUtil.GetInstance().TrackEvent("chat_msg", "message", message);
			}
		}
	}

	public void ReceivedMessage(string opponentName, string message) {
		textList.Add("[" + EncodeColor(player2Color) + "][" + LocalTime() + "]" + opponentName + ": " + message + "[-]"); 
	}

	private string LocalTime() {
		// Zero-padded 24-hour local time, e.g. 9:05 becomes "09:05".
		return string.Format("{0:D2}", DateTime.Now.Hour) + ":" + string.Format("{0:D2}", DateTime.Now.Minute);
	}

	public static string EncodeColor(Color c) {
		// ColorToInt packs RGBA into one int; shifting right by 8 drops alpha, and the mask keeps
		// the 24 RGB bits for the hex string.
		int col = 0xFFFFFF & (NGUIMath.ColorToInt(c) >> 8);
		return NGUIMath.DecimalToHex24(col);
	}
}
