using UnityEngine;

/// <summary>
/// S'assure d'ajouter la banque de sons d'un niveau à l'AudioManager, puis de l'en retirer une fois détruite.
/// </summary>
public class SceneSoundBank : MonoBehaviour {

    /// <summary>
    /// This same array is passed to remove, so the bank being removed is the one that was added.
    /// </summary>
    public SoundDictCouple[] SoundBank;

	private void Awake () {
        // When no AudioManager exists the bank is never added, and OnDestroy skips removal too.
        if (Singleton<AudioManager>.Instance != null) {
            Singleton<AudioManager>.Instance.AddSoundBank(SoundBank);
        }
	}
	
	private void OnDestroy () {
        if (Singleton<AudioManager>.Instance != null) {
            Singleton<AudioManager>.Instance.RemoveSoundBank(SoundBank);
        }
	}
}
