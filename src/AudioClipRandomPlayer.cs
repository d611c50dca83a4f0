/*
 * Plays a clip picked at random from audioClips on the assigned AudioSource. The integer
 * Random.Range excludes its upper bound, which keeps the index inside the list. An empty list
 * gives null, and then nothing plays.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioClipRandomPlayer : MonoBehaviour_CustomBase
{
	public List<AudioClip> audioClips;
	public AudioSource audioSource;
	
	public AudioClip GetRandomClip ()
	{
		if (audioClips.Count > 0)
		{
			return audioClips[Random.Range(0, audioClips.Count)];
		}

		return null;
	}
	
	public void Play ()
	{
		if (audioSource != null)
		{
			audioSource.clip = GetRandomClip();

			if (audioSource.clip != null)
			{
				audioSource.Play();
			}
		}
	}

	public void Stop ()
	{
		if (audioSource != null)
		{
			audioSource.Stop();
		}
	}

	public bool isPlaying
	{
		get
		{
			return (audioSource != null ? audioSource.isPlaying : false);
		}
	}
}
