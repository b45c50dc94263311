/*
 * Fills one room grid item with a left room group and an optional right one: name, background
 * sprite, one feature badge and base bet. Badges exclude each other. Cannon takes precedence over
 * eat-ratio, and the bet-ratio badge shows only when neither applies and the room is a ratio room.
 */
using UnityEngine;

public class RoomItemController : MonoBehaviour {
	public GameObject itemRight;
	public UISprite imgRoomBGL;
	public UISprite imgRoomBGR;
	public GameObject imgBetRatioL;
	public GameObject imgBetRatioR;
	public GameObject imgCannonX2L;
	public GameObject imgCannonX2R;
	public GameObject imgEatAddRatioL;
	public GameObject imgEatAddRatioR;
	public UILabel lblNameL;
	public UILabel lblNameR;
	public UILabel lblBetBaseL;
	public UILabel lblBetBaseR;

	public void SetZoneDisplay(GameUtil gameUtil, RoomGroup zoneL, RoomGroup zoneR, int roomBGIndex) 
	{
		if(zoneL != null)
		{
			lblNameL.text = zoneL.displayName;
			imgRoomBGL.spriteName = "room_bg_" + roomBGIndex;
			if(zoneL.IsCannonRoom())
			{
				imgCannonX2L.SetActive(true);
				imgEatAddRatioL.SetActive(false);
				imgBetRatioL.SetActive(false);
			}
			else if(zoneL.IsEatChessRatioRoom())
			{
				imgCannonX2L.SetActive(false);
				imgEatAddRatioL.SetActive(true);
				imgBetRatioL.SetActive(false);
			}
			else
			{
				imgCannonX2L.SetActive(false);
				imgEatAddRatioL.SetActive(false);
				imgBetRatioL.SetActive(zoneL.IsRatioRoom());
			}
			lblBetBaseL.text = gameUtil.GetCoinsStr((int)zoneL.coinsBase, false);
			// The right half uses the next background index, capped at 3: index 2 gives 2 and 3,
			// and index 3 gives 3 and 3.
			roomBGIndex++;
		}
		
		if(zoneR != null)
		{
			lblNameR.text = zoneR.displayName;
			if(roomBGIndex > 3)
			{
				roomBGIndex = 3;
			}
			imgRoomBGR.spriteName = "room_bg_" + roomBGIndex;
			
			if(zoneR.IsCannonRoom())
			{
				imgCannonX2R.SetActive(true);
				imgBetRatioR.SetActive(false);
				imgEatAddRatioR.SetActive(false);
			}
			else if(zoneR.IsEatChessRatioRoom())
			{
				imgCannonX2R.SetActive(false);
				imgEatAddRatioR.SetActive(true);
				imgBetRatioR.SetActive(false);
			}
			else
			{
				imgCannonX2R.SetActive(false);
				imgEatAddRatioR.SetActive(false);
				imgBetRatioR.SetActive(zoneR.IsRatioRoom());
			}
			lblBetBaseR.text = gameUtil.GetCoinsStr((int)zoneR.coinsBase, false);
		}
		else
		{
			// With no right group, the whole right half is hidden.
			itemRight.SetActive(false);
		}
	}
}
