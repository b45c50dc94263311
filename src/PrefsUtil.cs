/*
 * Maps short tag strings to the player's locally saved settings and account data, and reads and
 * writes them through ES2, with every tag stored in the one file named by pathPrefix. Save methods
 * write a value, array or list under a tag. The typed getters check that the tag exists and
 * otherwise return the caller's default, or null for arrays and lists. The encryption flag only
 * adds a parameter to the path, so a value must be read with the same flag it was saved with.
 */
using UnityEngine;
using System.Collections.Generic;

public static class PrefsUtil
{
    /// <summary>
    /// Each constant is the tag a value is stored under; changing a tag's text leaves data saved
    /// under the old text unread, and two constants with the same text would overwrite each other.
    /// </summary>
    public const string HasCommented = "com";
    public const string DisplayedRateNowDialogDate = "drd";

    #region Background music
    public const string IsMute = "imu";
    public const string IsMusicOff = "imo";
    public const string IsFXOff = "ifo";
    public const string VolumeMusic = "vlm";
    public const string VolumeFX = "vlf";
    public const string LastPlayVolumeMusic = "lvlm";
    public const string LastPlayVolumeFX = "lvlf";
    public const string BgMusicID = "BGID";
    #endregion

    #region For tutorial
    public const string LeaveTime = "lvt";
    public const string DisplayTutorial = "dpt";
    public const string DisplayTutorialCannonBetRatio = "dpcr";
    public const string DisplayZoneCasualNoteCount = "dcu";
    public const string DisplayZoneCannonNoteCount = "dca";
    public const string DisplayZoneEATADDNoteCount = "dea";
    #endregion

    #region User data from server
    public const string UserId = "id";
    public const string Nickname = "nn";
    public const string Email = "ema";
    public const string Password = "pwd";
    public const string Gender = "sx";
    public const string Coins = "cns";
    public const string UserIdValidator = "ivo";
    public const string HasRenameNickName = "hrn";

    public const string WinCount = "wno";
    public const string DrawCount = "dno"; 
    public const string LoseCount = "lno";

    public const string UpdatedName = "unm"; 
    public const string LastFriendID = "lfi";
    public const string NewsViewed = "nvd";
    public const string LastRoomName = "lrn";
    public const string ReceivedLocalNotificationCount = "rnc";
    public const string OriginalPID = "opd";
    public const string FacebookID = "fid";

    public const string AchievementsCompleted = "acc";  
    public const string ContinueWinCount = "cwc";
    public const string ContinueEatAllWinCount = "cew";

    public const string FacebookLiked = "fbl";
    public const string FacebookLikedDC = "fbd";   
    public const string DailyAwardRedeemDate = "dad";

    public const string BankruptRedeemDate = "bkd";
    public const string BankruptRedeemTimes = "bkt";
    /// <summary>
    /// Unlike its neighbours, this holds a date value in yyyy-MM-dd form rather than a tag.
    /// </summary>
    public const string DefaultDate = "2014-01-01";

    public const string HasVibration = "hvb";
    public const string ChatOn = "cho";

    public const string HasSentEmail = "fse";

    public const string ReferralCount = "rc";

    public const string LastToldServerDeviceInfoVersion = "ldv";

    public const string LastToldServerDeviceInfoTime = "ldt";

    public const string ReportPlayerCountLeft = "rcl";
    public const string LastReportPlayerDate = "lrd";

    public const string NeedAdjustBoardCount = "nab";

    public const string AgreedSubmitRecord = "asr";

    public const string HasNotYetSubmittedPurchase = "np";

    public const string LastUpdateConfigTime = "luc";

    public const string BankruptPackBonus = "bpb";
    public const string FirstPurchaseBonus = "fpb";
    
    // for esay save
    static string pathPrefix = "savedata1.txt?tag=";
    #endregion


    #region ES2 data key
    /// <summary>
    /// Prefixes the tag with the file part and appends the encryption option: tag "cns" with
    /// encryption gives "savedata1.txt?tag=cns&amp;encrypt=true".
    /// </summary>
    static string GetPath(string tag, bool encryption)
    {
        tag = pathPrefix+tag;
        if(encryption)
        {
            tag += "&encrypt=true";
        }
        return tag;

    }

    /// <summary>
    /// Uses ES2's untyped save, so the stored type is whatever valueToSave holds at run time; read
    /// it back with the getter for that same type.
    /// </summary>
    public static void SaveValue(string tag, System.Object valueToSave, bool encryption = false)
    {
        ES2.Save(valueToSave, GetPath(tag, encryption));
    }

    /// <summary>
    /// The generic argument names the element type, so the whole array is stored under one tag;
    /// read it back with GetIntArray.
    /// </summary>
    public static void SaveIntegerArray(string tag, int[] valueToSave, bool encryption = false)
    {
        ES2.Save<int>(valueToSave, GetPath(tag, encryption));
    }
    public static void SaveStringArray(string tag, string[] valueToSave, bool encryption = false)
    {
        ES2.Save<string>(valueToSave, GetPath(tag, encryption));
    }
    public static void SaveStringList(string tag, List<string> valueToSave, bool encryption = false)
    {
        ES2.Save<string>(valueToSave, GetPath(tag, encryption));
    }


    /// <summary>
    /// Returns defaultValue when nothing is stored under the path; the existence check keeps a
    /// first run from loading a tag that was never saved.
    /// </summary>
    public static int GetInt(string tag, int defaultValue = 0, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
          return ES2.Load<int>(path);
        }
        return defaultValue;
    }
    /// <summary>
    /// Returns null rather than an empty array when nothing is stored, so callers must check for
    /// null.
    /// </summary>
    public static int[] GetIntArray(string tag, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.LoadArray<int>(path);
        }
        return null;
    }
    public static bool GetBool(string tag, bool defaultValue = false, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.Load<bool>(path);
        }
        return defaultValue;
    }
    public static string GetString(string tag, string defaultValue = "", bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.Load<string>(path);
        }
        return defaultValue;
    }

    public static string[] GetStringArray(string tag, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.LoadArray<string>(path);
        }
        return null;
    }
    /// <summary>
    /// Returns null when nothing is stored; this pairs with SaveStringList.
    /// </summary>
    public static List<string> GetStringList(string tag, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.LoadList<string>(path);
        }
        return null;
    }
    public static float GetFloat(string tag, float defaultValue = 0f, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.Load<float>(path);
        }
        return defaultValue;
    }
    public static long GetLong(string tag, long defaultValue = 0, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.Load<long>(path);
        }
        return defaultValue;
    }

    /// <summary>
    /// Builds the path from the prefix and tag alone, with no encryption parameter.
    /// </summary>
    public static bool HasKey(string tag)
    {
        tag = pathPrefix + tag;
        return ES2.Exists(tag);
    }
    #endregion
}
