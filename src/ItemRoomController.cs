/*
 * Fills one room card from a RoomGroup: the background and title sprites are chosen by server
 * name, and the base and entry-fee amounts are filled in.
 */
using UnityEngine;

public class ItemRoomController : MonoBehaviour {
	public UISprite imgRoomBG;
	public UISprite imgRoomName;
	public UILabel lblRoomBase;
	public UILabel lblEntryFee;

	public void Init(RoomGroup roomGroup)
	{
		string roomNameSprite = string.Empty;

		if (roomGroup != null) {
			GameUtil gameUtil = GameUtil.GetInstance ();

			// An unlisted server name leaves the background unchanged and the title sprite name
			// empty, so only the two labels update.
			switch (roomGroup.serverName) {
			case "NR1":
				roomNameSprite = "txt_room_lei";
				imgRoomBG.spriteName = "bg_room_leisure";
				break;
			case "SR1":
				roomNameSprite = "txt_room_ratio1";
				imgRoomBG.spriteName = "bg_room_ratio1";
				break;
			case "SR2":
				roomNameSprite = "txt_room_ratio2";
				imgRoomBG.spriteName = "bg_room_ratio2";
				break;
			case "SR3":
				roomNameSprite = "txt_room_ratio3";
				imgRoomBG.spriteName = "bg_room_ratio3";
				break;
			case "SR4":
				roomNameSprite = "txt_room_ratio4";
				imgRoomBG.spriteName = "bg_room_ratio4";
				break;
			case "ER1":
				roomNameSprite = "txt_room_eatratio";
				imgRoomBG.spriteName = "bg_room_eatratio";
				break;
			case "WC1":
				roomNameSprite = "txt_room_cannon";
				imgRoomBG.spriteName = "bg_room_cannon";
				break;
			}

			// Both amounts are cast to int before formatting.
			lblRoomBase.text = gameUtil.GetCoinsStr ((int)roomGroup.coinsBase, false);
			lblEntryFee.text = gameUtil.GetCoinsStr ((int)roomGroup.coinsRequired, false);
		} else {
			// slot without a room group -> single player room
			roomNameSprite = "txt_room_single";
			imgRoomBG.spriteName = "bg_room_single";

			// Both amounts show dashes because there is no group to read them from.
			lblRoomBase.text = "-";
			lblEntryFee.text = "-";
		}

		// Adds a script suffix. For example, SR2 under SimplifiedChinese gives
		// "txt_room_ratio2_chs"; any other language gets "_cht".
		if (roomNameSprite != string.Empty) {
			if (Localization.language == "SimplifiedChinese") {
				roomNameSprite += "_chs";
			} else {
				roomNameSprite += "_cht";
			}
			imgRoomName.spriteName = roomNameSprite;
		}
	}
}
