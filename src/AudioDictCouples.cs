/*
 * Serializable pairs that link an AudioManager sound key to a clip, or a music key to a clip name.
 */
using UnityEngine;



[System.Serializable]
public class SoundDictCouple
{
    public AudioManager.SoundKey key;
    public AudioClip clip;
}
[System.Serializable]
public class MusicDictCouple
{
    public AudioManager.MusicKey key;
    public string clipName;
}
