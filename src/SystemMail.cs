/*
 * Parses a mail string "type#message#createdTime" and, by the type letter, fills type-specific
 * fields from the message: "R" referral, "C" coin reward, "P" punishment, "B" a reported player's
 * punishment, "G" global text. Fewer than three parts set nothing; an empty type or message, or an
 * unknown type, keeps just the three base fields. IsEqualTo treats two mails as the same when
 * their type and created time match.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class SystemMail
{
    private string referralFriendID = string.Empty;
    private string mailType;
    private string message;
    private string createdTimeStr;
    private short referralReward;
    private short referralBonus;
    /// <summary>
    /// -1 marks that no referral mail has set it.
    /// </summary>
    private short referralBonusIndex = -1;
    private int coinsReward;
    private int coinsRewardReasonCode;
    private int punishmentType;
    private int punishmentHours;
    private string punishedPlayerName = string.Empty;

    private SystemMail()
    { }

    public SystemMail(string mailDataStr)
    {
        if (!string.IsNullOrEmpty(mailDataStr))
        {
            // Only the first three parts are read; any further '#' parts are ignored.
            string[] messageData = mailDataStr.Split('#');

            if (messageData != null && messageData.Length > 2)
            {
                mailType = messageData[0];
                message = messageData[1];
                createdTimeStr = messageData[2];

                if (!string.IsNullOrEmpty(mailType) && !string.IsNullOrEmpty(message))
                {
                    switch (mailType)
                    {
                        case "R":
                            SetReferralContent(message);
                            break;
                        case "C":
                            SetCoinsRewardContent(message);
                            break;
                        case "P":
                            SetPunishmentContent(message);
                            break;
                        case "B":
                            SetReportedPlayerBeingPunishedContent(message);
                            break;
                        case "G":
                            SetGlobalMailContent(message);
                            break;
                    }
                }
            }
        }
    }

    public string MailType
    {
        get { return mailType; }
    }

    public string Message
    {
        get { return message; }
    }

    public string CreatedTimeStr
    {
        get { return createdTimeStr; }
    }

    public string ReferralFriendID
    {
        get { return referralFriendID; }
    }

    public short ReferralReward
    {
        get { return referralReward; }
    }

    public short ReferralBonus
    {
        get { return referralBonus; }
    }

    public short ReferralBonusIndex
    {
        get { return referralBonusIndex; }
    }

    public int CoinsReward
    {
        get { return coinsReward; }
    }

    public int CoinsRewardReasonCode
    {
        get { return coinsRewardReasonCode; }
    }

    public int PunishmentType
    {
        get { return punishmentType; }
    }

    public int PunishmentHours
    {
        get { return punishmentHours; }
    }

    public string PunishedPlayerName
    {
        get { return punishedPlayerName; }
    }

    private void SetReferralContent(string message)
    {
        string[] messageData = message.Split(',');

        // Format "friendID,reward,bonus,bonusIndex", for example "42,500,1000,2"; short.Parse
        // throws on a non-numeric or out-of-range value, unlike the TryParse used for the other
        // types.
        if (messageData != null && messageData.Length > 3)
        {
            referralFriendID = messageData[0];
            referralReward = short.Parse(messageData[1]);
            referralBonus = short.Parse(messageData[2]);
            referralBonusIndex = short.Parse(messageData[3]);
        }
    }

    private void SetCoinsRewardContent(string message)
    {
        // Format "coins_reasonCode", for example "500_3"; a value that fails to parse becomes 0.
        string[] messageData = message.Split('_');

        if (messageData != null && messageData.Length > 1)
        {
            int.TryParse(messageData[0], out coinsReward);
            int.TryParse(messageData[1], out coinsRewardReasonCode);
        }
    }

    private void SetPunishmentContent(string message)
    {
        // Requires more than two characters, the shortest "t_h" form having three.
        if (!string.IsNullOrEmpty(message) && message.Length > 2)
        {
            string[] messageData = message.Split('_');

            if (messageData != null && messageData.Length > 1)
            {
                int.TryParse(messageData[0], out punishmentType);
                int.TryParse(messageData[1], out punishmentHours);
            }
        }
    }

    private void SetReportedPlayerBeingPunishedContent(string message)    //"punishmentType,punishmentHours,playerName"
    {
        string[] messageData = message.Split(',');

        if (messageData != null && messageData.Length > 2)
        {
            int.TryParse(messageData[0], out punishmentType);
            int.TryParse(messageData[1], out punishmentHours);
            // Only the third field is taken, so a name containing commas is cut at its first
            // comma.
            punishedPlayerName = messageData[2];
        }
    }

    private void SetGlobalMailContent(string _message)
    {
        // For "G" the whole message is the body, so this keeps the text already stored.
        message = _message;
    }

    public bool IsEqualTo(SystemMail mailToCompare)
    {
        // mailToCompare must not be null.
        return (mailType == mailToCompare.MailType) && (createdTimeStr == mailToCompare.CreatedTimeStr);
    }
}
