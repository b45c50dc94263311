/*
 * Parses a "type_hours" string into a punishment type and an end time counted from construction,
 * and reports the hours left. A positive type with positive hours sets the end time; otherwise the
 * end is DateTime.MinValue. Input without an underscore sets the type to -1.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class Punishment
{
    private int punishmentType;
    private DateTime endTime;

    private Punishment()
    { }

    public Punishment(string punishmentStr)
    {
        string[] punishmentData = punishmentStr.Split('_');

        if (punishmentData != null && punishmentData.Length > 1)
        {
            int.TryParse(punishmentData[0], out punishmentType);

            int punishmentHours = 0;
            int.TryParse(punishmentData[1], out punishmentHours);

            if (punishmentType > 0 && punishmentHours > 0)
            {
                endTime = DateTime.Now.AddHours(punishmentHours);
            }
            else
            {
                endTime = DateTime.MinValue;
            }
        }
        else
        {
            punishmentType = -1;
            endTime = DateTime.MinValue;
        }
    }

    public int PunishmentType
    {
        get { return punishmentType; }
    }

    public int GetHoursRemain()
    {
        // Rounds up, so 1.2 hours left reports 2.
        return Mathf.CeilToInt((float)(endTime - DateTime.Now).TotalHours);
    }
}
