/*
 * Wraps the ES2 save library behind typed get and set calls, keyed either by the SaveDataKey enum
 * or by raw strings, and stores every entry in encrypted PlayerPrefs. Public accessors turn an
 * enum key into its name and pass it to private generic helpers, which prefix it with saveFileName
 * to form the ES2 path. Reads return a caller default when the entry is absent, and a read that
 * throws overwrites the entry with that default. Init must run before any access because it sets
 * esSettings; the constructor calls it, and Instance builds one shared object on first use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SaveLoadManager
{
	private static SaveLoadManager _instance =null;
	public static SaveLoadManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SaveLoadManager();
			}

			return _instance;
		}
	}
	public SaveLoadManager() 
	{ 
		Init();
	}

    /// <summary>
    /// Members are stored under their ToString names, so renaming one changes its storage key and
    /// leaves old data unread. Reordering or inserting members does not affect saved values.
    /// </summary>
    public enum SaveDataKey
    {
		AnonymousLogin,
		AnonymousPassword,
		NormalGacha_DealAnimationDone,
		NormalGacha_GridComposition,
		SuperGacha_DealAnimationDone,
		SuperGacha_GridComposition,
		HyperGacha_DealAnimationDone,
		HyperGacha_GridComposition,
		NormalGacha_RemainingCards,
		SuperGacha_RemainingCards,
		HyperGacha_RemainingCards,
        SoundEnabled,
        MusicEnabled,
		TournamentRewardAwarded,
		AppPauseTime,

		//Tutorials

		LoginTutoDone,
		MainTutoDone,
		TeamTutoDone,
		MessageTutoDone,
		ShopTutoDone,
		GachaTutoDone,

		SoloModeTutoDone,
		SoloModeStageSelectionTutoDone,
		
		MultiModeTutoDone,
		TrialGameplayTutoDone,
		MultiplayerGameplayTutoDone,
		MultiplayerOpponentSelectionTutoDone,
		MultiplayerResultTutoDone,
		MultiModeFirstTimeTutoDone,

		MultiRewardsTutoDone,
		MultiLeaderboardTutoDone,
		SoloResultTutoDone,

		//Facebook data
		FacebookAccessToken,
		FacebookUserName,

        CriticalMomentTutorialDone,
        HasRatedUs,
        InvitedFriends,
        LastBelviniaId,

        WebviewCacheDate,

    }
	/// <summary>
	/// Prepended to every key to build the ES2 path; for example, key SoundEnabled becomes
	/// ESData?tag=SoundEnabled.
	/// </summary>
	private const string saveFileName = "ESData?tag=";
	private ES2Settings esSettings;


	public void Init()
	{
		esSettings = new ES2Settings();
		// Every helper passes these settings, so reads, writes, existence checks and deletes all
		// use the same location and encryption.
		esSettings.saveLocation = ES2Settings.SaveLocation.PlayerPrefs;
		esSettings.encrypt = true;
		esSettings.encryptionPassword = "ENCRYPTION_PASSWORD";
        
	}

	public int GetInt(SaveDataKey key, int defaultValue = 0)
	{
		return Load<int>(key.ToString(), defaultValue);
	}

	public HashSet<string> GetStringSet(SaveDataKey key)
	{
		return LoadHashSet<string>(key.ToString());
	}

	public void SetStringSet(SaveDataKey key, HashSet<string> value)
	{
		SaveHashSet(key.ToString(), value);
	}

	public long GetLong(SaveDataKey key, long defaultValue = 0)
	{
		return Load<long>(key.ToString(), defaultValue);
	}

	public void SetLong(SaveDataKey key, long value)
	{		
		Save(key.ToString(), value);
	}

	public void SetInt(SaveDataKey key, int value)
	{		
		Save(key.ToString(), value);
	}

	public string GetString(SaveDataKey key, string defaultValue = "")
	{
		return Load<string>(key.ToString(), defaultValue);
	}

	public void SetString(SaveDataKey key, string value)
	{		
		Save(key.ToString(), value);
	}

	/// <summary>
	/// String-key overloads reach entries not named in SaveDataKey, such as the raw names DeleteAll
	/// clears.
	/// </summary>
	public string GetString(string key, string defaultValue = "")
	{
		return Load<string>(key, defaultValue);
	}

	public void SetString(string key, string value)
	{		
		Save(key, value);
	}

	public bool GetBool(SaveDataKey key, bool defaultValue=false)
	{
		return Load<bool>(key.ToString(), defaultValue);
	}
	
	public void SetBool(SaveDataKey key, bool value)
	{		
		Save(key.ToString(), value);
	}

	public void Delete(SaveDataKey key)
	{
		Delete(key.ToString());
	}

    /// <summary>
    /// Clears the account, gacha, tutorial and social entries plus several raw string keys.
    /// SoundEnabled, MusicEnabled, TournamentRewardAwarded, AppPauseTime and HasRatedUs are not in
    /// the list, so they survive. A new key that should reset with the rest must be added here.
    /// </summary>
    public void DeleteAll()
    {
        Debug.LogWarning("Delete All");

        Delete(SaveDataKey.AnonymousLogin);
        Delete(SaveDataKey.AnonymousPassword);
        Delete("CyclingStarsCards");
        Delete("CardProgression");
        Delete("RacesData");
        Delete("Localization");
        Delete("VersionsInfo");
        Delete("crcAndroid");
        Delete(SaveDataKey.NormalGacha_DealAnimationDone);
        Delete(SaveDataKey.NormalGacha_GridComposition);
        Delete(SaveDataKey.SuperGacha_DealAnimationDone);
        Delete(SaveDataKey.SuperGacha_GridComposition);
        Delete(SaveDataKey.HyperGacha_DealAnimationDone);
        Delete(SaveDataKey.HyperGacha_GridComposition);
        Delete(SaveDataKey.NormalGacha_RemainingCards);
        Delete(SaveDataKey.SuperGacha_RemainingCards);
        Delete(SaveDataKey.HyperGacha_RemainingCards);
        Delete(SaveDataKey.LoginTutoDone);
        Delete(SaveDataKey.MainTutoDone);
        Delete(SaveDataKey.TeamTutoDone);
        Delete(SaveDataKey.MessageTutoDone);
        Delete(SaveDataKey.ShopTutoDone);
        Delete(SaveDataKey.GachaTutoDone);
        Delete(SaveDataKey.SoloModeTutoDone);
        Delete(SaveDataKey.SoloModeStageSelectionTutoDone);
        Delete(SaveDataKey.MultiModeTutoDone);
        Delete(SaveDataKey.TrialGameplayTutoDone);
        Delete(SaveDataKey.MultiplayerGameplayTutoDone);
        Delete(SaveDataKey.MultiplayerOpponentSelectionTutoDone);
        Delete(SaveDataKey.MultiplayerResultTutoDone);
        Delete(SaveDataKey.MultiModeFirstTimeTutoDone);
        Delete(SaveDataKey.MultiRewardsTutoDone);
        Delete(SaveDataKey.MultiLeaderboardTutoDone);
        Delete(SaveDataKey.SoloResultTutoDone);
        Delete(SaveDataKey.FacebookAccessToken);
        Delete(SaveDataKey.FacebookUserName);
        Delete(SaveDataKey.CriticalMomentTutorialDone);
        Delete(SaveDataKey.InvitedFriends);
        Delete(SaveDataKey.LastBelviniaId);
        Delete(SaveDataKey.WebviewCacheDate);

        // Finally removes the entry at the bare prefix path itself, which is checked and deleted
        // without esSettings.
        if (ES2.Exists(saveFileName))
        {
            ES2.Delete(saveFileName);
        }
    }

	public bool Exists(SaveDataKey key)
	{
		return Exists(key.ToString());
	}

	/// <summary>
	/// Checks existence first, so a missing entry returns def without writing anything. Only a load
	/// that throws reaches the catch, for example a stored value of another type. The catch then
	/// saves def over the entry, so later reads return def.
	/// </summary>
	T Load<T>(string key, T def=default(T))
	{
		try
		{
			if (!ES2.Exists(saveFileName + key, esSettings))
			{
				return def;
			}
			else
			{
				return ES2.Load<T>(saveFileName + key, esSettings);
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Exception " + e + " Save key " + key + " not present, creating it");
			ES2.Save(def, saveFileName + key, esSettings);
			return def;
		}
	}

	/// <summary>
	/// Follows the same pattern as Load: a missing entry gives a fresh empty list, and a failed
	/// load replaces the stored entry with an empty list. Each call returns a new list, so changes
	/// must be written back with SaveList.
	/// </summary>
	public List<T> LoadList<T>(string key)
	{
		if (!ES2.Exists(saveFileName + key, esSettings))
		{
			return new List<T>();
		}

		try
		{			
			return ES2.LoadList<T>(saveFileName + key, esSettings);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Exception " + e + " Save key " + key + " not present, creating it");
			ES2.Save(new List<T>(), saveFileName + key, esSettings);
			return new List<T>();
		}
	}

	/// <summary>
	/// Reached through GetStringSet. An absent entry yields a new empty set, and a failed read
	/// overwrites the stored set with an empty one.
	/// </summary>
	HashSet<T> LoadHashSet<T>(string key)
	{
		if (!ES2.Exists(saveFileName + key, esSettings))
		{
			return new HashSet<T>();
		}

		try
		{
			return ES2.LoadHashSet<T>(saveFileName + key, esSettings);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Exception " + e + " Save key " + key + " not present, creating it");
			ES2.Save(new HashSet<T>(), saveFileName + key, esSettings);
			return new HashSet<T>();
		}
	}

    /// <summary>
    /// Returns false when the entry is absent. Otherwise it loads with default(T) as the fallback
    /// and calls Equals on the loaded value.
    /// </summary>
    bool Compare<T>(string key, T comparedObject)
	{
		if (!ES2.Exists(saveFileName + key.ToString(), esSettings))
		{
			return false;
		}

		return Load<T>(key).Equals(comparedObject);
	}

	bool Exists(string key)
	{
		return ES2.Exists(saveFileName + key, esSettings);
	}

	/// <summary>
	/// Checks existence first, so deleting an absent key does nothing.
	/// </summary>
	void Delete(string key)
	{			
		if (ES2.Exists(saveFileName + key, esSettings))
		{
			ES2.Delete(saveFileName + key, esSettings);
		}
	}

	/// <summary>
	/// Shared by every scalar setter; the enum-keyed setters reach it through key.ToString().
	/// </summary>
	void Save(string key, object savedObject)
	{	
        ES2.Save(savedObject, saveFileName + key, esSettings);
	}

	public void SaveList<T>(string key, List<T> savedObject)
	{	
		ES2.Save(savedObject, saveFileName + key, esSettings);
	}

	void SaveHashSet<T>(string key, HashSet<T> savedObject)
	{	
		ES2.Save(savedObject, saveFileName + key, esSettings);
	}
}
