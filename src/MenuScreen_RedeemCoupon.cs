/*
 * Lets a player redeem a typed coupon at most once per server calendar day. ValidateCoupon first
 * makes sure server time is known, fetching it and retrying itself if not, then checks the day
 * against the last claim. DecodeRedeemCode maps the code's middle character to a reward index
 * using the character rows built in Start. GiveReward then updates the coupon time and, once that
 * succeeds, claims the reward and shows the reward popup.
 */
using Belvinia.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MenuScreen_RedeemCoupon : MenuScreen
{
    public Text CouponText;
    public Text ErrorText;

    private int redeemCodeLength = 5;
    /// <summary>
    /// Thirty characters; a character's position in this array is the value used by both the mirror
    /// check and the row lookup.
    /// </summary>
    private char[] chars = "23456789ABCDEFGHKMNPQRSTUVWXYZ".ToCharArray();
    private List<List<char>> rewards;
    private int rowCount;
    private int amountOfRewards = 7;

    private void Start()
    {
         amountOfRewards = Singleton<GameDataManager>.Instance.EconomyData.CouponsReward.Count;
        // Integer division: with 30 characters and 7 rewards, rowCount is 4, so row i begins at
        // character i * 4.
        rowCount = Mathf.FloorToInt(chars.Length / amountOfRewards);
        rewards = new List<List<char>>();
        for (int i = 0; i < amountOfRewards; i++)
        {
            rewards.Add(chars.Skip(i * rowCount).Take(i * rowCount + rowCount).ToList());
        }

    }
    public override void BackButtonClicked()
    {
        MenusScreensManager.Instance.OpenScreenWithName(MenusScreensManager.Instance.PreviousScreenForBackButton);
    }

    public void ValidateCoupon()
    {
        string s = CouponText.text.ToUpperInvariant();
        if (ServerTime.IsUpdated)
        {
            DateTime dateServer = DateTime.ParseExact(ServerTime.Now.ToString("O"), "O", CultureInfo.InvariantCulture);
            TimeSpan timeElapsed = ServerTime.Now - Singleton<GameDataManager>.Instance.PlayerData.LastDailyCouponTime;
            // A claim is allowed only when the last claim lies in the past and on a different day
            // of the year than the server's current date.
            if (timeElapsed.TotalSeconds > 0 && dateServer.DayOfYear != Singleton<GameDataManager>.Instance.PlayerData.LastDailyCouponTime.DayOfYear)
            {
                if (s.Length > 0)
                {
                    int index = DecodeRedeemCode(s);
                    if (index >= 0 && index < Singleton<GameDataManager>.Instance.EconomyData.CouponsReward.Count)
                    {
                        ErrorText.text = string.Empty;
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
                        // The Loading popup stays up until one of GiveReward's success or error
                        // callbacks pops it.
                        GiveReward(Singleton<GameDataManager>.Instance.EconomyData.CouponsReward[index]);
                    }
                    else
                    {
                        ErrorText.text = Localization.Get("INVALID_COUPON");
                    }
                }
                else
                {
                    ErrorText.text = Localization.Get("INVALID_COUPON");
                }
            }
            else
            {
                ErrorText.text = Localization.Get("CANT_REDEEM_COUPON");
            }
        }
        else
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            // Server time is not known yet, so a Loading popup covers the fetch. On success the
            // method calls itself again; on failure the popup is simply removed.
            Singleton<BelviniaManager>.Instance.GetTime(() =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                ValidateCoupon();
            },
            () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    private int DecodeRedeemCode(string code)
    {
        // For a five-character code middleIndex is 2, so the character at index 2 selects the
        // reward.
        int middleIndex = Mathf.FloorToInt(code.Length / 2);
        int date = -1;
        for (int i = 0; i < rewards.Count; i++)
        {
            List<char> l = rewards[i];
            for (int j = 0; j < l.Count; j++)
            {
                if (l[j] == code[middleIndex])
                {
                    // There is no break, so when the middle character appears in several rows, the
                    // last matching row index is kept.
                    date = i;
                }
            }
        }

        bool countFailed = false;
        for (int i = 0; i < middleIndex; i++)
        {
            char first = code[i];
            char second = code[code.Length - i - 1];
            int firstIndex = Array.IndexOf(chars, first);
            int secondIndex = Array.IndexOf(chars, second);
            if (firstIndex == -1 || secondIndex == -1)
            {
                countFailed = true;
            }
            // Each mirrored pair must have positions summing to 29. For example, '2' (0) pairs
            // with 'Z' (29) and '3' (1) pairs with 'Y' (28), so "23?YZ" passes this check. A
            // character outside the alphabet has index -1 and fails.
            if (firstIndex + secondIndex != (chars.Length - 1))
            {
                countFailed = true;
            }
        }

        if (!countFailed && date >= 0)
        {
            return date;
        }
        return -1;
    }

    private void GiveReward(EconomyStaticData.DailyReward reward)
    {
        Action errorCallback = () =>
        {
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
        };

        // The claim starts only after UpdateDailyCouponTime succeeds, and a failure at either step
        // only pops the Loading popup.
        Singleton<BelviniaManager>.Instance.UpdateDailyCouponTime(() =>
        {
            Singleton<GameDataManager>.Instance.ClaimReward(reward.Type, reward.Amount, -1, string.Empty,
                                                            () =>
                                                            {
                                                                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                                                                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.CouponReward);
                                                                // The popup just pushed is expected to be the
                                                                // current one, so the cast yields the coupon reward
                                                                // popup.
                                                                MenuPopup_CouponReward pop = (MenuPopup_CouponReward)MenusPopupsManager.Instance.CurrentMenuPopup();
                                                                pop.SetReward(reward);
                                                            }, errorCallback);

        }, errorCallback);
    }
}
