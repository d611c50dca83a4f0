/*
 * Holds the loaded game data and the local player's state in one scene-persistent singleton, and
 * routes changes to that state through BelviniaManager calls. Init creates an empty PlayerData,
 * starts a once-per-second energy refresh and loads localization. LoadAndSyncAllData then reads
 * the cards, progression, races, economy and tournament files through MD5-checked loaders that
 * prefer the persistent data path over bundled Resources, and fills PlayerData from the server
 * profile, inventory and friends. Race unlocking, gacha draws, card grants and rewards change
 * PlayerData and report back through success and error callbacks. The tournament properties pick
 * the active tournament from server time, and their getters can start server updates.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Belvinia.Entities;
using WyrmTale;

/// <summary>
/// Singleton&lt;GameDataManager&gt; supplies the Instance accessor. Several methods reach their own
/// state through Singleton&lt;GameDataManager&gt;.Instance instead of this, so they act on the
/// registered instance rather than on a duplicate component.
/// </summary>
public class GameDataManager : Singleton<GameDataManager>{
	#region
	/// <summary>
	/// Raised from ChangeTournament only after the server has accepted the new tournament tag. When
	/// the stored tag already matches, there is no server call and no event.
	/// </summary>
	public event TournamentChangedEventHandler TournamentChanged;
	public delegate void TournamentChangedEventHandler();
	
	/// <summary>
	/// Raised from CheckParticipationReward once a claim succeeds, carrying the tier that was
	/// claimed.
	/// </summary>
	public event TournamentParticipationRewardAwardedEventHandler TournamentParticipationRewardAwarded;
    public delegate void TournamentParticipationRewardAwardedEventHandler(TournamentStaticData.ParticipationReward reward);
	#endregion
	#region attributes
	private const string DataVersion = "0.1";
    /// <summary>
    /// Card definitions, looked up by card serial number in GetCardStaticDataFromSerialNumber.
    /// Until LoadCardsData or DebugInit succeeds the value is null, and the lookup and random-card
    /// helpers then return null.
    /// </summary>
    public Dictionary<int, CardStaticData> albumData;
    /// <summary>
    /// Supplies the per-rarity drop rates that selectGachaCardDrop weighs against the player's
    /// remaining stock.
    /// </summary>
    public GachaData gachaData = new GachaData();
    public CardsProgressionStaticData CardsProgress;
    public PlayerData PlayerData;
	/// <summary>
	/// When set, race unlocks, starting card grants and gacha draws skip the server or fall back to
	/// local behaviour. GetFileText and GetFileBytes also stop rejecting an empty expected MD5.
	/// </summary>
	public bool IsOffline;
	/// <summary>
	/// Set to true at the start of LoadAndSyncAllData. Any file load that fails its MD5 check sets
	/// it back to false, so after a full load it tells whether every checked file passed.
	/// </summary>
	public bool IsDataSync = false;
    /// <summary>
    /// When assigned, DebugInit reads card definitions from this asset instead of the stored cards
    /// file.
    /// </summary>
    public TextAsset debugJson;
    public string LoginName;
    public bool initOnAwake;
    /// <summary>
    /// Guards Init so that the energy timer and DontDestroyOnLoad are set up only once per
    /// component.
    /// </summary>
    private bool initialized;
    public List<BelviniaMessageData> Messages = new List<BelviniaMessageData>();
    public List<BelviniaMessageData> LocalMessages = new List<BelviniaMessageData>();
    /// <summary>
    /// Receives the drawn card, or null on any failed step of a gacha draw.
    /// </summary>
    public delegate void CardDataGot(CardData cardData);
    public EconomyStaticData EconomyData;
    /// <summary>
    /// Parsed race definitions. Races holds one runtime RaceData per entry in the same order, and
    /// that position is used as the index with PlayerData.MaxRaceId.
    /// </summary>
    private List<RaceStaticData> racesStaticDataList;
    public List<RaceData> Races;
    /// <summary>
    /// Every stage of every race, keyed by stage id. GetCurrentMultiplayerStage resolves tournament
    /// stage ids through it.
    /// </summary>
    public Dictionary<int, StageData> Stages;

    public delegate void NewRaceUnlocked();
    /// <summary>
    /// Invoked by UnlockNewRace after the server accepts the race progression, before the loading
    /// popup is removed.
    /// </summary>
    public NewRaceUnlocked NewRaceUnlockedEvent;
    private RaceData selectedRace;
    public StageData SelectedStage;
    public int ScoreBattle = 0;
    public int ScoreActions = 0;
    public float TeamRank = 100;
    public float InitialTeamRank = 60;
    public int ScoreRank = 0;
    public int ScoreFinal = 0;
    public int ScoreTotal = 0;
    /// <summary>
    /// Incremented after each card that GiveCard or an online gacha draw adds and syncs
    /// successfully.
    /// </summary>
    public int newCardCount = 0;
    /// <summary>
    /// Read by CheckUserReward after GetMyOldScore. A null value there is treated as no
    /// participation in the old tournament.
    /// </summary>
    public Score MyOldScore;
    public PlayerData OpponentData;
    public List<PlayerData> OpponentsList;
    public List<PlayerData> AnonymousFriendsList = new List<PlayerData>();
    public Score[] LeaderboardScores;
    public string UsedFriendFacebookID = string.Empty;
    //Tournament
    public List<TournamentStaticData> TournamentsList;
    /// <summary>
    /// True once the server tournament tags are known for this session. It is set to false while a
    /// tag update is in flight, and OldTournament, CheckUserReward and CheckOldTournament do
    /// nothing or fall back while it is false.
    /// </summary>
    private bool tournamentInfoUpdated = false;
    public bool IsNewTournament = false;
    /// <summary>
    /// Cache behind CurrentTournament. It is assigned before the server calls that follow from
    /// choosing it have finished, so later reads return it without repeating those calls.
    /// </summary>
    private TournamentStaticData currentTournament;
    /// <summary>
    /// When set, this takes priority over CurrentTournament in MyScore,
    /// TournamentTimeLeftasTimeSpan and GetCurrentMultiplayerStage.
    /// </summary>
    public TournamentStaticData TournamentPlayed;
    /// <summary>
    /// Cache behind OldTournament. ChangeTournament fills it with the ended tournament, and
    /// EraseOldTournamentInfo clears it.
    /// </summary>
    private TournamentStaticData oldTournament;
    /// <summary>
    /// Lets CheckOldTournament show the "tournament finished" popup only once per ended tournament.
    /// ChangeTournament resets it.
    /// </summary>
    private bool tournamentJustFinishedShowed;
    public bool AnonymousfriendsRefreshed;
    /// <summary>
    /// Seconds that the offline gacha coroutine waits before drawing.
    /// </summary>
    public float SIMULATE_BELVINIA_GACHA_DELAY_TIME = 0.5f;
    #endregion
    #region methods
    /// <summary>
    /// Only the component registered as the singleton initializes, so a second GameDataManager in a
    /// loaded scene does not run Init.
    /// </summary>
    protected void Awake() {
        if (initOnAwake) {
            if (Singleton<GameDataManager>.Instance == this) {
                Init();
            }
        }
    }

    /// <summary>
    /// Initializes the manager once; called from Awake when initOnAwake is set
    /// </summary>
    public void Init() {
        if (!initialized) {
            initialized = true;
            // Starts from an empty player. LoadAndSyncAllData fills it from the server later, and
            // DebugInit replaces it with generated data.
            PlayerData=new PlayerData();
            // Runs UpdateEnergy by name after one second and then every second. Renaming that
            // method stops the timer without any compile error.
            InvokeRepeating("UpdateEnergy",1,1);
            // Passes ignoreMD5 so that localization loads from the stored or bundled file before
            // any expected MD5 is available.
            LoadLocalizationData(true);
            // Keeps this object and its loaded data alive across scene loads.
            DontDestroyOnLoad(this);
        }
    }
    
    public void UpdateEnergy()
    {
        // Does nothing until PlayerData exists and the player is logged in. The value returned by
        // GetEnergyCount is not used here.
        if(Singleton<GameDataManager>.Instance.PlayerData!=null && Singleton<BelviniaManager>.Instance.IsLoggedIn)
        {
            Singleton<GameDataManager>.Instance.PlayerData.GetEnergyCount();
        }
    }

    /// <summary>
    /// Builds a complete offline player without the server: static data, a generated card
    /// collection, a four-card deck, random currencies, five fake friends and races. Every value
    /// except the loaded files comes from UnityEngine.Random.
    /// </summary>
    public void DebugInit() {
        //Read cards
        if (debugJson != null) {
            JSON JSONData = new JSON();
            JSONData.serialized = debugJson.text;

            albumData = CardStaticData.Dictionary(JSONData.ToArray<JSON>("characters"));
        } else {
            LoadCardsData();
        }
        LoadLocalizationData();
        LoadEconomyData();
		LoadCardsProgressionData();

        //Generate random cards
        List<CardData> playerCardCollection = null;
        if (albumData != null) {
            // playerCardCollection is declared null just above, so this branch always runs when an
            // album is loaded.
            if(playerCardCollection == null || playerCardCollection.Count == 0) {

                playerCardCollection = new List<CardData>();

                // The int overload of Random.Range excludes its maximum, so this gives 40 to 59
                // base cards. Each base card also gets one copy below, for 80 to 118 cards in
                // total.
                int nCardsInCollection = UnityEngine.Random.Range(40, 60);
                for (int iCardGenerationStep=0; iCardGenerationStep < nCardsInCollection; ++iCardGenerationStep) {
                    CardData c = new CardData();
                    c.StaticData = GetRandomCard();
                    // The +1 makes the rarity's maximum training level reachable, because the
                    // maximum is excluded. A rarity with maximum 3 gives a level from 0 to 3.
                    c.trainingLevel = UnityEngine.Random.Range(0, CardData.GetMaxTrainingLevelForRarity(c.StaticData.rarity)+1);
                    int evolutionLevel = UnityEngine.Random.Range(0, CardData.GetMaxEvolutionsAvailableForRarity(c.StaticData.rarity));
                    if (evolutionLevel >= 0) {
                        c.evolutionLevel = evolutionLevel;
                    }
                    c.minStatSprinter = c.StaticData.baseStatSprinter;
                    c.minStatBaroudeur = c.StaticData.baseStatBaroudeur;
                    c.minStatClimber = c.StaticData.baseStatClimber;
                    c.minStatRouleur = c.StaticData.baseStatRouleur;
                    c.indexInDeck = CardData.NOT_IN_DECK_INDEX;
                    playerCardCollection.Add(c);

                    // Each base card gets this many extra copies, with the same static data,
                    // training and evolution levels but as separate CardData objects.
                    int maxMultipleCardCount = 1;
                    for (int j = 0; j < maxMultipleCardCount; ++j) {
                        CardData cSameValues = new CardData();
                        cSameValues.StaticData = c.StaticData;
                        cSameValues.trainingLevel = c.trainingLevel;
                        cSameValues.evolutionLevel = c.evolutionLevel;
                        cSameValues.minStatSprinter = c.StaticData.baseStatSprinter;
                        cSameValues.minStatBaroudeur = c.StaticData.baseStatBaroudeur;
                        cSameValues.minStatClimber = c.StaticData.baseStatClimber;
                        cSameValues.minStatRouleur = c.StaticData.baseStatRouleur;

                        cSameValues.indexInDeck = CardData.NOT_IN_DECK_INDEX;
                        playerCardCollection.Add(cSameValues);
                    }
                }
            }
        } else {
            // With no album loaded, 400 cards are made without StaticData, each with four random
            // stats from 0 to 999.
            if(playerCardCollection == null || playerCardCollection.Count == 0) {
                playerCardCollection = new List<CardData>();
                for (int i=0; i < 400; ++i) {
                    CardData c = new CardData();
                    c.minStatSprinter = UnityEngine.Random.Range(0, 1000);
                    c.minStatBaroudeur = UnityEngine.Random.Range(0, 1000);
                    c.minStatClimber = UnityEngine.Random.Range(0, 1000);
                    c.minStatRouleur =UnityEngine.Random.Range(0, 1000);
                    c.indexInDeck = CardData.NOT_IN_DECK_INDEX;
                    playerCardCollection.Add(c);
                }
            }
        }

        PlayerData = new PlayerData();
        PlayerData.playerName = "No Name";

        PlayerData.CardCollection = playerCardCollection;
        PlayerData.Deck = new Deck();

        // The first four cards fill deck slots 0 to 3, and each card's indexInDeck is set to match
        // its slot. Both branches above produce far more than four cards, so these indexes exist.
        playerCardCollection[0].indexInDeck = 0;
        PlayerData.Deck.SetCard(playerCardCollection[0], 0);
        playerCardCollection[1].indexInDeck = 1;
        PlayerData.Deck.SetCard(playerCardCollection[1], 1);
        playerCardCollection[2].indexInDeck = 2;
        PlayerData.Deck.SetCard(playerCardCollection[2], 2);
        playerCardCollection[3].indexInDeck = 3;
        PlayerData.Deck.SetCard(playerCardCollection[3], 3);

		// Random totals: coins 500 to 4999, energy 5 to 29, gems 5 to 99, because the maximum is
		// excluded.
		PlayerData.SetCoinsCount((uint)UnityEngine.Random.Range(500, 5000));
		PlayerData.SetEnergyCount((uint)UnityEngine.Random.Range(5,30));
		PlayerData.SetGemsCount((uint)UnityEngine.Random.Range(5, 100));

        // Each of the five fake friends gets four cards picked at random, possibly the same one
        // twice. The cards are the player's own CardData objects, not copies.
        PlayerData.friends = new List<PlayerData>();
		int nFriends = 5;
        for (int i = 0; i < nFriends; ++i) {
            PlayerData playerData = new PlayerData();
            playerData.playerName = "Friend " + i;
			playerData.Deck = new Deck();
            playerData.Deck.Cards=new List<CardData>();
            playerData.Deck.Cards.Add(playerCardCollection[UnityEngine.Random.Range(0, playerCardCollection.Count)]);
            playerData.Deck.Cards.Add(playerCardCollection[UnityEngine.Random.Range(0, playerCardCollection.Count)]);
            playerData.Deck.Cards.Add(playerCardCollection[UnityEngine.Random.Range(0, playerCardCollection.Count)]);
            playerData.Deck.Cards.Add(playerCardCollection[UnityEngine.Random.Range(0, playerCardCollection.Count)]);
            playerData.alreadyUsedToday = false;
			PlayerData.friends.Add(playerData);
		}
        LoadRacesData();
	}

    /// <summary>
    /// Must run after login, because it reads the profile, inventory and friend list from
    /// BelviniaManager. PlayerData must already exist, which Init provides. Races and cards are
    /// loaded before the player data that refers to them.
    /// </summary>
    public void LoadAndSyncAllData() {
        IsDataSync = true;
        LoadLocalizationData(); //must be done before cards load to properly display stats
        LoadCardsData();
        LoadCardsProgressionData();
        LoadRacesData();
        LoadEconomyData();
        LoadTournamentsData();

        PlayerData.LoadInfoFromServerProfile(Singleton<BelviniaManager>.Instance.CurrentProfile);
        PlayerData.LoadInfoFromServerInventory(Singleton<BelviniaManager>.Instance.CurrentInventory);
        PlayerData.LoadFriendsFromServerProfiles(Singleton<BelviniaManager>.Instance.FriendProfileList);
    }

    /// <summary>
    /// The file name doubles as the saved-settings key under which the expected MD5 is stored.
    /// Returns the file text only when it is non-empty and matches that MD5. Otherwise it writes
    /// "error" under the same key, clears IsDataSync and returns null. For example, a mismatch on
    /// "Economy" replaces the stored hash with "error", so every later load of that file fails
    /// until a new hash is saved.
    /// </summary>
    private string GetFileText(string fileName, string fileMD5) {
        
        //check for empty file
        if (string.IsNullOrEmpty(fileMD5) && !IsOffline) {
            SaveLoadManager.Instance.SetString(fileName, "error");
            IsDataSync = false;
            return null;
        }

        string text;
        // A copy in the persistent data path overrides the bundled copy. The expected MD5 applies
        // to whichever copy is read.
        if (File.Exists(Path.Combine(Application.persistentDataPath, fileName))) {
            //try to load file from the persistent data path
            string fullFilename = Path.Combine(Application.persistentDataPath, fileName);
            text = File.ReadAllText(fullFilename);
        } else {
            //else load it default one from the ressources 
            TextAsset defaultfile = (TextAsset)Resources.Load("Data/" + fileName, typeof(TextAsset));
            text = defaultfile.text;
        }

        if (!string.IsNullOrEmpty(text) && MD5Helper.VerifyMd5Hash(text, fileMD5)) {
            return text;
        } else {
            // Logs the MD5 actually computed, so it can be compared with the stored value.
            Debug.LogError("invalid file MD5 " + MD5Helper.GetMd5Hash(text));
            SaveLoadManager.Instance.SetString(fileName, "error");
            IsDataSync = false;
            return null;
        }
    }

    /// <summary>
    /// Same checks as GetFileText, but returns raw bytes for the CSV localization loader. ignoreMD5
    /// skips both the empty-MD5 rejection and the hash comparison, so bytes are returned even when
    /// the text is empty.
    /// </summary>
    private byte[] GetFileBytes(string fileName, string fileMD5,bool ignoreMD5=false) {

        //check for empty file
        if (string.IsNullOrEmpty(fileMD5) && !IsOffline && !ignoreMD5) {
            SaveLoadManager.Instance.SetString(fileName, "error");
            IsDataSync = false;
            return null;
        }

        byte[] data;
        string text;
        if (File.Exists(Path.Combine(Application.persistentDataPath, fileName))) {
            //try to load file from the persistent data path
            string fullFilename = Path.Combine(Application.persistentDataPath, fileName);
            data = File.ReadAllBytes(fullFilename);
            // The file is read twice: the bytes are what gets returned, and the text is used only
            // for the MD5 check.
            text = File.ReadAllText(fullFilename);
        } else {
            //else load it default one from the ressources 
            TextAsset defaultfile = (TextAsset)Resources.Load("Data/" + fileName, typeof(TextAsset));
            data = defaultfile.bytes;
            text = defaultfile.text;
        }

        //file are stored with proper md5 key or ignore md5
        if ((!string.IsNullOrEmpty(text) && MD5Helper.VerifyMd5Hash(text, fileMD5))||ignoreMD5) {
            return data;
        } else {
            Debug.LogError("invalid file MD5 " + MD5Helper.GetMd5Hash(text) + " expected : " + fileMD5);
            SaveLoadManager.Instance.SetString(fileName, "error");
            IsDataSync = false;
            return null;
        }
    }

    /// <summary>
    /// When the file is rejected, albumData keeps its previous value, which is null on a first
    /// load.
    /// </summary>
    public void LoadCardsData() {
        string cardsFileID = "CyclingStarsCards";
        string cardsMD5 = SaveLoadManager.Instance.GetString(cardsFileID, string.Empty);
        string jsonCardsText = GetFileText(cardsFileID, cardsMD5);

        if (!string.IsNullOrEmpty(jsonCardsText)) {
            JSON JSONData = new JSON();
            JSONData.serialized = jsonCardsText;
            albumData = CardStaticData.Dictionary(JSONData.ToArray<JSON>("characters"));
        }
    }

    /// <summary>
    /// Rebuilds Races and Stages from scratch on every call. The earlier RaceData objects are
    /// dropped, and the SelectedRace getter notices this and reselects.
    /// </summary>
    public void LoadRacesData() {
        string racesFileID = "RacesData";
        string racessMD5 = SaveLoadManager.Instance.GetString(racesFileID, string.Empty);
        string jsonRacesText = GetFileText(racesFileID, racessMD5);

        if (!string.IsNullOrEmpty(jsonRacesText)) {
            JSON JSONData = new JSON();
            JSONData.serialized = jsonRacesText;

            //races static data (for lvl names)
            racesStaticDataList = RaceStaticData.List(JSONData.ToArray<JSON>("Races"));

            //runtime data for players
            Races = new List<RaceData>();
            for (int i = 0; i < racesStaticDataList.Count; ++i) {
                RaceData raceData = new RaceData(racesStaticDataList[i]);
                Races.Add(raceData);
            }

            //add all stages to dictionnary
            Stages = new Dictionary<int, StageData>();
            for (int i = 0; i < Races.Count; ++i) {
                for (int k = 0; k < Races[i].Stages.Count; ++k)
                {
                    Stages.Add(Races[i].Stages[k].StageStaticData.Id, Races[i].Stages[k]);
                }
            }
        }
    }

    public void LoadCardsProgressionData() {
        string cardsProgFileID = "CardProgression";
        string cardsProgMD5 = SaveLoadManager.Instance.GetString(cardsProgFileID, string.Empty);
        string jsonCardsProgText = GetFileText(cardsProgFileID, cardsProgMD5);

        if (!string.IsNullOrEmpty(jsonCardsProgText)) {
            JSON JSONData = new JSON();
            JSONData.serialized = jsonCardsProgText;

            // Uses an explicit conversion from JSON to the progression type rather than reading
            // keys here.
            CardsProgress = (CardsProgressionStaticData)JSONData;
        }
    }
    public void LoadTournamentsData() {
        string cardsProgFileID = "Tournaments";
        string cardsProgMD5 = SaveLoadManager.Instance.GetString(cardsProgFileID, string.Empty);
        string jsonCardsProgText = GetFileText(cardsProgFileID, cardsProgMD5);

        if (!string.IsNullOrEmpty(jsonCardsProgText)) {
            JSON JSONData = new JSON();
            JSONData.serialized = jsonCardsProgText;

            // CurrentTournament, ChangeTournament and OldTournament scan this list, so it must be
            // loaded before those are read.
            TournamentsList = TournamentStaticData.List(JSONData.ToArray<JSON>("tournaments"));
        }
    }

    /// <summary>
    /// Loads the localization CSV and selects the device language, falling back to "English" when
    /// that language is not in the table. For example, a device set to French selects "French". The
    /// PlayerPrefs "Language" value is the device language even when the fallback is used.
    /// </summary>
    public void LoadLocalizationData(bool ignoreMD5=false) {
        string locFileID = "Localization";
        string locMD5 = SaveLoadManager.Instance.GetString(locFileID, string.Empty);
        byte[] data = GetFileBytes(locFileID, locMD5,ignoreMD5);

        // Missing or empty data leaves the previously loaded localization unchanged.
        if (data!=null &&data.Length > 0) {
            Debug.Log("load localization");
            Localization.LoadCSV(data);
            string lang = Application.systemLanguage.ToString();
            Debug.Log("set language = " + lang);
            PlayerPrefs.SetString("Language", lang);
            if (!Localization.SelectLanguage(lang))
            {
                Localization.SelectLanguage("English");
            }
        }
    }

    /// <summary>
    /// Regarde le fichier sauvegardé en PlayerPref et charger le fichier d'économie
    /// </summary>
    public void LoadEconomyData() {
        string dataEconomy = "Economy";
        string DataEconomyMD5 = SaveLoadManager.Instance.GetString(dataEconomy, string.Empty);
        string cardsProgText = GetFileText(dataEconomy, DataEconomyMD5);

        if (!string.IsNullOrEmpty(cardsProgText)) {
            JSON JSONData = new JSON();
            JSONData.serialized = cardsProgText;

            EconomyData = (EconomyStaticData)JSONData;
        }
    }

    /// <summary>
    /// Defaults to the race at index PlayerData.MaxRaceId. It also reselects when LoadRacesData has
    /// rebuilt Races and the cached object is no longer in the list. The setter accepts null, and
    /// the next read then replaces it with the default.
    /// </summary>
    public RaceData SelectedRace
    {
        get
        {
            if (selectedRace == null) {
                selectedRace = Races[PlayerData.MaxRaceId];
            } else if(Races != null && !Races.Contains(selectedRace)) {
                selectedRace = Races[PlayerData.MaxRaceId];
            }
            return selectedRace;
        }

        set
        {
            selectedRace = value;
        }
    }

    /// <summary>
    /// Returns the number of stars reached for a given stage score
    /// </summary>
    /// <param name="score"></param>
    /// <returns></returns>
    public int GetStageStarsForScore(int score) {
        int starsWon = 0;
        for (int iStarStep = 0; iStarStep < EconomyData.StarsProgression.Length; ++iStarStep) {
            if (score >= EconomyData.StarsProgression[iStarStep]) {
                starsWon = iStarStep+1;
            } else {
                break;
            }
        }
        return starsWon;
    }

    /// <summary>
    /// Id of the last unlocked stage, found by scanning SelectedRace's stages from the end. Returns
    /// an empty string when MaxRaceId is past the end of Races, when no stage is unlocked, or when
    /// any exception occurs during the lookup.
    /// </summary>
    public string LastUnlockedLevelID
    {
        get
        {
            try {
                if(Races.Count <= PlayerData.MaxRaceId) {
                    return string.Empty;
                }
                else {
                    RaceData raceData = Races[PlayerData.MaxRaceId];

                    //find last unlocked stage
                    for (int i = SelectedRace.Stages.Count - 1; i >= 0; --i) {
                        if (!SelectedRace.Stages[i].Locked) {
                            return SelectedRace.Stages[i].StageStaticData.Id.ToString();
                        }
                    }
                    return string.Empty;
                }
            } catch {
                Debug.LogWarning("LastUnlockedLevel: something went wrong when retrieving last unlocked level");
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Whole stars as in GetStageStarsForScore, plus the fraction of the way to the next threshold.
    /// With thresholds 100, 200 and 400, a score of 300 gives 2 + InverseLerp(200, 400, 300) = 2.5,
    /// and a score of 50 gives InverseLerp(0, 100, 50) = 0.5. Reaching every threshold gives their
    /// count exactly.
    /// </summary>
    public float GetStageStarsForScore_Float(int score) {
        float starsWon = 0.0f;
        for (int iStarStep = 0; iStarStep < EconomyData.StarsProgression.Length; ++iStarStep) {
            if (score >= EconomyData.StarsProgression[iStarStep]) {
                starsWon = iStarStep + 1.0f ;
            } else {
                if (iStarStep > 0) {
                    return starsWon + Mathf.InverseLerp(EconomyData.StarsProgression[iStarStep - 1], EconomyData.StarsProgression[iStarStep], score);
                } else {
                    return starsWon + Mathf.InverseLerp(0, EconomyData.StarsProgression[0], score);
                }
            }
        }
        return starsWon;
    }

    /// <summary>
    /// raceId is used as a list index into Races. A stage counts when its saved progression score
    /// reaches at least five stars. A race with no stages returns true.
    /// </summary>
    public bool Race5Starred(int raceId) {
        RaceData raceData = Races[raceId];
        for (int i = 0; i < raceData.Stages.Count; ++i) {
            if (GetStageStarsForScore(PlayerData.ProgressionScoreForStage(raceData.Stages[i].StageStaticData.Id)) < 5) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True only when the selected race is the furthest one unlocked (its id equals MaxRaceId) and
    /// the selected stage is that race's final stage. Used to decide when to start unlocking the
    /// next race.
    /// </summary>
    public bool IsLastStageInRace() {
        return SelectedRace != null && SelectedRace.RaceStaticData.Id == PlayerData.MaxRaceId && SelectedStage.StageStaticData.Id == SelectedRace.Stages[SelectedRace.Stages.Count - 1].StageStaticData.Id;
    }

    /// <summary>
    /// True when every stage other than the selected one already has at least five stars, so the
    /// selected stage is the only one that can still be below five. A race whose only stage is the
    /// selected one also returns true.
    /// </summary>
    public bool IsLastNon5StarsStageInRace() {
        if (SelectedRace == null || SelectedStage == null) {
            return false;
        }

        for (int i = 0; i < SelectedRace.Stages.Count; ++i) {
            if (SelectedRace.Stages[i].StageStaticData.Id != SelectedStage.StageStaticData.Id && SelectedRace.Stages[i].StarsEarned < 5) {
                return false;
            }
        }
        return true;

    }

    /// <summary>
    /// Starts unlocking the next race when the conditions are met: it raises MaxRaceId, records
    /// StartUnlockDate and saves the progression. Offline it saves locally and calls callback.
    /// Online it sends the progression to the server with both callbacks. Every path where no
    /// unlock starts calls callback at once. Needs server time, and fetches it first if missing.
    /// </summary>
    public void StartUnlockingkNewRaceIfNeeded(Action callback, Action errorCallback, bool checkNewRaceFromServer = false) {
        
        if (ServerTime.IsUpdated) {       
            if (checkNewRaceFromServer) {//check progression data from server
                // In server mode, only the final race can be started: MaxRaceId must sit at the
                // second-to-last index, and the last stage of that race must have a non-zero
                // score. With 6 races, MaxRaceId must be 4.
                if (PlayerData.MaxRaceId == Singleton<GameDataManager>.Instance.Races.Count - 2 //last race is not unlocked in the game
                    && PlayerData.ProgressionScoreForStage(PlayerData.GetLastStageId(Singleton<GameDataManager>.Instance.Races[Singleton<GameDataManager>.Instance.Races.Count - 2])) != 0) //at least one stage have been played
                    {

                    // DateTime.MinValue means no unlock is pending. UnlockNewRace sets it back to
                    // MinValue.
                    if (PlayerData.StartUnlockDate == DateTime.MinValue) { //unlocking process not currently engaged
                        PlayerData.StartUnlockDate = ServerTime.Now; //start unlocking
                        // MaxRaceId is raised as soon as the unlock starts. StartUnlockDate
                        // records when that happened.
                        PlayerData.MaxRaceId++;
                        if (IsOffline) {
                            string raceProgressionString = PlayerData.RaceProgressionToServerString();
                            PlayerData.UpdateCurrentServerRaceProgressionString(raceProgressionString);
                            if (callback != null) { callback(); }
                        } else {
                            Singleton<BelviniaManager>.Instance.UpdatePlayerRaceProgression(callback,errorCallback);
                        }
                    } else {
                        if (callback != null) { callback(); }
                    }
                } else {
                    if (callback != null) { callback(); }
                }
            } else {//assume progression data is up-to-date
                // After the last stage of the furthest race, this requires that no unlock is
                // pending and that a further race exists. With 5 races, MaxRaceId 3 becomes 4, and
                // at 4 nothing happens.
                if (IsLastStageInRace() && PlayerData.StartUnlockDate == DateTime.MinValue && PlayerData.MaxRaceId < Races.Count - 1) { //was last stage of race and start date not started yet
                    PlayerData.StartUnlockDate = ServerTime.Now; //start unlocking
                    PlayerData.MaxRaceId++;
                    if (IsOffline) {
                        string raceProgressionString = PlayerData.RaceProgressionToServerString();
                        PlayerData.UpdateCurrentServerRaceProgressionString(raceProgressionString);
                        if (callback != null) { callback(); }
                    } else {
                        Singleton<BelviniaManager>.Instance.UpdatePlayerRaceProgression(callback,errorCallback);
                    }
                } else {
                    if (callback != null) {callback(); }
                }
            }
        } else {
            // Fetches server time and then reruns this method with the same arguments. The GetTime
            // error callback is null, so a failed fetch calls neither callback.
            Singleton<BelviniaManager>.Instance.GetTime(delegate {StartUnlockingkNewRaceIfNeeded(callback, errorCallback, checkNewRaceFromServer); }, null);
        }
    }

    /// <summary>
    /// Finishes a pending unlock: clears StartUnlockDate and pushes the progression under a loading
    /// popup. On success it raises NewRaceUnlockedEvent. On failure it shows a sync error, but the
    /// cleared date stays cleared locally.
    /// </summary>
    public void UnlockNewRace() {
        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
        PlayerData.StartUnlockDate = DateTime.MinValue;
        Singleton<BelviniaManager>.Instance.UpdatePlayerRaceProgression(delegate {
            if (NewRaceUnlockedEvent != null) { NewRaceUnlockedEvent(); }
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
        }, delegate {
            MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            // The cast relies on the notification popup just pushed being the current popup.
            MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
            menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Error, Localization.Get("SYNC_ERROR"), Localization.Get("SYNC_ERROR_DESC"), null, null);

        });
    }
    /// <summary>
    /// Consumes a purchased race unlock token, if any, and unlocks the next race
    /// </summary>
    public void CheckIAPUnlock()
    {
        // Requires at least one C_RACE_UNLOCK_TOKEN in the cached inventory. Exactly one token is
        // removed on the server before the race is unlocked. If the removal fails, only the
        // loading popup is removed.
        if (Singleton<BelviniaManager>.Instance.CurrentInventory!=null && Singleton<BelviniaManager>.Instance.CurrentInventory.ContainsKey("C_RACE_UNLOCK_TOKEN") && Singleton<BelviniaManager>.Instance.CurrentInventory["C_RACE_UNLOCK_TOKEN"] > 0) {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Loading);
            Belvinia.Entities.Inventory.ItemsCollection items = new Belvinia.Entities.Inventory.ItemsCollection();
            items["C_RACE_UNLOCK_TOKEN"] = 1;
            Singleton<BelviniaManager>.Instance.RemoveItemsFromMyInventory(items, delegate {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
                Singleton<GameDataManager>.Instance.UnlockNewRace();
                // LastUnlockedLevelID is read right after UnlockNewRace starts its server call,
                // not after the call completes.
                AnalyticsEvent.Create("Unlock purchase").SetParam("last_unlocked_level", Singleton<GameDataManager>.Instance.LastUnlockedLevelID).Send();
            }, delegate {
                MenusPopupsManager.Instance.PopPopupWithType(PopupType.Loading);
            });
        }
    }

    /// <summary>
    /// Sends analytics for purchases and applies effects to the game. The starter pack is matched
    /// in both its written and lowercase forms. Race early unlock and the daily-offer update match
    /// only the lowercase id. Product ids containing "HC" or "hc" report the package's first added
    /// quantity as the amount, or -1 when the package is unknown.
    /// </summary>
    public void CheckIAPTransaction(string productId) {
        if(productId == "IAP_CyclingStars_StarterPack" || productId == "IAP_CyclingStars_StarterPack".ToLower())
        {
            AnalyticsEvent.Create("starter_pack_purchase").SetParam("last_unlocked_level", Singleton<GameDataManager>.Instance.LastUnlockedLevelID).Send();
        }
        else if (productId.Contains("HC") || productId.Contains("hc"))
        {
            var package = Singleton<IAPManager>.Instance.GetIAPPackage(productId);
            int value = -1;
            if(package != null) {
                value = (int)package.AddedValues[0].quantity;
            }
            AnalyticsEvent.Create("gems_purchase").SetParam("last_unlocked_level", Singleton<GameDataManager>.Instance.LastUnlockedLevelID).SetParam("amount", value.ToString()).SetParam("product_id", productId).Send();
        }

        if (productId == "IAP_CyclingStars_RaceEarlyUnlock".ToLower()) {
            CheckIAPUnlock();
        }
        if(productId == "IAP_CyclingStars_StarterPack".ToLower() && DailyOfferView.Instance != null)
        {
            DailyOfferView.Instance.SetBought();
        }
    }

    /// <summary>
    /// Initialize collection and deck card of the player (server or local)
    /// </summary>
    public void InitPlayerCardCollection(Action callback, Action errorCallback) {

        //Give a first common card
        CardStaticData cardData = GetRandomCardDataForRarity(CardRarity.Common);
        CardData c = new CardData(cardData);
        PlayerData.CardCollection.Add(c);
        SetCardAtIndexInDeck(c, 0);
        for (int i = 0; i < 3; ++i) { //+ 3 commons
            CardStaticData cardData2 = GetRandomCardDataForRarity(CardRarity.Common);
            CardData c2 = new CardData(cardData2);
            PlayerData.CardCollection.Add(c2);
            SetCardAtIndexInDeck(c2, i + 1);
        }

        if (!IsOffline) {
            int cardsToGive = 4;
            for (int i = 0; i < PlayerData.CardCollection.Count; ++i) {
                Singleton<BelviniaManager>.Instance.GiveCard(PlayerData.CardCollection[i].StaticData.serialNumber.ToString(), "init", string.Empty, delegate {
                    cardsToGive--;
                    if (cardsToGive == 0 && callback != null) {
                        callback();
                    }
                }, delegate {
                    if (errorCallback != null) { errorCallback(); }
                });
            }           
        } else {
            if (callback != null) { callback(); }
        }
    }

    public void GiveCard(int cardId, string provider, string content, Action callback, Action errorCallback) {

        Singleton<BelviniaManager>.Instance.GiveCard(cardId.ToString(), provider, content, delegate {
            CardData c = new CardData(GetCardStaticDataFromSerialNumber(cardId));
            PlayerData.CardCollection.Add(c);
            Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate {
                if (callback != null) {
                    callback();
                }
                newCardCount++;
                Singleton<AchievementsManager>.Instance.SetValue(AchievementsManager.CounterType.NbCardsInCollection, PlayerData.CardCollection.Count);
            }, errorCallback);
        }, delegate {
            if (errorCallback != null) { errorCallback(); }
        });
    }
        /// <summary>
        /// Place la carte spécifiée a l'index spécifié dans le deck
        /// </summary>
        /// <param name="cardData"></param>
        /// <param name="newIndexInDeck"></param>
        public void SetCardAtIndexInDeck(CardData cardData, int newIndexInDeck) {
        if (newIndexInDeck < 0) {
            Debug.LogWarning("Do nothing because newIndexInDeck is negative : " + newIndexInDeck);
            return;
        }
        else if (cardData.indexInDeck >= 0) { //already in deck
            //swap cards if needed
            if (cardData.indexInDeck == newIndexInDeck) {
                PlayerData.Deck.Cards[newIndexInDeck] = cardData; //do nothing other value may have changed
            } else {
                //pre-swap
                int cardDataOldIndexInDeck = cardData.indexInDeck;
                // The old index is saved and given to the occupant before cardData's index is
                // overwritten. Otherwise the swap would lose where the moved card came from.
                PlayerData.Deck.Cards[newIndexInDeck].indexInDeck = cardDataOldIndexInDeck;
                cardData.indexInDeck = newIndexInDeck;

                PlayerData.Deck.Cards[cardDataOldIndexInDeck] = PlayerData.Deck.Cards[newIndexInDeck];
                PlayerData.Deck.Cards[newIndexInDeck] = cardData;
            }
        }
        else { //wasn't in deck
            PlayerData.Deck.Cards[newIndexInDeck].indexInDeck = CardData.NOT_IN_DECK_INDEX;
            cardData.indexInDeck = newIndexInDeck;
            PlayerData.Deck.Cards[newIndexInDeck] = cardData;
        }
    }

	/// <summary>
	/// Returns null when the album is not loaded or has no card with that serial number.
	/// </summary>
	public CardStaticData GetCardStaticDataFromSerialNumber(int serialNumber) {
        if(albumData!=null && albumData.ContainsKey(serialNumber))
            return albumData[serialNumber];
        return null;
	}

	/// <summary>
	/// Filters the album by rarity and takes the first element of Shuffle's result. Returns null
	/// when no card has that rarity or the album is not loaded.
	/// </summary>
	public CardStaticData GetRandomCardDataForRarity(CardRarity rarity) {
		if(albumData!=null){
            var list = albumData.Values.Where(c => c.rarity == rarity).Shuffle();
            var card = list.ToList().ElementAtOrDefault(0);
            return card;
		}
		return null;
	}

	public CardStaticData GetRandomCard(){
		if(albumData!=null){
            // The int overload excludes its maximum, so the number drawn runs from 1 to Count - 1
            // and is used directly as the album key.
            return albumData[UnityEngine.Random.Range(1, albumData.Values.Count)];
        }
		return null;
	}

    /// <summary>
    /// When the collection has reached EconomyData.CardLimit, this also shows a warning popup whose
    /// action opens the collection screen. Call it only where that popup is wanted.
    /// </summary>
    public bool IsAtCardLimit() {
        if (PlayerData.CardCollection.Count >= EconomyData.CardLimit) {
            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.Notification);
            MenuPopup_Notification menuPopup_Notification = (MenuPopup_Notification)MenusPopupsManager.Instance.CurrentMenuPopup();
            menuPopup_Notification.SetNotificationPopup(MenuPopup_Notification.NotificationType.Warning, Localization.Get("CARD_LIMIT_REACH"), Localization.Get("CARD_LIMIT_REACH_DESCRIPTION"),delegate()
            {
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.CollectionMain);
            }, null);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Online, the server picks the card. The matching gacha counter in the cached inventory is
    /// then lowered by one, PlayerData is reloaded from the inventory, and the card is added and
    /// the collection synced. The callback gets the card whether or not the gacha-status refresh
    /// succeeds. It gets null if the draw or the collection sync fails. Offline, a local simulation
    /// runs instead.
    /// </summary>
    public void GetCardDataForGacha(GachaType gachaType, CardDataGot cardDataGotCallback) {
        if(!IsOffline) {
            //on-line version: ask for the gacha result from Belvinia server
            Singleton<BelviniaManager>.Instance.GetCard(gachaType, delegate(string cardIdString) {
                //remove gacha consumed from inventory
                switch (gachaType) {
                    case GachaType.NORMAL_GACHA:
                        Singleton<BelviniaManager>.Instance.CurrentInventory["C_GACHA_NORMAL"]--;
                        break;
                    case GachaType.SUPER_GACHA:
                        Singleton<BelviniaManager>.Instance.CurrentInventory["C_GACHA_SUPER"]--;
                        break;
                    case GachaType.HYPER_GACHA:
                        Singleton<BelviniaManager>.Instance.CurrentInventory["C_GACHA_HYPER"]--;
                        break;
                }
                Singleton<GameDataManager>.Instance.PlayerData.LoadInfoFromServerInventory(Singleton<BelviniaManager>.Instance.CurrentInventory);

                int cardId = Convert.ToInt32(cardIdString);
                CardData newCard = new CardData(Singleton<GameDataManager>.Instance.GetCardStaticDataFromSerialNumber(cardId));
                // The card is added locally before the sync. If the sync fails the callback gets
                // null, but the card stays in the local collection.
                PlayerData.AddCardToCollection(newCard);
                //update player stats after
                Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate {
                    newCardCount++;
                    Singleton<BelviniaManager>.Instance.GetGachaStatus(gachaType, delegate(){
                        cardDataGotCallback(newCard);
                        Singleton<AchievementsManager>.Instance.UpdateGachaDrawn(newCard);
                    },delegate(){
                        cardDataGotCallback(newCard);
                    });
                }, delegate {
                    cardDataGotCallback(null);//error
                });
            }, delegate {
                cardDataGotCallback(null);//error
            });
        } else {
            //off-line debug version
            StartCoroutine(GetCardDataForGacha_DebugCoroutine(gachaType, cardDataGotCallback));
        }
    }

    /// <summary>
    /// Offline simulation of a draw. A pending gacha item is consumed through the inventory first.
    /// Without one, the gacha's gem price is charged instead. If neither is possible, the callback
    /// gets null. A failed draw gives back the item or the gems. The remaining-drop counter for the
    /// drawn rarity is lowered before the collection sync.
    /// </summary>
    protected IEnumerator GetCardDataForGacha_DebugCoroutine(GachaType gachaType, CardDataGot cardDataGotCallback) {
        yield return new WaitForSeconds(SIMULATE_BELVINIA_GACHA_DELAY_TIME);

        CardData rewardCard = null;

        if (PlayerData.HasGachaOfType(gachaType)) {
            //has a gacha pending : consume it then draw
            Belvinia.Entities.Inventory.ItemsCollection items = new Belvinia.Entities.Inventory.ItemsCollection();
            switch (gachaType) {
                case GachaType.NORMAL_GACHA:
                    items.Add("C_GACHA_NORMAL", 1);
                    break;
                case GachaType.SUPER_GACHA:
                    items.Add("C_GACHA_SUPER", 1);
                    break;
                case GachaType.HYPER_GACHA:
                    items.Add("C_GACHA_HYPER", 1);
                    break;
                default:
                    Debug.LogError("invalid gacha type");
                    break;
            }
            Singleton<BelviniaManager>.Instance.RemoveItemsFromMyInventory(items, delegate {
                // Draws only while some card stock remains for this gacha type.
                if (PlayerData.GetRemainingTotalCountForGachaType(gachaType) > 0) {
                    rewardCard = selectGachaCardDrop(gachaType);
                } else {
                    Debug.LogWarning("No card drawable left for that gacha type, need reset");
                }
                if (rewardCard == null) {
                    // Puts the consumed item back, so a failed draw costs nothing. The callback
                    // gets null whether or not the return succeeds.
                    Singleton<BelviniaManager>.Instance.AddItemsToMyInventory(items, delegate { cardDataGotCallback(null); }, delegate { cardDataGotCallback(null); });
                    return;
                }

                //decrease drop counter
                PlayerData.DecRemainingCountForGachaTypeAndRarity(gachaType, rewardCard.CardRarity);
                PlayerData.AddCardToCollection(rewardCard);

                //update server
                Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate {
                    cardDataGotCallback(rewardCard);
                }, delegate {
                    if (IsOffline) {
                        // When offline, a failed sync or removal still hands out a random album
                        // card. That fallback card is not added to the collection.
                        rewardCard = new CardData(GetRandomCard());
                        cardDataGotCallback(rewardCard);
                    } else {
                        cardDataGotCallback(null);
                    }
                });
            }, delegate {
                if (IsOffline) {
                    rewardCard = new CardData(GetRandomCard());
                    cardDataGotCallback(rewardCard);
                } else {
                    cardDataGotCallback(null);
                }
            });
        

        } else if (PlayerData.CanBuyGachaWithGems(gachaType)) {//enough gems to buy a gacha
            // Gems are charged before the draw and refunded below if no card can be drawn.
            PlayerData.UseGems(PlayerData.GetGachaCostInGems(gachaType));
            //draw normally
            rewardCard = selectGachaCardDrop(gachaType);
            if (rewardCard == null) {
                PlayerData.AddGems((uint)PlayerData.GetGachaCostInGems(gachaType));
                cardDataGotCallback(null);
                yield break;
            }
            //decrease drop counter
            PlayerData.DecRemainingCountForGachaTypeAndRarity(gachaType,rewardCard.CardRarity);
            PlayerData.AddCardToCollection(rewardCard);

            //update server
            Singleton<BelviniaManager>.Instance.UpdatePlayerCardCollection(delegate {
                cardDataGotCallback(rewardCard);
            }, delegate {
                if (IsOffline) {
                    // Offline, the card is kept even if the sync fails. Online, the callback gets
                    // null although the card has already been added locally.
                    cardDataGotCallback(rewardCard);
                } else {
                    cardDataGotCallback(null);
                }
            });
            
        
        } else {
            Debug.LogWarning("display not enough gem popup, propose to buy some ?");
            cardDataGotCallback(null);
        }
    }

    /// <summary>
    /// Weighted draw of a rarity among those with stock left, then a card of that rarity. With
    /// rates Common 70, Rare 25 and Super Rare 5, the sum is 100, and a draw of 82 gives 82 - 70 =
    /// 12, then 12 - 25 &lt; 0, so Rare. If Rare is out of stock, the sum is 75 and a draw of 72
    /// reaches Super Rare. Returns null when nothing is drawable.
    /// </summary>
    private CardData selectGachaCardDrop(GachaType gachaType) {
        
        //count possible exits
        float cardAvailableDropRatesSum = 0.0f;
        // Rarities are visited in Enum.GetValues order, both when summing and when drawing. Both
        // passes must skip the same empty rarities for the draw to land correctly.
        foreach (CardRarity cardRarity in Enum.GetValues(typeof(CardRarity))) {
            if (PlayerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, cardRarity) > 0) {
                cardAvailableDropRatesSum += gachaData.GetGachaDropRateData(gachaType, cardRarity);
            }
        }

        //draw
        if (cardAvailableDropRatesSum == 0.0f) {
            Debug.LogError("Gacha draw error: no card available for draw (may be due to inconsistent or incorrect draw probabilties)\n" +
                "    gachaType=" + gachaType);
        } else {
            // The float overload of Random.Range includes its maximum. Drawing the full sum would
            // leave exactly 0 after the last subtraction, which fails the < 0 test, so the small
            // margin keeps the draw below the sum.
            float drawValue = UnityEngine.Random.Range(0.0f, cardAvailableDropRatesSum - 0.000001f);
            foreach (CardRarity cardRarity in Enum.GetValues(typeof(CardRarity))) {
                if (PlayerData.GetRemainingCardCountForGachaTypeAndRarity(gachaType, cardRarity) > 0) {
                    drawValue -= gachaData.GetGachaDropRateData(gachaType, cardRarity);
                    if (drawValue < 0.0f) {
                        Debug.Log("Giving card of rarity:" + cardRarity);
                        return new CardData(GetRandomCardDataForRarity(cardRarity));
                    }
                }
            }
        }
        Debug.LogError("Gacha draw error: could not draw a card");
        return null;
    }

    /// <summary>
    /// Return a CardData to give a NPCopponent as a friend card
    /// </summary>
    /// <returns></returns>
    public CardData GetCardDataForNpcFriendCard() {
        if (PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_1 && TournamentPlayed == null) {
            CardData r = new CardData(GetCardStaticDataFromSerialNumber(48));
            r.minStatSprinter = 100;
            r.indexInDeck = 0;
            return r;
        } else if (PlayerData.TutorialProgression == (int)PlayerData.TutorialState.GamePlay_2 && TournamentPlayed == null) {
            CardData r = new CardData(GetCardStaticDataFromSerialNumber(77));
            r.indexInDeck = 0;
            return r;
        }

        CardRarity cardRarity = CardRarity.Common;
        // The int overload gives 0 to 100, which is 101 values. Rolls 0 to 5 give Super Rare (6 of
        // 101), 6 to 30 Rare (25), 31 to 60 Uncommon (30) and 61 to 100 Common (40).
        int randomInt100 = UnityEngine.Random.Range(0, 101);
        if (randomInt100 <= 5) {
            cardRarity = CardRarity.Super_Rare;
        } else if (randomInt100 <= 30) {
            cardRarity = CardRarity.Rare;
        } else if (randomInt100 <= 60) {
            cardRarity = CardRarity.Uncommon;
        } else if (randomInt100 <= 100) {
            cardRarity = CardRarity.Common;
        }
        CardData r2 = new CardData(GetRandomCardDataForRarity(cardRarity));
        r2.indexInDeck = 0;
        return r2;
    }

	#endregion
	#region tournament

	/// <summary>
	/// Uses TournamentPlayed's leaderboard tag when it is set, without falling back to the current
	/// tournament. Otherwise it uses CurrentTournament, whose getter can start server updates.
	/// Returns null when there is no tournament or no cached score under the tag.
	/// </summary>
	public Score MyScore {
		get {
			if(TournamentPlayed!=null)
			{
				if(Singleton<BelviniaManager>.Instance.LeaderboardsScores.ContainsKey(TournamentPlayed.LeaderboardTag)){
					return Singleton<BelviniaManager>.Instance.LeaderboardsScores[TournamentPlayed.LeaderboardTag];
				}
			}
			else
			{
				if (CurrentTournament != null) {
					if (Singleton<BelviniaManager>.Instance.LeaderboardsScores.ContainsKey(CurrentTournament.LeaderboardTag)) {
						return Singleton<BelviniaManager>.Instance.LeaderboardsScores[CurrentTournament.LeaderboardTag];
					}
				}
			}
			
			return null;
		}
		
	}

    /// <summary>
    /// Returns null until server time is known, or when no tournament is running. An ended cached
    /// tournament triggers ChangeTournament before being returned. While no tournament is active,
    /// each read therefore calls ChangeTournament again. Otherwise the first tournament in the list
    /// that is strictly between its start and end is compared with the profile's "TournamentTag".
    /// The server is updated, or old rewards are checked, and the tournament is then cached. Server
    /// failures clear the cache and open the hub screen.
    /// </summary>
    public TournamentStaticData CurrentTournament {
        get {
            if (ServerTime.IsUpdated) {
                if (currentTournament != null) {
                    if (currentTournament.EndTime < ServerTime.Now) {
                        ChangeTournament();
                    }
                    return currentTournament;
                }
                for (int i = 0; i < TournamentsList.Count; i++) {
                    TournamentStaticData tournament = TournamentsList[i];
                    if (tournament.StartTime < ServerTime.Now && ServerTime.Now < tournament.EndTime) { //current tournament
                        string currentTournamentTag = string.Empty;
                        // A tag already on the profile means the server tournament info is known,
                        // so tournamentInfoUpdated is set to true.
                        if (Singleton<BelviniaManager>.Instance.CurrentProfile != null && Singleton<BelviniaManager>.Instance.CurrentProfile.properties.ContainsKey("TournamentTag")) {
                            currentTournamentTag = (string)Singleton<BelviniaManager>.Instance.CurrentProfile.properties["TournamentTag"];
                            tournamentInfoUpdated = true;
                        }
						Debug.Log("Tag on server = " + currentTournamentTag + " current tag = " + tournament.LeaderboardTag);
                        if (string.IsNullOrEmpty(currentTournamentTag)) {//first new tournament
							Debug.Log("First tournament detected = " + tournament.LeaderboardTag);
                            IsNewTournament = true;
                            // Kept false while the first tag is being written, so OldTournament
                            // and the reward checks wait for it.
                            tournamentInfoUpdated = false;
                            Singleton<BelviniaManager>.Instance.UpdateTournamentInfo(tournament.LeaderboardTag, string.Empty, delegate {
                                tournamentInfoUpdated = true;
                            }, delegate {
                                currentTournament=null;
                                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
                            });

                        } else if (currentTournamentTag != tournament.LeaderboardTag) {//this should not happen or rarely happen
                            Debug.Log("tournament has changed, new tournament to handle");
							Debug.Log("new tournament detected = " + tournament.LeaderboardTag+" old tournament = "+currentTournamentTag);
                            IsNewTournament = true;
							// When the tag differs, participation is cleared first. The tags are
							// then rewritten with the previous tag as the second argument, and
							// only after that are old-tournament rewards checked.
							Singleton<BelviniaManager>.Instance.ClearParticipation(delegate {
								Debug.LogWarning("Participation cleared, update tournament info");
								tournamentInfoUpdated = false;
								Singleton<BelviniaManager>.Instance.UpdateTournamentInfo(tournament.LeaderboardTag, currentTournamentTag, delegate {
								 	tournamentInfoUpdated = true;
								    CheckOldTournament();
			                	}, delegate {
			                    	currentTournament=null;
			                    	MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
								});
							}, delegate {
								currentTournament=null;
								MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
							});
							
                        } else { //same tournament can check rewards of previous one
							Debug.Log("no new tournament detected current tournament = " + tournament.LeaderboardTag + " tag on server = " + currentTournamentTag);
                            CheckOldTournament();
                        }
                        currentTournament = tournament;
                        return currentTournament;
                    }
                }
                return null;
            }else {
                return null;
            }
        }
    }


	/// <summary>
	/// Returns the cached ended tournament if it is not also the current one. Otherwise, once
	/// tournamentInfoUpdated is true, it looks up the profile's "OldTournamentTag" in
	/// TournamentsList and caches the match. While that flag is true, the profile must contain that
	/// property, because it is read with the indexer. Returns null without server time, while an
	/// update is in flight, or when nothing matches.
	/// </summary>
	public TournamentStaticData OldTournament {
		get {
			if(ServerTime.IsUpdated)
			{
			
				if (oldTournament != null && oldTournament != currentTournament) {
					return oldTournament;
				}
			
				if(tournamentInfoUpdated)
				{
					string oldTournamentTag = (string)Singleton<BelviniaManager>.Instance.CurrentProfile.properties["OldTournamentTag"];
					if (!string.IsNullOrEmpty(oldTournamentTag)) {
						for(int i =0;i<TournamentsList.Count;i++)
						{
							TournamentStaticData tournament = TournamentsList[i];
							if(tournament.LeaderboardTag==oldTournamentTag)
							{
            					oldTournament = tournament;
								return oldTournament;
							}
						}
					}
				}
				return null;
			}
			return null;
		}
	}

    /// <summary>
    /// Moves the ended tournament into oldTournament and switches to the active one, updating the
    /// server tag the same way the CurrentTournament getter does. The loop does not stop at the
    /// first match, so if several tournaments overlap, the last active one in the list becomes
    /// current. currentTournament and IsNewTournament are set without waiting for the server.
    /// </summary>
    public void ChangeTournament() {
		Debug.Log("Change tournament on the fly");
        tournamentInfoUpdated = false;
        tournamentJustFinishedShowed = false;
        // Shared failure handling: drop the cached tournament so the next read recomputes it, and
        // return to the hub screen.
        Action errorCallBack = delegate {
                currentTournament=null;
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
        };
        // Keeping the ended tournament lets CheckOldTournament and CheckUserReward handle its
        // results and rewards later.
        oldTournament = currentTournament;
        for (int i = 0; i < TournamentsList.Count; i++) {
            TournamentStaticData tournament = TournamentsList[i];
            if (tournament.StartTime < ServerTime.Now && ServerTime.Now < tournament.EndTime) { //current tournament      
                string currentTournamentTag = string.Empty;
                if (Singleton<BelviniaManager>.Instance.CurrentProfile != null && Singleton<BelviniaManager>.Instance.CurrentProfile.properties.ContainsKey("TournamentTag")) {
                    currentTournamentTag = (string)Singleton<BelviniaManager>.Instance.CurrentProfile.properties["TournamentTag"];
                    tournamentInfoUpdated = true;
                }
                if (string.IsNullOrEmpty(currentTournamentTag)) {
                    tournamentInfoUpdated = false;
                    Singleton<BelviniaManager>.Instance.UpdateTournamentInfo(tournament.LeaderboardTag, string.Empty, delegate {
                        tournamentInfoUpdated = true;
                        if (TournamentChanged != null) {
                            TournamentChanged();
                        }
                    },errorCallBack);
                } else if (currentTournamentTag != tournament.LeaderboardTag) { //this should not happen or rarely happen
                    Singleton<BelviniaManager>.Instance.ClearParticipation(delegate {
                        tournamentInfoUpdated = false;
                        Singleton<BelviniaManager>.Instance.UpdateTournamentInfo(tournament.LeaderboardTag, currentTournamentTag, delegate {
                            tournamentInfoUpdated = true;
                            if (TournamentChanged != null) {
                                TournamentChanged();
                            }
                        },errorCallBack);
                    },errorCallBack);
                }
                IsNewTournament = true;
                currentTournament = tournament;
            }
        }
    }

    /// <summary>
    /// Checks the three participation tiers, so the tournament must define at least three. A tier
    /// is claimed when the C_PARTICIPATION count reaches its threshold and the
    /// C_PARTICIPATION_REWARDS count equals its index. For example, with count 12, thresholds 5, 10
    /// and 20, and rewards count 1, only tier 1 is claimed.
    /// </summary>
    public void CheckParticipationReward() {
        if (Singleton<BelviniaManager>.Instance.CurrentInventory.ContainsKey("C_PARTICIPATION")) {
            for (int i = 0; i < 3; i++) {
                Debug.Log("CheckParticipationReward participation count = " + Singleton<BelviniaManager>.Instance.CurrentInventory["C_PARTICIPATION"] + " participation needed = " + GameDataManager.Instance.CurrentTournament.Participations[i].ParticipationNumber);

                if (Singleton<BelviniaManager>.Instance.CurrentInventory["C_PARTICIPATION"] >= Singleton<GameDataManager>.Instance.CurrentTournament.Participations[i].ParticipationNumber) {
                    // With no rewards entry, only tier 0 qualifies. This keeps tiers claimed in
                    // order.
                    if (!Singleton<BelviniaManager>.Instance.CurrentInventory.ContainsKey("C_PARTICIPATION_REWARDS") ? i == 0 : Singleton<BelviniaManager>.Instance.CurrentInventory["C_PARTICIPATION_REWARDS"] == i) {
                        // C# for-loops share one loop variable across iterations. Copying it here
                        // makes the callback report the claimed tier instead of the value i has
                        // once the loop ends.
                        int rewardIndex = i;
                        Singleton<BelviniaManager>.Instance.ClaimParticipationReward(GameDataManager.Instance.CurrentTournament.Participations[rewardIndex], delegate {
                            if (TournamentParticipationRewardAwarded != null) {
                                TournamentParticipationRewardAwarded(GameDataManager.Instance.CurrentTournament.Participations[rewardIndex]);
                            }
                        },null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only when the tournament info is updated and server time is known. Otherwise it logs
    /// and calls callback. Fetches the player's score for the old tournament, shows the reward
    /// popup, and erases the old tournament info when there is no prize. When a prize is found, it
    /// neither erases the info nor calls callback here.
    /// </summary>
    public void CheckUserReward(Action callback = null, Action errorCallback = null) {
        if (tournamentInfoUpdated && ServerTime.IsUpdated) {
			Debug.Log("CheckUserReward");
            if (OldTournament != null) {
                string oldTournamentTag = OldTournament.LeaderboardTag;
                Singleton<BelviniaManager>.Instance.GetMyOldScore(oldTournamentTag, delegate
                {
                    if (MyOldScore != null) {
                        int myRank = MyOldScore.rank.Value;
                        // Checked again because this runs in a later callback, by which time the
                        // cached old tournament may have been cleared.
                        if (OldTournament != null) {
                            TournamentStaticData.PrizeReward reward = null;
                            foreach (TournamentStaticData.PrizeReward prize in OldTournament.Prizes) {
                                // A prize covers the ranks from HigherRank to LowerRank inclusive,
                                // and the first matching prize in list order wins. Rank 7 matches
                                // a prize for ranks 4 to 10.
                                if (myRank >= prize.HigherRank && myRank <= prize.LowerRank) {
                                    reward = prize;
                                    break;
                                }
                            }
                            if (reward != null) {
                                Debug.LogWarning("Show rewardpopup, give reward and erase old info there");
                                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.TournamentReward);
                                MenuPopup_TournamentReward menupop = (MenuPopup_TournamentReward)MenusPopupsManager.Instance.CurrentMenuPopup();
                                menupop.SetReward(reward, true, true);
                            } else {
                                Debug.LogWarning("Show No rewardpopup");

                                MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.TournamentReward);
                                MenuPopup_TournamentReward menupop = (MenuPopup_TournamentReward)MenusPopupsManager.Instance.CurrentMenuPopup();
                                menupop.SetReward(null, true, true);
                                EraseOldTournamentInfo(callback,errorCallback);
                            }
                        }
                    } else { //no participation
                        MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.TournamentReward);
                        MenuPopup_TournamentReward menupop = (MenuPopup_TournamentReward)MenusPopupsManager.Instance.CurrentMenuPopup();
                           menupop.SetReward(null, false, true);
                        EraseOldTournamentInfo(callback,errorCallback);
                    }

                }, errorCallback);
            } else {
                // OldTournament found nothing, yet the profile still names an old tag, so that tag
                // is cleared on the server.
                if (!string.IsNullOrEmpty((string)Singleton<BelviniaManager>.Instance.CurrentProfile.properties["OldTournamentTag"])) {
                    EraseOldTournamentInfo(callback,errorCallback);
                }
                else {
                    Debug.Log("no old tournament, check reward finished");
                    if(callback!=null) {
                        callback();
                    }
                }
            }
        } else {
            Debug.LogWarning("Trying to CheckUserReward with profile info not updated or time not updated");
            if(callback!=null) {
                callback();
            }

        }
    }

	

    /// <summary>
    /// Acts on the time since the old tournament ended. After more than 7 days, the old tag is
    /// cleared without a reward popup. In the first 15 minutes, a "finished" popup shows once. Any
    /// other time, including before the end, runs CheckUserReward. For a tournament ending at
    /// 10:00, 10:05 shows the popup and 10:20 checks rewards. Without server time, it fetches the
    /// time and retries.
    /// </summary>
    public void CheckOldTournament() {
        if(ServerTime.IsUpdated){
            if (tournamentInfoUpdated) {
                if (OldTournament != null) {
                    if (OldTournament.EndTime.AddDays(7) < ServerTime.Now){ //if it has been 7 days since tournament ended
                        Debug.LogWarning("Show popup tournament has expired");
                        tournamentInfoUpdated = false;
                        Singleton<BelviniaManager>.Instance.UpdateOnlyOldTournamentInfo(string.Empty, delegate {
                            tournamentInfoUpdated = true;
                        }, delegate {
                            currentTournament=null;
                            MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
                        });
                    } else if (OldTournament.EndTime.AddMinutes(15) > ServerTime.Now && OldTournament.EndTime<ServerTime.Now) {
                        if(!tournamentJustFinishedShowed){
                            Debug.LogWarning("Show popup tournament is finished, reward later");
                            MenusPopupsManager.Instance.PushPopupOnStackWithName(PopupType.TournamentReward);
                            MenuPopup_TournamentReward menupop = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_TournamentReward;
                            menupop.SetReward(null, false,false);
                            tournamentJustFinishedShowed = true;
                        }

                    } else { //15 minutes after the end, ranking is final
                        Debug.Log("no new tournament detected, check old tournament rewards");
                        CheckUserReward();
                    }
                }
            }else{
                Debug.LogWarning("Trying to CheckOldTournament with profile info not updated");
            }
        }else{
            Singleton<BelviniaManager>.Instance.GetTime(delegate {CheckOldTournament(); }, null);
        }
    }

	/// <summary>
	/// Clears the old tournament tag on the server. On success it drops the cache, marks the info
	/// as updated and calls callback. On failure it also clears the current tournament and returns
	/// to the hub, and tournamentInfoUpdated stays false.
	/// </summary>
	public void EraseOldTournamentInfo(Action callback = null,Action errorCallback =null)
	{
        Debug.Log("Erase old tournament info on server");
		tournamentInfoUpdated = false;
            Singleton<BelviniaManager>.Instance.UpdateOnlyOldTournamentInfo(string.Empty, delegate {
                oldTournament = null;
                tournamentInfoUpdated = true;
				if(callback!=null)
					callback();
            }, delegate {
                oldTournament = null;
				if(errorCallback!=null)
					errorCallback();
                currentTournament=null;
                MenusScreensManager.Instance.OpenScreenWithName(MenuScreenType.HubMain);
            });
	}

    /// <summary>
    /// Time until the end of the played or current tournament, never negative. Returns zero without
    /// server time or without a tournament.
    /// </summary>
    public TimeSpan TournamentTimeLeftasTimeSpan() {
        if(ServerTime.IsUpdated) {
            if (TournamentPlayed != null) {
                DateTime end = TournamentPlayed.EndTime;
                DateTime serverTime = ServerTime.Now;
                TimeSpan time = end.Subtract(serverTime);
                if (time < TimeSpan.Zero) {
                    return TimeSpan.Zero;
                } else {
                    return time;
                }
            } else if (CurrentTournament != null) {
                DateTime end = CurrentTournament.EndTime;
                DateTime serverTime = ServerTime.Now;
                TimeSpan time = end.Subtract(serverTime);
                if (time < TimeSpan.Zero) {
                    return TimeSpan.Zero;
                } else {
                    return time;
                }
            }
        }
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Rotates through the tournament's stage ids by whole days since its start. TimeSpan.Days
    /// truncates, and Abs undoes the reversed subtraction. Three days and five hours in, with four
    /// ids, this picks index 3, and day 5 wraps to index 1. Returns null when the id is not in
    /// Stages.
    /// </summary>
    public StageData GetCurrentMultiplayerStage() {
          if(ServerTime.IsUpdated) {
              TournamentStaticData tournament = null;
              if (TournamentPlayed != null) {
                  tournament = TournamentPlayed;
              } else {
                  tournament = CurrentTournament;
              }
              if(tournament!=null) {
                  TimeSpan elapsedTime = tournament.StartTime - ServerTime.Now;
                    
                  int daysElapsed = Mathf.Abs(elapsedTime.Days);
                  Debug.Log("days = " + daysElapsed + " etape id = " + daysElapsed % tournament.EtapesId.Length);
                  int stageId = tournament.EtapesId[daysElapsed % tournament.EtapesId.Length];
                  if (Stages.ContainsKey(stageId)) {
                      return Stages[stageId];
                  } else {
                      return null;
                  }
              }
          }
          return null;          
    }
	#endregion

	/// <summary>
	/// Cards are granted one GiveCard call per copy. Currencies and gachas become a single
	/// inventory addition. Energy is converted through EnergyToRecharge and sent through its own
	/// server call. With a Card type and an amount of 0, no call is made and callback never runs.
	/// </summary>
	public void ClaimReward(RewardType rewardType = RewardType.None, int amount = 0,int cardId=-1,string cardGiver="", Action callback = null, Action errorCallback = null) {
		Belvinia.Entities.Inventory.ItemsCollection items = new Belvinia.Entities.Inventory.ItemsCollection();                   
		switch (rewardType) {
			case RewardType.Card:
		        // A counter shared by the closures. callback fires when the last grant succeeds,
		        // and errorCallback runs once for each failed grant.
		        int numberOfCards = amount;
		        for(int i=0;i<amount;i++) {
		            Singleton<GameDataManager>.Instance.GiveCard(cardId, "tournament",cardGiver, delegate {
		                numberOfCards--;
		                if (numberOfCards == 0 && callback != null) {
		                    callback();
		                }
		            }, delegate {
		                if (errorCallback != null) { 
						errorCallback();
					}
		            });
		        }
		        return;
			case RewardType.SoftCurrency:
				items["C_GOLD"] = (uint)amount;
		        break;
			case RewardType.HardCurrency:
				items["C_GEM"] = (uint)amount;
		        break;
			case RewardType.NormalGacha:
				items["C_GACHA_NORMAL"] = (uint)amount;
				break;
			case RewardType.SuperGacha:
				items["C_GACHA_SUPER"] = (uint)amount;
				break;
			case RewardType.HyperGacha:
				items["C_GACHA_HYPER"] = (uint)amount;
				break;
			case RewardType.Energy:
				int energyToAdd = PlayerData.EnergyToRecharge(amount);
				Singleton<BelviniaManager>.Instance.AddEnergyToInventory(energyToAdd, callback, errorCallback);
				return;
			default:
				break;
		}
		// A reward with no inventory items, such as None or an unhandled type, completes at once.
		if (items.Values.Count > 0) {
			Singleton<BelviniaManager>.Instance.AddItemsToMyInventory(items, delegate {
				if (callback != null) {
					callback();
				}
			}, delegate {
				if (errorCallback != null) {
					errorCallback();
				}
			});
		} else {
			if (callback != null) {
				callback();
			}
		}
    }

    /// <summary>
    /// Returns true at most once per local calendar day per player. It saves the current time in
    /// round-trip "O" format under a key built from the player's id. Only DayOfYear is compared, so
    /// the same date a year later counts as the same day. The new date is saved before any fetch is
    /// made.
    /// </summary>
    public bool RefreshAnonymousFriends() {
        if (AnonymousfriendsRefreshed) {
            return false;
        }

        string friendsCacheKey = PlayerData.BelviniaId + "_FriendsCacheDate";

        string date = SaveLoadManager.Instance.GetString(friendsCacheKey, string.Empty);
        if (string.IsNullOrEmpty(date)) {
            string rn = DateTime.Now.ToString("O");
            SaveLoadManager.Instance.SetString(friendsCacheKey, rn);
            return true;
        } else {
            // ParseExact with "O" matches the format written above. A stored value in any other
            // format throws a FormatException.
            DateTime dtp = DateTime.ParseExact(date, "O", System.Globalization.CultureInfo.InvariantCulture);

            if (DateTime.Now.DayOfYear != dtp.DayOfYear) {
                string rn = DateTime.Now.ToString("O");
                SaveLoadManager.Instance.SetString(friendsCacheKey, rn);
                return true;
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// On a refresh day, fetches anonymous friends from the server and saves the ids then in
    /// AnonymousFriendsList. On other days, it reloads profiles for the saved ids once per session.
    /// If that day's fetch fails, later calls the same day take the saved-ids path, because the
    /// date is already saved.
    /// </summary>
    public void GetAnonymousFriends() {
        string saveKey = PlayerData.BelviniaId + "_AnonymousIds";
        //We only want to request it once per day
        if (RefreshAnonymousFriends()) {
            Singleton<BelviniaManager>.Instance.GetAnonymousFriends(delegate() {
                List<string> ids = new List<string>();
                for(int i = 0; i < AnonymousFriendsList.Count; i++) {
                    ids.Add(AnonymousFriendsList[i].BelviniaId);
                }
                SaveLoadManager.Instance.SaveList(saveKey, ids);
                AnonymousfriendsRefreshed = true;
            }, null);
        }
        else {
            if (!AnonymousfriendsRefreshed) {
                List<string> ids = SaveLoadManager.Instance.LoadList<string>(saveKey);
                Singleton<BelviniaManager>.Instance.GetAnonymousFriendsProfile(ids, delegate {
                    AnonymousfriendsRefreshed = true;
                }, null);
            }
        }
    }

    /// <summary>
    /// Copies the profile's id, name, card-collection string, Facebook id and last update into a
    /// freshly initialized profile object, and loads a PlayerData from it. The friend is listed
    /// only if its collection string is valid, it is not a Facebook friend, not a favorite and not
    /// the player.
    /// </summary>
    public void AddAnonymousFriend(Profile profile) {
        var pl = new PlayerData();
        var pr = Belvinia.CyclingStarsProfile.CreateWithAllSubobjectsInitialized();
        pr.ID = profile.ID;
        pr.name = profile.name;
        object o;
        // TryGetValue leaves o null when the key is missing, and "as string" gives null for a
        // missing or non-string value.
        profile.properties.TryGetValue("CardsCollection", out o);
        pr.properties.CardsCollection = o as string;
        if (profile.properties.ContainsKey("FacebookId")) {
            pr.properties.FacebookId = (string)profile.properties["FacebookId"];
        }
        if (profile.updated.HasValue) {
            pl.LastConnected = profile.updated.Value;
        }
        pl.LoadInfoFromServerProfile(pr);
        if (pl.IsCardCollectionServerStringValid(pl.GetCurrentServerCardCollectionString()) && Singleton<FacebookManager>.Instance.GetFriendInfo(pl.FacebookId) == null && !PlayerData.IsFriendFavorite(pl.BelviniaId) && pl.BelviniaId != PlayerData.BelviniaId) {
            pl.alreadyUsedToday = GameDataManager.Instance.PlayerData.IsFriendAlreadyUsed(pl.BelviniaId,profile.updated);
            pl.FriendStatus = global::PlayerData.FriendRelation.Anonymous;
            AnonymousFriendsList.Add(pl);
        }
    }

    /// <summary>
    /// Unity editor context-menu command that adds 50 of each gacha type to PlayerData. It does
    /// nothing until Init or DebugInit has created PlayerData.
    /// </summary>
    [ContextMenu("Give 50 Gacha to the player")]
    private void GiveGacha() {
        if (PlayerData != null) {
            PlayerData.AddGacha(50,GachaType.NORMAL_GACHA);
            PlayerData.AddGacha(50, GachaType.SUPER_GACHA);
            PlayerData.AddGacha(50, GachaType.HYPER_GACHA);
        }
    }

}
