// Stand-in for Unity's AudioSource and AudioClip (UnityEngine): no sound; a source plays for its clip's length of engine time.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		// Seconds. Sound files are not shipped, so a clip's length is set by whoever makes it (a placeholder clip is 0 s).
		public float length;
	}

	public class AudioSource : Behaviour
	{
		bool playing;
		bool paused;
		float startTime;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		// Playing until the clip's length has passed, or for ever when it loops.
		public bool isPlaying
		{
			get
			{
				if (!playing || paused || clip == null)
					return false;
				return loop || (Time.unscaledTime - startTime) * pitch < clip.length;
			}
		}

		/// <summary>
		/// Ignores enabled; Unity won't play a disabled source.
		/// </summary>
		public void Play()
		{
			if (clip == null)
				return;
			playing = true;
			paused = false;
			startTime = Time.unscaledTime;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}
	}
}
