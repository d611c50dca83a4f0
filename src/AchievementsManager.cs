/*
 * Tracks player achievements as named properties, the achievements built on them and five global
 * counters that feed the tiered achievements. Game code calls AddValue or SetValue with either a
 * property name or a CounterType. Property changes unlock an achievement once the server update
 * succeeds. Counter changes send the new total to the server, and its success callback stores the
 * counter and runs CheckAchievements for that counter. Each unlock is reported to the Social API
 * through UpdateAchievementToSocialAPI, and SyncAchievement writes server progress back into local
 * state. Init must run once before any other call so that the four dictionaries are filled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AchievementsManager : Singleton<AchievementsManager>
{
	/// <summary>
	/// How a Property compares its current value with its activation value. The greater and less
	/// variants are inclusive (&gt;= and &lt;=), and they also decide whether Property.SetValue may
	/// move the stored value down or up.
	/// </summary>
	public enum ActiveType
	{
		ACTIVE_IF_GREATER_THAN,
		ACTIVE_IF_LESS_THAN,
		ACTIVE_IF_EQUALS_TO,

	}

	/// <summary>
	/// Names the shared counters kept in DGlobalCounters. None marks a property or achievement that
	/// uses its own local value instead of a counter, and it is also the enum default.
	/// </summary>
	public enum CounterType
	{
		None,
		NbCardsInCollection,
		NbStageWon,
		CoinsSpend,
		NbTraining,
		NbGachaDrawn
	}

	/// <summary>
	/// Property name to Property, filled by DefineProperty and DefineGlobalProperty. Dictionary.Add
	/// throws on a repeated name, so each name can be defined only once.
	/// </summary>
	Dictionary<string, Property> DProperties;
	/// <summary>
	/// Achievement id to Achievement. DefineAchievement rejects a repeated id with a warning, and
	/// the check and sync loops walk this map.
	/// </summary>
	Dictionary<string, Achievement> DAchievements;
	/// <summary>
	/// Property name to the id of the single achievement built on it. SetValue(string, int) uses it
	/// to find the achievement to test, and Add throws if two achievements share one property.
	/// </summary>
	Dictionary<string, string> DPropertyToAchievement;
	/// <summary>
	/// Counter values stored as UInt32 and read back as int through GetGlobalCounterValue. Every
	/// global-counter Property of one CounterType reads the same entry, so one update moves all of
	/// that counter's tiers at once.
	/// </summary>
	Dictionary<CounterType, UInt32> DGlobalCounters;

	/// <summary>
	/// A named condition: a value plus a comparison against activationValue. With useGlobalCounter
	/// set, IsActive ignores the local value and reads the manager's counter for counterType.
	/// </summary>
	public class Property
	{
		public const string ConnectFb = "ConnectFb";
		public const string ShareFb = "ShareFb";
		public const string InviteFriend = "InviteFriend";
		public const string BuySuperGacha = "BuySuperGacha";
		public const string GetCard_Common = "GetCard_Common";
		public const string GetCard_Uncommon = "GetCard_Uncommon";
		public const string GetCard_Rare = "GetCard_Rare";
		public const string GetCard_SuperRare = "GetCard_SuperRare";
		public const string GetCard_UltraRare = "GetCard_UltraRare";
		public const string GetCard_Epic = "GetCard_Epic";
		public const string GetCard_Legendary = "GetCard_Legendary";
		public const string WinCards_1 = "WinCards_1";
		public const string WinCards_7 = "WinCards_7";
		public const string WinCards_10 = "WinCards_10";
		public const string WinCards_15 = "WinCards_15";
		public const string WinCards_20 = "WinCards_20";
		public const string WinCards_25 = "WinCards_25";
		public const string WinCards_30 = "WinCards_30";
		public const string WinStage_1 = "WinStage_1";
		public const string WinStage_5 = "WinStage_5";
		public const string WinStage_20 = "WinStage_20";
		public const string WinStage_50 = "WinStage_50";
		public const string WinStage_100 = "WinStage_100";
		public const string WinStage_250 = "WinStage_250";
		public const string WinStage_1000 = "WinStage_1000";
		public const string DrawGacha_1 = "DrawGacha_1";
		public const string DrawGacha_5 = "DrawGacha_5";
		public const string DrawGacha_20 = "DrawGacha_20";
		public const string DrawGacha_50 = "DrawGacha_50";
		public const string DrawGacha_100 = "DrawGacha_100";
		public const string DrawGacha_250 = "DrawGacha_250";
		public const string DrawGacha_1000 = "DrawGacha_1000";
		public const string CardCommonMax = "CardCommonMax";
		public const string CardUncommonMax = "CardUncommonMax";
		public const string CardRareMax = "CardRareMax";
		public const string CardSuperRareMax = "CardSuperRareMax";
		public const string CardUltraRareMax = "CardUltraRareMax";
		public const string CardEpicMax = "CardEpicMax";
		public const string CardLegendaryMax = "CardLegendaryMax";
		public const string SpendCoins_10 = "SpendCoins_10";
		public const string SpendCoins_1000 = "SpendCoins_1000";
		public const string SpendCoins_10000 = "SpendCoins_10000";
		public const string SpendCoins_50000 = "SpendCoins_50000";
		public const string SpendCoins_100000 = "SpendCoins_100000";
		public const string SpendCoins_500000 = "SpendCoins_500000";
		public const string SpendCoins_1000000 = "SpendCoins_1000000";
		public const string Training_1 = "Training_1";
		public const string Training_5 = "Training_5";
		public const string Training_10 = "Training_10";
		public const string Training_25 = "Training_25";
		public const string Training_50 = "Training_50";
		public const string Training_100 = "Training_100";


		AchievementsManager manager;
		string name;
		/// <summary>
		/// The local value, kept to a maximum or minimum by SetValue. Properties built on a global
		/// counter still store it, but IsActive never reads it.
		/// </summary>
		int value;
		ActiveType activation;
		int activationValue;
		int initialValue;
		/// <summary>
		/// Left at None by the local-value constructor, which is how Achievement tells local
		/// properties from counter ones.
		/// </summary>
		CounterType counterType;
		bool useGlobalCounter;
		
		/// <summary>
		/// Counter-backed property. Its progress lives in the manager's DGlobalCounters, and the
		/// stored value stays at 0.
		/// </summary>
		public Property(AchievementsManager _mgr, string _name, CounterType _counter, ActiveType _activation, int _activationValue)
		{
			manager = _mgr;
			name = _name;
			counterType = _counter;
			activation = _activation;
			activationValue = _activationValue;
			initialValue = 0;
			useGlobalCounter = true;
		}
		/// <summary>
		/// Local-value property. counterType is not assigned, so it stays None. The constructor
		/// stores initialValue but does not copy it into value, which starts at 0.
		/// </summary>
		public Property(AchievementsManager _mgr, string _name, int _initialValue, ActiveType _activation, int _activationValue)
		{
			manager = _mgr;
			name = _name;
			activation = _activation;
			activationValue = _activationValue;
			initialValue = _initialValue;
			useGlobalCounter = false;
		}

		public int Value { get { return value; } }
		public ActiveType Activation { get { return activation; } }
		public int ActivationValue { get { return activationValue; } }


		public CounterType GetCounterType() { return counterType; }
		
		/// <summary>
		/// Only allows values that move toward activation. GREATER_THAN keeps the larger value and
		/// LESS_THAN the smaller one, while EQUALS_TO takes any value. Example: with GREATER_THAN
		/// and value 5, SetValue(3) leaves 5 and SetValue(8) stores 8.
		/// </summary>
		public void SetValue(int _value)
		{
			switch(activation)
			{
				case ActiveType.ACTIVE_IF_GREATER_THAN:
					_value = (_value > value ? _value : value);
					break;
				case ActiveType.ACTIVE_IF_LESS_THAN:
					_value = (_value < value ? _value : value);
					break;
			}
			value = _value;
		}

		/// <summary>
		/// A counter-backed property reads its counter through the manager that was passed to its
		/// constructor. Example: WinStage_5 with NbStageWon at 5 gives 5 &gt;= 5, so it is active.
		/// </summary>
		public bool IsActive()
		{
			bool active = false;
			int currentValue = value;
			if(useGlobalCounter)
				currentValue = manager.GetGlobalCounterValue(counterType);

			switch(activation)
			{
				case ActiveType.ACTIVE_IF_EQUALS_TO:
					active = (currentValue == activationValue);
					break;
				case ActiveType.ACTIVE_IF_LESS_THAN:
					active = (currentValue <= activationValue);
					break;
				case ActiveType.ACTIVE_IF_GREATER_THAN:
					active = (currentValue >= activationValue);
					break;
			}
			return active;
		}
		
	}

	/// <summary>
	/// One unlockable entry: its properties, an unlocked flag, a Google Play id used for Social
	/// reports, and a counter tag copied from its first counter-backed property.
	/// </summary>
	public class Achievement
	{
		string id;
		string googleId;
		List<Property> LProperties;
		bool unlocked;
		/// <summary>
		/// Stays None when no property uses a counter. CheckAchievements with a specific counter
		/// then skips this achievement.
		/// </summary>
		CounterType counterTag;

		/// <summary>
		/// The tag comes from the first property whose counter type is not None. Later counter
		/// properties in the list are ignored for tagging.
		/// </summary>
		public Achievement(string _id, List<Property> _LProperties)
		{
			id = _id;
			LProperties = _LProperties;
			unlocked = false;
			
			for(int i = 0; i < _LProperties.Count; i++)
			{
				if(_LProperties[i].GetCounterType() != CounterType.None)
				{
					counterTag = _LProperties[i].GetCounterType();
					break;
				}
			}
			
		}

		public Achievement(string _id, Property _property)
		{
			id = _id;
			LProperties = new List<Property>();
			LProperties.Add(_property);
			unlocked = false;

			if(_property.GetCounterType() != CounterType.None)
			{
				counterTag = _property.GetCounterType();
			}
		}

		public string Id { get{ return id; } }

		public string GoogleId { 
			get { return googleId;} 
			set { googleId = value;}
		}

		public bool Unlocked { 
			get { return unlocked;}
			set { unlocked = value;}
		}

		public CounterType CounterTag { get { return counterTag; } }

		public List<Property> GetProperties() { return LProperties; }

		/// <summary>
		/// Counter achievements read the counter through the Singleton instance, not through the
		/// manager held by their Property. Other achievements return 0.
		/// </summary>
		public int GetCounterProgress()
		{
			if(IsUsingGlobalCounter())
			{
				return Singleton<AchievementsManager>.Instance.GetGlobalCounterValue(LProperties[0].GetCounterType());
			}
			else
				return 0;
		}

		/// <summary>
		/// Progress for logging: the raw counter for counter achievements, and 1 or 0 from the
		/// unlocked flag for the others. Example: ACHIEV_WIN_3 with NbStageWon 37 returns 37.
		/// </summary>
		public int GetProgress()
		{
			if(IsUsingGlobalCounter())
			{
				return Singleton<AchievementsManager>.Instance.GetGlobalCounterValue(LProperties[0].GetCounterType());
			}
			else
			{
				if(unlocked)
					return 1;
				else
					return 0;
			}
		}

		/// <summary>
		/// The target that pairs with GetProgress: the property's activation value for counter
		/// achievements, and 1 otherwise. Example: ACHIEV_WIN_3 returns 50.
		/// </summary>
		public int GetUnlockingProgress()
		{
			if(IsUsingGlobalCounter()) {
				return LProperties[0].ActivationValue;
			} else {
				return 1;
			}
		}

		/// <summary>
		/// True only for an achievement with exactly one property that is counter-backed. Every
		/// achievement Init defines has one property, so the counter type alone decides.
		/// </summary>
		public bool IsUsingGlobalCounter()
		{
			return (LProperties.Count == 1 && LProperties[0].GetCounterType() != CounterType.None);
		}

		/// <summary>
		/// Sets the flag only. It never reports to the Social API, never relocks, and leaves other
		/// counters' achievements alone.
		/// </summary>
		public void UpdateUnlockStateFromCounter(CounterType counterType) 
		{
			if(IsUsingGlobalCounter()) {
				// Example: after a sync puts NbStageWon at 60, ACHIEV_WIN_3 unlocks (60 >= 50) and
				// ACHIEV_WIN_4 (target 100) stays locked.
				if(CounterTag == counterType && GetCounterProgress() >= GetUnlockingProgress()) {
					Unlocked = true;
					Debug.Log("[AchievementsManager] achievement \"" + Id + "\" unlocked!");
				}
			}
		}

		/// <summary>
		/// Ready means every property is active. Because the loop counts active properties against
		/// the list size, an empty list also counts as ready.
		/// </summary>
		public bool IsReadyToUnlock(bool ignoreAlreadyUnlocked = false)
		{
			// An already unlocked achievement returns the flag without checking its properties.
			// Passing true lets callers re-report unlocked achievements, and passing false limits
			// them to new unlocks.
			if(unlocked) return ignoreAlreadyUnlocked;

			int nbActive = 0;
			for(int i = 0; i < LProperties.Count; i++)
			{
				Property _property = LProperties[i];
				if(_property.IsActive())
				{
					nbActive++;
				}
			}
			
			if(nbActive == LProperties.Count) {
				return true;
			} else {
				return false;
			}
			
		}
		

	}


	/// <summary>
	/// Only creates empty maps. Nothing is defined until Init runs.
	/// </summary>
	public AchievementsManager()
	{
		DProperties = new Dictionary<string, Property>();
		DAchievements = new Dictionary<string, Achievement>();
		DPropertyToAchievement = new Dictionary<string, string>();
		DGlobalCounters = new Dictionary<CounterType, UInt32>();
	}


	/// <summary>
	/// Fills the counters, the properties and then the achievements. Each DefineAchievement looks
	/// up a property that must already exist, so this order matters. A second call throws on the
	/// duplicate keys that Dictionary.Add finds.
	/// </summary>
	public void Init()
	{
		// Every counter starts at 0 locally. SyncAchievement or the counter setters raise it
		// later.
		DGlobalCounters.Add(CounterType.NbCardsInCollection, 0);
		DGlobalCounters.Add(CounterType.NbStageWon, 0);
		DGlobalCounters.Add(CounterType.CoinsSpend, 0);
		DGlobalCounters.Add(CounterType.NbTraining, 0);
		DGlobalCounters.Add(CounterType.NbGachaDrawn, 0);

		// One-off flags: the value starts at 0 and the condition needs exactly 1.
		DefineProperty(Property.ConnectFb, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.ShareFb, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.InviteFriend, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.BuySuperGacha, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);

		DefineProperty(Property.GetCard_Common, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.GetCard_Uncommon, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.GetCard_Rare, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.GetCard_SuperRare, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.GetCard_UltraRare, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.GetCard_Epic, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.GetCard_Legendary, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);

		DefineProperty(Property.CardCommonMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.CardUncommonMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.CardRareMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.CardSuperRareMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.CardUltraRareMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.CardEpicMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);
		DefineProperty(Property.CardLegendaryMax, 0, ActiveType.ACTIVE_IF_EQUALS_TO, 1);

		// Tiered thresholds on shared counters. Example: NbCardsInCollection at 12 makes
		// WinCards_1, WinCards_7 and WinCards_10 active.
		DefineGlobalProperty(Property.WinCards_1, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 1);
		DefineGlobalProperty(Property.WinCards_7, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 7);
		DefineGlobalProperty(Property.WinCards_10, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 10);
		DefineGlobalProperty(Property.WinCards_15, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 15);
		DefineGlobalProperty(Property.WinCards_20, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 20);
		DefineGlobalProperty(Property.WinCards_25, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 25);
		DefineGlobalProperty(Property.WinCards_30, CounterType.NbCardsInCollection, ActiveType.ACTIVE_IF_GREATER_THAN, 30);

		DefineGlobalProperty(Property.WinStage_1, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 1);
		DefineGlobalProperty(Property.WinStage_5, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 5);
		DefineGlobalProperty(Property.WinStage_20, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 20);
		DefineGlobalProperty(Property.WinStage_50, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 50);
		DefineGlobalProperty(Property.WinStage_100, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 100);
		DefineGlobalProperty(Property.WinStage_250, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 250);
		DefineGlobalProperty(Property.WinStage_1000, CounterType.NbStageWon, ActiveType.ACTIVE_IF_GREATER_THAN, 1000);

		DefineGlobalProperty(Property.DrawGacha_1, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 1);
		DefineGlobalProperty(Property.DrawGacha_5, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 5);
		DefineGlobalProperty(Property.DrawGacha_20, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 20);
		DefineGlobalProperty(Property.DrawGacha_50, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 50);
		DefineGlobalProperty(Property.DrawGacha_100, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 100);
		DefineGlobalProperty(Property.DrawGacha_250, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 250);
		DefineGlobalProperty(Property.DrawGacha_1000, CounterType.NbGachaDrawn, ActiveType.ACTIVE_IF_GREATER_THAN, 1000);

		DefineGlobalProperty(Property.SpendCoins_10, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 10);
		DefineGlobalProperty(Property.SpendCoins_1000, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 1000);
		DefineGlobalProperty(Property.SpendCoins_10000, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 10000);
		DefineGlobalProperty(Property.SpendCoins_50000, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 50000);
		DefineGlobalProperty(Property.SpendCoins_100000, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 100000);
		DefineGlobalProperty(Property.SpendCoins_500000, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 500000);
		DefineGlobalProperty(Property.SpendCoins_1000000, CounterType.CoinsSpend, ActiveType.ACTIVE_IF_GREATER_THAN, 1000000);

		DefineGlobalProperty(Property.Training_1, CounterType.NbTraining, ActiveType.ACTIVE_IF_GREATER_THAN, 1);
		DefineGlobalProperty(Property.Training_5, CounterType.NbTraining, ActiveType.ACTIVE_IF_GREATER_THAN, 5);
		DefineGlobalProperty(Property.Training_10, CounterType.NbTraining, ActiveType.ACTIVE_IF_GREATER_THAN, 10);
		DefineGlobalProperty(Property.Training_25, CounterType.NbTraining, ActiveType.ACTIVE_IF_GREATER_THAN, 25);
		DefineGlobalProperty(Property.Training_50, CounterType.NbTraining, ActiveType.ACTIVE_IF_GREATER_THAN, 50);
		DefineGlobalProperty(Property.Training_100, CounterType.NbTraining, ActiveType.ACTIVE_IF_GREATER_THAN, 100);

		// Each achievement binds one property and carries the Google Play id used by
		// UpdateAchievementToSocialAPI.
		DefineAchievement("ACHIEV_GET_CARD_1", Property.WinCards_7,"GOOGLE_PLAY_ACHIEVEMENT_ID_GET_CARD_1");
		DefineAchievement("ACHIEV_GET_CARD_2", Property.WinCards_10,"GOOGLE_PLAY_ACHIEVEMENT_ID_GET_CARD_2");
		DefineAchievement("ACHIEV_GET_CARD_3", Property.WinCards_15,"GOOGLE_PLAY_ACHIEVEMENT_ID_GET_CARD_3");
		DefineAchievement("ACHIEV_GET_CARD_4", Property.WinCards_20,"GOOGLE_PLAY_ACHIEVEMENT_ID_GET_CARD_4");
		DefineAchievement("ACHIEV_GET_CARD_5", Property.WinCards_25,"GOOGLE_PLAY_ACHIEVEMENT_ID_GET_CARD_5");
		DefineAchievement("ACHIEV_GET_CARD_6", Property.WinCards_30,"GOOGLE_PLAY_ACHIEVEMENT_ID_GET_CARD_6");

		DefineAchievement("ACHIEV_WIN_1", Property.WinStage_5,"GOOGLE_PLAY_ACHIEVEMENT_ID_WIN_1");
		DefineAchievement("ACHIEV_WIN_2", Property.WinStage_20,"GOOGLE_PLAY_ACHIEVEMENT_ID_WIN_2");
		DefineAchievement("ACHIEV_WIN_3", Property.WinStage_50,"GOOGLE_PLAY_ACHIEVEMENT_ID_WIN_3");
		DefineAchievement("ACHIEV_WIN_4", Property.WinStage_100,"GOOGLE_PLAY_ACHIEVEMENT_ID_WIN_4");
		DefineAchievement("ACHIEV_WIN_5", Property.WinStage_250,"GOOGLE_PLAY_ACHIEVEMENT_ID_WIN_5");
		DefineAchievement("ACHIEV_WIN_6", Property.WinStage_1000,"GOOGLE_PLAY_ACHIEVEMENT_ID_WIN_6");

		DefineAchievement("ACHIEV_GACHA_1", Property.DrawGacha_5,"GOOGLE_PLAY_ACHIEVEMENT_ID_GACHA_1");
		DefineAchievement("ACHIEV_GACHA_2", Property.DrawGacha_20,"GOOGLE_PLAY_ACHIEVEMENT_ID_GACHA_2");
		DefineAchievement("ACHIEV_GACHA_3", Property.DrawGacha_50,"GOOGLE_PLAY_ACHIEVEMENT_ID_GACHA_3");
		DefineAchievement("ACHIEV_GACHA_4", Property.DrawGacha_100,"GOOGLE_PLAY_ACHIEVEMENT_ID_GACHA_4");
		DefineAchievement("ACHIEV_GACHA_5", Property.DrawGacha_250,"GOOGLE_PLAY_ACHIEVEMENT_ID_GACHA_5");
		DefineAchievement("ACHIEV_GACHA_6", Property.DrawGacha_1000,"GOOGLE_PLAY_ACHIEVEMENT_ID_GACHA_6");

		DefineAchievement("ACHIEV_COINS_1", Property.SpendCoins_1000,"GOOGLE_PLAY_ACHIEVEMENT_ID_COINS_1");
		DefineAchievement("ACHIEV_COINS_2", Property.SpendCoins_10000,"GOOGLE_PLAY_ACHIEVEMENT_ID_COINS_2");
		DefineAchievement("ACHIEV_COINS_3", Property.SpendCoins_50000,"GOOGLE_PLAY_ACHIEVEMENT_ID_COINS_3");
		DefineAchievement("ACHIEV_COINS_4", Property.SpendCoins_100000,"GOOGLE_PLAY_ACHIEVEMENT_ID_COINS_4");
		DefineAchievement("ACHIEV_COINS_5", Property.SpendCoins_500000,"GOOGLE_PLAY_ACHIEVEMENT_ID_COINS_5");
		DefineAchievement("ACHIEV_COINS_6", Property.SpendCoins_1000000,"GOOGLE_PLAY_ACHIEVEMENT_ID_COINS_6");

		DefineAchievement("ACHIEV_QUALITY_CARD_1", Property.GetCard_Common,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_1");
		DefineAchievement("ACHIEV_QUALITY_CARD_2", Property.GetCard_Uncommon,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_2");
		DefineAchievement("ACHIEV_QUALITY_CARD_3", Property.GetCard_Rare,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_3");
		DefineAchievement("ACHIEV_QUALITY_CARD_4", Property.GetCard_SuperRare,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_4");
		DefineAchievement("ACHIEV_QUALITY_CARD_5", Property.GetCard_UltraRare,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_5");
		DefineAchievement("ACHIEV_QUALITY_CARD_6", Property.GetCard_Epic,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_6");
		DefineAchievement("ACHIEV_QUALITY_CARD_7", Property.GetCard_Legendary,"GOOGLE_PLAY_ACHIEVEMENT_ID_QUALITY_CARD_7");

		DefineAchievement("ACHIEV_FUSION_1", Property.Training_1,"GOOGLE_PLAY_ACHIEVEMENT_ID_FUSION_1");
		DefineAchievement("ACHIEV_FUSION_2", Property.Training_5,"GOOGLE_PLAY_ACHIEVEMENT_ID_FUSION_2");
		DefineAchievement("ACHIEV_FUSION_3", Property.Training_10,"GOOGLE_PLAY_ACHIEVEMENT_ID_FUSION_3");
		DefineAchievement("ACHIEV_FUSION_4", Property.Training_25,"GOOGLE_PLAY_ACHIEVEMENT_ID_FUSION_4");
		DefineAchievement("ACHIEV_FUSION_5", Property.Training_50,"GOOGLE_PLAY_ACHIEVEMENT_ID_FUSION_5");
		DefineAchievement("ACHIEV_FUSION_6", Property.Training_100,"GOOGLE_PLAY_ACHIEVEMENT_ID_FUSION_6");

		DefineAchievement("ACHIEV_FB_CONNECT", Property.ConnectFb,"GOOGLE_PLAY_ACHIEVEMENT_ID_FB_CONNECT");
		DefineAchievement("ACHIEV_FB_SHARE", Property.ShareFb,"GOOGLE_PLAY_ACHIEVEMENT_ID_FB_SHARE");
		DefineAchievement("ACHIEV_FRIEND_INVITE", Property.InviteFriend,"GOOGLE_PLAY_ACHIEVEMENT_ID_FRIEND_INVITE");
		DefineAchievement("ACHIEV_BUY_SUPER_GACHA", Property.BuySuperGacha,"GOOGLE_PLAY_ACHIEVEMENT_ID_BUY_SUPER_GACHA");

		DefineAchievement("ACHIEV_CARD_LEVEL_1", Property.CardCommonMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_1");
		DefineAchievement("ACHIEV_CARD_LEVEL_2", Property.CardUncommonMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_2");
		DefineAchievement("ACHIEV_CARD_LEVEL_3", Property.CardRareMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_3");
		DefineAchievement("ACHIEV_CARD_LEVEL_4", Property.CardSuperRareMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_4");
		DefineAchievement("ACHIEV_CARD_LEVEL_5", Property.CardUltraRareMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_5");
		DefineAchievement("ACHIEV_CARD_LEVEL_6", Property.CardEpicMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_6");
		DefineAchievement("ACHIEV_CARD_LEVEL_7", Property.CardLegendaryMax,"GOOGLE_PLAY_ACHIEVEMENT_ID_CARD_LEVEL_7");

	}

	// DEFINE
	public void DefineGlobalProperty(string name, CounterType counterName, ActiveType activation, int value)
	{
		// Creates a counter-backed property. value is the activation threshold, not a starting
		// value.
		Property _property = new Property(this, name, counterName, activation, value);
		DProperties.Add(name, _property);
	}

	public void DefineProperty(string name, int initialValue, ActiveType activation, int value)
	{
		// Creates a local-value property compared against value.
		Property _property = new Property(this, name, initialValue, activation, value);
		DProperties.Add(name, _property);
	}

	public Achievement DefineAchievement(string id, string propertyName, string googlePlayId = "")
	{
		Property _property;
		// propertyName must already be defined. The Dictionary indexer throws KeyNotFoundException
		// for an unknown name.
		_property = DProperties[propertyName];
		
		if(_property != null)
		{
			// A repeated id is reported and returns null, leaving the first definition and its
			// property mapping in place.
			if(DAchievements.ContainsKey(id))
			{
				Debug.LogWarning("[AchievementsManager] achievement " + id + " is already defined");
				return null;
			}

			Achievement _Achievement = new Achievement(id, _property);
			_Achievement.GoogleId = googlePlayId;
			DAchievements.Add(id, _Achievement);
			// Records the property-to-achievement link. A second achievement on the same property
			// makes this Add throw.
			DPropertyToAchievement.Add(propertyName, _Achievement.Id);
			return _Achievement;
		}
		
		return null;
	}
	// END DEFINE

	// SETTERS & GETTERS
	public int GetGlobalCounterValue(CounterType counterType)
	{
		// An unknown counter logs a warning and counts as 0, so a property tied to it is active
		// only for thresholds at or below 0.
		if(!DGlobalCounters.ContainsKey(counterType))
		{
			Debug.LogWarning("[AchievementsManager] Could not find global counter " + counterType.ToString());
			return 0;
		}

		// The UInt32 value is cast to int. A stored value above int.MaxValue comes back negative.
		return (int)DGlobalCounters[counterType];
	}

	public int GetValue(string propName)
	{
		// Throws KeyNotFoundException for a name that was never defined.
		Property property = DProperties[propName];
		return property.Value;
	}

	public void SetValue(string propName, int value)
	{
		// Applies the property's own rule first, so for GREATER_THAN a lower value is ignored
		// before the achievement check runs.
		Property property = DProperties[propName];

		if(property != null)
		{
			property.SetValue(value);
		}

		// A property with no achievement bound to it gets null here (logged), and only its value
		// changes.
		Achievement achievement = GetAchievementFromProperty(propName);
		// Passing false skips achievements already unlocked, so repeated calls do not reach the
		// server again.
		if(achievement != null && achievement.IsReadyToUnlock(false)) {
			// Sends progress 1 for the achievement. The local flag and the Social report wait for
			// the success callback, so a label UpdateAchievementOnBelvinia does not forward leaves
			// the achievement locked here.
			UpdateAchievementOnBelvinia(achievement.Id, 1, delegate {
				achievement.Unlocked = true;
				Debug.Log("[AchievementsManager] achievement \"" + achievement.Id + "\" unlocked!");
				UpdateAchievementToSocialAPI(achievement);
			}, delegate {
				Debug.LogWarning("[AchievementsManager] achievementId " + achievement.Id + " update on belvinia failed, maybe it is not defined?");
			});
		}
	}

	public void AddValue(string propName, int value)
	{
		Debug.Log("[AchievementsManager] AddValue " + value + " to property " + propName);
		// Read, add, then SetValue. Example: GetCard_Common at 0 plus 1 gives 1, which equals its
		// activation value, so the achievement becomes ready.
		int propValue = GetValue(propName);
		SetValue(propName, propValue + value);
	}

	/// <summary>
	/// Sets a counter to an absolute value. Raising it goes through the server first, while
	/// lowering or keeping it is a local write only.
	/// </summary>
	public void SetValue(AchievementsManager.CounterType counterType, int value)
	{
		Debug.Log("[AchievementsManager] SetValue " + value + " to counter " + counterType);
		string achievementId = GetAchievementIdFromCounterType(counterType);
		Debug.Log("achievementId is " + achievementId);

		// Example: counter 10 and value 8 stores 8 immediately, with no server call and no
		// achievement check.
		if(value <= DGlobalCounters[counterType]) {
			DGlobalCounters[counterType] = (uint)value;
			Debug.Log("[AchievementsManager] new counter " + counterType + " value is now " + value + " - value is inferior than belvinia value : updating locally");
		} else {
			// Example: counter 10 and value 12 sends 12 under the counter's top-tier label. Only
			// on success does the counter become 12 and the tiers for that counter get checked.
			UpdateAchievementOnBelvinia(achievementId, value, delegate {
				DGlobalCounters[counterType] = (uint)value;
				Debug.Log("[AchievementsManager] new counter " + counterType + " value is now " + value + " checking achievements...");
				CheckAchievements(counterType);
			}, delegate {
				Debug.LogWarning("[AchievementsManager] achievementId " + achievementId + " update on belvinia failed, maybe it is not defined?");
			});
		}
	}

	public void AddValue(CounterType counterType, int value)
	{
		Debug.Log("[AchievementsManager] AddValue " + value + " to counter " + counterType);
		// The local counter is raised before the server answers, so GetGlobalCounterValue already
		// returns the new total while the request is pending.
		int counterValue = (int)DGlobalCounters[counterType];
		counterValue += value;
		DGlobalCounters[counterType] = (uint)counterValue;
		string achievementId = GetAchievementIdFromCounterType(counterType);
		Debug.Log("achievementId is " + achievementId);
		// The new total is sent to the server as an absolute value, not a delta. The local counter
		// is written before the call, so two AddValue calls made before either returns build on
		// each other. Example: counter 3, two +1 calls send 4 and then 5.
		UpdateAchievementOnBelvinia(achievementId, counterValue, delegate {
			// The callback never lowers the counter. Example: two adds take 3 to 5. When the
			// callback for 4 arrives it leaves 5, and the later callback for 5 also leaves 5.
			if(DGlobalCounters[counterType] < (uint)counterValue)
				DGlobalCounters[counterType] = (uint)counterValue;
			Debug.Log("[AchievementsManager] new counter " + counterType + " value is now " + counterValue + " checking achievements...");
			CheckAchievements(counterType);
		}, delegate {
			Debug.LogWarning("[AchievementsManager] achievementId " + achievementId + " update on belvinia failed, maybe it is not defined?");
		});
	}

	

	// END SETTERS & GETTERS

	// CHECK ACHIEVEMENTS
	public bool CheckAchievement(string id)
	{
		// Unlocks one achievement by id locally, with no server round trip. An unknown id logs a
		// warning and returns false.
		if(!DAchievements.ContainsKey(id))
		{
			Debug.LogWarning("[AchievementsManager] achievement id " + id + " is not defined");
			return false;
		}

		Achievement _Achievement = DAchievements[id];
		// The default argument is false, so this returns true only for a new unlock, and an
		// already unlocked achievement returns false without being reported again.
		if(_Achievement.IsReadyToUnlock())
		{
			_Achievement.Unlocked = true;
			Debug.Log("[AchievementsManager] achievement \"" + _Achievement.Id + "\" unlocked!");
			UpdateAchievementToSocialAPI(_Achievement);
			return true;
		}
		else
			return false;		
	}

	/// <summary>
	/// Returns the achievements unlocked or re-reported in this pass. None checks every
	/// achievement, and any other counter checks only achievements tagged with it.
	/// </summary>
	public List<Achievement> CheckAchievements(AchievementsManager.CounterType counterType = CounterType.None, bool forceUpdate = false)
	{
		List<Achievement> LUnlockedAchievements = new List<Achievement>();

		foreach(KeyValuePair<string, Achievement> entry in DAchievements)
		{
			Achievement _Achievement = entry.Value;

			if(_Achievement != null)
			{
				// Achievements built on local properties have CounterTag None, so any specific
				// counter filter skips them.
				if(counterType != CounterType.None && counterType != _Achievement.CounterTag)
				{
					continue;
				}

				// With forceUpdate, already unlocked achievements pass too. They are set again,
				// added to the result and re-sent to the Social API.
				if(_Achievement.IsReadyToUnlock(forceUpdate)) {
					_Achievement.Unlocked = true;
					LUnlockedAchievements.Add(_Achievement);
					Debug.Log("[AchievementsManager] achievement \"" + _Achievement.Id + "\" unlocked!");
					UpdateAchievementToSocialAPI(_Achievement);
				}
			}
		}

		return LUnlockedAchievements;	
	}

	/// <summary>
	/// Applies server-side progress for one label. A label that is not defined logs a warning, but
	/// the counter switch below still runs for it.
	/// </summary>
	public void SyncAchievement(string achievementLabel, UInt32 progress)
	{
		Debug.Log("[AchievementsManager] calling SyncAchievement on achievement " + achievementLabel + " with progress = " + progress.ToString());

		if(DAchievements.ContainsKey(achievementLabel))
		{
			Achievement achiev = DAchievements[achievementLabel];
			// Only non-counter achievements are unlocked here, when progress reaches 1. Counter
			// tiers are unlocked through the counter update below.
			if(!achiev.IsUsingGlobalCounter()) {
				if(progress >= achiev.GetUnlockingProgress()) {
					achiev.Unlocked = true;
					Debug.Log("[AchievementsManager] setting achievement " + achiev.Id + " to UNLOCKED state");
				}
			}

		}
		else
		{
			Debug.LogWarning("could not find achievement id " + achievementLabel);
		}

		// Only the top-tier labels carry a counter. Each one overwrites its counter, possibly
		// lowering it, and then re-derives the unlock flags of every tier of that counter.
		// Example: ACHIEV_WIN_6 with progress 60 unlocks WIN_1 to WIN_3.
		switch(achievementLabel)
		{
			case "ACHIEV_WIN_6":
				DGlobalCounters[CounterType.NbStageWon] = progress;
				UpdateAchievementsUnlockStateFromCounter(CounterType.NbStageWon);
				break;
			case "ACHIEV_GET_CARD_6":
				DGlobalCounters[CounterType.NbCardsInCollection] = progress;
				UpdateAchievementsUnlockStateFromCounter(CounterType.NbCardsInCollection);
				break;
			case "ACHIEV_COINS_6":
				DGlobalCounters[CounterType.CoinsSpend] = progress;
				UpdateAchievementsUnlockStateFromCounter(CounterType.CoinsSpend);
				break;
			case "ACHIEV_FUSION_6":
				DGlobalCounters[CounterType.NbTraining] = progress;
				UpdateAchievementsUnlockStateFromCounter(CounterType.NbTraining);
				break;
			case "ACHIEV_GACHA_6":
				DGlobalCounters[CounterType.NbGachaDrawn] = progress;
				UpdateAchievementsUnlockStateFromCounter(CounterType.NbGachaDrawn);
				break;
		}
	}

	// END CHECK ACHIEVEMENTS

	// GETTERS & SETTERS
	void UpdateAchievementsUnlockStateFromCounter(CounterType counterType) {
		// Each achievement ignores other counters itself, so every entry is offered the counter
		// type. Unlocks made here are not reported to the Social API.
		foreach(KeyValuePair<string, Achievement> entry in DAchievements) {
			Achievement achievement = entry.Value;
			achievement.UpdateUnlockStateFromCounter(counterType);
		}
	}

	/// <summary>
	/// Each counter is stored on the server under its highest-tier achievement id. An unmapped
	/// counter returns an empty label, which UpdateAchievementOnBelvinia ignores, so neither
	/// callback ever runs.
	/// </summary>
	string GetAchievementIdFromCounterType(CounterType counterType) {
		switch(counterType) {
			case CounterType.NbCardsInCollection:
				return "ACHIEV_GET_CARD_6";
			case CounterType.NbStageWon:
				return "ACHIEV_WIN_6";
			case CounterType.CoinsSpend:
				return "ACHIEV_COINS_6";
			case CounterType.NbGachaDrawn:
				return "ACHIEV_GACHA_6";
			case CounterType.NbTraining:
				return "ACHIEV_FUSION_6";
			default:
				Debug.LogWarning(string.Format("[AchievementsManager] Achievement counterType {0} doesn't have any matching registered achievement", counterType));
				return string.Empty;
		}
	}

	/// <summary>
	/// Collects achievements whose CounterTag matches. Passing None returns every achievement built
	/// on a local property.
	/// </summary>
	List<Achievement> GetAchievementsFromCounter(CounterType counter)
	{
		List<Achievement> LAchievementsFromCounter = new List<Achievement>();

		foreach(KeyValuePair<string, Achievement> entry in DAchievements)
		{
			Achievement _Achievement = entry.Value;
			
			if(_Achievement.CounterTag == counter)
			{
				LAchievementsFromCounter.Add(_Achievement);
			}
		}

		return LAchievementsFromCounter;
	}

	/// <summary>
	/// Resolves through DPropertyToAchievement, so it finds only the single achievement
	/// DefineAchievement bound to the property.
	/// </summary>
	Achievement GetAchievementFromProperty(string propertyName)
	{
		if(!DPropertyToAchievement.ContainsKey(propertyName)) {
			Debug.Log("Achievement with property " + propertyName + " not found");
			return null;
		} else
			return DAchievements[DPropertyToAchievement[propertyName]];
	}
	// END GETTERS & SETTERS

	public void UpdateAchievementOnBelvinia(string label, int progress, Action callback, Action errorCallback)
	{
		// Only labels listed here reach the server. For any other label, such as the lower tiers,
		// neither the success nor the error callback is invoked. Callers that wait on these
		// callbacks then silently do nothing.
		switch(label)
		{
			case "ACHIEV_WIN_6":
			case "ACHIEV_GET_CARD_6":
			case "ACHIEV_GACHA_6":
			case "ACHIEV_COINS_6":
			case "ACHIEV_FUSION_6":
			case "ACHIEV_FB_CONNECT":
			case "ACHIEV_FB_SHARE":
			case "ACHIEV_BUY_SUPER_GACHA":
			case "ACHIEV_FRIEND_INVITE":
			case "ACHIEV_QUALITY_CARD_1":
			case "ACHIEV_QUALITY_CARD_2":
			case "ACHIEV_QUALITY_CARD_3":
			case "ACHIEV_QUALITY_CARD_4":
			case "ACHIEV_QUALITY_CARD_5":
			case "ACHIEV_QUALITY_CARD_6":
			case "ACHIEV_QUALITY_CARD_7":
			case "ACHIEV_CARD_LEVEL_1":
			case "ACHIEV_CARD_LEVEL_2":
			case "ACHIEV_CARD_LEVEL_3":
			case "ACHIEV_CARD_LEVEL_4":
			case "ACHIEV_CARD_LEVEL_5":
			case "ACHIEV_CARD_LEVEL_6":
			case "ACHIEV_CARD_LEVEL_7":
			{
				
				// The Action callbacks are handed on unchanged, so BelviniaManager decides whether
				// the success or the error callback runs.
				Singleton<BelviniaManager>.Instance.UpdateAchievement(label, (UInt32)progress, callback, errorCallback);
				break;
			}
		}	
	}

	/// <summary>
	/// Authenticates through the active Social platform and runs callback or errorCallback from the
	/// result. It returns without calling either when there is no local user.
	/// </summary>
	public void AuthenticateToSocialAPI (Action callback = null, Action errorCallback = null)
	{
		if (Social.localUser == null) {
			return;
		}
		Debug.Log("Authenticating to social API... " + Social.Active.ToString());
		Social.localUser.Authenticate (delegate(bool success) { 
			Debug.Log("[AchievementsManager] Social authenticate success = " + success);
			
			if (success) {			
				// Forced check: every unlocked achievement is reported again, along with any that
				// became ready. This includes achievements unlocked while
				// UpdateAchievementToSocialAPI could only log.
				CheckAchievements(CounterType.None, true);
				if(callback != null)
					callback();
				// Runs after the caller's callback, and only on a successful login.
				Singleton<IAPManager>.Instance.InitGoogleIAB();
			} else {
				if(errorCallback != null)
					errorCallback();
			}

		});
	}

	/// <summary>
	/// Sends 100 percent progress for an unlocked achievement. Locked ones send nothing, so partial
	/// progress never reaches the Social API.
	/// </summary>
	public void UpdateAchievementToSocialAPI(Achievement achievement)
	{
		Debug.Log("[AchievementsManager] UpdateAchievementToSocialAPI called for achievement " + achievement.Id);


		// While not authenticated the report is logged and dropped. AuthenticateToSocialAPI
		// re-sends unlocked achievements after a later login.
		if(Social.Active.localUser.authenticated) {
			double progress = 0;
			
			if(achievement.Unlocked) {
				progress = 100;
			}

			if(progress > 0) {
				string achievementId = achievement.Id;
				// The report uses the Google Play id set in DefineAchievement, replacing the
				// internal id assigned on the line above.
				achievementId = achievement.GoogleId;

				// The callback only logs. A failed report does not change the local unlocked flag.
				Social.ReportProgress(achievementId, progress, success => {
					Debug.Log("[AchievementsManager] GooglePlay achievement " + achievementId + " reported progress of " + progress + " with success = " + success);
				});
			}
		} else {
			Debug.Log("[AchievementsManager] UpdateAchievementToSocialAPI failed : not authenticated!");
		}
	}

	/// <summary>
	/// Does nothing when no user is authenticated.
	/// </summary>
	public void DisplayAchievements()
	{
		if(Social.Active.localUser.authenticated) {
			Social.ShowAchievementsUI();
		}
	}

	/// <summary>
	/// One draw adds 1 to the collection counter and to the draw counter. Each call goes through
	/// AddValue and its own server request for that counter's top tier.
	/// </summary>
	public void UpdateGachaDrawn(CardData card)
	{
		AddValue(CounterType.NbCardsInCollection, 1);
		AddValue(CounterType.NbGachaDrawn, 1);
				
		// The drawn card's rarity selects one flag property and its quality achievement. A rarity
		// not listed here changes only the two counters.
		switch(card.CardRarity)
		{
			case CardRarity.Common:
				// The rarity property goes 0 to 1 and is checked through SetValue.
				// CheckAchievement then unlocks locally without waiting for the server.
				AddValue(Property.GetCard_Common, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_1");
				break;
			case CardRarity.Uncommon:
				AddValue(Property.GetCard_Uncommon, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_2");
				break;
			case CardRarity.Rare:
				AddValue(Property.GetCard_Rare, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_3");
				break;
			case CardRarity.Super_Rare:
				AddValue(Property.GetCard_SuperRare, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_4");
				break;
			case CardRarity.Ultra_Rare:
				AddValue(Property.GetCard_UltraRare, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_5");				
				break;
			case CardRarity.Epic:
				AddValue(Property.GetCard_Epic, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_6");
				break;
			case CardRarity.Legendary:
				AddValue(Property.GetCard_Legendary, 1);
				CheckAchievement("ACHIEV_QUALITY_CARD_7");
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Makes Play Games the active Social platform, which the Social calls in this class then use.
	/// </summary>
	void Start() {
		GooglePlayGames.PlayGamesPlatform.Activate();

	}

	/// <summary>
	/// Logs each achievement's flag with GetProgress (the counter value, or 0 or 1), then every
	/// global counter.
	/// </summary>
	public void LogAchievementStates() {
		foreach(KeyValuePair<string, Achievement> entry in DAchievements)
		{
			Achievement achievement = entry.Value;
			string state = achievement.Unlocked ? "UNLOCKED" : "LOCKED";
			Debug.Log("[AchievementsManager] achievement " + entry.Key + " is " + state + " - progress = " + achievement.GetProgress());
		}

		Debug.Log("[AchievementsManager] Global counters");
		foreach(KeyValuePair<CounterType, UInt32> entry in DGlobalCounters)
		{
			Debug.Log("[AchievementsManager] counter " + entry.Key.ToString() + " = " + entry.Value);
		}
	}
}
