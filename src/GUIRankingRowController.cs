/*
 * Fills one leaderboard row from a ranking entry. It always sets rank and name; the score text and
 * the image depend on rankingType, and type 5 shows a rank-tier sprite where the other types show
 * a trophy.
 */
using UnityEngine;

public class GUIRankingRowController : MonoBehaviour {

	public UILabel lblRank;
	public UILabel lblName;
	public UILabel lblScore;
	public UISprite imgTrophy;
	public UISprite imgRank;
	public void SetContent(GameUtil gameUtil, int rankingType, int rankItemRank, int rankItemValue1, int rankItemValue2, int rankItemValue3, string rankItemNickName) 
	{
		string winStr = Localization.Get("win");
		string drawStr = Localization.Get("draw");
		string loseStr = Localization.Get("lose");
		lblRank.text = rankItemRank.ToString();

		if(rankingType == 1 || rankingType == 3)
		{
			lblScore.text = "$" + gameUtil.GetCoinsStr(rankItemValue1, false);
		}
		else if(rankingType == 2 || rankingType == 4)
		{
			// The values appear as value1 wins, value3 losses, then value2 draws, so losses come
			// from the third value.
			lblScore.text = rankItemValue1 + winStr + " " + rankItemValue3 + loseStr + " " + rankItemValue2 + drawStr;
		}
		else if(rankingType == 5)
		{
			lblScore.text = rankItemValue1.ToString();
		}

		lblName.text = rankItemNickName;
		
		if(rankingType == 5)
		{
			imgRank.gameObject.SetActive(true);
			SetRankImage(imgRank, rankItemValue1);
		}
		else
		{
			imgRank.gameObject.SetActive(false);
		}

		if(rankingType == 5)
		{
			imgTrophy.gameObject.SetActive(false);
		}
		else
		{
			imgTrophy.gameObject.SetActive(true);
			SetTrophyImage(imgTrophy, rankItemRank);
		}
	}

	private void SetTrophyImage(UISprite sprite, int rankID)
	{
		// Only ranks below 4 get a trophy sprite; any other rank hides the trophy that SetContent
		// has just activated.
		if(rankID < 4)
		{
			sprite.spriteName = AchievementUtil.GetInstance().GetSpriteNameByID(rankID);
		}
		else
		{
			sprite.gameObject.SetActive(false);
		}
	}

	private void SetRankImage(UISprite sprite, int rankPoint)
	{
		// A throwaway Player holds the points only so that its own lookup can pick the rank image
		// name.
		Player p = new Player(0,"id","nickname","photoId", 0, "M");
		p.SetRankPoint(rankPoint);
		sprite.spriteName = p.GetRankImageName();
	}
}
