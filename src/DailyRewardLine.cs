/*
 * Recycles one row of the daily reward list: each frame, once the row's anchored y falls below the
 * popup's botOffSet, the row is shifted and refilled with the next entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DailyRewardLine : MonoBehaviour
{

	public Image RewardImage;

	public TextMeshProUGUI RewardCount;

	public int RewardIndex;

	RectTransform selfRectTransform;

	MenuPopup_DailyReward dailyPopup;

	private void Start()
	{
		if (selfRectTransform == null)
		{
			selfRectTransform = transform as RectTransform;
		}
		if (dailyPopup == null)
		{
			dailyPopup = GameObject.FindObjectOfType<MenuPopup_DailyReward>();
		}
	}

	private void Update()
	{
		if (selfRectTransform != null)
		{
			if (selfRectTransform.anchoredPosition.y < dailyPopup.botOffSet)
				RefreshItSelf();
		}
	}

	public void RefreshItSelf()
	{
		selfRectTransform.anchoredPosition -= new Vector2(0, dailyPopup.botOffSet*2 - dailyPopup.prefabHeight);
		// SetLine runs before the increment, so the row gets entry LastEntryIndex + 1 and the
		// counter then equals that entry.
		dailyPopup.SetLine(this, dailyPopup.LastEntryIndex + 1);
		dailyPopup.LastEntryIndex++;
	}
}
