/*
 * Converts a player message between the JSON type and this serializable class, in both directions.
 * The explicit operator reads the fields from the top level of the given object and turns the type
 * and reward strings into enum values. The implicit operator writes the fields into an inner
 * object, stores that under the "Message" key of an outer object, and returns the outer object.
 * Reward types use the same snake_case strings both ways, so HardCurrency is written as
 * "hard_currency" and read back as HardCurrency.
 */
using Belvinia.Entities;
using System;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Data représentant un message envoyé par un joueur belvinia
/// </summary>
[Serializable]
public class BelviniaMessageData {
    public Message BelviniaMessage;
    public BelviniaMessageType BelviniaMessageDataType;
    public string Message;
    public string Sender;
    public string SenderID;
    public RewardType RewardType;
    public int RewardAmount;
    public string FacebookRequestId;
    public string PageURL;

    /// <summary>
    /// Conversion depuis un json
    /// </summary>
    /// <returns></returns>
    public static explicit operator BelviniaMessageData(JSON json)
    {
        BelviniaMessageData data = new BelviniaMessageData();
        // A JSON object with no fields is handled like null: a warning is logged and the cast
        // yields null instead of an empty instance.
        if (json != null && json.fields.Count > 0)
        {
            var customMessageData = json.ToString("BelviniaMessageDataType");
            // A missing or unrecognised type string matches no case and leaves the field at its
            // default, Message. The string "DefaultMessage" has no case here either.
            switch (customMessageData)
            {
                case "Message":
                    data.BelviniaMessageDataType = BelviniaMessageType.Message;
                    break;
                case "Reward":
                    data.BelviniaMessageDataType = BelviniaMessageType.Reward;
                    break;
                case "Request":
                    data.BelviniaMessageDataType = BelviniaMessageType.Request;
                    break;
                case "RewardWithThanks":
                    data.BelviniaMessageDataType = BelviniaMessageType.RewardWithThanks;
                    break;
                case "OvertakeNotification":
                    data.BelviniaMessageDataType = BelviniaMessageType.OvertakeNotification;
                    break;
            }
            data.Message = json.ToString("Message");
            data.Sender = json.ToString("Sender");
            data.SenderID = json.ToString("SenderID");
            var rewardType = json.ToString("RewardType");
            // An empty or missing RewardType and any unrecognised string both give
            // RewardType.None.
            if (!string.IsNullOrEmpty(rewardType))
            {
                if (rewardType == "soft_currency")
                    data.RewardType = RewardType.SoftCurrency;
                else if (rewardType == "hard_currency")
                    data.RewardType = RewardType.HardCurrency;
                else if (rewardType == "gacha")
                    data.RewardType = RewardType.NormalGacha;
                else if (rewardType == "super_gacha")
                    data.RewardType = RewardType.SuperGacha;
                else if (rewardType == "hyper_gacha")
                    data.RewardType = RewardType.HyperGacha;
                else if (rewardType == "energy")
                    data.RewardType = RewardType.Energy;
                else
                    data.RewardType = RewardType.None;
            }
            else
            {
                data.RewardType = RewardType.None;
            }
            data.RewardAmount = json.ToInt("RewardAmount");
        }
        else
        {
            Debug.LogWarning("json is null");
            return null;
        }
        return data;
    }

    /// <summary>
    /// Conversion vers un format json
    /// </summary>
    /// <returns></returns>
    public static implicit operator JSON(BelviniaMessageData data)
    {
        JSON json = new JSON();
        // j collects the fields and is nested inside json. With null data, the empty outer object
        // is returned, not null.
        JSON j = new JSON();
        if (data != null)
        {

            j["BelviniaMessageDataType"] = data.BelviniaMessageDataType;
            j["Message"] = data.Message;
            j["Sender"] = data.Sender;
            j["SenderID"] = data.SenderID;

            switch (data.RewardType)
            {
                case RewardType.HardCurrency:
                    j["RewardType"] = "hard_currency";
                    break;
                case RewardType.SoftCurrency:
                    j["RewardType"] = "soft_currency";
                    break;
                case RewardType.HyperGacha:
                    j["RewardType"] = "hyper_gacha";
                    break;
                case RewardType.SuperGacha:
                    j["RewardType"] = "super_gacha";
                    break;
                case RewardType.NormalGacha:
                    j["RewardType"] = "gacha";
                    break;
                case RewardType.Energy:
                    j["RewardType"] = "energy";
                    break;
                // Any other reward type, None included, is written as an empty string, which the
                // reader maps back to None.
                default:
                    j["RewardType"] = string.Empty;
                    break;
            }

            j["RewardAmount"] = data.RewardAmount;
            json["Message"] = j;
        }
        return json;
    }

    /// <summary>
    /// The members have no explicit values, so they are numbered 0 to 5 in this order, and Message,
    /// at 0, is the default.
    /// </summary>
    public enum BelviniaMessageType
    {
        Message,
        Reward,
        Request,
        OvertakeNotification,
        DefaultMessage,
        RewardWithThanks,
    }
}
