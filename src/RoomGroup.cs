/*
 * Describes one room group, built from a '#'-separated string
 * "id#serverName#name#simplifiedName#coinsRequired#coinsBase#roomType#showAds" and written back in
 * the same layout by ToSaveString. The room type letter drives the query methods: "O" needs no
 * record, neither "O" nor "N" is a ratio room, and "C", "S" and "E" select the cannon, same-type
 * and eat-chess variants. The coin fields are ObscuredInt.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Text;

public class RoomGroup
{
    public int id;
    public string serverName;
    public string displayName;
    public string roomType;
    public ObscuredInt coinsRequired = 0;
    public ObscuredInt coinsBase = 0;
    public bool showAds = true;

    public RoomGroup(string roomGroupStr, bool isSimpliedChinese)
    {
        if (roomGroupStr != string.Empty)
        {
            char[] d = { '#' };
            string[] roomGroupData = roomGroupStr.Split(d);

            // Fewer than eight fields keep the defaults (null names, zero coins, ads on); the
            // numeric fields use int.Parse, which throws on a non-number.
            if (roomGroupData != null && roomGroupData.Length > 7)
            {
                id = int.Parse(roomGroupData[0]);
                serverName = roomGroupData[1];
                // The language flag picks field 3 or field 2 as the display name.
                if (isSimpliedChinese)
                {
                    displayName = roomGroupData[3];
                }
                else
                {
                    displayName = roomGroupData[2];
                }
                coinsRequired = int.Parse(roomGroupData[4]);
                coinsBase = int.Parse(roomGroupData[5]);
                roomType = roomGroupData[6];
                string showAdsStr = roomGroupData[7];
                // Only "F" turns ads off; any other value keeps them on.
                if (showAdsStr.Equals("F"))
                {
                    showAds = false;
                }
            }
        }
    }

    public RoomGroup()
    {
        id = 0;
        serverName = string.Empty;
        displayName = string.Empty;
        roomType = "O";
    }

	public bool IsRatioRoom ()
	{
		return (roomType != "O") && (roomType != "N");
	}

	public bool IsCannonRoom ()
	{
		return (roomType == "C");
	}

	public bool NoNeedRecord ()
	{
		return (roomType == "O");
	}

    //if true, coins will base on equal type and consecutive type of ratio
    public bool IsSameTypeTimesAddRatioRoom()
    {
        return (roomType == "S");
    }

    //if true, coins will base on number of chess captured
    public bool IsEatChessRatioRoom()
    {
        return (roomType == "E");
    }

    public string ToSaveString()
    {
        StringBuilder resultSb = new StringBuilder();
        resultSb.Append(this.id);
        resultSb.Append("#");
        resultSb.Append(this.serverName);
        resultSb.Append("#");
        // displayName fills both name slots, so a reloaded group shows the same name in either
        // language.
        resultSb.Append(this.displayName);
        resultSb.Append("#");
        resultSb.Append(this.displayName);
        resultSb.Append("#");
        resultSb.Append((int)this.coinsRequired);
        resultSb.Append("#");
        resultSb.Append((int)this.coinsBase);
        resultSb.Append("#");
        resultSb.Append(this.roomType);
        resultSb.Append("#");
        if (this.showAds)
        {
            resultSb.Append("T");
        }
        else
        {
            resultSb.Append("F");
        }
        return resultSb.ToString();
    }
}
