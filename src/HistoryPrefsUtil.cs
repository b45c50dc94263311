/*
 * Saves and loads values through Easy Save 2, mapping each tag to its own file path with optional
 * encryption. Each getter checks that the path exists before loading, and returns the given
 * default, or null for arrays and lists, when it does not. The constants are the tags for a
 * current entry and five numbered slots, the eat lists that match them, and a name tag for each
 * numbered slot.
 */
using System.Collections.Generic;

public static class HistoryPrefsUtil
{
    /// <summary>
    /// Joined between two copies of the tag to build each path.
    /// </summary>
    private static string pathPrefix = ".txt?tag=";

    public const string HistoryNow = "HistoryNow";
    public const string History1 = "History1";
    public const string History2 = "History2";
    public const string History3 = "History3";
    public const string History4 = "History4";
    public const string History5 = "History5";

    public const string HistoryEatListNow = "HistoryEatListNow";
    public const string HistoryEatList1 = "HistoryEatList1";
    public const string HistoryEatList2 = "HistoryEatList2";
    public const string HistoryEatList3 = "HistoryEatList3";
    public const string HistoryEatList4 = "HistoryEatList4";
    public const string HistoryEatList5 = "HistoryEatList5";

    public const string History1Name = "History1Name";
    public const string History2Name = "History2Name";
    public const string History3Name = "History3Name";
    public const string History4Name = "History4Name";
    public const string History5Name = "History5Name";

    /// <summary>
    /// "History1" gives "History1.txt?tag=History1", and with encryption
    /// "History1.txt?tag=History1&amp;encrypt=true"; save and load must pass the same flag to reach
    /// the same entry.
    /// </summary>
    private static string GetPath(string tag, bool encryption)
    {
        tag = tag + pathPrefix + tag;
        if (encryption)
        {
            tag = tag + "&encrypt=true";
        }
        return tag;
    }

    public static void SaveValue(string tag, object valueToSave, bool encryption = false)
    {
        ES2.Save(valueToSave, GetPath(tag, encryption));
    }

    public static void SaveIntegerArray(string tag, int[] valueToSave, bool encryption = false)
    {
        ES2.Save(valueToSave, GetPath(tag, encryption));
    }

    public static void SaveIntegerList(string tag, List<int> valueToSave, bool encryption = false)
    {
        ES2.Save(valueToSave, GetPath(tag, encryption));
    }

    public static void SaveStringList(string tag, List<string> valueToSave, bool encryption = false)
    {
        ES2.Save(valueToSave, GetPath(tag, encryption));
    }

    /// <summary>
    /// Returns the default instead of loading when nothing has been saved under this tag and
    /// encryption setting.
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
    /// Null, not an empty array, means nothing has been saved.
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

    public static List<int> GetIntList(string tag, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.LoadList<int>(path);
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

    public static List<string> GetStringList(string tag, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if(ES2.Exists(path))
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

    public static long GetLong(string tag, long defaultValue = 0L, bool encryption = false)
    {
        string path = GetPath(tag, encryption);
        if (ES2.Exists(path))
        {
            return ES2.Load<long>(path);
        }
        return defaultValue;
    }

    /// <summary>
    /// Builds the path without the encryption suffix, so it only looks for entries saved without
    /// encryption.
    /// </summary>
    public static bool HasKey(string tag)
    {
        tag = tag + pathPrefix + tag;
        return ES2.Exists(tag);
    }
}
