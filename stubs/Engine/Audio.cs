// Plain stand-in of the Unity engine: audio clips and sources. There is no audio device: a source
// keeps its clip, volume and playing state, and a clip played at a point is only recorded.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic,
		Linear,
		Custom,
	}

	public class AudioClip : Object
	{
		public float length { get; internal set; }

		internal AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
		}
	}

	public class AudioSource : Behaviour
	{
		// The clips played with PlayClipAtPoint, newest last, with their volume.
		internal static readonly List<KeyValuePair<AudioClip, float>> playedAtPoint = new List<KeyValuePair<AudioClip, float>>();

		public float volume = 1f;
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode;
		private bool playing;
		private float startTime;

		public bool isPlaying
		{
			get
			{
				if (playing && !loop && clip != null && Time.time - startTime >= clip.length)
				{
					playing = false;
				}
				return playing && clip != null;
			}
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop()
		{
			playing = false;
		}

		public void Pause()
		{
			playing = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip != null)
			{
				playedAtPoint.Add(new KeyValuePair<AudioClip, float>(clip, volume));
			}
		}
	}
}
