/*
 * Builds random nicknames from three word columns of a name CSV chosen by the current language.
 * The columns are read once into lists that every later GetName call reuses.
 */
using UnityEngine;
using System.Collections.Generic;

public class NameGenerator
{
    List<string> surnameList;
    List<string> nameList;
    List<string> nameExtList;

    private static NameGenerator instance;
    public static NameGenerator GetInstance()
    {
        if (instance == null)
        {
            instance = new NameGenerator();
        }
        return instance;
    }

    public string GetName()
    {
        ReadCSV();

        // The int form of Random.Range excludes its upper bound, so this picks 0 or 1 with equal
        // odds, and the number appended below lies from 1 to 9998.
        int randomIndex = Random.Range(0, 2);
        string nickName = string.Empty;
        if (randomIndex == 0)
        {
            nickName = surnameList[Random.Range(0, surnameList.Count)];
            nickName += nameList[Random.Range(0, nameList.Count)];
        }
        else
        {
            nickName = nameList[Random.Range(0, nameList.Count)];
            nickName += nameExtList[Random.Range(0, nameExtList.Count)];
        }

        nickName += Random.Range(1, 9999);

        // The cut happens after the digits are appended, so a long word pair can lose some or all
        // of its number: a 13-character pair plus "4821" keeps only "48".
        if (nickName.Length > 15)
        {
            nickName = nickName.Substring(0, 15);
        }

        return nickName;
    }

    void ReadCSV()
    {
        // Loading is skipped once surnameList exists; if the resource is missing, the lists stay
        // null and the load is tried again on the next call.
        if (surnameList == null)
        {
            TextAsset nameListCsv = null;

            if (Localization.language == "SimplifiedChinese")
            {
                nameListCsv = Resources.Load("name_list_cn") as TextAsset;
            }
            else
            {
                nameListCsv = Resources.Load("name_list_tw") as TextAsset;
            }

            if (nameListCsv != null)
            {
                CSVReader reader = new CSVReader();
                string[,] dataList = reader.SplitCsvGrid(nameListCsv);
                surnameList = new List<string>();
                nameList = new List<string>();
                nameExtList = new List<string>();
                // Column 0 holds surnames, column 1 given names and column 2 name endings; row 0
                // is skipped.
                for (int i = 1; i < dataList.GetUpperBound(1); i++)
                {
                    AddToList(surnameList, dataList[0, i]);
                    AddToList(nameList, dataList[1, i]);
                    AddToList(nameExtList, dataList[2, i]);
                }
            }
        }
    }

    /// <summary>
    /// Blank or whitespace-only cells are dropped, so the three lists can end up with different
    /// lengths.
    /// </summary>
    void AddToList(List<string> strList, string str)
    {
        if (strList != null && str != null && str.Trim() != string.Empty)
        {
            strList.Add(str);
        }
    }
}
