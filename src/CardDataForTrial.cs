using UnityEngine;

/// <summary>
/// 
/// CardDataForTrial
/// 
/// 
/// FR:
/// 
/// Ce script va servir à définir les données nécessaire à l'utilisation en Trial des cartes core de stats.
/// Il faut lui assigner une stat de base (sprinter, rouleur...) ainsi que toutes les autres stat dans les edit values.///
/// Il doit être placé comme un composant directement sur la carte (attention à ne pas toucher aux composants de décision)
/// 
/// </summary>
public class CardDataForTrial : MonoBehaviour 
{
    /// <summary>
    /// The game object prefix, removed from the game object name to get the card name.
    /// </summary>
    public const string gameObjectPrefix = "Card - ";

    #region CardThorData
    /// <summary>
    /// The card data.
    /// </summary>
    private CardData cardData = null;

    /// <summary>
    /// CardDataForTrial Stat class. The only purpose of this class is to be serializabled by Unity so we don't have to auto link
    /// </summary>
    [System.Serializable]
    public class Stat
    {
        /// <summary>
        /// The stat value.
        /// </summary>
        public int statValue = 10;

        public int GetBaseValue()
        {
            return statValue;
        }
    }

    /// <summary>
    /// The sprinter value.
    /// </summary>
    public Stat Sprinter;
    /// <summary>
    /// The climber value.
    /// </summary>
    public Stat Climber;
    /// <summary>
    /// The baroudeur value.
    /// </summary>
    public Stat Baroudeur;
    /// <summary>
    /// The rouleur value.
    /// </summary>
    public Stat Rouleur;

    /// <summary>
    /// The name of the card.
    /// </summary>
    public string cardName = string.Empty;

    /// <summary>
    /// If this card is the card leader
    /// </summary>
    private bool isLeader = false;

    #endregion

    #region SkillGenerator
    /// <summary>
    /// The skill bonus if the boost any stats.
    /// </summary>
    public float SkillBonus_AllStats = 0;
    /// <summary>
    /// The skill bonus if the boost sprint.
    /// </summary>
    public float SkillBonus_Sprint = 0;
    /// <summary>
    /// The skill bonus if the boost climb.
    /// </summary>
    public float SkillBonus_Climb = 0;
    /// <summary>
    /// The skill bonus if the boost stunt.
    /// </summary>
    public float SkillBonus_Stunt = 0;
    /// <summary>
    /// The skill bonus if the boost ride.
    /// </summary>
    public float SkillBonus_Ride = 0;
    #endregion

    /// <summary>
    /// Stat Boost variables (used in the generator)
    /// </summary>
    #region STAT_BOOST
    [Header("Super Power")]
    /// <summary>
    /// Boolean set to true if we want to activate the power on this card
    /// </summary>
    public bool hasPower = false;
    /// <summary>
    /// The boost percentage. Useful to compute the new stat value
    /// </summary>
    public float boostPercentage = 5;
    /// <summary>
    /// The boost sprinter. If this bool is set to true then we boost the stat sprinter
    /// </summary>
    public bool boostSprinter = false;
    /// <summary>
    /// The boost climber. If this bool is set to true then we boost the stat climber
    /// </summary>
    public bool boostClimber = false;
    /// <summary>
    /// The boost baroudeur. If this bool is set to true then we boost the stat baroudeur
    /// </summary>
    public bool boostBaroudeur = false;
    /// <summary>
    /// The boost rouleur. If this bool is set to true then we boost the stat rouleur
    /// </summary>
    public bool boostRouleur = false;
    #endregion


    [Header("Super Power/Conditions")]
    /// <summary>
    /// leaderPower variable.
    /// </summary>
    public bool leaderPower = false;
    /// <summary>
    /// If true, the power is only active while the km done is below powerKmFromStart.
    /// </summary>
    /// <value><c>true</c> if power active only until km from start; otherwise, <c>false</c>.</value>
    public bool powerActiveOnlyUntilKmFromStart = false;
    /// <summary>
    /// The kilometer 1.
    /// </summary>
    public float powerKmFromStart = 5;
    /// <summary>
    /// If true, the power is only active while the km to do is below powerKmBeforeEnd.
    /// </summary>
    public bool powerActiveOnlyAfterKmBeforeEnd = false;
    /// <summary>
    /// The kilometer 2.
    /// </summary>
    public float powerKmBeforeEnd = 5;
    /// <summary>
    /// Usable value. If set to false then the card won't be battleable. This is just a shortcut
    /// Usable can be false for a lot of reason (awaked, healling, trading...)
    /// </summary>
    private bool usable = true;


	/// <summary>
	/// Returns the card data.
	/// </summary>
	/// <returns>The card data.</returns>
	public CardData GetCardData()
	{
		return cardData;
	}

    #region Public functions

    // Only use to give the good name to the card inside the inspector
    [ContextMenu("Process Card name")]
    protected void ProcessCardName()
    {
        // Strips the leading "Card - " by length only, without checking it is there; a name
        // shorter than the prefix makes Remove throw. For example "Card - Alpha" becomes "Alpha".
        cardName = this.gameObject.name.Remove(0, CardDataForTrial.gameObjectPrefix.Length);
    }

    /// <summary>
    /// Init the card data with the card data object.
    /// </summary>
    /// <param name="cd">Cd.</param>
    public void InitWithCardData(CardData cd)
    {
		// Keeps the CardData reference, which GetTotalStatValue later reads; the weakest and
		// strongest stat queries need this to have been called first.
		cardData = cd;
        cardName = cd.CardName;

		// Stat fields are normally filled by Unity serialization, but a card created in code may
		// have them null, so each one is created on demand before being overwritten.
		if (this.Sprinter == null) {
			Sprinter = new Stat ();
		}
		this.Sprinter.statValue = cd.GetTrueStat (CardData.StatType.SPRINTER);

		if (this.Climber == null) {
			this.Climber = new Stat ();
		}
		this.Climber.statValue = cd.GetTrueStat (CardData.StatType.CLIMBER);

		if (this.Baroudeur == null) {
			this.Baroudeur = new Stat ();
		}
		this.Baroudeur.statValue = cd.GetTrueStat (CardData.StatType.BAROUDEUR);

		if (this.Rouleur == null) {
			this.Rouleur = new Stat ();
		}
		this.Rouleur.statValue = cd.GetTrueStat (CardData.StatType.ROULEUR);
    }

	/// <summary>
	/// Sets a value telling the card is a leader or not.
	/// </summary>
	/// <param name="newLeaderState">If set to <c>true</c> new leader state.</param>
	public void SetLeader(bool newLeaderState)
	{
		this.isLeader = newLeaderState;
	}

	/// <summary>
	/// Returns true if card is leader, false else.
	/// </summary>
	/// <returns><c>true</c>, if leader, <c>false</c> otherwise.</returns>
	public bool IsLeader()
	{
		return this.isLeader;
    }

    /// <summary>
    /// Determines if this instance has skill bonus.
    /// </summary>
    /// <returns><c>true</c> if this instance has skill bonus; otherwise, <c>false</c>.</returns>
    public bool HasSkillBonus()
    {
        // Any nonzero bonus counts, including negative ones.
        bool hasBonus = (this.SkillBonus_AllStats != 0 || this.SkillBonus_Sprint != 0
                            || this.SkillBonus_Climb != 0 || this.SkillBonus_Stunt != 0
                            || this.SkillBonus_Ride != 0 );

        return hasBonus;
    }

    /// <summary>
    /// Resets the skill bonus.
    /// </summary>
    public void ResetSkillBonus()
    {
        this.SkillBonus_AllStats = 0;
        this.SkillBonus_Sprint = 0;
        this.SkillBonus_Climb = 0;
        this.SkillBonus_Stunt = 0;
        this.SkillBonus_Ride = 0;
    }

    /// <summary>
    /// Gets the total stat value.
    /// </summary>
    /// <returns>The total stat value.</returns>
    /// <param name="battleStat">Battle stat.</param>
    private float GetTotalStatValue(CardData.StatType battleStat)
    {
        switch (battleStat) {
        case CardData.StatType.SPRINTER:
            // The total is the static base stat plus the all-stats bonus plus the matching
            // single-stat bonus, floored at 0. For example a base of 8 with AllStats -3 and Sprint
            // -7 gives max(0, -2) = 0.
            return Mathf.Max(0, this.cardData.StaticData.baseStatSprinter + this.SkillBonus_AllStats + this.SkillBonus_Sprint);
        case CardData.StatType.CLIMBER:
            return Mathf.Max(0, this.cardData.StaticData.baseStatClimber + this.SkillBonus_AllStats + this.SkillBonus_Climb);
        case CardData.StatType.BAROUDEUR:
            // The baroudeur stat takes the Stunt bonus and the rouleur stat takes the Ride bonus.
            return Mathf.Max(0, this.cardData.StaticData.baseStatBaroudeur + this.SkillBonus_AllStats + this.SkillBonus_Stunt);
        case CardData.StatType.ROULEUR:
            return Mathf.Max(0, this.cardData.StaticData.baseStatRouleur + this.SkillBonus_AllStats + this.SkillBonus_Ride);
        default:
            break;
        }

        // Reached only for a stat type outside the four handled; such a stat counts as 0.
        return 0;
    }

	/// <summary>
	/// Gets the weakest stat of the card.
	/// </summary>
	/// <returns>The weakest stat.</returns>
	public CardData.StatType GetWeakestStat(CardData.StatType battleStat = CardData.StatType.SPRINTER)
	{
        // The search starts from the given stat, so on a tie it is kept; after that ties go to the
        // earliest stat in the order sprinter, climber, baroudeur, rouleur, because only a
        // strictly smaller value replaces the current pick.
        CardData.StatType weakestStat = battleStat;
        float value = GetTotalStatValue(weakestStat);
        
        if (value > GetTotalStatValue(CardData.StatType.SPRINTER)) {
            value = GetTotalStatValue(CardData.StatType.SPRINTER);
            weakestStat = CardData.StatType.SPRINTER;
        }
        if (value > GetTotalStatValue(CardData.StatType.CLIMBER))
        {
            value = GetTotalStatValue(CardData.StatType.CLIMBER);
            weakestStat = CardData.StatType.CLIMBER;
        }
        if (value > GetTotalStatValue(CardData.StatType.BAROUDEUR))
        {
            value = GetTotalStatValue(CardData.StatType.BAROUDEUR);
            weakestStat = CardData.StatType.BAROUDEUR;
        }
		if (value > GetTotalStatValue(CardData.StatType.ROULEUR))
		{
            value = GetTotalStatValue(CardData.StatType.ROULEUR);
            weakestStat = CardData.StatType.ROULEUR;
		}

        return weakestStat;
	}

    /// <summary>
    /// Returns every stat that equals the lowest total, in the order sprinter, climber, baroudeur,
    /// rouleur. It is never empty, because the weakest stat always matches itself.
    /// </summary>
    public System.Collections.Generic.List<CardData.StatType> GetWeakestStatList()
    {
        System.Collections.Generic.List<CardData.StatType> weakestStatList = new System.Collections.Generic.List<CardData.StatType>();
        CardData.StatType value = GetWeakestStat();
        float weakestStat = GetTotalStatValue(value);
        // The exact float comparison works because both sides come from the same computation for
        // the same stat.
        if (GetTotalStatValue(CardData.StatType.SPRINTER) == weakestStat)
            weakestStatList.Add(CardData.StatType.SPRINTER);
        if (GetTotalStatValue(CardData.StatType.CLIMBER) == weakestStat)
            weakestStatList.Add(CardData.StatType.CLIMBER);
        if (GetTotalStatValue(CardData.StatType.BAROUDEUR) == weakestStat)
            weakestStatList.Add(CardData.StatType.BAROUDEUR);
        if (GetTotalStatValue(CardData.StatType.ROULEUR) == weakestStat)
            weakestStatList.Add(CardData.StatType.ROULEUR);
        return weakestStatList;
    }

	public CardData.StatType GetStrongestStat(CardData.StatType battleStat = CardData.StatType.SPRINTER)
	{
        // Mirrors GetWeakestStat: the given stat wins ties, and only a strictly greater value
        // replaces it.
        CardData.StatType strongestStat = battleStat;

        float strongestValue = GetTotalStatValue(strongestStat);

        if (strongestValue < GetTotalStatValue(CardData.StatType.SPRINTER))
        {
            strongestValue = GetTotalStatValue(CardData.StatType.SPRINTER);
            strongestStat = CardData.StatType.SPRINTER;
        }

        if (strongestValue < GetTotalStatValue(CardData.StatType.CLIMBER))
        {
            strongestValue = GetTotalStatValue(CardData.StatType.CLIMBER);
            strongestStat = CardData.StatType.CLIMBER;
        }
        if (strongestValue < GetTotalStatValue(CardData.StatType.BAROUDEUR))
        {
            strongestValue = GetTotalStatValue(CardData.StatType.BAROUDEUR);
            strongestStat = CardData.StatType.BAROUDEUR;
        }
		if (strongestValue < GetTotalStatValue(CardData.StatType.ROULEUR))
		{
            strongestValue = GetTotalStatValue(CardData.StatType.ROULEUR);
            strongestStat = CardData.StatType.ROULEUR;
		}

        return strongestStat;
	}

	/// <summary>
	/// Returns true if the power is active and its leader and distance conditions are met
	/// </summary>
	public bool HasPowerEffectOnSetup()
	{
		// The card must have a power and also be usable; the leader and each distance condition
		// apply only when their flag is set.
		if (this.hasPower && IsUsable() && (!this.leaderPower || IsLeader()))
		{
			// Strictly below: at exactly powerKmFromStart km done, the power is already off.
			if (!this.powerActiveOnlyUntilKmFromStart || TrialController.Instance.GetKmDone() < powerKmFromStart)
			{
				// Despite the field name, this checks that the km remaining is strictly below
				// powerKmBeforeEnd. For example with 5 set, the power is active only in the last 5
				// km.
				if (!this.powerActiveOnlyAfterKmBeforeEnd || TrialController.Instance.GetKmToDo() < powerKmBeforeEnd)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns true if the power affect the card during the climb. false otherwise
	/// </summary>
	public bool HasPowerEffectOnBattle()
	{
		return false;
	}

	/// <summary>
	/// Reports only whether this stat is flagged for boosting; hasPower, usability and the distance
	/// checks are handled separately in HasPowerEffectOnSetup.
	/// </summary>
	public bool HasPowerEffectOnStatType(CardData.StatType st)
	{
		bool ret = false;
		switch (st) {
		case CardData.StatType.SPRINTER:
			ret = boostSprinter;
			break;
		case CardData.StatType.CLIMBER:
			ret = boostClimber;
			break;
		case CardData.StatType.BAROUDEUR:
			ret = boostBaroudeur;
			break;
		case CardData.StatType.ROULEUR:
			ret = boostRouleur;
			break;
		default:Debug.LogError("Unknown stat : "+st);
			break;
		}
		return ret;
	}

	/// <summary>
	/// Returns the same percentage whatever stat is asked for.
	/// </summary>
	public float GetPowerPercentageEffectOnStatType(CardData.StatType st)
	{
		return boostPercentage ;
	}

	#region Usability and base stats

	/// <summary>
	/// Determines if this instance is usable.
	/// </summary>
	/// <returns><c>true</c> if this instance is usable; otherwise, <c>false</c>.</returns>
	public bool IsUsable()
	{
		return this.usable;
	}
        
    /// <summary>
    /// Sets if usable.
    /// </summary>
    /// <param name="isUsable">If set to <c>true</c> is usable.</param>
    public void SetUsable(bool isUsable)
    {
        this.usable = isUsable;
    }

    /// <summary>
    /// Returns the base value of the given stat
    /// </summary>
    /// <param name="st">St.</param>
    public int GetBaseStatValue(CardData.StatType st)
    {
        // The value 10 is returned only for an unknown stat type, after logging. It matches the
        // default statValue.
        int value = 10;

        switch (st) {
        case CardData.StatType.SPRINTER:
            // These read the per-card values set by InitWithCardData or the inspector, not the
            // static base stats plus bonuses used by GetTotalStatValue.
            value = this.Sprinter.GetBaseValue();
            break;
        case CardData.StatType.CLIMBER:
            value = this.Climber.GetBaseValue();
            break;
        case CardData.StatType.BAROUDEUR:
            value = this.Baroudeur.GetBaseValue();
            break;
        case CardData.StatType.ROULEUR:
            value = this.Rouleur.GetBaseValue();
            break;
        default:
            Debug.LogError("Unknown stat : " + st);
            break;
        }

        return value;
    }

	public int GetStatSprinterValue()
	{
        return this.Sprinter.GetBaseValue();
	}

	public int GetStatRouleurValue()
	{
        return this.Rouleur.GetBaseValue();
	}

	public int GetStatBaroudeurValue()
	{
        return this.Baroudeur.GetBaseValue();
	}

	public int GetStatClimberValue()
	{
        return this.Climber.GetBaseValue();
	}

	#endregion

	#endregion
}
