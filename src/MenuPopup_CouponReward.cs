using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Coupon reward popup
/// </summary>
public class MenuPopup_CouponReward : MenuPopup
{
    public Text RankText;                                               ///< Rank text
    public Text RewardCountText;                                        ///< Number of reward for the concerned type
    private EconomyStaticData.DailyReward reward;          ///< Assigned daily reward
    public GameObject CloseButton;                                      ///< close button
    public GameObject LightEffect;	                                  ///< light effect for get better reward popup
	public Image RewardImage;	                                      ///< displaying reward icon	
	public Sprite SoftCurrencyReward;	                              ///< soft currency icon
	public Sprite HardCurrencyReward;	                              ///< hard currency icon
	public Sprite NormalGachaReward;	                              ///< normal gacha icon
	public Sprite SuperGachaReward;	                                  ///< super gacha icon
	public Sprite HyperGachaReward;	                                  ///< hyper gacha icon
	
	/// <summary>
    /// Sets the reward.
    /// </summary>
    /// <param name="rankDailyReward">Rank daily reward</param>
    public void SetReward(EconomyStaticData.DailyReward rankDailyReward)
    {
        this.reward = rankDailyReward;
		
		// RewardType.None only logs a warning and keeps the previous sprite, but the amount is
		// still shown.
		switch (reward.Type)
		{
			case RewardType.HardCurrency:
				RewardImage.sprite = HardCurrencyReward;
				break;
			case RewardType.SoftCurrency:
				RewardImage.sprite = SoftCurrencyReward;
				break;				
			case RewardType.HyperGacha:
				RewardImage.sprite = HyperGachaReward;
				break;
			case RewardType.SuperGacha:
				RewardImage.sprite = SuperGachaReward;
				break;		
			case RewardType.NormalGacha:
				RewardImage.sprite = NormalGachaReward;
				break;			
			case RewardType.None:
				Debug.LogWarning("Should not be here");
				break;		
		}
		
        RewardCountText.text = "x " + this.reward.Amount;
    }

    /// <summary>
    /// Ok button hit
    /// </summary>
    public void OkClicked()
    {
      AudioManager.Instance.PlaySound(AudioManager.SoundKey.Default);
      MenusPopupsManager.Instance.PopPopupOnStack();
    }
}
