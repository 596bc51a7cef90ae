// Stand-in for the GoKit tween library: Go, TweenConfig, the ease and shake enums and the Transform/Material extensions.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum EaseType { SineIn, SineOut, BounceOut, BackOut, CircIn, CircOut, ElasticOut }

public enum ShakeType { Position, Scale, Eulers }

public enum MaterialColorType { Color }

/// <summary>
/// What Go.to does when a running tween already animates the same property of the same target:
/// None lets both run; RemoveRunningProperty stops the old one, so the new one carries on from the value
/// the property has now.
/// </summary>
public enum DuplicatePropertyRuleType { None, RemoveRunningProperty }

public static class Go {

	public static DuplicatePropertyRuleType duplicatePropertyRule = DuplicatePropertyRuleType.None;

	static List<GoTween> tweens = new List<GoTween>();
	static GoDriver driver;

	/// <summary>
	/// Animates the properties the config names on target over duration seconds of game time.
	/// </summary>
	public static GoTween to (object target, float duration, TweenConfig config) {
		if (driver == null) {
			// No driver yet, or it was destroyed (a full engine reset): its tweens are gone too
			tweens.Clear();
			GameObject go = new GameObject("GoKit");
			UnityEngine.Object.DontDestroyOnLoad(go);
			driver = go.AddComponent<GoDriver>();
		}
		if (duplicatePropertyRule == DuplicatePropertyRuleType.RemoveRunningProperty) {
			tweens.RemoveAll(old => old.target == target && old.properties.Exists(p => config.properties.Exists(n => n.name == p.name)));
		}
		GoTween tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	public static void killAllTweensWithTarget (object target) {
		foreach (GoTween tween in tweens.FindAll(t => t.target == target)) {
			tween.Kill();
		}
		tweens.RemoveAll(t => t.target == target);
	}

	internal static void Update (float deltaTime) {
		foreach (GoTween tween in tweens.ToArray()) {
			if (!tween.Step(deltaTime)) {
				tweens.Remove(tween);
			}
		}
	}
}

/// <summary>
/// One running tween. Its properties start from the values they have when the delay is over.
/// </summary>
public class GoTween {
	public object target;
	public float duration;

	internal List<TweenConfig.Property> properties;
	Func<float, float> ease;
	float delay;
	float elapsed;
	List<Action<float>> setters;

	internal GoTween (object target, float duration, TweenConfig config) {
		this.target = target;
		this.duration = duration;
		properties = new List<TweenConfig.Property>(config.properties);
		ease = config.ease;
		delay = config.delay;
	}

	// Moves on by deltaTime; false when finished or when the target is gone
	internal bool Step (float deltaTime) {
		UnityEngine.Object unityTarget = target as UnityEngine.Object;
		if (target == null || (unityTarget is object && unityTarget == null)) {
			return false;
		}
		elapsed += deltaTime;
		if (elapsed < delay) {
			return true;
		}
		if (setters == null) {
			setters = properties.ConvertAll(p => p.begin(target));
		}
		float t = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
		for (int i = 0; i < setters.Count; i++) {
			setters[i](properties[i].shake ? t : ease(t));
		}
		return t < 1f;
	}

	// A killed shake puts its property back; other properties stay where they are
	internal void Kill () {
		if (setters == null) {
			return;
		}
		for (int i = 0; i < setters.Count; i++) {
			if (properties[i].shake) {
				setters[i](1f);
			}
		}
	}
}

/// <summary>
/// What a tween animates, its ease and its delay. Each property method returns the config so calls chain.
/// </summary>
public class TweenConfig {

	internal class Property {
		public string name;
		public bool shake;
		// Reads the start value from the target and gives back the setter for a progress 0..1
		public Func<object, Action<float>> begin;
	}

	internal List<Property> properties = new List<Property>();
	internal Func<float, float> ease = t => t;
	internal float delay;

	internal TweenConfig add (string name, Func<object, Action<float>> begin, bool shake = false) {
		properties.Add(new Property { name = name, begin = begin, shake = shake });
		return this;
	}

	public TweenConfig position (Vector3 endValue, bool isRelative = false, bool useLocalPosition = false) {
		return add(useLocalPosition ? "localPosition" : "position", target => {
			Transform t = (Transform)target;
			Vector3 from = useLocalPosition ? t.localPosition : t.position;
			Vector3 to = isRelative ? from + endValue : endValue;
			return e => {
				Vector3 v = from + (to - from) * e;
				if (useLocalPosition) t.localPosition = v; else t.position = v;
			};
		});
	}

	// A Transform's scale can only be set locally, so useLocalScale changes nothing
	public TweenConfig scale (Vector3 endValue, bool isRelative = false, bool useLocalScale = false) {
		return add("scale", target => {
			Transform t = (Transform)target;
			Vector3 from = t.localScale;
			Vector3 to = isRelative ? from + endValue : endValue;
			return e => t.localScale = from + (to - from) * e;
		});
	}

	// Target is a Renderer; animates the named colour of its material
	public TweenConfig materialColor (Color endValue, MaterialColorType colorType = MaterialColorType.Color) {
		string colorName = "_" + colorType;
		return add("materialColor", target => {
			Material m = target is Material ? (Material)target : ((Renderer)target).material;
			Color from = m.GetColor(colorName);
			return e => m.SetColor(colorName, new Color(
				from.r + (endValue.r - from.r) * e,
				from.g + (endValue.g - from.g) * e,
				from.b + (endValue.b - from.b) * e,
				from.a + (endValue.a - from.a) * e));
		});
	}

	// Random offsets within magnitude that fade out, every frameMod-th frame; back to the start value at the end
	internal TweenConfig shake (Vector3 magnitude, ShakeType shakeType, int frameMod, bool useLocalProperties) {
		return add("shake" + shakeType, target => {
			Transform t = (Transform)target;
			Vector3 start = shakeType == ShakeType.Scale ? t.localScale
				: shakeType == ShakeType.Position ? (useLocalProperties ? t.localPosition : t.position)
				: (useLocalProperties ? t.localEulerAngles : t.eulerAngles);
			int frame = 0;
			return progress => {
				if (progress < 1f && frame++ % Mathf.Max(1, frameMod) != 0) {
					return;
				}
				float fade = 1f - progress;
				Vector3 v = start + new Vector3(
					UnityEngine.Random.Range(-1f, 1f) * magnitude.x * fade,
					UnityEngine.Random.Range(-1f, 1f) * magnitude.y * fade,
					UnityEngine.Random.Range(-1f, 1f) * magnitude.z * fade);
				if (shakeType == ShakeType.Scale) t.localScale = v;
				else if (shakeType == ShakeType.Position) { if (useLocalProperties) t.localPosition = v; else t.position = v; }
				else if (useLocalProperties) t.localEulerAngles = v;
				else t.eulerAngles = v;
			};
		}, true);
	}

	public TweenConfig setDelay (float seconds) {
		delay = seconds;
		return this;
	}

	public TweenConfig setEaseType (EaseType easeType) {
		switch (easeType) {
			case EaseType.SineIn: ease = t => 1f - Mathf.Cos(t * Mathf.PI / 2f); break;
			case EaseType.SineOut: ease = t => Mathf.Sin(t * Mathf.PI / 2f); break;
			case EaseType.BounceOut: ease = BounceOut; break;
			case EaseType.BackOut: ease = BackOut; break;
			case EaseType.CircIn: ease = t => 1f - Mathf.Sqrt(1f - t * t); break;
			case EaseType.CircOut: ease = t => Mathf.Sqrt(1f - (t - 1f) * (t - 1f)); break;
			case EaseType.ElasticOut: ease = t => t <= 0f || t >= 1f ? t : Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f; break;
		}
		return this;
	}

	// Overshoots the end a little, then settles
	static float BackOut (float t) {
		const float overshoot = 1.70158f;
		return 1f + (overshoot + 1f) * Mathf.Pow(t - 1f, 3f) + overshoot * Mathf.Pow(t - 1f, 2f);
	}

	// Falls to the end and bounces back up three times, each bounce lower
	static float BounceOut (float t) {
		const float k = 7.5625f;
		if (t < 1f / 2.75f) return k * t * t;
		if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return k * t * t + 0.75f; }
		if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return k * t * t + 0.9375f; }
		t -= 2.625f / 2.75f;
		return k * t * t + 0.984375f;
	}
}

public static class GoExtensions {

	public static GoTween scaleTo (this Transform self, float duration, Vector3 endValue) {
		return Go.to(self, duration, new TweenConfig().scale(endValue));
	}

	public static GoTween colorTo (this Material self, float duration, Color endValue) {
		return Go.to(self, duration, new TweenConfig().materialColor(endValue));
	}

	public static GoTween shake (this Transform self, float duration, Vector3 magnitude, ShakeType shakeType = ShakeType.Position, int frameMod = 1, bool useLocalProperties = false) {
		return Go.to(self, duration, new TweenConfig().shake(magnitude, shakeType, frameMod, useLocalProperties));
	}
}

/// <summary>
/// The hidden object that moves every tween on once a frame, in game time.
/// </summary>
public class GoDriver : MonoBehaviour {
	void Update () {
		Go.Update(Time.deltaTime);
	}
}
