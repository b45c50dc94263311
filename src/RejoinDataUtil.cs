/*
 * Stores the state of the current or last match, which is used to rejoin a dropped game and to
 * build the problem report in ReportUtil. It uses the same ES2 wrappers as PrefsUtil, but in a
 * separate file named by its own pathPrefix. Getters return the caller's default when a tag is
 * missing, and the array getters return null. The encryption flag is part of the path, which is
 * why ReportUtil reads LastBoardData, IsMyColourRed and BetRatio2 with encryption on.
 */
using UnityEngine;

public static class RejoinDataUtil
{
    /// <summary>
    /// Tags for the match in progress; their texts only need to be unique within this file, since
    /// PrefsUtil keeps its tags in another file.
    /// </summary>
    public const string LastActionID = "lai";
    public const string LastActionTime = "lat";
    public const string LastBoardData = "lbr";
    public const string LastRoomID = "lri";
    public const string LastGroupID = "lgi";
    public const string LastGameType = "lgt";
    public const string IsMyColourRed = "icr";

    public const string HasExchangedChesses = "hex";
    public const string LastPlayerIDs = "lpd";
    public const string LastOppName = "lon";
    public const string LastOppGender = "log";
    public const string LastOppPhotoID = "lop";
    public const string LastOppVersion = "lov";
    public const string LastOppCoins = "loc";
    public const string LastOppRecords = "lor";
    public const string MyThrowItems = "mti";
    public const string RoomGroupData2 = "zg";
    public const string BetRatio2 = "bt";
    public const string NoFlipEatCountRemain = "nfe";
    public const string FirstChessType = "ft";
    public const string MovesToShowMenuButtons = "msb";
    public const string DrawRequestTimesRemain = "drt";
    public const string EatenList1 = "el1";
    public const string EatenList2 = "el2";
    public const string DisconRoomName = "drn";
    public const string DisconOpponentID = "doi";
    public const string HasReported = "hr";

    public const string MyKingDeadIn10Steps = "kdt";
    public const string MyKingSurroundBy2Soldiers = "k2s";
    public const string MyKingKilledAfterFlipOrNeverFlip = "kfn";
    public const string MyKingJustFlipped = "kjf";

    /// <summary>
    /// Tags that ReportUtil fills during a match and reads back when it builds the report.
    /// </summary>
    public const string ReportGameStartTime = "rst";
    public const string ReportBoard = "rbd";
    public const string ReportPlayers = "rps";
    public const string ReportIsMyColourRed = "rir";
    public const string ReportBetRatio = "rbr";
    public const string ReportHasExchangedChesses = "rec";
    public const string ReportCalcualtedScore = "rcs";
    public const string ReportPlayerStrongnessRatio = "rpr";
    public const string AutoPassCountOnFewTime = "apt";

    public const string OpponentNameList = "onl";
    public const string RoomsPlayedList = "rpl";
    public const string RoomID = "rid";
    public const string ConnectionType = "ctp";
    /// <summary>
    /// These hold the earliest offset, in seconds from the game start, at which the app went to the
    /// background or showed the connection lost dialog; ReportUtil resets both to 999999 so that
    /// any real offset is smaller.
    /// </summary>
    public const string FirstAppGoToBackgroundTime = "fbt";
    public const string FirstShowConnectionLostDialogTime = "fcl";

    // for esay save
    static string pathPrefix = "rdata?tag=";

    #region ES2 data key
    /// <summary>
    /// Same format as in PrefsUtil: tag "lri" without encryption gives "rdata?tag=lri".
    /// </summary>
    static string GetPath(string tag, bool encryption)
    {
        tag = pathPrefix + tag;
        if (encryption)
        {
            tag += "&encrypt=true";
        }
        return tag;

    }

    /// <summary>
    /// Untyped save: the stored type follows the run-time type of valueToSave, which lets
    /// ReportUtil save both ints and strings through this one method.
    /// </summary>
    public static void SaveValue(string tag, System.Object valueToSave, bool encryption = false)
    {
        ES2.Save(valueToSave, GetPath(tag, encryption));
    }

    public static void SaveIntegerArray(string tag, int[] valueToSave, bool encryption = false)
    {
        ES2.Save<int>(valueToSave, GetPath(tag, encryption));
    }
    public static void SaveStringArray(string tag, string[] valueToSave, bool encryption = false)
    {
        ES2.Save<string>(valueToSave, GetPath(tag, encryption));
    }

    public static int GetInt(string tag, int defaultValue = 0, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.Load<int>(path);
        }
        return defaultValue;
    }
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
    /// <summary>
    /// Returns null when the tag is absent; ReportUtil checks for this before it reads the stored
    /// player IDs.
    /// </summary>
    public static string[] GetStringArray(string tag, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.LoadArray<string>(path);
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
    /// Checks the path built from the prefix and tag only, without the encryption parameter.
    /// </summary>
    public static bool HasKey(string tag)
    {
        tag = pathPrefix + tag;
        return ES2.Exists(tag);
    }
    #endregion
}
