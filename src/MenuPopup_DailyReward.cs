using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents the daily reward popup.
/// </summary>
public class MenuPopup_DailyReward : MenuPopup
{
    // Fields

    /// <summary>
    /// Will be "Rank" for us.
    /// </summary>
    public Text RankText;

    /// <summary>
    /// Will be the name of the rank.
    /// </summary>
    public Text RankValueText;

    /// <summary>
    /// Number of reward the player will be rewarded with after a spin.
    /// </summary>
    public Text RewardCountText;

    /// <summary>
    /// Associated rank.
    /// </summary>
    private EconomyStaticData.RankDailyReward rankDailyReward;

    /// <summary>
    /// Daily reward.
    /// </summary>
    private EconomyStaticData.DailyReward reward;

    /// <summary>
    /// How fast the slots will rotate.
    /// </summary>
    public float MaxRotationSpeed = 500.0f;
    /// <summary>
    /// Only MaxRotationSpeed is set on Start; SlowSlots lowers RotationSpeed each frame after the
    /// claim succeeds, until it reaches MinRotationSpeed.
    /// </summary>
    public float RotationSpeed = 500.0f;
    public float RotationSpeedDeceleration = 150.0f;
    /// <summary>
    /// Once the speed is clamped to this floor, centering starts, so this value sets how fast the
    /// last slots pass before they stop.
    /// </summary>
    public float MinRotationSpeed = 125.0f;

    /// <summary>
    /// Reference of close button in order to enable it when it is needed.
    /// </summary>
    public GameObject CloseButton;

    /// <summary>
    /// Reference to the light effect to disable it when it is needed.
    /// </summary>
    public GameObject LightEffect;

    /// <summary>
    /// The button user has to click in order to be rewarded.
    /// </summary>
    public Button SpinButton;

    /// <summary>
    /// The height of the prefab
    /// </summary>
    public float prefabHeight = 125.0f;

    // Unity Fields

    // Animations

    /// <summary>
    /// Animator of the arrow.
    /// </summary>
    public Animator ArrowAnimator;

    /// <summary>
    /// The animation clip played when the spinning button is clicked.
    /// </summary>
    public AnimationClip ArrowAnimation;

    /// <summary>
    /// Particle emitter of spark, when the spinning button is clicked.
    /// </summary>
    public ParticleSystem SparkEffect;

    // Images

    /// <summary>
    /// Changes sprite accordingly to the reward will be displayed.
    /// </summary>
    public Image RewardImage;

    /// <summary>
    /// Badge of the rank the player is into.
    /// </summary>
    public Image BadgeImage;

    /// <summary>
    /// Sprite of the reward.
    /// </summary>
    public Sprite SoftCurrencyReward;
    public Sprite HardCurrencyReward;
    public Sprite NormalGachaReward;
    public Sprite SuperGachaReward;
    public Sprite HyperGachaReward;

    /// <summary>
    /// The different badges according to player rank.
    /// </summary>
    public Sprite[] BadgeSprites;
    
    public GameObject LinePrefab;
    public RectTransform SlotsContainer;

    /// <summary>
    /// Vertical position of the first slot line; line i sits at botOffSet + i * prefabHeight, e.g.
    /// line 3 at botOffSet + 375 with the default height.
    /// </summary>
    public float botOffSet;

    /// <summary>
    /// Number of slot lines the container can contain.
    /// </summary>
    private int minMaxLines = 7;
    
    /// <summary>
    /// Contains the sequence of game objects as displayed in the container.
    /// </summary>
    public List<GameObject> SlotLines = new List<GameObject>();

    /// <summary>
    /// Index to the last Reward GO that was in the queue.
    /// </summary>
    public int LastEntryIndex = 3;

    /// <summary>
    /// Duration of the prize sliding from one to another.
    /// </summary>
    private float switchPrizeDuration = 0.15f;

    /// <summary>
    /// Minimum sliding prize duration.
    /// </summary>
    private float minSwitchPrizeDuration = 2.0f;

    // Rewarding and locking variables
    private bool hasBeenRewarded = false;
    /// <summary>
    /// Once set, SlowSlots stops decelerating and keeps calling CenterOnRewardIndex every frame
    /// until the wanted reward is under the arrow.
    /// </summary>
    private bool centering = false;

    /// <summary>
    /// Stores the reward index that is currently displayed in the wheel slots.
    /// </summary>
    private int rewardIndex = 0;

    /// <summary>
    /// The wanted reward.
    /// </summary>
    private int wantedIndex = 0;

    /// <summary>
    /// Did the user click on this reward ?
    /// </summary>
    private bool rewardClicked = false;

    /// <summary>
    /// Did the user claim the reward ?
    /// </summary>
    private bool rewardClaimed = false;

    private int rank;

    // Methods

    /// <summary>
    /// Associated enumerator.
    /// </summary>
    protected override IEnumerator InternalAnimationToDisplay()
    {
        // The rank is an index into both RanksDailyReward and BadgeSprites, so it is
        // bounds-checked against each list separately.
        rank = Singleton<GameDataManager>.Instance.PlayerData.GetTotalHonorPointsRank();
        this.RankValueText.text = Localization.Get(string.Format("GLOBAL_RANK_{0}", this.rank));

        if (this.rank < Singleton<GameDataManager>.Instance.EconomyData.RanksDailyReward.Count)
        {
            this.SetRewards(Singleton<GameDataManager>.Instance.EconomyData.RanksDailyReward[this.rank]);
        }
        else
        {
            // A rank past the end of the table falls back to the first rank's rewards instead of
            // throwing.
            this.SetRewards(Singleton<GameDataManager>.Instance.EconomyData.RanksDailyReward[0]);
        }

        if (this.rank < this.BadgeSprites.Length)
        {
            this.BadgeImage.sprite = this.BadgeSprites[this.rank];
        }

        yield return null;
    }

    /// <summary>
    /// Initialization.
    /// </summary>
    /// <param name="rankDailyReward">Associated rank.</param>
    public void SetRewards(EconomyStaticData.RankDailyReward rankDailyReward)
    {
        this.rankDailyReward = rankDailyReward;
        this.rewardClicked = false;

        // Clears the list but does not destroy any earlier line objects, so calling this twice
        // leaves the old lines in the container.
        this.SlotLines.Clear();

        for (int i = 0; i < this.minMaxLines; i++)
        {
			GameObject lineGO = GameObject.Instantiate (this.LinePrefab);
			lineGO.name = string.Format ("DailyRewardLine_{0}", i);

            DailyRewardLine line = lineGO.GetComponent<DailyRewardLine>();

            if (line != null)
            {
                //i % rankDailyReward.DailyRewards.Count makes the Su, Gem, Normal cycle always happened
                this.SetLine(line, i % rankDailyReward.DailyRewards.Count);
                this.SlotLines.Add(lineGO);

				lineGO.transform.SetParent(this.SlotsContainer, false);
				RectTransform lineRect = lineGO.transform as RectTransform;
				// Lines are stacked upward one prefab height apart; UpdateSlots then moves them
				// all down together.
				lineRect.anchoredPosition = new Vector2(0.0f, this.botOffSet + i * this.prefabHeight);
            }
        }

        //Variable to know which one is the last slot
        this.LastEntryIndex = (this.minMaxLines - 1) % rankDailyReward.DailyRewards.Count;
    }

	public void UpdateSlots()
	{
		for (int i = 0; i < this.SlotLines.Count; i++)
		{
			RectTransform slotRect = this.SlotLines [i].transform as RectTransform;
			// The movement depends on frame time, so the reels scroll at RotationSpeed units per
			// second whatever the frame rate.
			slotRect.anchoredPosition -= new Vector2 (0.0f, this.RotationSpeed * Time.deltaTime);
		}
    }

	public void OffSetAllSlots(float offSet, float AnimationDuration = 0.0f)
	{
		for (int i = 0; i < this.SlotLines.Count; i++) 
		{
			RectTransform slotRect = this.SlotLines [i].transform as RectTransform;
			// Tweens from localPosition, not anchoredPosition, so the offset is applied in local
			// space.
			LeanTween.move (slotRect, slotRect.localPosition + new Vector3 (0.0f , offSet), AnimationDuration);
		}
	}

    /// <summary>
    /// Slows down the prize switching.
    /// </summary>
    public void SlowSlots()
    {
		// This check comes first so that, once centering has begun, no more deceleration happens.
		if (this.centering)
		{	
			this.CenterOnRewardIndex (this.wantedIndex);
		} 
		else
		{
			this.RotationSpeed -= this.RotationSpeedDeceleration * Time.deltaTime;

			if (this.RotationSpeed < this.MinRotationSpeed) 
			{
				this.RotationSpeed = this.MinRotationSpeed;
				this.CenterOnRewardIndex (wantedIndex);
			} 
			else 
			{
				// The arrow animation and the spark rate follow the reel speed: 500 / 125 * 0.5
				// gives speed 2 and 12.5 sparks per second.
				this.ArrowAnimator.speed = 0.5f * RotationSpeed / prefabHeight;
				this.SparkEffect.emissionRate = ArrowAnimator.speed * 25 / 4;
			}
		}
    }

    public void CenterOnRewardIndex(int index)
    {
        // Guard so the snap tween and the close button happen only once, even though Update keeps
        // calling this.
        if (hasBeenRewarded)
        {
            return;
        }

		this.centering = true;

        // Stops only when the line nearest y = 0 shows the wanted reward; otherwise the reels keep
        // turning at minimum speed.
        if (this.GetRewardIndexOfClosestToCenterSlot() == index)
        {
            this.RotationSpeed = 0.0f;
            this.ArrowAnimator.speed = 0.0f;
            this.ArrowAnimator.enabled = false;
            this.SparkEffect.emissionRate = 0.0f;

			LeanTween.rotateZ(ArrowAnimator.gameObject, 0, 0.5f);

			// The snap moves every line by the same amount, so the winning line lands exactly on y
			// = 0.
			float offSet = -1* (this.SlotLines [GetSlotIndexOfClosestToCenterSlot ()].transform as RectTransform).anchoredPosition.y;

			this.OffSetAllSlots (offSet, 1.0f);

            this.hasBeenRewarded = true;
            this.CloseButton.SetActive(true);
        }
    }

    /// <summary>
    /// Callback when spinning button is clicked.
    /// </summary>
    public void RewardClicked()
    {
        // Disabled before the rewardClicked check so that repeated taps during the request cannot
        // start a second spin.
        this.SpinButton.interactable = false;

        if (!this.rewardClicked)
        {
            this.rewardClicked = true;

            this.ArrowAnimator.enabled = true;
            this.ArrowAnimator.speed = 0.5f * RotationSpeed / prefabHeight;
            this.SparkEffect.Play();

            // random [0:1
            float random = UnityEngine.Random.Range(0.0f, 1.0f);
            Debug.Log("random = " + random);

            if (rankDailyReward.DailyRewards != null)
            {
                for (int i = 0; i < rankDailyReward.DailyRewards.Count; i++)
                {
                    // Each Probability is compared against one draw in [0,1], so the values must
                    // be cumulative and in rising order; the first entry whose value covers the
                    // draw wins.
                    if (random <= rankDailyReward.DailyRewards[i].Probability)
                    {
                        GiveReward(rankDailyReward.DailyRewards[i]);
                        wantedIndex = i;
                        return;
                    }
                }

                // If no threshold covers the draw, the first reward is given but wantedIndex is
                // not updated.
                GiveReward(rankDailyReward.DailyRewards[0]);
            }
        }
    }

    /// <summary>
    /// Callback when all the slides of the machine have passed and that the reward is displayed.
    /// </summary>
    public void OkClicked()
    {
        Singleton<AudioManager>.Instance.PlaySound(AudioManager.SoundKey.Default, false);
        MenusPopupsManager.Instance.PopPopupOnStack();
    }

    /// <summary>
    /// Gives the reward to player
    /// </summary>
    private void GiveReward(EconomyStaticData.DailyReward reward)
    {
        this.reward = reward;

        // Adds the reward
        System.Action errorCallback = delegate ()
        {
            // Display error
            Debug.LogError("failed");
            // On failure the reels stop scrolling and the close button appears; rewardClaimed
            // stays false, so no deceleration starts.
            this.rewardClicked = false;
            this.switchPrizeDuration = 0.15f;
            this.CloseButton.SetActive(true);
        };


        // Then, asserts that the device time is right by updating local time
        Singleton<BelviniaManager>.Instance.UpdateDailyRewardTime(delegate () 
        {
            // The claim is sent only after the daily reward time update succeeds, and the reels
            // only slow down once the claim has succeeded.
            Singleton<GameDataManager>.Instance.ClaimReward(reward.Type, reward.Amount, -1, string.Empty,
            delegate ()
            {
                this.rewardClaimed = true;
                Debug.LogError("success");
            }, errorCallback);
        }, errorCallback);
    }

    /// <summary>
    /// Initialization of the elements in the slider.
    /// </summary>
    public void SetLine(DailyRewardLine rewardLine, int rewardToDisplayIndex)
    {
        // This modulo runs before the null check below, so a null DailyRewards list throws here.
        rewardToDisplayIndex = rewardToDisplayIndex % rankDailyReward.DailyRewards.Count;

        if (rankDailyReward.DailyRewards != null)
        {
            rewardLine.RewardCount.text = String.Format("{0} x ", rankDailyReward.DailyRewards[rewardToDisplayIndex].Amount);
            rewardLine.RewardIndex = rewardToDisplayIndex;

            switch (rankDailyReward.DailyRewards[rewardToDisplayIndex].Type)
            {
                case RewardType.HardCurrency:
                    rewardLine.RewardImage.sprite = HardCurrencyReward;
                    break;

                case RewardType.SoftCurrency:
                    rewardLine.RewardImage.sprite = SoftCurrencyReward;
                    break;

                case RewardType.HyperGacha:
                    rewardLine.RewardImage.sprite = HyperGachaReward;
                    break;

                case RewardType.SuperGacha:
                    rewardLine.RewardImage.sprite = SuperGachaReward;
                    break;

                case RewardType.NormalGacha:
                    rewardLine.RewardImage.sprite = NormalGachaReward;
                    break;

                // A None entry leaves the line with its prefab sprite.
                case RewardType.None:
                    Debug.LogWarning("Should not be here");
                    break;
            }
        }
    }

    /// <summary>
    /// Update
    /// </summary>
    void Update()
    {
        if (this.rewardClaimed)
        {
            // Runs before UpdateSlots in the same frame, so the reduced speed is used straight
            // away.
            SlowSlots();
        }

        if (this.rewardClicked)
        {
            this.UpdateSlots();
        }
    }

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        this.RotationSpeed = this.MaxRotationSpeed;
    }

    private int GetSlotIndexOfClosestToCenterSlot()
    {
        //chercher Y abs le plus faible
        float yClosestToZero = 1000f;
        // Stays -1 if there are no lines or if every line is 1000 or more from zero, and callers
        // then index out of range.
        int slotGetClosestIndex = -1;
        for (int i = 0; i < this.SlotLines.Count; i++)
        {
            RectTransform slotRect = this.SlotLines[i].transform as RectTransform;
            if (Mathf.Abs(slotRect.anchoredPosition.y) < yClosestToZero)
            {
                yClosestToZero = Mathf.Abs(slotRect.anchoredPosition.y);
                slotGetClosestIndex = i;
            }
        }

        return slotGetClosestIndex;
    }

    private int GetRewardIndexOfClosestToCenterSlot()
    {
        return this.SlotLines[GetSlotIndexOfClosestToCenterSlot()].GetComponent<DailyRewardLine>().RewardIndex;
    }
}
