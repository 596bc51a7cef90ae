// Stand-in for the Unity engine: legacy animation as plain play state over game time (no poses are computed).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// Keeps legacy animation as play state only: each Animation component lazily builds one
	/// AnimationState per named clip, and each state measures its position from Time.time scaled by
	/// its speed, switching itself off once a non-looping state runs past its clip's length.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
	public enum AnimationBlendMode { Blend = 0, Additive = 1 }

	public class AnimationClip : Object
	{
		public float length = 1f;
		public WrapMode wrapMode = WrapMode.Default;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public int layer;
		public AnimationBlendMode blendMode;
		public WrapMode wrapMode;
		public float weight;
		internal readonly List<Transform> mixing = new List<Transform>();

		float _speed = 1f, startTime, startAt = float.NaN;   // NaN: not playing

		static float Now { get { return Time.time; } }

		public float length { get { return clip != null ? clip.length : 0f; } }
		public float speed { get { return _speed; } set { Rebase(); _speed = value; } }

		float Elapsed { get { return startTime + (Now - startAt) * _speed; } }
		void Rebase() { if (!float.IsNaN(startAt)) { startTime = Elapsed; startAt = Now; } }

		bool Loops { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever; } }

		public bool enabled
		{
			get
			{
				if (float.IsNaN(startAt)) return false;
				if (Loops || Math.Abs(Elapsed) < length) return true;
				startAt = float.NaN;   // a non-looping state stops at its end
				return false;
			}
			set { if (value) { if (float.IsNaN(startAt)) { startAt = Now; } } else startAt = float.NaN; }
		}

		public float time
		{
			get { return float.IsNaN(startAt) ? startTime : Elapsed; }
			set { startTime = value; if (!float.IsNaN(startAt)) startAt = Now; }
		}

		public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }

		/// <summary>
		/// The transform is only stored here; Unity would limit the state to that transform and its
		/// children.
		/// </summary>
		public void AddMixingTransform(Transform mix) { mixing.Add(mix); }

		internal void Start() { startTime = 0f; startAt = Now; weight = 1f; }
		internal void Halt() { startAt = float.NaN; startTime = 0f; weight = 0f; }
	}

	// Clips are added by name (AddClip); each component keeps its own play states for them.
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode = WrapMode.Default;
		public List<KeyValuePair<string, AnimationClip>> clips = new List<KeyValuePair<string, AnimationClip>>();

		// Kept outside the component so a cloned component gets fresh states of its own.
		static readonly ConditionalWeakTable<Animation, Dictionary<string, AnimationState>> table = new ConditionalWeakTable<Animation, Dictionary<string, AnimationState>>();

		Dictionary<string, AnimationState> States
		{
			get
			{
				Dictionary<string, AnimationState> s = table.GetValue(this, a => new Dictionary<string, AnimationState>());
				foreach (KeyValuePair<string, AnimationClip> kv in clips)
					if (!s.ContainsKey(kv.Key)) s[kv.Key] = NewState(kv.Key, kv.Value);
				if (clip != null && !s.ContainsKey(clip.name)) s[clip.name] = NewState(clip.name, clip);
				return s;
			}
		}

		AnimationState NewState(string name, AnimationClip c)
		{
			WrapMode w = wrapMode != WrapMode.Default ? wrapMode : c != null ? c.wrapMode : WrapMode.Default;
			return new AnimationState { name = name, clip = c, wrapMode = w };
		}

		public void AddClip(AnimationClip clip, string newName) { clips.Add(new KeyValuePair<string, AnimationClip>(newName, clip)); }

		public AnimationState this[string name] { get { AnimationState s; return name != null && States.TryGetValue(name, out s) ? s : null; } }

		public bool isPlaying { get { foreach (AnimationState s in States.Values) if (s.enabled) return true; return false; } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		// Starting a state stops the others of its layer; a state already playing goes on without rewinding.
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in States.Values)
				if (o != s && o.layer == s.layer) o.Halt();
			if (!s.enabled) s.Start();
			return true;
		}

		public bool Play() { return clip != null && Play(clip.name); }

		/// <summary>
		/// fadeLength is ignored: this stub switches to the state at once, where Unity blends it in
		/// and the others out over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f)
		{
			Play(animation);
		}

		public void Stop() { foreach (AnimationState s in States.Values) s.Halt(); }
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) s.Halt(); }
	}
}
