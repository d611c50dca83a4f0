// Stand-in for Unity's AudioSource, AudioListener and AudioRolloffMode: a source holds its clip
// and settings, and counts as playing from Play() to Stop() while it has a clip. No sound is
// heard, so a clip never ends by itself; playOnAwake starts nothing.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private bool playing;

		public AudioClip clip { get; set; }

		public bool loop { get; set; }

		public bool playOnAwake { get; set; } = true;

		public AudioRolloffMode rolloffMode { get; set; }

		public float volume { get; set; } = 1f;

		public bool isPlaying
		{
			get { return playing && clip != null; }
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public class AudioListener : Behaviour
	{
	}

	public enum AudioRolloffMode
	{
		Linear = 1
	}
}
