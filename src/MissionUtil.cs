/*
 * Keeps the player's daily missions in one shared instance. InitMissions parses the server's
 * mission and progress strings into up to five Mission objects. AddWinCount passes a win to the
 * first mission whose room group matches. CheckToResetMyDailyMissionData calls ResetMyData on
 * every mission once the local calendar day differs from the day last stamped. The stamp is
 * written only by InitMissions and by a win that matched a mission, so AddWinCount always checks
 * for a new day before it counts.
 */
using UnityEngine;
using System;

public class MissionUtil
{
    /// <summary>
    /// Fixed number of slots in dailyMissionList; entries in the server strings beyond this count
    /// are ignored.
    /// </summary>
    private int maxMissionCount = 5;

    private Mission[] dailyMissionList;
    public Mission[] DailyMissionList
    {
        get { return dailyMissionList; }
    }
    public Mission currentMission;

    /// <summary>
    /// Local date in yyyy-MM-dd form; it is null until the first stamp, so
    /// CheckToResetMyDailyMissionData treats any existing list as stale.
    /// </summary>
    private string lastSetDailyMissionDateStr;

    public bool hasRewardToTake = false;

    private static MissionUtil instance;
    /// <summary>
    /// Creates the instance on the first call and runs Init on it once.
    /// </summary>
    public static MissionUtil GetInstance()
    {
        if (instance == null)
        {
            instance = new MissionUtil();
            instance.Init();
        }
        return instance;
    }

    private void Init()
    { }

    /// <summary>
    /// Mission entries are split on '-' and progress entries on '#', and the two lists are matched
    /// by position; an empty progress string gives every mission "0,0". Slots beyond the shorter
    /// list stay null: three missions with progress "1,0#2,0" fill slots 0 and 1 and leave slots 2
    /// to 4 null. An empty mission string leaves the current list untouched.
    /// </summary>
    public void InitMissions(string dailyMissionListStr, string myDailyMissionListStr)
    {
        if (!string.IsNullOrEmpty(dailyMissionListStr))
        {
            // Stamping today here stops the next day check from wiping the freshly loaded
            // progress.
            RefreshLastSetPlayerDailyMissionDataDate();

            string[] dailyMissionList = dailyMissionListStr.Split('-');
            string[] myDailyMissionList;
            if (dailyMissionList != null && string.IsNullOrEmpty(myDailyMissionListStr))
            {
                myDailyMissionList = new string[dailyMissionList.Length];
                for (int i = 0; i < myDailyMissionList.Length; i++)
                {
                    myDailyMissionList[i] = "0,0";
                }
            }
            else
            {
                myDailyMissionList = myDailyMissionListStr.Split('#');
            }

            if (dailyMissionList != null && dailyMissionList.Length > 0
                && myDailyMissionList != null && myDailyMissionList.Length > 0)
            {
                this.dailyMissionList = new Mission[maxMissionCount];

                string dailyMissionInfoStr = string.Empty;
                string dailyMissionProgressInfoStr = string.Empty;
                for (int i = 0; i < maxMissionCount; i++)
                {
                    if (i < dailyMissionList.Length && i < myDailyMissionList.Length)
                    {
                        dailyMissionInfoStr = dailyMissionList[i];
                        dailyMissionProgressInfoStr = myDailyMissionList[i];

                        Mission dailyMission = new Mission(
                            this,
                            i,
                            dailyMissionInfoStr,
                            dailyMissionProgressInfoStr
                        );
                        if (dailyMission != null)
                        {
                            this.dailyMissionList[i] = dailyMission;
                        }
                    }
                }
            }
        }
    }

    public void AddWinCount(string roomGroupServerName)
    {
        CheckToResetMyDailyMissionData();

        if (dailyMissionList == null)
        {
            return;
        }

        foreach (Mission m in dailyMissionList)
        {
            if (m != null && m.IsSameRoomGroup(roomGroupServerName))
            {
                m.AddProgress();
                RefreshLastSetPlayerDailyMissionDataDate();

                // Only one mission gets credit per win, even if several share the room group.
                break;
            }
        }
    }

    private void RefreshLastSetPlayerDailyMissionDataDate()
    {
        lastSetDailyMissionDateStr = DateTime.Now.ToString("yyyy-MM-dd");
    }

    public void CheckToResetMyDailyMissionData()
    {
        // Comparing formatted dates works on whole local days, so the reset runs whenever the
        // calendar day differs, not after 24 hours.
        if (lastSetDailyMissionDateStr != DateTime.Now.ToString("yyyy-MM-dd")
            && dailyMissionList != null)
        {
            foreach (Mission m in dailyMissionList)
            {
                if (m != null)
                {
                    m.ResetMyData();
                }
            }
        }
    }
}
