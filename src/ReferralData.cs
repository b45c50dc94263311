/*
 * Holds referral settings and counters for the local player. InitConfig stores the rewards, the
 * cap on counted referrals and a bonus table parsed from a comma list, then marks the config
 * loaded. Reset clears the counts, timers and loaded flag but leaves the config values. Two
 * timestamps throttle server checks: the referral count may be refetched after 60 seconds, and the
 * entered-code status every 30 minutes until a code is known to be entered. The matching Refresh
 * methods must be called after each fetch for the throttle to hold.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class ReferralData
{
    private int referralCount;
    private bool hasEnteredReferralCode;
    private short myReward;
    private short refereeReward;
    private short referralLimit = 30;
    private short[] bonusArr;

    private bool loadedConfig;

    private DateTime lastGetReferralCountTime = DateTime.MinValue;
    private DateTime lastGetEnteredReferralCodeTime = DateTime.MinValue;

    public ReferralData()
    { }

    public int ReferralCount
    {
        get 
        {
            // Counts above referralLimit read as the limit, so 35 with a limit of 30 gives 30; the
            // stored value is kept.
            if (referralCount > referralLimit)
            {
                return referralLimit;
            }
            else
            {
                return referralCount;
            }
        }
        set { referralCount = value; }
    }

    public bool HasEnteredReferralCode
    {
        get { return hasEnteredReferralCode; }
        set { hasEnteredReferralCode = value; }
    }

    public short MyReward
    {
        get { return myReward; }
    }

    public short RefereeReward
    {
        get { return refereeReward; }
    }

    public bool LoadedConfig
    {
        get { return loadedConfig; }
    }

    public short ReferralLimit
    {
        get { return referralLimit; }
    }

    public bool IsTimeToGetReferralCount()
    {
        // The MinValue start makes the first check true.
        return ((DateTime.Now - lastGetReferralCountTime).TotalSeconds > 60);
    }

    public void RefreshLastGetReferralCountTime()
    {
        lastGetReferralCountTime = DateTime.Now;
    }

    public void InitConfig(short _myReward, short _refereeReward, short _referralLimit, string bonusStr)
    {
        myReward = _myReward;
        refereeReward = _refereeReward;
        referralLimit = _referralLimit;

        bonusArr = null;
        if (!string.IsNullOrEmpty(bonusStr))
        {
            //format: 1000,1500,2000,2500,3000
            string[] bonusDataArr = bonusStr.Split(',');

            if (bonusDataArr != null && bonusDataArr.Length > 0)
            {
                bonusArr = new short[bonusDataArr.Length];
                short currentBonus = 0;
                for (int i = 0; i < bonusDataArr.Length; i++)
                {
                    currentBonus = 0;
                    // An entry that does not parse as a short is stored as 0: "1000,abc" gives
                    // {1000, 0}.
                    short.TryParse(bonusDataArr[i], out currentBonus);
                    bonusArr[i] = currentBonus;
                }
            }
        }

       loadedConfig = true;
    }

    public short GetBonus(short index)
    {
        if (bonusArr != null && bonusArr.Length > 0)
        {
            // Indexes past the table repeat the last bonus, so with five entries index 7 gets the
            // fifth; with no table the result is 0.
            if (index < bonusArr.Length)
            {
                return bonusArr[index];
            }
            else
            {
                return bonusArr[bonusArr.Length - 1];
            }
        }
        return 0;
    }

    public string GetFormatedBonusString(int index)
    {
        return GetFormatedBonusString((short)index);
    }

    public string GetFormatedBonusString(short index)
    {
        return GetFormatedCoinString(GetBonus(index));
    }

    public void Reset()
    {
        loadedConfig = false;

        referralCount = 0;
        hasEnteredReferralCode = false;
        lastGetReferralCountTime = DateTime.MinValue;
        lastGetEnteredReferralCodeTime = DateTime.MinValue;
    }

    public string GetFormatedCoinString(short coins)
    {
        // Adds thousands separators: 2500 gives "2,500" and 0 gives "0".
        return string.Format("{0:#,###0}", coins);
    }

    public bool NeedToGetEnteredCodeStatus()
    {
        if(hasEnteredReferralCode)
        {
            return false;
        }
        else
        {
            return ((DateTime.Now - lastGetEnteredReferralCodeTime).TotalMinutes >= 30); 
        }
    }

    public void RefreshLastGetEnteredReferralCodeTime()
    {
        lastGetEnteredReferralCodeTime = DateTime.Now;
    }
}
