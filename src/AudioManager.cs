/*
 * Plays background music and sound effects through pools of AudioSource channels, and stays alive
 * across scene loads. Start builds key-to-clip lookups from the inspector arrays, configures the
 * channels and turns the saved on/off flags into volumes, so it must run before PlayMusic or
 * PlaySound can find anything. Music is loaded by name from Resources when requested and plays on
 * the first music channel. Effect clips are held directly, play on the first idle effect channel,
 * and that channel's index is returned.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
    public enum MusicKey
    {
        None = 0,
        Menu_Default = 1,
        Menu_Results = 2,
        Race = 3,
    }

    public enum SoundKey
    {
        Default = 0,
        Applause = 1,
        BigAchievement = 2,
        BattleWin = 3,
        CMGood = 4,
        DrawCard = 5,
        ElectricRise = 6,
        ExplosionMix = 7,
        FuseBGLoop = 8,
        FuseElectric = 9,
        Incorrect = 10,
        LosePoint = 11,
        LoseStage = 12,
        MenuPopup = 13,
        MenuSelect = 14,
        MenuSpend = 15,
        Point = 16,
        Reward = 17,
        Rumaging = 18,
        Skill = 19,
        Swoosh = 20,
        Water = 21,
    }

    /// <summary>
    /// Inspector-filled pairs copied into the dictionaries in Start; a repeated music key silently
    /// keeps its first clip name, while a repeated sound key keeps its first clip and logs a
    /// warning.
    /// </summary>
    public MusicDictCouple[] Musics;
    public SoundDictCouple[] SoundBank;
    /// <summary>
    /// Starts as None, so calling PlayMusic with None returns at once; it changes only after a clip
    /// loads successfully.
    /// </summary>
    private MusicKey currentMusicKey;

    /// <summary>
    /// Only index 0 is used for music, so PlayMusic needs at least one entry; effects take any idle
    /// entry, so this list's count caps how many effects can sound at once.
    /// </summary>
    public List<AudioSource> MusicChannelList = new List<AudioSource>();
    public List<AudioSource> SfxChannelList = new List<AudioSource>();

    private Dictionary<MusicKey, string> MusicDictionary = new Dictionary<MusicKey, string>();
    private Dictionary<SoundKey, AudioClip> SoundDictionary = new Dictionary<SoundKey, AudioClip>();

    private float volumeSFX = 1f;
    private float volumeMusic = 1f;

    public float VolumeSFX
    {
        get { return volumeSFX; }
        // Capped at 1; unlike VolumeMusic it is not pushed to channels already playing, so a
        // change applies only to effects started afterwards.
        set { volumeSFX = Mathf.Min(value, 1f); }
    }

    public float VolumeMusic
    {
        get { return volumeMusic; }
        set
        {
            // Applied at once to every music channel, so muting music silences the track that is
            // already playing.
            volumeMusic = Mathf.Min(value, 1f);
            foreach (AudioSource source in MusicChannelList)
            {
                source.volume = volumeMusic;
            }
        }
    }

    private void Start()
    {
        AddSoundBank(SoundBank);

        for (int i = 0; i < Musics.Length; i++)
        {
            if (!MusicDictionary.ContainsKey(Musics[i].key))
            {
                MusicDictionary.Add(Musics[i].key, Musics[i].clipName);
            }
        }

        for (int i = 0; i < SfxChannelList.Count; i++)
        {
            AudioSource channel = SfxChannelList[i];
            channel.playOnAwake = false;
            channel.rolloffMode = AudioRolloffMode.Linear;
            channel.loop = false;
        }

        for (int i = 0; i < MusicChannelList.Count; i++)
        {
            AudioSource channel = MusicChannelList[i];
            channel.playOnAwake = false;
            channel.rolloffMode = AudioRolloffMode.Linear;
            channel.loop = true;
        }

        // When nothing is saved, effects default to on and music to off, and each flag maps to
        // full or zero volume; assigning through the properties also sets the music channels'
        // volume.
        bool soundEnabled = SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.SoundEnabled, true);
        bool musicEnabled = SaveLoadManager.Instance.GetBool(SaveLoadManager.SaveDataKey.MusicEnabled, false);
        VolumeSFX = soundEnabled ? 1f : 0f;
        VolumeMusic = musicEnabled ? 1f : 0f;

        // Kept across scene loads so the channels and dictionaries built here persist.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Can be called after Start to add extra clips; keys already present keep their existing clip.
    /// </summary>
    public void AddSoundBank(SoundDictCouple[] soundBank)
    {
        for (int i = 0; i < soundBank.Length; i++)
        {
            if (!SoundDictionary.ContainsKey(soundBank[i].key))
            {
                SoundDictionary.Add(soundBank[i].key, soundBank[i].clip);
            }
            else
            {
                Debug.LogWarning("sound key " + soundBank[i].key + " already exists in SoundDictionary");
            }
        }
    }

    /// <summary>
    /// Removes by key only, so it also drops an entry that another bank added under the same key;
    /// channels currently playing that clip keep playing.
    /// </summary>
    public void RemoveSoundBank(SoundDictCouple[] soundBank)
    {
        for (int i = 0; i < soundBank.Length; i++)
        {
            SoundDictionary.Remove(soundBank[i].key);
        }
    }

    public void PlayMusic(MusicKey key, bool transitionEffect = false)
    {
        // Requesting the track that is already current does nothing, so the track does not restart
        // from the beginning.
        if (currentMusicKey == key)
        {
            return;
        }

        if (MusicDictionary.ContainsKey(key))
        {
            string clipName = MusicDictionary[key];
            // Clip names resolve under a Music folder in Resources, so the name Theme loads
            // Music/Theme; on failure currentMusicKey is left unchanged, so a later call retries.
            AudioClip clip = Resources.Load<AudioClip>(string.Format("Music/{0}", clipName));
            if (clip == null)
            {
                Debug.LogWarning("could not load music file " + clipName + " from resources");
                return;
            }

            currentMusicKey = key;
            if (MusicChannelList[0].isPlaying)
            {
                MusicChannelList[0].Stop();
            }
            MusicChannelList[0].clip = clip;
            MusicChannelList[0].Play();
        }
        else
        {
            Debug.LogError("Missing music key : " + key);
        }
    }

    public int PlaySound(SoundKey key, bool loop = false)
    {
        if (!SoundDictionary.ContainsKey(key))
        {
            Debug.LogWarning("couldn't not find AudioClip for SoundKey " + key.ToString());
            return -1;
        }

        // Muted one-shots are skipped and return -1, but looping sounds still start at zero
        // volume, so they take up a channel until StopSound or StopAllSounds stops them.
        if (!loop && VolumeSFX == 0f)
        {
            return -1;
        }

        AudioClip clip = SoundDictionary[key];
        // Takes the first channel that is not playing; with three channels where 0 and 1 are busy,
        // the sound goes to channel 2 and 2 is returned, while -1 means nothing played.
        for (int i = 0; i < SfxChannelList.Count; i++)
        {
            AudioSource channel = SfxChannelList[i];
            if (!channel.isPlaying)
            {
                channel.clip = clip;
                channel.loop = loop;
                channel.volume = VolumeSFX;
                channel.Play();
                return i;
            }
        }

        Debug.LogWarning("no channel available");
        return -1;
    }

    public void StopAllSounds()
    {
        for (int i = 0; i < SfxChannelList.Count; i++)
        {
            AudioSource channel = SfxChannelList[i];
            if (channel.isPlaying)
            {
                channel.Stop();
            }
        }
    }

    public void StopSound(SoundKey key)
    {
        if (!SoundDictionary.ContainsKey(key))
        {
            Debug.LogWarning("couldn't not find AudioClip for SoundKey " + key.ToString());
            return;
        }

        AudioClip clip = SoundDictionary[key];
        for (int i = 0; i < SfxChannelList.Count; i++)
        {
            AudioSource channel = SfxChannelList[i];
            // Matches by clip, so every channel playing that clip stops, including one started
            // under another key that maps to the same clip.
            if (channel.clip == clip && channel.isPlaying)
            {
                channel.Stop();
            }
        }
    }
}
