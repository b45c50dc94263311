/*
 * Holds one player's state for a chess match and for display: identity, win/draw/loss records,
 * coins, rank points and the 16 pieces the player owns. Records, coins and rank points are read
 * from a server ISFSObject under short keys. When the server omits them, the local player's values
 * are saved to and restored from PrefsUtil. Rank is derived from rankPoint by RefreshRank against
 * the rankPointLevelList thresholds, and each method that changes rankPoint calls it afterwards.
 * HasLost and the eaten-count methods read the chesses array, so CreateChesses must have filled it
 * first.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Sfs2X.Entities.Data;

public class Player
{
	/// <summary>
	/// Sized 16 in the constructor and filled by CreateChesses in a fixed order: 0–4 Soldier, 5–6
	/// Cannon, 7–8 Horse, 9–10 Car, 11–12 Elephant, 13–14 General, 15 King.
	/// </summary>
	public Chess[] chesses;

	private string id;
	private string gender;
	private string nickname;
	private string photoId;
	
	public bool isRed;
	public int index;

	public int winCount;
	public int drawCount;
	public int loseCount;
	public float rate; //積分
    public long coins; //遊戲幣
    public int ranking;

    public bool isAI;

    private int signInCardCount;

    public int version;

    private int rank;
    private long rankPoint;
    /// <summary>
    /// Ascending minimum points per rank; the index of the highest threshold reached is the rank,
    /// so the 36 entries give ranks 0 to 35.
    /// </summary>
    private int[] rankPointLevelList = {0, 20, 60, 100, 180, 260, 380, 500, 620, 860, 1100, 1340, 1700, 2060,
                                        2420, 3020, 3620, 4220, 5220, 6220, 7220, 8720, 10220, 11720, 14720, 17720, 20720, 26720,
                              32720, 38720, 63720, 88720, 113720, 163720, 213720, 263720};

	private Player()
	{
	}

	public Player(int _index, string _id, string _nickname, string _photoId, int _version, string _gender)
	{
		index = _index;
		id = _id;
		nickname = _nickname;
		photoId = _photoId;
        version = _version;
        gender = _gender;
        chesses = new Chess[16];
    }
    //取得排名
    public int Rank
    {
        get { return this.rank; }
    }
    //取得排名分
    public int[] RankPointLevelList
    {
        // Returns the array itself, not a copy, so writes by a caller change this player's
        // thresholds.
        get { return this.rankPointLevelList; }
    }
    //玩家id
    public string ID
    {
        get { return id; }
	}
    //玩家名稱
	public string NickName
    {
        get
        {
            // Falls back to the ID when the nickname is empty.
            if (nickname == string.Empty) return (id + string.Empty);
            return nickname;
        }
    }
    //玩家頭像
	public string PhotoId
    {
        get { return photoId; }
        set { photoId = value; }
    }
    //玩家性別
    public string Gender
    {
        get { return gender; }
        set { gender = value; }
    }
    //玩家排名分
    public long RankPoint
    {
        get { return rankPoint; }
    }
    //玩家簽到卡片
    public int SignInCardCount
    {
        get { return signInCardCount; }
        set { signInCardCount = value; }
    }



    //取得玩家戰績
    public int[] GetRecordsArray()
    {
        return new int[] { winCount, drawCount, loseCount };
    }
    //設定玩家戰績
    public void SetRecordsFromArray(int[] records)
    {
        // Null or any length other than three leaves the records unchanged.
        if (records != null && records.Length == 3)
        {
            winCount = records[0];
            drawCount = records[1];
            loseCount = records[2];
        }
    }
    //配置16個棋子
    public void CreateChesses(GameObject chessPrefab, Transform _parent)
    {
        Chess chess = null;

        //配置5個兵
        for (int i = 0; i < 5; i++)
        {
            chess = CreateChess(chessPrefab, _parent, ChessType.Soldier);
            chesses[i] = chess;
        }
        //配置2個砲
        for (int i = 0; i < 2; i++)
        {
            chess = CreateChess(chessPrefab, _parent, ChessType.Cannon);
            chesses[i + 5] = chess;
        }
        //配置2個馬
        for (int i = 0; i < 2; i++)
        {
            chess = CreateChess(chessPrefab, _parent, ChessType.Horse);
            chesses[i + 7] = chess;
        }
        //配置2個車
        for (int i = 0; i < 2; i++)
        {
            chess = CreateChess(chessPrefab, _parent, ChessType.Car);
            chesses[i + 9] = chess;
        }
        //配置2個象
        for (int i = 0; i < 2; i++)
        {
            chess = CreateChess(chessPrefab, _parent, ChessType.Elephant);
            chesses[i + 11] = chess;
        }
        //配置2個仕
        for (int i = 0; i < 2; i++)
        {
            chess = CreateChess(chessPrefab, _parent, ChessType.General);
            chesses[i + 13] = chess;
        }
        //配置1個將
        chess = CreateChess(chessPrefab, _parent, ChessType.King);
        chesses[15] = chess;
    }
    //取得棋子，依傳入的棋子類型
    private Chess CreateChess(GameObject chessPrefab, Transform _parent, ChessType chessType)
    {
        // Each piece is a new instance of the prefab, parented under _parent; a prefab without a
        // Chess component leaves null in that slot.
        GameObject chessObj = (GameObject)GameObject.Instantiate(chessPrefab);

        if (chessObj != null)
        {
            chessObj.transform.parent = _parent;
            Chess chess = GetChessFromGameObject(chessObj);

            if (chess != null)
                chess.Init(chessType, this);

            return chess;
        }
        return null;
    }
    //取得棋子
    public Chess GetChessFromGameObject(GameObject chessObj)
    {
        if (chessObj != null)
            return chessObj.GetComponent<Chess>();

        return null;
    }
    //若被殺光則回傳true
    public bool HasLost(Chess[] player0Chesses, Chess[] player1Chesses)
    {
        Chess[] array = null;

        // is myself?
        if (chesses[0].Owner.ID == this.id)
        {
            array = chesses;
        }
        else
        {
            if (player0Chesses[0].Owner.ID == this.id)
            {
                array = player0Chesses;
            }
            else
            {
                array = player1Chesses;
            }
        }

        if (array != null)
        {
            foreach (Chess chess in array)
            {
                if (!chess.IsEaten)
                    return false;
            }
        }
        return true;
    }
    //取得被吃掉的棋子數量
    public int GetEatenChessCount()
    {
        int count = 0;
        
        if (chesses != null)
        {
            foreach (Chess chess in chesses)
            {
                // Every slot must hold a piece, so this runs only after CreateChesses.
                if (chess.IsEaten)
                    count++;
            }
        }
        return count;
    }
    //取得剩餘的棋子數量，16為總數
    public int GetRemainChessCount()
    {
        // 16 is the number of pieces CreateChesses places.
        return 16 - GetEatenChessCount();
    }
    //設定戰績，依據伺服器傳來的資料
    public void SetGameRecords(ISFSObject sfsObj, bool byId)
    {
        // Key "gre" holds the local player's records; with byId the player's id is appended, so id
        // "42" reads "gre42".
        string key = "gre";

        if (byId)
            key += id;

        if (sfsObj.ContainsKey(key))
        {
            int[] records = sfsObj.GetIntArray(key);

            if (records != null && records.Length == 3)
            {
                winCount = records[0];
                drawCount = records[1];
                loseCount = records[2];

                // Records are persisted only when byId is false or the id equals GameUtil's myId.
                if (!byId || (id == GameUtil.GetInstance().myId))
                {
                    // save my records
                    PrefsUtil.SaveValue("wno", winCount);
                    PrefsUtil.SaveValue("dno", drawCount);
                    PrefsUtil.SaveValue("lno", loseCount);
                }
            }
        }
        else
        {
            // Without server data, the local player's records come from saved prefs and any other
            // player's are zeroed.
            if (!byId || (id == GameUtil.GetInstance().myId))
            {
                // load my records
                winCount = PrefsUtil.GetInt("wno");
                drawCount = PrefsUtil.GetInt("dno");
                loseCount = PrefsUtil.GetInt("lno");
            }
            else
            {
                // init empty records for this player
                winCount = 0;
                drawCount = 0;
                loseCount = 0;
            }
        }
    }
    //設定自己的遊戲幣
    public void SetMyCoin(ISFSObject sfsObj)
    {
        //檢查是否有 con 表示有帶遊戲幣
        if (sfsObj.ContainsKey("con"))
        {
            // The server value wins and is cached under "cns" for later calls that lack it.
            coins = sfsObj.GetLong("con");
            PrefsUtil.SaveValue("cns", coins);
        }
        else
        {
            coins = PrefsUtil.GetLong("cns");
        }
    }
    //透過id取得遊戲幣
    public void SetCoinByID(ISFSObject sfsObj)
    {
        // For another player with no "con"+id entry, coins keep their previous value.
        if (sfsObj.ContainsKey("con" + id))
        {
            coins = sfsObj.GetLong("con" + id);
        }
        else if (id == GameUtil.GetInstance().myId)
        {
            coins = PrefsUtil.GetLong("cns");
        }
    }

    //設定遊戲顯示
    public void SetGameRecordDisplay(UILabel lblId, UISprite imgGender, UILabel lblCoins, 
                                    UILabel lblRecords, UILabel lblWinRate, UISprite imgRank, bool withRate, bool withCoinTitle = false)
    {
        GameUtil gameUtil = GameUtil.GetInstance();

        if (lblId != null)
            lblId.text = "ID: " + id;

        //設定顯示男女性別
        if (imgGender != null)
        {
            // Only "F" picks the female sprite; "N", "M" and any other value show the male one.
            switch(gender)
            {
                case "N":
                    imgGender.spriteName = "sex_male";
                    break;
                case "M":
                    imgGender.spriteName = "sex_male";
                    break;
                case "F":
                    imgGender.spriteName = "sex_female";
                    break;
                default:
                    imgGender.spriteName = "sex_male";
                    break;
            }
            imgGender.MakePixelPerfect();
        }
        //顯示遊戲幣
        if (lblCoins != null)
            lblCoins.text = gameUtil.GetCoinsStr(coins, withCoinTitle);

        //顯示成績
        if (lblRecords != null)
        {

            string recordTxt = winCount + Localization.Get("win") + " " + loseCount + Localization.Get("lose") +  " " + drawCount + Localization.Get("draw");
            lblRecords.text = recordTxt;
        }
        //顯示勝率
        if (lblWinRate != null)
        {
            if ((winCount + drawCount + loseCount) > 0 && winCount > 0)
            {
                lblWinRate.text = Mathf.Round((winCount * 1f / (winCount + drawCount + loseCount)) * 1000) / 10f + "%";
            }
            else
            {
                lblWinRate.text = "0%";
            }
        }

        //顯示排名
        if (imgRank != null)
        {
            imgRank.spriteName = GetRankImageName();
        }
    }

    //取得玩過次數
    public int GetPlayedTimes()
    {
        return winCount + drawCount + loseCount;
    }
    //取得勝率
    public float GetWinRate()
    {
        if (GetPlayedTimes() > 0)
        {
            // A fraction from 0 to 1, not a percentage.
            return ((winCount * 1f) / ((winCount + drawCount + loseCount) * 1f));
        }
        return 0;
    }
    //取得勝率
    public float GetWinRateForMatching()
    {
        // Fewer than six games fall back to a fixed 0.3 rate.
        if (GetPlayedTimes() > 5)
        {
            return ((winCount * 1f) / ((winCount + drawCount + loseCount) * 1f));
        }
        return 0.3f;
    }
    
    private void RefreshRank()
    {
        rank = 0;
        // Scans from the top threshold down and stops at the first one reached; rankPoint > level
        // - 1 means rankPoint >= level for whole numbers. Example: 400 points first passes 380 at
        // index 6, so rank 6; negative points leave rank 0.
        for (int i = rankPointLevelList.Length - 1; i > -1; i--)
        {
            if (rankPoint > rankPointLevelList[i] - 1)
            {
                rank = i;
                break;
            }
        }
    }

    public void SetMyRankPoint(ISFSObject sfsObj)
    {
        //檢查是否有 rp 表示有帶排名分
        if (sfsObj.ContainsKey("rp"))
        {
            rankPoint = sfsObj.GetLong("rp");
        }
        else
        {
            // A missing "rp" resets the points to 0.
            rankPoint = 0;
        }
        RefreshRank();
    }

    public void SetRankPoint(long _rankPoint)
    {
        this.rankPoint = _rankPoint;
        RefreshRank();
    }

    public void SetRankPointByID(ISFSObject sfsObj)
    {
        if (sfsObj.ContainsKey("rp" + id))
        {
            rankPoint = sfsObj.GetLong("rp" + id);
        }
        else if (id == GameUtil.GetInstance().myId)
        {
            rankPoint = 0;
        }
        RefreshRank();
    }

    public int UpdateRankPoint(RoomGroup zone, bool isToAdd)
    {
        // Returns -1 if the rank went down, 1 if it went up, 0 if it is unchanged.
        int previousRank = rank;

        // Below 380 points a loss never deducts.
        if (isToAdd == false && rankPoint < 380)
        {
            //no need minus
            return 0;
        }
        
        //身經百戰不加
		if (zone.roomType != "O")
        {
            // Nothing in this block runs for rooms of type "O", so their results never change
            // points.
            if (isToAdd)
            {
                // The gain per win depends on the server name: "SR3" adds 8, "NR1" adds 1 only
                // while below 380, and unlisted names add nothing.
                switch (zone.serverName)
                {
                    case "NR1":
                        if(rankPoint < 380)
                            rankPoint += 1;
                        break;
                    case "SR1":
                        rankPoint += 2;
                        break;
                    case "SR2":
                        rankPoint += 4;
                        break;
                    case "SR3":
                        rankPoint += 8;
                        break;
                    case "SR4":
                        rankPoint += 12;
                        break;
                    case "WC1":
                        rankPoint += 1;
                        break;
                    case "ER1":
                        rankPoint += 1;
                        break;
                }
                RefreshRank();
            }
            else
            {
                // Deduction scale: above 1699 points lose 3, above 859 lose 2, otherwise 1; "NR1"
                // never deducts. Example: 900 becomes 898 and stays rank 9 (860).
                if (rankPoint > 379 && zone.serverName != "NR1")
                {
                    if (rankPoint > 1699)
                    {
                        rankPoint -= 3;
                    }
                    else if (rankPoint > 859)
                    {
                        rankPoint -= 2;
                    }
                    else
                    {
                        rankPoint -= 1;
                    }
                    RefreshRank();
                }
            }
        }

        if (previousRank != rank)
        {
            if (previousRank > rank)
                return -1;
            else
                return 1;
        }

        return 0;       //沒變
    }
    //取得排名圖片
    public string GetRankImageName()
    {
        return ("rank_" + rank);
    }
    //取得排名的星星
    public int GetRankStarCount(ref string pointValueStr)
    {
        // The top rank (35) has no next threshold, so it shows the points above 263720 with "/?"
        // and no stars.
        if (rank < (rankPointLevelList.Length - 1))
        {
            int pointEachRank = rankPointLevelList[rank + 1] - rankPointLevelList[rank];
            // Ten stars per rank span. Example: rank 6 (380) to rank 7 (500) spans 120 points, 12
            // per star; 440 points gives "60/120" and floor(60 / 12) = 5 stars.
            float pointEachStar = pointEachRank / 10f;

            pointValueStr = (rankPoint - rankPointLevelList[rank]) + "/" + pointEachRank;

            if (pointEachStar <= 0)
			    return 0;
            return Mathf.FloorToInt((rankPoint - rankPointLevelList[rank]) / pointEachStar);
        }
        else
        {
            pointValueStr = (rankPoint - rankPointLevelList[rankPointLevelList.Length - 1]) + "/?";
            return 0;
        }
    }
    //取得排名星星分
    public int GetRankPointPerStar()
    {
        if (rank < (rankPointLevelList.Length - 1))
        {
            int pointEachRank = rankPointLevelList[rank + 1] - rankPointLevelList[rank];

            // Uses a fifth of the span, not the tenth that GetRankStarCount uses: a 120-point span
            // gives 24.
            return Mathf.FloorToInt(pointEachRank / 5f);
        }
        else
        {
            return 0;
        }
    }
    //取得最後一星的排名分
    public int GetRankPointForLastStar()
    {
        if (rank < rankPointLevelList.Length)
        {
            long pointGotForThisRank = rankPoint - rankPointLevelList[rank];
            int pointEachStarForNextRank = 0;

            if (rank < (rankPointLevelList.Length - 1))
            {
                //這一個階級內要有幾分
                int pointEachRank = rankPointLevelList[rank + 1] - rankPointLevelList[rank];
                pointEachStarForNextRank = pointEachRank / 5;
            }
            
            //每顆星代表分數
            if (pointEachStarForNextRank > 0)
            {
                // Points gathered into the current fifth-of-span step: 440 at rank 6 is 60 into
                // the span, and 60 % 24 = 12.
                int pointGotForLastStar = (int)(pointGotForThisRank % pointEachStarForNextRank);

                return pointGotForLastStar;
            }
        }
        return 0;
    }
    //設定排名星星
    public void SetRankStars(UISprite[] imgRankStarArr, int rankStars)
    {
        // Needs at least five sprites; all are cleared before filling.
        for (int i = 0; i < 5; i++)
        {
            imgRankStarArr[i].spriteName = "rank_star_0";
        }

        string starWholeStr = "rank_star_10";
        string starHalfStr = "rank_star_5";

        // rankStars is read in half-star units over five sprites, so an odd value ends in a half
        // star: 5 gives two whole stars and a half on the third, and any value above 9 fills all
        // five.
        if(rankStars > 1)
        {
            imgRankStarArr[0].spriteName = starWholeStr;

            if(rankStars > 3)
            {
                imgRankStarArr[1].spriteName = starWholeStr;

                if(rankStars > 5)
                {
                    imgRankStarArr[2].spriteName = starWholeStr;

                    if(rankStars > 7)
                    {
                        imgRankStarArr[3].spriteName = starWholeStr;

                        if (rankStars > 9)
                        {
                            imgRankStarArr[4].spriteName = starWholeStr;
                        }
                        else if (rankStars > 8)
                        {
                            imgRankStarArr[4].spriteName = starHalfStr;
                        }
                    }
                    else if(rankStars > 6)
                    {
                        imgRankStarArr[3].spriteName = starHalfStr;
                    }
                }
                else if(rankStars > 4)
                {
                    imgRankStarArr[2].spriteName = starHalfStr;
                }
            }
            else if(rankStars > 2)
            {
                imgRankStarArr[1].spriteName = starHalfStr;
            }
        }
        else if(rankStars > 0)
        {
            imgRankStarArr[0].spriteName = starHalfStr;
        }
    }
    //增加登入卡
    public void AddSignInCard(int count)
    {
        signInCardCount += count;
    }
}
