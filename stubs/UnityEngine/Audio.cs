// Stand-in for the Unity engine: audio as plain play state (nothing is heard); playback follows game time and the clip's length.
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		float _volume = 1f, _pitch = 1f;

		// Play state: the clock reading when playback (re)started and the clip position then; NaN when stopped.
		float startedAt = float.NaN;
		float startOffset;

		// Sound is not slowed by Time.timeScale, so the clock is unscaled game time.
		static float Now { get { return Time.unscaledTime; } }

		public float volume { get { return _volume; } set { _volume = Math.Max(0f, Math.Min(1f, value)); } }
		public float pitch { get { return _pitch; } set { Rebase(); _pitch = value; } }

		float Length { get { return clip != null ? clip.length : 0f; } }

		// Seconds into the clip (negative while a delayed start waits).
		float Elapsed { get { return startOffset + (Now - startedAt) * Math.Abs(_pitch); } }

		void Rebase()
		{
			if (float.IsNaN(startedAt)) return;
			startOffset = Elapsed;
			startedAt = Now;
		}

		public bool isPlaying
		{
			get
			{
				if (float.IsNaN(startedAt) || clip == null) return false;
				if (loop || Elapsed < Length) return true;
				startedAt = float.NaN;   // ran to the end
				return false;
			}
		}

		public float time
		{
			get
			{
				if (!isPlaying) return 0f;
				float e = Math.Max(0f, Elapsed);
				return loop && Length > 0 ? e % Length : e;
			}
			set { if (!float.IsNaN(startedAt)) { startOffset = value; startedAt = Now; } }
		}

		public void Play() { startedAt = Now; startOffset = 0f; }
		public void PlayDelayed(float delay) { startedAt = Now; startOffset = -Math.Max(0f, delay) * Math.Abs(_pitch); }
		public void Stop() { startedAt = float.NaN; }
	}
}
