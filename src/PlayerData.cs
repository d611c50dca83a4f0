using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using Belvinia;
using Belvinia.Entities;
using ItemsCollection = Belvinia.Entities.Inventory.ItemsCollection;

/// <summary>
/// Stores all data related to player state.
/// </summary>
public class PlayerData
{
    #region public fields and properties

    /// <summary>
    /// Defines status of friend
    /// </summary>
    public enum FriendRelation
    {
        Anonymous,
        Favorite,
        Facebook,
        NPC
    }

    /// <summary>
    /// Holds the player name
    /// </summary>
    public string playerName = string.Empty;

    /// <summary>
    /// Holds the player's Belvinia id.
    /// </summary>
    public string BelviniaId = string.Empty;
    /// <summary>
    /// Date of the last connection to the game.
    /// </summary>
    public DateTime LastConnected = DateTime.MaxValue;

    /// <summary>
    /// List of player favorite friends.
    /// </summary>
    public List<PlayerData> FavoriteFriends = new List<PlayerData>();

    protected uint maxEnergy = 50;

    /// <summary>
    /// Used to hold last refresh energy stock call date (from server).
    /// </summary>
    protected DateTime lastEnergyRefillDateServer = DateTime.MaxValue;

    protected TimeSpan timeToNextRefill = TimeSpan.Zero;

    /// <summary>
    /// Energy amount stored on the server.
    /// </summary>
    protected uint energyOnServer;

    /// <summary>
    /// Current energy amount of the player.
    /// </summary>
    protected uint energy;

    /// <summary>
    /// Holds the coins amount of the user.
    /// </summary>
    protected uint coins = 10;

    /// <summary>
    /// Holds the premium currency amount of the user.
    /// </summary>
    protected uint gems = 10;

    /// <summary>
    /// Last time where the player received the daily superfriend reward.
    /// This is filled by the server.
    /// </summary>
    public DateTime LastDailyRewardTime = DateTime.MaxValue;
    /// <summary>
    /// Last time where the player received the daily coupon from one of his friend.
    /// </summary>
    public DateTime LastDailyCouponTime = DateTime.MaxValue;

    public Deck Deck;
    public List<CardData> CardCollection;

    private string currentServerCardCollection;

    /// <summary>
    /// Dictionary { StageID, Progression Score } containing the cumulated score progression for a stage, based on the player performances.
    /// the key is the id of the stage, the valus is the progression score for the stage.
    /// A stage progression score starts at -999 and is raised each time the player finishes a stage depending on his performance.
    /// This score is saved on the prodile properties.
    /// </summary>
    public Dictionary<int, int> StageProgressionScores = new Dictionary<int, int>();

    /// <summary>
    /// Dictionary { StageID, BestScore Score } containing the best scores for each stage. BestScore is used both for one stage score & progression system.
    /// the key is the id of the stage, the value is the best score.
    /// A best score is updated each time the player finishes a stage and his input progression score is greater that the previous one.
    /// This score is not saved on the profile, it is saved on the player's stats.
    /// </summary>
    public Dictionary<int, int> StageBestScores = new Dictionary<int, int>();

    /// <summary>
    /// Holds the tutorial player status.
    /// </summary>
    private TutorialState tutorialProgression = TutorialState.GamePlay_1;

    /// <summary>
    /// Holds the card reward that is awarded when the player completes the tutorial
    /// </summary>
    public CardData TutorialCardReward;

    /// <summary>
    /// Holds the friend relation.
    /// </summary>
    public FriendRelation FriendStatus;

    /// <summary>
    /// Defines if the friend has already been used today.
    /// </summary>
    public bool alreadyUsedToday;

    /// <summary>
    /// Holds the profile picture of the player
    /// </summary>
    public Texture2D ProfilePicture;

    /// <summary>
    /// Holds the facebook id of the player
    /// </summary>
    public string FacebookId;

    /// <summary>
    /// Stage progression snapshoted from the server.
    /// </summary>
    private string currentServerStageProgression = string.Empty;

    /// <summary>
    /// Date of the start of the seasson.
    /// </summary>
    public DateTime StartUnlockDate = DateTime.MinValue;

    /// <summary>
    /// Reference to the selected friend in the TeamMenu
    /// </summary>
    public PlayerData SelectedFriend;

    /// <summary>
    /// The list of the player's friends
    /// </summary>
    public List<PlayerData> friends;

    /// <summary>
    /// Race Progression snapshoted from the server.
    /// </summary>
    private string currentServerRaceProgression = string.Empty;

    /// <summary>
    /// Player's participation amount.
    /// </summary>
    protected uint participation;

    /// <summary>
    /// Regular Gacha count.
    /// </summary>
    private int normalGachaCount = 0;

    /// <summary>
    /// Super Gacha count.
    /// </summary>
    private int superGachaCount = 0;

    /// <summary>
    /// Hyper Gacha count.
    /// </summary>
    private int hyperGachaCount = 0;

    /// <summary>
    /// Get the player extra gacha chance (from Charismatic skill : from 0 to 100).
    /// </summary>
    /// <value>The extra gacha chance.</value>
    public float ExtraGachaChance { get { return extraGachaChance; } }

    /// <summary>
    /// Extra gacha chance (for the charismatic skill ; from 0 to 100).
    /// </summary>
    private float extraGachaChance = 0f;

    /// <summary>
    /// Normal gacha composition.
    /// </summary>
    private int[] normalGachaComposition;

    /// <summary>
    /// Super gacha composition.
    /// </summary>
    private int[] superGachaComposition;

    /// <summary>
    /// Hyper gacha composition.
    /// </summary>
    private int[] hyperGachaComposition;

    /// <summary>
    /// Used to hold player MaxRaceId
    /// </summary>
    private int maxRaceId = 0;

    /// <summary>
    /// The player data for trial.
    /// </summary>
    private PlayerDataForTrial testPlayerDataForTrial = null;

    /// <summary>
    /// Gets the friendlist that can be visualized for TeamMenu
    /// </summary>
    /// <returns> The list of friends that can be visualized in the TeamMenu.</returns>
    public List<PlayerData> GetAvailableFriends()
    {
        List<PlayerData> availableList = new List<PlayerData>();
        // During the first two gameplay tutorial steps, only the NPC is offered, unless a
        // tournament is being played.
        if( ( tutorialProgression != TutorialState.GamePlay_1 && tutorialProgression != TutorialState.GamePlay_2 ) || Singleton<GameDataManager>.Instance.TournamentPlayed != null )
        {
            // Friends qualify only when their leader card has a baroudeur stat above zero.
            availableList = friends.Where( f => f.Deck != null && f.Deck.Cards != null && f.Deck.Cards.Count > 0 && f.Deck.Cards[ 0 ] != null && f.Deck.Cards[ 0 ].minStatBaroudeur > 0 ).ToList();

            if( FavoriteFriends != null && FavoriteFriends.Count > 0 )
            {
                availableList.AddRange( FavoriteFriends );
            }

            if( Singleton<GameDataManager>.Instance.AnonymousFriendsList != null && Singleton<GameDataManager>.Instance.AnonymousFriendsList.Count > 0 )
            {
                availableList.AddRange( Singleton<GameDataManager>.Instance.AnonymousFriendsList );
            }
        }
        // The NPC is always offered last, as a new instance on each call.
        availableList.Add( GetNpcPlayerData() );

        return availableList;
    }

    /// <summary>
    /// Gets the friendlist that can be visualized in the Tournament list menu
    /// </summary>
    /// <returns> The list of friends that can be visualized on the current Race.</returns>
    /// <param name="raceId"> The Race ID.</param>
    public List<PlayerData> GetFriendsOnRace( int raceId )
    {
        List<PlayerData> friendsOnRace = new List<PlayerData>();

        for( int i = 0; i < friends.Count; ++i )
        {
            int lastStage = GetLastStageIdScored( friends[ i ] );

            if( Singleton<GameDataManager>.Instance.Stages.ContainsKey( lastStage ) && Singleton<GameDataManager>.Instance.Stages[ lastStage ].StageStaticData.RaceId == raceId )
            {
                friendsOnRace.Add( friends[ i ] );
            }
        }
        return friendsOnRace;
    }

    /// <summary>
    /// Gets the friendlist that can be visualized in the Tournament detail screen
    /// </summary>
    /// <returns> The list of friends that can be visualized on the current Stage.</returns>
    /// <param name="stageId"> The Stage ID.</param>
    public List<PlayerData> GetFriendsOnStage( int stageId )
    {
        List<PlayerData> friendsOnStage = new List<PlayerData>();

        for( int i = 0; i < friends.Count; ++i )
        {
            if( GetLastStageIdScored( friends[ i ] ) == stageId )
            {
                friendsOnStage.Add( friends[ i ] );
            }
        }
        return friendsOnStage;
    }

    #endregion

    #region public methods

    /// <summary>
    /// Creates a player data with an empty deck and card collection.
    /// </summary>
    public PlayerData()
    {
        Deck = new Deck();
        CardCollection = new List<CardData>();
    }

    /// <summary>
    /// Reset PlayerData&server sync variables when pressing "change server" button
    /// </summary>
    public void ResetData()
    {
        FacebookId = string.Empty;
        currentServerCardCollection = string.Empty;
        currentServerRaceProgression = string.Empty;
        currentServerStageProgression = string.Empty;
        TotalHonorPoints = 0;
        tutorialProgression = PlayerData.TutorialState.GamePlay_1;

        if( friends != null )
        {
            friends.Clear();
        }

        if( FavoriteFriends != null )
        {
            FavoriteFriends.Clear();
        }

        if( Singleton<GameDataManager>.Instance.AnonymousFriendsList != null )
        {
            // Clearing the anonymous friends also marks them as not refreshed, so that they are
            // fetched again.
            Singleton<GameDataManager>.Instance.AnonymousfriendsRefreshed = false;
            Singleton<GameDataManager>.Instance.AnonymousFriendsList.Clear();
        }
    }

    /// <returns>The info from server profile.</returns>
    /// <param name="profile">Profile.</param>
    public void LoadInfoFromServerProfile( CyclingStarsProfile profile )
    {
        // Nothing is read, including the name and id, unless the profile carries properties.
        if( profile.properties != null )
        {
            if( !string.IsNullOrEmpty( profile.name ) )
            {
                playerName = profile.name;
            }

            if( profile.updated != null )
            {
                LastConnected = ( DateTime )profile.updated;
            }

            if( !string.IsNullOrEmpty( profile.ID ) )
            {
                BelviniaId = profile.ID;
            }
            else
            {
                BelviniaId = string.Empty;
            }

            if( profile.properties.ContainsKey( "CardsCollection" ) )
            {
                LoadCardCollectionFromServerString( ( string )profile.properties[ "CardsCollection" ] );
            }

            if( profile.properties.ContainsKey( "StagesProgression" ) )
            {
                LoadStageProgressionFromServerString( ( string )profile.properties[ "StagesProgression" ] );
            }

            if( profile.properties.ContainsKey( "RacesProgression" ) )
            {
                LoadRaceProgressionFromServerString( ( string )profile.properties[ "RacesProgression" ] );
            }

            // The refill date is only replaced when the server sends a non-empty one. Otherwise
            // the previous date, MaxValue by default, stays and disables the recharge.
            if( profile.properties.ContainsKey( "EnergyRefillDate" ) && !string.IsNullOrEmpty( ( string )profile.properties[ "EnergyRefillDate" ] ) )
            {
                UpdateEnergyRefillDate( ( string )profile.properties[ "EnergyRefillDate" ] );
            }

            if( profile.properties.ContainsKey( "FacebookId" ) && !string.IsNullOrEmpty( ( string )profile.properties[ "FacebookId" ] ) )
            {
                FacebookId = ( string )profile.properties[ "FacebookId" ];
            }
            else
            {
                FacebookId = string.Empty;
            }

            if( profile.properties.ContainsKey( "TotalHonorPoints" ) && !string.IsNullOrEmpty( ( string )profile.properties[ "TotalHonorPoints" ] ) )
            {
                TotalHonorPoints = System.Convert.ToInt32( profile.properties[ "TotalHonorPoints" ] );
            }

            // A missing DailyReward key resets the date to MinValue. A key that is present but
            // empty keeps the current value.
            if( profile.properties.ContainsKey( "DailyReward" ) == true )
            {
                if( string.IsNullOrEmpty( ( string )profile.properties[ "DailyReward" ] ) == false )
                {
                    UpdateDailyRewardDate( ( string )profile.properties[ "DailyReward" ] );
                }
            }
            else
            {
                LastDailyRewardTime = DateTime.MinValue;
            }

            if( profile.properties.ContainsKey( "DailyCoupon" ) == true )
            {
                if( string.IsNullOrEmpty( ( string )profile.properties[ "DailyCoupon" ] ) == false )
                {
                    UpdateDailyCouponDate( ( string )profile.properties[ "DailyCoupon" ] );
                }
            }
            else
            {
                LastDailyCouponTime = DateTime.MinValue;
            }

            if( profile.properties.ContainsKey( "TutoProgress" ) && !string.IsNullOrEmpty( ( string )profile.properties[ "TutoProgress" ] ) )
            {
                // The server stores the tutorial step as the integer value of TutorialState, so
                // the order of the enum values must not change.
                tutorialProgression = ( TutorialState )System.Convert.ToInt32( profile.properties[ "TutoProgress" ] );
            }

            // A player with a best score on stage 2 but no tutorial progress is treated as having
            // finished the tutorial.
            if( BestScoreForStage( 2 ) > 0 && tutorialProgression == TutorialState.GamePlay_1 )
            {
                tutorialProgression = TutorialState.Done;
            }
        }
    }

    public void LoadInfoFromServerInventory( ItemsCollection inventory )
    {
        if( inventory != null )
        {
            // A missing currency key counts as zero, so each load fully replaces the local
            // balances.
            if( inventory.ContainsKey( "C_GOLD" ) )
            {
                SetCoinsCount( inventory[ "C_GOLD" ] );
            }
            else
            {
                SetCoinsCount( 0u );
            }

            if( inventory.ContainsKey( "C_GEM" ) )
            {
                SetGemsCount( inventory[ "C_GEM" ] );
            }
            else
            {
                SetGemsCount( 0u );
            }

            if( inventory.ContainsKey( "C_ENERGY" ) )
            {
                // Energy from the server is only the stored base. GetEnergyCount adds the recharge
                // on top of it and refreshes the displayed count.
                energyOnServer = inventory[ "C_ENERGY" ];

                GetEnergyCount();
            }
            else
            {
                energyOnServer = 0u;
                GetEnergyCount();
            }

            if( inventory.ContainsKey( "C_PARTICIPATION" ) )
            {
                SetParticipationCount( inventory[ "C_PARTICIPATION" ] );
            }
            else
            {
                SetParticipationCount( 0u );
            }

            if( inventory.ContainsKey( "C_GACHA_NORMAL" ) )
            {
                SetGachaCount( ( int )inventory[ "C_GACHA_NORMAL" ], GachaType.NORMAL_GACHA );
            }
            else
            {
                SetGachaCount( 0, GachaType.NORMAL_GACHA );
            }

            if( inventory.ContainsKey( "C_GACHA_SUPER" ) )
            {
                SetGachaCount( ( int )inventory[ "C_GACHA_SUPER" ], GachaType.SUPER_GACHA );
            }
            else
            {
                SetGachaCount( 0, GachaType.SUPER_GACHA );
            }

            if( inventory.ContainsKey( "C_GACHA_HYPER" ) )
            {
                SetGachaCount( ( int )inventory[ "C_GACHA_HYPER" ], GachaType.HYPER_GACHA );
            }
            else
            {
                SetGachaCount( 0, GachaType.HYPER_GACHA );
            }
        }
    }

    /// <summary>
    /// Sets the already used to true and then saves it on the server.
    /// </summary>
    public void UseForToday()
    {
        alreadyUsedToday = true;
        SaveFriendUsed();
    }

    /// <summary>
    /// Saves the friend used date to player prefs.
    /// </summary>
    public void SaveFriendUsed()
    {
        if( !string.IsNullOrEmpty( BelviniaId ) && ServerTime.IsUpdated == true )
        {
            // The key is scoped to both the local player and the friend, so usage is tracked for
            // each account on this device.
            string key = Singleton<GameDataManager>.Instance.PlayerData.BelviniaId + "_" + BelviniaId;
            key += "_friendUsed";

            string value = ServerTime.Now.ToString( "O" );
            SaveLoadManager.Instance.SetString( key, value );
        }
    }

    /// <summary>
    /// Determines whether this instance is friend already used the specified friendID would.
    /// </summary>
    /// <returns><c>true</c> if this instance is friend already used; otherwise, <c>false</c>.</returns>
    /// <param name="friendID">Friend id.<</param>
    public bool IsFriendAlreadyUsed( string friendID )
    {
        if( !string.IsNullOrEmpty( friendID ) && ServerTime.IsUpdated == true )
        {
            string key = Singleton<GameDataManager>.Instance.PlayerData.BelviniaId + "_" + friendID;
            key += "_friendUsed";

            string stringValue = SaveLoadManager.Instance.GetString( key, string.Empty );
            DateTime friendUsedDate = DateTime.MaxValue;

            if( !string.IsNullOrEmpty( stringValue ) )
            {
                friendUsedDate = DateTime.ParseExact( stringValue, "O", CultureInfo.InvariantCulture );

                // First() throws if the friend has no loaded profile. The usage is then compared
                // with the friend's last profile update.
                CyclingStarsProfile friendProfile = Singleton<BelviniaManager>.Instance.FriendProfileList.Where( x => x.ID == friendID ).First();
                DateTime friendDate = DateTime.MaxValue;
                if( friendProfile.updated != null )
                {
                    friendDate = ( DateTime )friendProfile.updated;
                }

                if( friendUsedDate != DateTime.MaxValue && friendDate != DateTime.MaxValue )
                {
                    // A friend counts as reusable once their profile has been updated at least one
                    // minute after they were last used. With no stored usage they are always free.
                    // Without server time they always count as used.
                    TimeSpan dateDifference = friendDate - friendUsedDate;

                    if( dateDifference.TotalMinutes >= 1 )
                    {
                        return false; // value must be compared with the friend profile
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        return true;
    }

    /// <summary>
    /// Determine whether the friend is already used.
    /// </summary>
    /// <returns><c>true</c>, if friend already used was ised, <c>false</c> otherwise.</returns>
    /// <param name="friendID">Friend ID.</param>
    /// <param name="updatedDate">Updated date.</param>
    public bool IsFriendAlreadyUsed( string friendID, DateTime? updatedDate )
    {
        if( !string.IsNullOrEmpty( friendID ) && ServerTime.IsUpdated == true && updatedDate != null )
        {
            string key = Singleton<GameDataManager>.Instance.PlayerData.BelviniaId + "_" + friendID;
            key += "_friendUsed";

            string stringValue = SaveLoadManager.Instance.GetString( key, string.Empty );
            DateTime friendUsedDate = DateTime.MaxValue;

            if( !string.IsNullOrEmpty( stringValue ) )
            {
                friendUsedDate = DateTime.ParseExact( stringValue, "O", CultureInfo.InvariantCulture );
                
                if( friendUsedDate != DateTime.MaxValue && updatedDate != DateTime.MaxValue )
                {
                    TimeSpan dateDifference = ( DateTime )updatedDate - friendUsedDate;

                    if( dateDifference.TotalMinutes >= 1 )
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        return true;
    }

    /// <summary>
    /// Checks if is friend favorite.
    /// </summary>
    /// <returns><c>true</c>, if friend favorite was ised, <c>false</c> otherwise.</returns>
    /// <param name="belviniaId">Belvinia identifier.</param>
    public bool IsFriendFavorite( string belviniaId )
    {
        if( FavoriteFriends != null && FavoriteFriends.Count > 0 )
        {
            for( int i = 0; i < FavoriteFriends.Count; i++ )
            {
                if( FavoriteFriends[ i ].BelviniaId == belviniaId )
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Builds the friend lists from the given server profiles.
    /// Facebook friends go to the friends list, the others to the favorite friends.
    /// </summary>
    /// <param name="friendProfileList">Friend profile list.</param>
    public void LoadFriendsFromServerProfiles( CyclingStarsProfile[] friendProfileList )
    {
        friends = new List<PlayerData>();

        if( friendProfileList != null && friendProfileList.Length > 0 )
        {
            for( int i = 0; i < friendProfileList.Length; i++ )
            {
                PlayerData friend = new PlayerData();
                friend.LoadInfoFromServerProfile( friendProfileList[ i ] );
                friend.alreadyUsedToday = IsFriendAlreadyUsed( friend.BelviniaId );
                Debug.Log( "Friend " + friend.playerName + " already used = " + friend.alreadyUsedToday );

                // A friend known to the Facebook manager goes into friends, and any other friend
                // goes into FavoriteFriends. FavoriteFriends is appended to, not reset, so calling
                // this twice duplicates entries.
                if( Singleton<FacebookManager>.Instance.GetFriendInfo( friend.FacebookId ) != null )
                {
                    friend.FriendStatus = FriendRelation.Facebook;
                    friends.Add( friend );
                }
                else
                {
                    friend.FriendStatus = FriendRelation.Favorite;
                    FavoriteFriends.Add( friend );
                }
            }
        }
    }

    /// <summary>
    /// Gets the NPC friend data.
    /// </summary>
    /// <returns>The NPC player data.</returns>
    public static PlayerData GetNpcPlayerData()
    {
        PlayerData npcPlayerData = new PlayerData();
        npcPlayerData.playerName = Localization.Get( "NPC" );
        npcPlayerData.Deck = new Deck();
        npcPlayerData.Deck.Cards = new List<CardData>();
        npcPlayerData.Deck.Cards.Add( Singleton<GameDataManager>.Instance.GetCardDataForNpcFriendCard() );

        npcPlayerData.alreadyUsedToday = false;
        npcPlayerData.FriendStatus = FriendRelation.NPC;

        return npcPlayerData;
    }

    /// <summary>
    /// Gets the leader card of the deck.
    /// </summary>
    /// <returns>The leader card.</returns>
    public CardData GetLeaderCard()
    {
        if( Deck != null && Deck.Cards != null && Deck.Cards.Count > 0 )
        {
            return Deck.Cards[ 0 ];
        }
        else
        {
            Debug.LogWarning( "Can't get leader card." );
            return null;
        }
    }
    
    /// <summary>
    /// Adds the card to collection.
    /// </summary>
    /// <param name="cardData">Card data.</param>
    public void AddCardToCollection( CardData cardData )
    {
        if( CardCollection != null && cardData != null )
        {
            CardCollection.Add( cardData );
        }
    }

    /// <summary>
    /// Removes the card from collection.
    /// </summary>
    /// <param name="cardData">Card data.</param>
    public void RemoveCardFromCollection( CardData cardData )
    {
        if( CardCollection != null && cardData != null )
        {
            CardCollection.Remove( cardData );
        }
    }

    /// <summary>
    /// Converts card collection to server string.
    /// </summary>
    /// <returns>The collection to server string.</returns>
    public string CardCollectionToServerString()
    {
        StringBuilder cardCollectionString = new StringBuilder();

        for( int i = 0; i < CardCollection.Count; ++i )
        {
            cardCollectionString.Append( CardCollection[ i ].ToServerString() );

            if( i != CardCollection.Count - 1 )
            {
                cardCollectionString.Append( ";" );
            }
        }
        // The extra deck slot 4 is serialized separately, because the loader keeps it out of
        // CardCollection. This requires Deck.Cards to have at least 5 entries.
        if( Deck.Cards[ CardData.FRIEND_INDEX ] != null && Deck.Cards[ CardData.FRIEND_INDEX ].indexInDeck == CardData.FRIEND_INDEX )
        {
            cardCollectionString.Append( ";" );
            cardCollectionString.Append( Deck.Cards[ CardData.FRIEND_INDEX ].ToServerString() );
        }
        return cardCollectionString.ToString();
    }

    /// <summary>
    /// Check if can load string as card collection
    /// </summary>
    public bool IsCardCollectionServerStringValid( string cardCollectionString )
    {
        if( !string.IsNullOrEmpty( cardCollectionString ) )
        {
            Debug.Log( "cardCollectionString = " + cardCollectionString );
            string[] splitArray = cardCollectionString.Split( ';' );
            int count = 0;

            for( int i = 0; i < splitArray.Length; ++i )
            {
                CardData cardData = new CardData();
                cardData.LoadFromServerString( splitArray[ i ] );

                // The string counts as valid only when exactly four of its cards claim deck slots
                // 0 to 3. Slot 4 is not counted.
                if( cardData.indexInDeck > CardData.NOT_IN_DECK_INDEX && cardData.indexInDeck < CardData.FRIEND_INDEX )
                {
                    count++;
                }
            }

            if( count == 4 )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Converts server string to collection.
    /// </summary>
    /// <returns>The collection.</returns>
    public void LoadCardCollectionFromServerString( string cardCollectionString )
    {
        // Deck slots 0 to 3 must all be filled after loading. A card with indexInDeck 4 is the
        // extra slot: it goes to the deck but not to the collection. A card with -1 is not in the
        // deck.
        if( !string.IsNullOrEmpty( cardCollectionString ) )
        {
            string[] splitArray = cardCollectionString.Split( ';' );
            CardCollection = new List<CardData>();

            if( Deck == null )
            {
                Deck = new Deck();
            }
            int actualCount = 0;
            // The serial number for each deck slot, where -1 marks a slot that is still empty and
            // needs filling.
            int[] deckCardSerialNumbers = { -1, -1, -1, -1 };

            for( int i = 0; i < splitArray.Length; ++i )
            {
                CardData cardData = new CardData();
                cardData.LoadFromServerString( splitArray[ i ] );

                if( cardData.indexInDeck != CardData.FRIEND_INDEX )
                {
                    CardCollection.Add( cardData );
                }

                if( cardData.indexInDeck > CardData.NOT_IN_DECK_INDEX )
                {
                    Deck.SetCard( cardData, cardData.indexInDeck );
                    if( cardData.indexInDeck < CardData.FRIEND_INDEX )
                    {
                        deckCardSerialNumbers[ cardData.indexInDeck ] = cardData.StaticData.serialNumber;
                        actualCount++;
                    }
                }
            }

            int missingCardsCount = 4 - actualCount;
            if( missingCardsCount > 0 )
            {
                Debug.LogError( "we have a problem, missing " + missingCardsCount + " card in deck" );

                // First, empty deck slots are filled with collection cards that are not in the
                // deck. This is only done when the collection holds at least 4 cards.
                if( CardCollection.Count >= 4 )
                {
                    for( int i = 0; i < CardCollection.Count; i++ )
                    {
                        if( CardCollection[ i ].indexInDeck == CardData.NOT_IN_DECK_INDEX )
                        {
                            for( int j = 0; j < deckCardSerialNumbers.Length; j++ )
                            {
                                if( deckCardSerialNumbers[ j ] == -1 )
                                {
                                    Deck.SetCard( CardCollection[ i ], j );
                                    CardCollection[ i ].indexInDeck = j;
                                    deckCardSerialNumbers[ j ] = CardCollection[ i ].StaticData.serialNumber;
                                    missingCardsCount--;
                                    break;
                                }
                            }
                        }

                        if( missingCardsCount <= 0 )
                        {
                            break;
                        }
                    }
                }

                // If slots are still empty, new random Common cards are created for them and added
                // to the collection.
                if( missingCardsCount > 0 )
                {
                    int cardsToCreate = missingCardsCount;
                    for( int i = 0; i < cardsToCreate; i++ )
                    {
                        CardData card = new CardData( Singleton<GameDataManager>.Instance.GetRandomCardDataForRarity( CardRarity.Common ) );
                        CardCollection.Add( card );
                        Debug.LogWarning( "create new random card" );

                        for( int j = 0; j < deckCardSerialNumbers.Length; j++ )
                        {
                            if( deckCardSerialNumbers[ j ] == -1 )
                            {
                                Deck.SetCard( card, j );
                                card.indexInDeck = j;
                                deckCardSerialNumbers[ j ] = card.StaticData.serialNumber;
                                missingCardsCount--;
                                Debug.LogWarning( "reassigned missing card with new random card" );
                                break;
                            }
                        }
                        Debug.LogWarning( "missing card number = " + missingCardsCount );
                        if( missingCardsCount <= 0 )
                        {
                            break;
                        }
                    }
                }

                // The bad string and the repaired result are both reported. The repair is kept
                // only locally, until the collection is saved again.
                AnalyticsEvent.Create( "error_load_card_collection" )
                .SetParam( "wrong_cards_collection", cardCollectionString )
                .SetParam( "fixed_cards_collection", CardCollectionToServerString() )
                .Send();
            }

            // This snapshot is what RollbackCardCollection restores, and it keeps the string as
            // received, not the repaired one.
            currentServerCardCollection = cardCollectionString;
        }
        else
        {
            // An empty string clears the collection but leaves the Deck and the snapshot
            // unchanged.
            CardCollection = new List<CardData>();
            Debug.LogWarning( "Trying to load empty card collection" );
        }
    }

    /// <summary>
    /// Updates the current server card collection string.
    /// </summary>
    /// <param name="cardCollectionString">Card collection string.</param>
    public void UpdateCurrentServerCardCollectionString( string cardCollectionString )
    {
        currentServerCardCollection = cardCollectionString;
    }

    /// <summary>
    /// Gets the current server card collection string.
    /// </summary>
    /// <returns>The current server card collection string.</returns>
    public string GetCurrentServerCardCollectionString()
    {
        return currentServerCardCollection;
    }

    /// <summary>
    /// Restore card collection to server
    /// </summary>
    public void RollbackCardCollection()
    {
        LoadCardCollectionFromServerString( currentServerCardCollection );
    }


    /// <summary>
    /// Get player deck power.
    /// </summary>
    /// <returns>The deck power.</returns>
    public int GetDeckPower()
    {
        if( Deck != null )
        {
            return Deck.GetPower();
        }
        else
        {
            return 0;
        }
    }

    #region Energy
    /// <summary>
    /// Tutorial progression and current status.
    /// the entry point of the game.
    /// </summary>
    public enum TutorialState
    {
        /// <summary>First state for the player.
        /// </summary> 
        GamePlay_1 = 0,

        /// <summary>
        /// Second state for the player.
        /// Model live question.
        /// </summary>
        Gacha,

        /// <summary>
        /// Third state for the player.
        /// Team building question.
        /// </summary>
        Team,

        /// <summary>
        /// Fourth state for the player.
        /// Gameplay question.
        /// </summary>
        GamePlay_2,

        /// <summary>
        /// Sixth state for the player.
        /// Return to main menu.
        /// </summary>
        HubMain,

        /// <summary>
        /// It is the last tutorial state
        /// </summary>
        Shop,

        /// <summary>
        /// Set when the player has finished the tutorial.
        /// </summary>
        Done
    }

    public delegate void OnEnergyCountChange();
    public event OnEnergyCountChange onEnergyCountChange;

    public delegate void OnEnergyRefillTimeChange();
    public event OnEnergyRefillTimeChange onEnergyRefillTimeChange;

    public delegate void OnCoinsCountChange();
    public event OnCoinsCountChange onCoinsCountChange;

    public delegate void OnGemsCountChange();
    public event OnGemsCountChange onGemsCountChange;

    public delegate void OnParticipationCountChange();
    public event OnParticipationCountChange onParticipationCountChange;

    public delegate void OnGachaCountChange();
    public event OnGachaCountChange onGachaCountChange;

    public int TutorialProgression
    {
        get
        {
            return ( int )tutorialProgression;
        }
        set
        {
            // Values past Done are not stored. They only show the notification that the tutorial
            // is complete, with the reward card.
            if( value > ( int )TutorialState.Done )
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Notification );
                MenuPopup_Notification menuPopup_Notification = MenusPopupsManager.Instance.CurrentMenuPopup() as MenuPopup_Notification;
                menuPopup_Notification.SetNotificationPopup( MenuPopup_Notification.NotificationType.Information, Localization.Get( "TUTO_DONE_TITLE" ), Localization.Get( "TUTO_DONE_DESC" ), null, null, MenuPopup_Notification.ImageToDisplayType.Card, true, string.Empty, string.Empty, false, TutorialCardReward );
            }
            else
            {
                tutorialProgression = ( TutorialState )value;
                AnalyticsEvent.Create( "TUTO_CHECKPOINT_" + tutorialProgression.ToString() ).Send();

                // Reaching Done uses a blocking save and a reward chain. The progress is saved,
                // then a random Super_Rare card is given, then 50 gems are added. Any failure only
                // closes the loading popup.
                if( tutorialProgression == TutorialState.Done )
                {
                    Action errorCallback = () =>
                    {
                        MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                    };
                    Action rewardUpdateSuccess = () =>
                    {
                        MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                    };
                    Action giveCardSuccess = () =>
                    {
                        Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.Reward, false );
                        Singleton<BelviniaManager>.Instance.AddGemToInventory( 50, rewardUpdateSuccess, errorCallback );
                    };
                    Action updateProgressionSuccess = () =>
                    {
                        Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.Reward, false );

                        CardStaticData TutorialCardReward = Singleton<GameDataManager>.Instance.GetRandomCardDataForRarity( CardRarity.Super_Rare );
                        // The reward is stored here so that the completion popup can display it
                        // later.
                        this.TutorialCardReward = new CardData( TutorialCardReward );
                        Singleton<GameDataManager>.Instance.GiveCard( TutorialCardReward.serialNumber, "init", string.Empty, giveCardSuccess, errorCallback );
                    };
                    MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
                    Singleton<BelviniaManager>.Instance.UpdatePlayerTutorialProgress( updateProgressionSuccess, errorCallback, BelviniaManager.BelviniaErrorLevel.BlockingError );
                }
                else
                {
                    // Intermediate tutorial steps are saved silently, and no result is awaited.
                    Singleton<BelviniaManager>.Instance.UpdatePlayerTutorialProgress( null, null, BelviniaManager.BelviniaErrorLevel.SilentError );
                }
            }
        }
    }

    /// <summary>
    /// Return player energy count according to last energy refresh date and current time
    /// </summary>
    public uint GetEnergyCount()
    {
        // Local energy is always recomputed as the server amount plus the elapsed recharge. It is
        // never read from the cached field, so local additions are replaced on the next call.
        int energyToRecharge = EnergyToRecharge();
        // SetEnergyCount raises onEnergyCountChange only when the value actually changes, so this
        // call is cheap when it is repeated.
        SetEnergyCount( ( uint )( energyOnServer + energyToRecharge ) );
        return ( uint )( energyOnServer + energyToRecharge );
    }

    /// <summary>
    /// Returns the energy to recharge.
    /// </summary>
    /// <returns>The to recharge.</returns>
    public int EnergyToRecharge()
    {
        return EnergyToRecharge( 0 );
    }

    /// <summary>
    /// Returns the energy to recharge with bonus.
    /// </summary>
    /// <returns>The to recharge.</returns>
    public int EnergyToRecharge( int bonusAmount )
    {
        // Without a synced server clock or a known refill date, nothing is recharged. The
        // remaining time is then left as it was.
        if( ServerTime.IsUpdated == true && lastEnergyRefillDateServer != DateTime.MaxValue )
        {
            TimeSpan timeSinceLast = ServerTime.Now - lastEnergyRefillDateServer;

            // Whole refill intervals elapsed since the server refill date, plus the bonus.
            // Example: with a 300 s interval and 1000 s elapsed, 1000 / 300 truncates to 3, so 3
            // energy are due.
            int energyToRecharge = ( int )( timeSinceLast.TotalSeconds / Singleton<GameDataManager>.Instance.EconomyData.OneEnergyRefillSeconds ) + bonusAmount;

            // Time left until the next point is one interval minus the remainder of the current
            // one. Example: 300 s - (1000 s - 3 * 300 s) = 200 s. If a bonus is passed, it is
            // counted as intervals here as well, so the span can come out shorter or negative.
            SetTimeToNextRefill( new TimeSpan( 0, 0, Singleton<GameDataManager>.Instance.EconomyData.OneEnergyRefillSeconds ) - ( timeSinceLast - new TimeSpan( 0, 0, Singleton<GameDataManager>.Instance.EconomyData.OneEnergyRefillSeconds * energyToRecharge ) ) );

            // The total is clamped to MaxEnergy, and at the cap no refill is pending, so the timer
            // is cleared. If energyOnServer is already above MaxEnergy, this subtraction on uint
            // values wraps before the int cast.
            if( energyOnServer + energyToRecharge > Singleton<GameDataManager>.Instance.EconomyData.MaxEnergy )
            {
                energyToRecharge = ( int )( Singleton<GameDataManager>.Instance.EconomyData.MaxEnergy - energyOnServer );
                SetTimeToNextRefill( TimeSpan.Zero );
            }

            return energyToRecharge;
        }
        return 0;
    }

    private void SetTimeToNextRefill( TimeSpan timeSpan )
    {
        if( timeSpan != timeToNextRefill )
        {
            timeToNextRefill = timeSpan;
            if( onEnergyRefillTimeChange != null )
            {
                onEnergyRefillTimeChange();
            }
        }
    }

    public TimeSpan GetTimeToNextRefill()
    {
        return timeToNextRefill;
    }

    public void SetEnergyCount( uint newEnergyCount )
    {
        if( newEnergyCount != energy )
        {
            energy = newEnergyCount;
            if( onEnergyCountChange != null )
            {
                onEnergyCountChange();
            }
        }
    }

    /// <summary>
    /// Add an amount of energy to player
    /// </summary>
    /// <param name="amount"></param>
    public void AddEnergy( uint amount )
    {
        energy += amount;
        if( onEnergyCountChange != null )
        {
            onEnergyCountChange();
        }
    }

    /// <summary>
    /// Spend an amount of energy if enough
    /// </summary>
    /// <param name="amount"></param>
    public bool SpendEnergy( int amount, Action callback, Action errorCallback )
    {
        // Spending energy needs server time to compute the recharge. The time is fetched first and
        // the same request is then retried from the callback, which is why this path returns
        // false.
        if( ServerTime.IsUpdated == false )
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
            Singleton<BelviniaManager>.Instance.GetTime( () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                SpendEnergy( amount, callback, errorCallback );
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
            }, false );
            return false;
        }
        if( GetEnergyCount() >= amount )
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
            // The recharge earned so far is written into the server inventory before the cost is
            // removed, so the server-side amount covers the spend. EnergyToRecharge is evaluated
            // again here, after the GetEnergyCount check above.
            Singleton<BelviniaManager>.Instance.AddEnergyToInventory( EnergyToRecharge(), () =>
            {
                ItemsCollection items = new ItemsCollection();
                items[ "C_ENERGY" ] = ( uint )amount;
                // The removal only runs after the recharge has been credited. On failure of either
                // step, the loading popup is closed and errorCallback runs.
                Singleton<BelviniaManager>.Instance.RemoveItemsFromMyInventory( items, () =>
                {
                    MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                    if( callback != null )
                        callback();
                }, () =>
                {
                    MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                    if( errorCallback != null )
                        errorCallback();
                }, 0, false );
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                if( errorCallback != null )
                    errorCallback();
            } );
            return true;
        }
        else
        {
            // The offer is sized in packs of 5 energy, enough to fill up to MaxEnergy, at 1 gem
            // per pack. Example: with MaxEnergy 50 and 12 energy, (50 - 12) / 5 = 7 packs, which
            // is 35 energy for 7 gems. The integer division drops the remainder.
            int quantity = ( int )( Singleton<GameDataManager>.Instance.EconomyData.MaxEnergy - GetEnergyCount() ) / 5;
            int gemPrice = ( int )( quantity * 1 );
            MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Notification );
            MenuPopup_Notification menuPopup_Notification = ( MenuPopup_Notification )MenusPopupsManager.Instance.CurrentMenuPopup();
            string retry = Localization.Get( "BUY_WITH_GEMS" );
            menuPopup_Notification.SetNotificationPopup(
                MenuPopup_Notification.NotificationType.Error,
                Localization.Get( "NOT_ENOUGH_ENERGY" ),
                string.Format( Localization.Get( "NOT_ENOUGHT_ENERGY_DESC" ), quantity * 5, gemPrice ),
                () =>
                {
                    SpendGems( gemPrice, () =>
                    {
                        MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
                        Price price = new Price();
                        // The unit price of 1 gem per pack must match the gemPrice computed above.
                        price.Add( "C_GEM", 1u );
                        Singleton<BelviniaManager>.Instance.BuyItemPackage( "IP_5_ENERGIES", price, quantity,
                            () =>
                            {
                                Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.MenuSpend, false );
                                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                                Debug.Log( "Bought Item package success" );

                                AnalyticsEvent.Create( "energy_refill_purchase" )
                                    .SetParam( "last_unlocked_level", Singleton<GameDataManager>.Instance.LastUnlockedLevelID )
                                .Send();

                                // After the purchase, the original spend is retried, and it is
                                // checked against the refreshed energy count.
                                SpendEnergy( amount, callback, errorCallback );
                            }, () =>
                            {
                                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                            }
                            );
                    }, errorCallback );
                },
                () =>
                {
                    // The second button asks Facebook friends for energy. If Facebook is not
                    // linked yet, the login is enabled first.
                    if( Singleton<BelviniaManager>.Instance.FacebookEnabled == true && Singleton<FacebookManager>.Instance.IsLoggedIn == true )
                    {
                        Singleton<FacebookManager>.Instance.SendEnergyRequest( null, null );
                    }
                    else
                    {
                        MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
                        Singleton<BelviniaManager>.Instance.EnableFacebookLogin( () =>
                        {
                            MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                            Singleton<FacebookManager>.Instance.SendEnergyRequest( null, null );
                        }, () =>
                        {
                            MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                        } );
                    }
                }, MenuPopup_Notification.ImageToDisplayType.Energy, true, retry, Localization.Get( "ASK_FRIENDS" ), true );
        }
        return false;
    }

    /// <summary>
    /// Updates the energy count with the given date. Warning energy INCLUDE what the player have and must add the serverBonus.
    /// </summary>
    /// <param name="date">Date.</param>
    public void UpdateEnergyRefillDate( string date )
    {
        lastEnergyRefillDateServer = DateTime.ParseExact( date, "O", CultureInfo.InvariantCulture );
    }
    #endregion

    #region Coins
    /// <summary>
    /// Get player coins count
    /// </summary>
    public uint GetCoinsCount()
    {
        return coins;
    }
    /// <summary>
    /// Set player coins count
    /// </summary>
    /// <param name="newCoinsCount"></param>
    public void SetCoinsCount( uint newCoinsCount )
    {
        coins = newCoinsCount;
        if( onCoinsCountChange != null )
        {
            onCoinsCountChange();
        }
    }
    /// <summary>
    /// Add an amount of coins to player
    /// </summary>
    /// <param name="amount"></param>
    public void AddCoins( uint amount )
    {
        coins += amount;
        if( onCoinsCountChange != null )
        {
            onCoinsCountChange();
        }
    }

    /// <summary>
    /// Spend an amount of coins if enough
    /// </summary>
    /// <param name="amount"></param>
    public bool SpendCoins( int amount, Action callback, Action errorCallback )
    {
        if( GetCoinsCount() >= amount )
        {
            MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
            ItemsCollection items = new ItemsCollection();
            items[ "C_GOLD" ] = ( uint )amount;
            Singleton<BelviniaManager>.Instance.RemoveItemsFromMyInventory( items, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                Singleton<AchievementsManager>.Instance.AddValue( AchievementsManager.CounterType.CoinsSpend, amount );
                if( callback != null )
                    callback();
            }, errorCallback, 0, false );
            return true;
        }
        else
        {
            // Coins are offered in packs of 1000, rounded so that the shortfall is always covered.
            // Example: needing 2500 with 300 owned gives (2200 + 1000) / 1000 = 3 packs, which is
            // 3000 coins for 30 gems.
            int quantity = ( amount - ( int )GetCoinsCount() + 1000 ) / 1000;

            int gemPrice = ( int )( quantity * 10 );
            MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Notification );
            MenuPopup_Notification menuPopup_Notification = ( MenuPopup_Notification )MenusPopupsManager.Instance.CurrentMenuPopup();
            string retry = Localization.Get( "BUY_WITH_GEMS" );
            menuPopup_Notification.SetNotificationPopup(
                MenuPopup_Notification.NotificationType.Error,
                Localization.Get( "NOT_ENOUGH_COIN" ),
                string.Format( Localization.Get( "NOT_ENOUGH_COIN_DESC" ), quantity * 1000, gemPrice ),
                () =>
                {
                    SpendGems( gemPrice, () =>
                    {
                        MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
                        Price price = new Price();
                        // The unit price of 10 gems per pack must match the gemPrice computed
                        // above.
                        price.Add( "C_GEM", 10u );
                        Singleton<BelviniaManager>.Instance.BuyItemPackage( "IP_1000_COINS", price, quantity,
                            () =>
                            {
                                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                                Debug.Log( "Bought Item package success" );
                                // After the purchase, the original coin spend is retried with the
                                // new balance.
                                SpendCoins( amount, callback, errorCallback );
                                Singleton<AudioManager>.Instance.PlaySound( AudioManager.SoundKey.MenuSpend, false );
                            }, () =>
                            {
                                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                            }
                            );
                    }, errorCallback );
                }, null, MenuPopup_Notification.ImageToDisplayType.Coin, true, retry, Localization.Get( "CANCEL" ), false );
        }
        return false;
    }
    #endregion

    #region Gems
    /// <summary>
    /// Get player gems count
    /// </summary>
    /// <returns></returns>
    public uint GetGemsCount()
    {
        return gems;
    }
    /// <summary>
    /// Set player gems count
    /// </summary>
    /// <param name="newGemsCount"></param>
    public void SetGemsCount( uint newGemsCount )
    {
        gems = newGemsCount;
        if( onGemsCountChange != null )
        {
            onGemsCountChange();
        }
    }
    /// <summary>
    /// Add an amount of gems to player
    /// </summary>
    /// <param name="amount"></param>
    public void AddGems( uint amount )
    {
        gems += amount;
        if( onGemsCountChange != null )
        {
            onGemsCountChange();
        }
    }
    /// <summary>
    /// Spend an amount of gems if enough
    /// </summary>
    /// <param name="amount"></param>
    public void UseGems( int amount )
    {
        // Negative amounts or amounts larger than the balance are ignored silently, so the uint
        // balance never wraps below zero. Nothing is sent to the server from here.
        if( amount >= 0 && amount <= GetGemsCount() )
        {
            gems -= ( uint )amount;

            if( onGemsCountChange != null )
            {
                onGemsCountChange();
            }
        }
    }
    /// <summary>
    /// Spend an amount of gems if enough
    /// </summary>
    /// <param name="amount"></param>
    public bool SpendGems( int amount, Action callback, Action errorCallback = null, bool ifEnoughCallCallback = true )
    {
        // By default, having enough gems only runs the callback and removes nothing from the
        // server inventory. The callback itself must charge the gems, as BuyItemPackage does in
        // the energy and coin purchases above. Pass false to have the gems removed here.
        if( GetGemsCount() >= amount )
        {
            if( ifEnoughCallCallback && callback != null )
            {
                callback();
                return true;
            }

            // The removal is only requested when no callback will do it, that is, when
            // ifEnoughCallCallback is false or callback is null.
            MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Loading );
            ItemsCollection itemCollection = new ItemsCollection();
            itemCollection[ "C_GEM" ] = ( uint )amount;
            Singleton<BelviniaManager>.Instance.RemoveItemsFromMyInventory( itemCollection, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                if( callback != null )
                    callback();
            }, () =>
            {
                MenusPopupsManager.Instance.PopPopupWithType( PopupType.Loading );
                if( errorCallback != null )
                    errorCallback();
            }, 0, false );
            return true;
        }
        else
        {
            // When the player is short, the store suggests the best gem package for the missing
            // amount. If the store did not return the package's price, an error popup is shown
            // instead.
            int remain = ( int )( amount - GetGemsCount() );
            IAPPackage package = Singleton<IAPManager>.Instance.GetBestGemPackage( remain );
            string price = "price";
            if( !Singleton<IAPManager>.Instance.IAPPackageDictionary.ContainsKey( package ) || Singleton<IAPManager>.Instance.IAPPackageDictionary[ package ] == null )
            {
                MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Notification );
                MenuPopup_Notification menuPopup_Notification = ( MenuPopup_Notification )MenusPopupsManager.Instance.CurrentMenuPopup();
                menuPopup_Notification.SetNotificationPopup( MenuPopup_Notification.NotificationType.Error, Localization.Get( "STORE_CONNECTION_FAILED _TITLE" ), Localization.Get( "STORE_CONNECTION_FAILED _DESC" ), null, errorCallback, MenuPopup_Notification.ImageToDisplayType.Gem, true, "", "", false );
            }
            else
            {
                price = Singleton<IAPManager>.Instance.IAPPackageDictionary[ package ].price;
                MenusPopupsManager.Instance.PushPopupOnStackWithName( PopupType.Notification );
                MenuPopup_Notification menuPopup_Notification = ( MenuPopup_Notification )MenusPopupsManager.Instance.CurrentMenuPopup();
                string retry = Localization.Get( "BUY_WITH_GEMS" );
                menuPopup_Notification.SetNotificationPopup(
                    MenuPopup_Notification.NotificationType.Error,
                    Localization.Get( "NOT_ENOUGH_GEM" ),
                    string.Format( Localization.Get( "NOT_ENOUGH_GEM_DESC" ), package.AddedValues[ 0 ].quantity, price ),
                    () =>
                    {
                        Singleton<IAPManager>.Instance.Purchase( package );
                    }, errorCallback, MenuPopup_Notification.ImageToDisplayType.Gem, true, retry, Localization.Get( "CANCEL" ), false );
            }
        }
        return false;
    }
    #endregion

    #region Participation
    /// <summary>
    /// Get player participation count
    /// </summary>
    public uint GetParticipationCount()
    {
        return participation;
    }
    /// <summary>
    /// Set player participation count
    /// </summary>
    /// <param name="newParticipationCount"></param>
    public void SetParticipationCount( uint newParticipationCount )
    {
        participation = newParticipationCount;
        if( onParticipationCountChange != null )
        {
            onParticipationCountChange();
        }
    }
    #endregion

    #region Gacha
    /// <summary>
    /// Resets the extra gacha chance to zero (call after each won extra gacha).
    /// </summary>
    public void ResetExtraGachaChance()
    {
        extraGachaChance = 0f;
    }

    /// <summary>
    /// Increases the extra gacha chance.
    /// </summary>
    /// <param name="value">Value.</param>
    public void AddGachaChance( float value )
    {
        extraGachaChance += value;
        // The chance is capped at 100, which makes the roll always succeed.
        extraGachaChance = Mathf.Min( extraGachaChance, 100f );
    }

    /// <summary>
    /// Compute the extra gacha win.
    /// Only affect the returned extra gacha amout (gacha is not granted).
    /// Reset the extra gacha chance to zero afterwards.
    /// </summary>
    /// <returns>The extra gacha gain.</returns>
    public int ComputeExtraGachaGain()
    {
        int extraGachaNumber = 0;
        // The roll succeeds with a chance of ExtraGachaChance percent. The chance is then reset,
        // whether or not the roll succeeded.
        bool extraGachaGrantedByCharismaticSkill = ( UnityEngine.Random.Range( 0f, 100f ) <= ExtraGachaChance );
        if( extraGachaGrantedByCharismaticSkill )
        {
            extraGachaNumber += 1;
            Debug.Log( "extra gacha won from \"Charismatic\" skill!" );
        }

        ResetExtraGachaChance();
        return extraGachaNumber;
    }

    /// <summary>
    /// Determines whether the player has some gachas.
    /// </summary>
    /// <returns><c>true</c> if this instance has some gacha; otherwise, <c>false</c>.</returns>
    public bool HasSomeGacha()
    {
        return ( normalGachaCount > 0 || superGachaCount > 0 || hyperGachaCount > 0 );
    }

    /// <summary>
    /// Determines whether the player has some gachas of the given type.
    /// </summary>
    /// <returns><c>true</c> if this instance has gacha of the given type; otherwise, <c>false</c>.</returns>
    public bool HasGachaOfType( GachaType gachaType )
    {
        bool hasGacha = false;
        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                hasGacha = ( normalGachaCount > 0 );
                break;
            case GachaType.SUPER_GACHA:
                hasGacha = ( superGachaCount > 0 );
                break;
            case GachaType.HYPER_GACHA:
                hasGacha = ( hyperGachaCount > 0 );
                break;
        }
        return hasGacha;
    }

    /// <summary>
    /// Sets the type of the gacha count for a given gacha type.
    /// </summary>
    /// <param name="newAmount">New amount.</param>
    /// <param name="gachaType">Gacha type.</param>
    public void SetGachaCount( int newAmount, GachaType gachaType )
    {
        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                normalGachaCount = newAmount;
                break;
            case GachaType.SUPER_GACHA:
                superGachaCount = newAmount;
                break;
            case GachaType.HYPER_GACHA:
                hyperGachaCount = newAmount;
                break;
        }

        if( onGachaCountChange != null )
        {
            onGachaCountChange();
        }
    }

    /// <summary>
    /// Gets the type of the gacha count for a given gacha type.
    /// </summary>
    /// <returns>The gacha count of the given type.</returns>
    /// <param name="gachaType">Gacha type.</param>
    public int GetGachaCount( GachaType gachaType )
    {
        int gachaCount = 0;
        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                gachaCount = normalGachaCount;
                break;
            case GachaType.SUPER_GACHA:
                gachaCount = superGachaCount;
                break;
            case GachaType.HYPER_GACHA:
                gachaCount = hyperGachaCount;
                break;
        }

        return gachaCount;
    }

    /// <summary>
    /// Increment the gacha count for a given gacha type.
    /// </summary>
    /// <param name="newAmount">New amount.</param>
    /// <param name="gachaType">Gacha type.</param>
    public void AddGacha( int newAmount, GachaType gachaType )
    {
        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                normalGachaCount += newAmount;
                break;
            case GachaType.SUPER_GACHA:
                superGachaCount += newAmount;
                break;
            case GachaType.HYPER_GACHA:
                hyperGachaCount += newAmount;
                break;
        }

        if( onGachaCountChange != null )
        {
            onGachaCountChange();
        }
    }

    /// <summary>
    /// Determines whether the given gacha can be bought with gems.
    /// </summary>
    /// <returns><c>true</c> if this gacha can be bought with gems otherwise, <c>false</c>.</returns>
    /// <param name="gachaType">Gacha type.</param>
    public bool CanGachaBeenBoughtWithGems( GachaType gachaType )
    {
        // A cost of zero or below, including -1 for an unknown type, means the gacha cannot be
        // bought with gems.
        return ( GetGachaCostInGems( gachaType ) > 0 );
    }

    /// <summary>
    /// Gets the price (in gems) of the given gacha type.
    /// </summary>
    /// <returns>The gacha cost in gems.</returns>
    /// <param name="gachaType">Gacha type.</param>
    public int GetGachaCostInGems( GachaType gachaType )
    {
        int gemPrice = -1;

        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                // GachaCosts is indexed in the order normal, super, hyper.
                gemPrice = Singleton<GameDataManager>.Instance.EconomyData.GachaCosts[ 0 ];
                break;
            case GachaType.SUPER_GACHA:
                gemPrice = Singleton<GameDataManager>.Instance.EconomyData.GachaCosts[ 1 ];
                break;
            case GachaType.HYPER_GACHA:
                gemPrice = Singleton<GameDataManager>.Instance.EconomyData.GachaCosts[ 2 ];
                break;
            default:
                Debug.LogWarning( "Should not be in default case : " + gachaType.ToString() );
                gemPrice = -1;
                break;
        }

        return gemPrice;
    }

    /// <summary>
    /// Determines whether the given gacha can be bought with gems.
    /// </summary>
    /// <returns><c>true</c> if this gacha is can be bought with gems; otherwise, <c>false</c>.</returns>
    /// <param name="gachaType">Gacha type.</param>
    public bool CanBuyGachaWithGems( GachaType gachaType )
    {
        return ( CanGachaBeenBoughtWithGems( gachaType ) && !( GetGachaCostInGems( gachaType ) > GetGemsCount() ) );
    }

    /// <summary>
    /// Gets or sets the normal gacha composition.
    /// </summary>
    /// <value>The normal gacha composition.</value>
    public int[] NormalGachaComposition
    {
        get { return normalGachaComposition; }
        set { normalGachaComposition = value; }
    }

    /// <summary>
    /// Gets or sets the super gacha composition.
    /// </summary>
    /// <value>The super gacha composition.</value>
    public int[] SuperGachaComposition
    {
        get { return superGachaComposition; }
        set { superGachaComposition = value; }
    }

    /// <summary>
    /// Gets or sets the hyper gacha composition.
    /// </summary>
    /// <value>The super gacha composition.</value>
    public int[] HyperGachaComposition
    {
        get { return hyperGachaComposition; }
        set { hyperGachaComposition = value; }
    }

    /// <summary>
    /// Has no effect.
    /// </summary>
    /// <param name="gachaType">Gacha type.</param>
    /// <param name="cardRarity">Card rarity.</param>
    public void DecRemainingCountForGachaTypeAndRarity( GachaType gachaType, CardRarity cardRarity )
    {
    }

    /// <summary>
    /// Gets the total remaining cards count for the given gacha type.
    /// </summary>
    /// <returns>The remaining total count.</returns>
    /// <param name="gachaType">Gacha type.</param>
    public int GetRemainingTotalCountForGachaType( GachaType gachaType )
    {
        int[] remainingCards = null;
        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                remainingCards = normalGachaComposition;
                break;
            case GachaType.SUPER_GACHA:
                remainingCards = superGachaComposition;
                break;
            case GachaType.HYPER_GACHA:
                remainingCards = hyperGachaComposition;
                break;
            default:
                Debug.LogWarning( "Should not be in default case : " + gachaType.ToString() );
                break;
        }

        int totalCount = 0;
        // Compositions must have at least 7 entries, one per rarity from Common to Legendary.
        // Negative entries are not counted.
        if( remainingCards != null && remainingCards.Length >= 7 )
        {
            for( int i = 0; i < remainingCards.Length; i++ )
            {
                if( remainingCards[ i ] > 0 )
                {
                    totalCount += remainingCards[ i ];
                }
            }
            return totalCount;
        }
        else
        {
            Debug.LogWarning( "remainingCards is null or empty" );
            return 0;
        }
    }

    /// <summary>
    /// Gets the remaining cards count for the given gacha type and card rarity.
    /// </summary>
    /// <returns>The remaining card count for gacha type and rarity.</returns>
    /// <param name="gachaType">Gacha type.</param>
    /// <param name="cardRarity">Card rarity.</param>
    public int GetRemainingCardCountForGachaTypeAndRarity( GachaType gachaType, CardRarity cardRarity )
    {
        int[] remainingCards = null;
        switch( gachaType )
        {
            case GachaType.NORMAL_GACHA:
                remainingCards = normalGachaComposition;
                break;
            case GachaType.SUPER_GACHA:
                remainingCards = superGachaComposition;
                break;
            case GachaType.HYPER_GACHA:
                remainingCards = hyperGachaComposition;
                break;
            default:
                Debug.LogWarning( "Should not be in default case : " + gachaType.ToString() );
                break;
        }

        if( remainingCards != null )
        {
            int wantedIndex = 0;

            switch( cardRarity )
            {
                case CardRarity.Common:
                    wantedIndex = 0;
                    break;
                case CardRarity.Uncommon:
                    wantedIndex = 1;
                    break;
                case CardRarity.Rare:
                    wantedIndex = 2;
                    break;
                case CardRarity.Super_Rare:
                    wantedIndex = 3;
                    break;
                case CardRarity.Ultra_Rare:
                    wantedIndex = 4;
                    break;
                case CardRarity.Epic:
                    wantedIndex = 5;
                    break;
                case CardRarity.Legendary:
                    wantedIndex = 6;
                    break;
                default:
                    Debug.LogWarning( "Should not be in default : cardRarity = " + cardRarity.ToString() );
                    wantedIndex = -1;
                    break;
            }

            if( wantedIndex >= 0 )
            {
                // -1 marks a rarity that the gacha does not contain, and it is reported as 0
                // remaining.
                if( remainingCards[ wantedIndex ] == -1 )
                {
                    return 0;
                }

                return remainingCards[ wantedIndex ];
            }
            else
            {
                Debug.LogWarning( "wantedIndex should not be null or negative : wantedIndex = " + wantedIndex.ToString() );
                return 0;
            }
        }
        else
        {
            Debug.LogWarning( "remainingCards should not be null" );
            return 0;
        }
    }
    #endregion

    #region daily reward
    /// <summary>
    /// Update the date containing the last time the the daily reward has been received.
    /// </summary>
    /// <param name="date">Date.</param>
    public void UpdateDailyRewardDate( string date )
    {
        LastDailyRewardTime = DateTime.ParseExact( date, "O", CultureInfo.InvariantCulture );
    }
    #endregion

    #region daily coupon
    /// <summary>
    /// Update the date containing the last time the the daily coupon has been received.
    /// </summary>
    /// <param name="date">Date.</param>
    public void UpdateDailyCouponDate( string date )
    {
        LastDailyCouponTime = DateTime.ParseExact( date, "O", CultureInfo.InvariantCulture );
    }
    #endregion

    #region stage progression
    /// <summary>
    /// Gets the progression score for stage.
    /// </summary>
    /// <returns>The score for stage.</returns>
    /// <param name="stageId">Stage id.</param>
    public int StarsForStage( int stageId )
    {
        // Only positive progression scores give stars, because scores start negative.
        if( StageProgressionScores.ContainsKey( stageId ) && StageProgressionScores[ stageId ] > 0 )
        {
            int stars = Singleton<GameDataManager>.Instance.GetStageStarsForScore( StageProgressionScores[ stageId ] );
            return stars;
        }
        return 0;
    }

    /// <summary>
    /// Gets the score for stage.
    /// </summary>
    /// <returns>The for stage Float.</returns>
    /// <param name="stageId">Stage identifier.</param>
    public float StarsForStage_Float( int stageId )
    {
        if( StageProgressionScores.ContainsKey( stageId ) && StageProgressionScores[ stageId ] > 0 )
        {
            float stars = Singleton<GameDataManager>.Instance.GetStageStarsForScore_Float( StageProgressionScores[ stageId ] );
            return stars;
        }
        return 0f;
    }

    /// <summary>
    /// Gets the score for stage.
    /// </summary>
    /// <returns>The for stage.</returns>
    /// <param name="stageId">Stage identifier.</param>
    public int BestScoreForStage( int stageId )
    {
        if( StageBestScores.ContainsKey( stageId ) )
        {
            return StageBestScores[ stageId ];
        }
        return 0;
    }

    /// <summary>
    /// Gets the progression score for stage.
    /// </summary>
    /// <returns>The score for stage.</returns>
    /// <param name="stageId">Stage identifier.</param>
    public int ProgressionScoreForStage( int stageId )
    {
        if( StageProgressionScores.ContainsKey( stageId ) )
        {
            return StageProgressionScores[ stageId ];
        }
        return 0;
    }

    /// <summary>
    /// Add the score for stage. Only effective if there is already a score for this target
    /// </summary>
    /// <param name="score">Score.</param>
    /// <param name="stageId">Stage identifier.</param>
    public void AddScoreForStage( int score, int stageId )
    {
        if( StageProgressionScores.ContainsKey( stageId ) )
        {
            StageProgressionScores[ stageId ] += score;
        }
        else
        {
            // The first score for a stage becomes the stored value, and later scores are added to
            // it.
            StageProgressionScores.Add( stageId, score );
        }
    }

    /// <summary>
    /// Sets or AddBestScoreForStage.
    /// </summary>
    /// <param name="score">Score.</param>
    /// <param name="stageId">Stage identifier.</param>
    public void SetBestScoreForStage( int score, int stageId )
    {
        if( StageBestScores.ContainsKey( stageId ) )
        {
            if( score > StageBestScores[ stageId ] )
            {
                StageBestScores[ stageId ] = score;
            }
        }
        else
        {
            // The first score is stored as is, and after that only higher scores replace it.
            StageBestScores.Add( stageId, score );
        }
    }

    /// <summary>
    /// Sets or AddProgressionScoreForStage.
    /// </summary>
    /// <param name="score">Score.</param>
    /// <param name="stageId">Stage identifier.</param>
    public void SetProgressionScoreForStage( int score, int stageId )
    {
        if( StageProgressionScores.ContainsKey( stageId ) )
        {
            StageProgressionScores[ stageId ] = score;
        }
        else
        {
            StageProgressionScores.Add( stageId, score );
        }
    }

    public int GetLastStageId( RaceData race )
    {
        int minStageId = int.MaxValue;
        int maxStageId = 0;
        int stageCount = 0;

        foreach( StageData stage in race.Stages )
        {
            if( BestScoreForStage( stage.StageStaticData.Id ) == 0 )
            {
                if( stage.StageStaticData.Id < minStageId )
                {
                    minStageId = stage.StageStaticData.Id;
                }
            }
            else
            {
                stageCount++;
            }

            if( stage.StageStaticData.Id > maxStageId )
            {
                maxStageId = stage.StageStaticData.Id;
            }
        }

        // If every stage of the race has a score, the highest stage id is returned. Otherwise the
        // lowest unscored id is returned. A race with no stages returns the highest id, which is
        // 0.
        if( stageCount == race.Stages.Count )
        {
            return maxStageId;
        }
        else
        {
            return minStageId;
        }

    }

    public int GetLastStageIdScored( PlayerData player )
    {
        // The highest stage id with a best score, or 0 for a player with none.
        int MaxStageID = 0;

        foreach( KeyValuePair<int, int> kv in player.StageBestScores )
        {
            if( kv.Key > MaxStageID )
            {
                MaxStageID = kv.Key;
            }
        }

        return MaxStageID;
    }

    /// <summary>
    /// Converts a string to a stage progression.
    /// </summary>
    /// <returns>The stage progression.</returns>
    /// <param name="stageProgressionString">Stage progression string.</param>
    public void LoadStageProgressionFromServerString( string stageProgressionString )
    {
        if( !string.IsNullOrEmpty( stageProgressionString ) )
        {
            string[] splitArray = stageProgressionString.Split( ';' );
            StageProgressionScores = new Dictionary<int, int>();
            StageBestScores = new Dictionary<int, int>();

            for( int i = 0; i < splitArray.Length; ++i )
            {
                // Each entry is "stageId_bestScore_progressionScore", separated by ';'. Example:
                // "12_850_40" gives a best score of 850 and a progression score of 40 for stage
                // 12.
                string[] splitTurl = splitArray[ i ].Split( '_' );

                SetBestScoreForStage( System.Convert.ToInt32( splitTurl[ 1 ] ), System.Convert.ToInt32( splitTurl[ 0 ] ) );
                SetProgressionScoreForStage( System.Convert.ToInt32( splitTurl[ 2 ] ), System.Convert.ToInt32( splitTurl[ 0 ] ) );
            }

            currentServerStageProgression = stageProgressionString;
        }
        else
        {
            StageProgressionScores = new Dictionary<int, int>();
            StageBestScores = new Dictionary<int, int>();
            Debug.LogWarning( "Trying to load empty stage progression" );
        }
    }

    /// <summary>
    /// Gets the current server stage progression string.
    /// </summary>
    /// <returns>The current server stage progression string.</returns>
    public string GetCurrentServerStageProgressionString()
    {
        return currentServerStageProgression;
    }

    /// <summary>
    /// Updates the current server stage progression string.
    /// </summary>
    /// <param name="dataString">Data string.</param>
    public void UpdateCurrentServerStageProgressionString( string dataString )
    {
        LoadStageProgressionFromServerString( dataString );
    }

    /// <summary>
    /// Converts a stage progression to string. This string will be saved on the server.
    /// </summary>
    /// <returns>The progression to server string.</returns>
    public string StageProgressionToServerString()
    {
        StringBuilder progressionString = new StringBuilder();
        int listCount = 0;
        // Only stages with a progression score are written, so best scores without one are lost on
        // a save and reload.
        foreach( var pair in StageProgressionScores )
        {
            listCount++;
            int key = pair.Key;
            int bestScore = pair.Value;
            int progressionScore = 0;
            // The names are swapped here: the value appended second is the best score and the
            // third is the progression score. This matches the order the loader reads.
            if( StageBestScores.ContainsKey( key ) )
            {
                progressionScore = StageBestScores[ key ];
            }

            progressionString.AppendFormat( "{0}_{1}_{2}", key, progressionScore, bestScore );
            progressionString.Append( ";" );
        }

        if( listCount > 0 )
        {
            // Removes the trailing ';' after the last entry. This only happens when at least one
            // entry was written.
            progressionString.Length--;
        }

        return progressionString.ToString();
    }

    /// <summary>
    /// Restore stage progression to server
    /// </summary>
    public void RollbackStageProgression()
    {
        LoadStageProgressionFromServerString( currentServerStageProgression );
    }
    #endregion

    #region Race progression
    /// <summary>
    /// Gets the max race id. The returned value is checked validity.
    /// </summary>
    /// <value>The max race id.</value>
    public int MaxRaceId
    {
        get
        {
            // The stored id is clamped to the last valid race index whenever races are loaded.
            if( Singleton<GameDataManager>.Instance.Races != null && maxRaceId >= Singleton<GameDataManager>.Instance.Races.Count - 1 )
            {
                return ( Singleton<GameDataManager>.Instance.Races.Count - 1 );
            }
            return maxRaceId;
        }
        set
        {
            maxRaceId = value;
        }
    }

    /// <summary>
    /// Gets the total score for race.
    /// </summary>
    /// <returns>The score for race.</returns>
    /// <param name="raceId">Race id.</param>
    public int StarsForRace( int raceId )
    {
        int result = 0;

        List<StageData> stageList = Singleton<GameDataManager>.Instance.Races[ raceId ].Stages;
        for( int i = 0; i < stageList.Count; i++ )
        {
            result += StarsForStage( stageList[ i ].StageStaticData.Id );
        }
        return result;
    }

    /// <summary>
    /// Gets the current server race progression string.
    /// </summary>
    /// <returns>The current server race progression string.</returns>
    public string GetCurrentServerRaceProgressionString()
    {
        return currentServerRaceProgression;
    }

    /// <summary>
    /// Updates the current server race progression string.
    /// </summary>
    /// <param name="dataString">Data string.</param>
    public void UpdateCurrentServerRaceProgressionString( string dataString )
    {
        LoadRaceProgressionFromServerString( dataString );
    }

    /// <summary>
    /// Restore race progression to server
    /// </summary>
    public void RollbackRaceProgression()
    {
        LoadRaceProgressionFromServerString( currentServerRaceProgression );
    }

    /// <summary>
    /// Converts string to Race progression.
    /// </summary>
    /// <returns>The race progression.</returns>
    /// <param name="raceProgressionString">Race progression string.</param>
    public void LoadRaceProgressionFromServerString( string raceProgressionString )
    {
        if( !string.IsNullOrEmpty( raceProgressionString ) )
        {
            // The format is "maxRaceId_yyyyMMddHHmmss". If the date does not parse,
            // StartUnlockDate becomes DateTime.MinValue.
            string[] splitArray = raceProgressionString.Split( '_' );

            MaxRaceId = System.Convert.ToInt32( splitArray[ 0 ] );

            DateTime.TryParseExact( splitArray[ 1 ], "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out StartUnlockDate );

            currentServerRaceProgression = raceProgressionString;
        }
        else
        {
            Debug.LogWarning( "Trying to load empty race progression" );
        }
    }

    /// <summary>
    /// Converts Race progression to string.
    /// </summary>
    /// <returns>The progression to server string.</returns>
    public string RaceProgressionToServerString()
    {
        StringBuilder progressionString = new StringBuilder();
        progressionString.AppendFormat( "{0}_{1}", MaxRaceId, StartUnlockDate.ToString( "yyyyMMddHHmmss" ) );
        return progressionString.ToString();
    }
    #endregion

    #region Honor points

    /// <summary>
    /// Used to hold honor points count when the race contest is still not finished<
    /// </summary>
    public int HonorPoints = 0;

    /// <summary>
    /// Used to hold honor points count if the player win the race contest.<
    /// </summary>
    public int HonorPointsWorth = 0;

    /// <summary>
    /// Used to hold the total ammount of honor points<
    /// </summary>
    public int TotalHonorPoints = 0;

    #endregion

    /// <summary>
    /// Used to hold player rank.
    /// </summary>
    public int Rank = 0;

    /// <summary>
    /// Set a score for a test
    /// </summary>
    /// <param name="trialUniqueIdentifier"></param>
    /// <param name="newScore"></param>
    public void SetScoreForTrial( int trialUniqueIdentifier, int newScore )
    {
        if( testPlayerDataForTrial == null )
        {
            testPlayerDataForTrial = new PlayerDataForTrial();
            testPlayerDataForTrial.trialIdentifier = trialUniqueIdentifier;
            testPlayerDataForTrial.playerData = this;
        }

        // Only a higher score replaces the stored one. The trial id is set only when the data is
        // first created.
        testPlayerDataForTrial.playerScore = Mathf.Max( newScore, testPlayerDataForTrial.playerScore );
    }

    /// <summary>
    /// Returns a playerData data class for the given trial
    /// </summary>
    /// <param name="trialUniqueIdentifier"></param>
    /// <returns></returns>
    public PlayerDataForTrial GetDataForTrial( int trialUniqueIdentifier )
    {
        if( testPlayerDataForTrial == null )
        {
            testPlayerDataForTrial = new PlayerDataForTrial();
            testPlayerDataForTrial.trialIdentifier = trialUniqueIdentifier;
            testPlayerDataForTrial.playerData = this;
        }
        testPlayerDataForTrial.trialIdentifier = trialUniqueIdentifier;
        // Each call re-binds the shared instance to the given trial and reloads the score from the
        // stage best scores, so earlier results from this object are overwritten.
        testPlayerDataForTrial.playerScore = BestScoreForStage( trialUniqueIdentifier );
        return testPlayerDataForTrial;
    }

    /// <summary>
    /// Return a list of PlayerData for leaderboard row (with 4th and 5th dependants with 3rd)
    /// </summary>
    /// <returns></returns>
    public List<PlayerDataForTrial> GetLeaderboardDataForTrial( int trialUniqueIdentifier )
    {
        // Capacity for the friends, the player and the three NPCs.
        List<PlayerDataForTrial> fullList = new List<PlayerDataForTrial>( friends.Count + 3 + 1 );

        for( int f = 0; f < friends.Count; f++ )
        {
            if( friends[ f ] != null )
            {
                PlayerDataForTrial data = friends[ f ].GetDataForTrial( trialUniqueIdentifier );
                // Friends without a positive score on the trial are left out of the leaderboard.
                if( data != null && data.playerScore > 0 )
                {
                    fullList.Add( data );
                }
            }
        }

        PlayerDataForTrial myData = GetDataForTrial( trialUniqueIdentifier );
        fullList.Add( myData );

        PlayerData npc = GetNpcPlayerData();
        npc.playerName = Localization.Get( "NPC1" );
        PlayerDataForTrial npc1PlayerDataForTrial = npc.GetDataForTrial( trialUniqueIdentifier );
        npc1PlayerDataForTrial.playerScore = Singleton<GameDataManager>.Instance.EconomyData.NPCScores[ 0 ];
        fullList.Add( npc1PlayerDataForTrial );// NPC 1 should be last if same as player but first if greater

        npc = GetNpcPlayerData();
        npc.playerName = Localization.Get( "NPC2" );
        PlayerDataForTrial npc2PlayerDataForTrial = npc.GetDataForTrial( trialUniqueIdentifier );
        npc2PlayerDataForTrial.playerScore = Singleton<GameDataManager>.Instance.EconomyData.NPCScores[ 1 ];
        fullList.Add( npc2PlayerDataForTrial );

        npc = GetNpcPlayerData();
        npc.playerName = Localization.Get( "NPC3" );
        PlayerDataForTrial npc3PlayerDataForTrial = npc.GetDataForTrial( trialUniqueIdentifier );
        npc3PlayerDataForTrial.playerScore = Singleton<GameDataManager>.Instance.EconomyData.NPCScores[ 2 ];
        fullList.Add( npc3PlayerDataForTrial );

        // OrderByDescending is a stable sort, so when scores are equal, earlier entries (friends,
        // then the player, then the NPCs) rank higher.
        fullList = fullList.OrderByDescending( pdft => pdft.playerScore ).ToList();
        List<PlayerDataForTrial> rowList = new List<PlayerDataForTrial>( 5 );

        bool myDataFound = false;
        int rank = 1;

        // The top 3 are shown whatever they are. After that, NPCs are skipped but still counted in
        // the rank. The player's row and the rows that follow fill up to 5 in total, and the rank
        // only advances past position 3.
        for( int i = 0; ( i < fullList.Count ) && ( rowList.Count < 5 ); i++ )
        {
            if( i < 3 )
            {
                rowList.Add( fullList[ i ] );
                fullList[ i ].playerRank = rank;
                rank += 1;

                if( fullList[ i ] == myData )
                {
                    myDataFound = true;
                }
            }
            else
            {
                if( fullList[ i ] != npc1PlayerDataForTrial && fullList[ i ] != npc2PlayerDataForTrial && fullList[ i ] != npc3PlayerDataForTrial )
                {
                    if( myDataFound )
                    {
                        rowList.Add( fullList[ i ] );
                        fullList[ i ].playerRank = rank;
                    }
                    else if( fullList[ i ] == myData )
                    {
                        rowList.Add( fullList[ i ] );
                        fullList[ i ].playerRank = rank;
                        myDataFound = true;
                    }
                }
                rank += 1;
            }
        }
        return rowList;
    }

    /// <summary>
    /// Gets the total honor points rank.
    /// </summary>
    /// <returns>The total honor points rank.</returns>
    public int GetTotalHonorPointsRank()
    {
        // HonorPointsPerLvl holds ascending thresholds. The rank is the last level whose threshold
        // is reached. Below the first threshold the rank is 0.
        for( int i = 0; i < Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl.Count; i++ )
        {
            if( i == Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl.Count - 1 )
            {
                if( TotalHonorPoints >= Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[ i ] )
                {
                    return i;
                }
            }
            else if( TotalHonorPoints >= Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[ i ] && TotalHonorPoints < Singleton<GameDataManager>.Instance.EconomyData.HonorPointsPerLvl[ i + 1 ] )
            {
                return i;
            }
        }

        return 0;
    }

    #endregion
}
