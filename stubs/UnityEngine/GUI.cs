// Stand-in for the Unity engine: immediate-mode GUI with absolute rects; every pass records its controls, mouse input makes them answer.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	// Host API: one control of a GUI pass. ScreenRect has its origin at the top left, after GUI.matrix and groups.
	public class GUIControl
	{
		public string Kind;
		public string Text;
		public Rect ScreenRect;
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\" ({2:0.#}, {3:0.#}, {4:0.#}, {5:0.#})", Kind, Text, ScreenRect.x, ScreenRect.y, ScreenRect.width, ScreenRect.height);
		}
	}

	public static partial class GUI
	{
		static GUISkin _skin;
		public static GUISkin skin { get { return _skin != null ? _skin : GUISkin.Default; } set { _skin = value; } }
		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;
		public static bool enabled = true;
		public static bool changed;
		public static int depth;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static string tooltip = "";

		struct Group { public Vector2 origin; public Rect clip; }
		static readonly Stack<Group> groups = new Stack<Group>();
		static Vector2 origin;                 // top-left of the innermost group, before GUI.matrix
		static Rect clip = new Rect(-1e6f, -1e6f, 2e6f, 2e6f);   // innermost group, screen space

		static List<GUIControl> pass = new List<GUIControl>();
		static List<GUIControl> last = new List<GUIControl>();
		static int controlId, textFieldIndex, hotControl, hotCell;
		static readonly Dictionary<MonoBehaviour, int> depths = new Dictionary<MonoBehaviour, int>();

		/// <summary>Host API: the controls of the last pass of the last frame (its Repaint pass), in call order.</summary>
		public static IReadOnlyList<GUIControl> LastPass { get { return last; } }

		// Once per frame: for each input event of the frame a Layout pass and the event's pass, then Layout and Repaint.
		internal static void InternalRunOnGUI(List<MonoBehaviour> behaviours, Action<MonoBehaviour> callOnGUI)
		{
			List<Event> events = new List<Event>(Input.guiEvents);
			events.Add(new Event { type = EventType.Repaint, mousePosition = Input.GuiMouse() });
			List<MonoBehaviour> back = new List<MonoBehaviour>(behaviours);
			int Depth(MonoBehaviour b) { int d; return depths.TryGetValue(b, out d) ? d : 0; }
			List<MonoBehaviour> sortedBack = new List<MonoBehaviour>(back);
			StableSort(sortedBack, (a, b) => Depth(b).CompareTo(Depth(a)));   // drawn back to front
			List<MonoBehaviour> sortedFront = new List<MonoBehaviour>(back);
			StableSort(sortedFront, (a, b) => Depth(a).CompareTo(Depth(b)));  // input goes to the front first
			foreach (Event e in events)
			{
				RunPass(new Event { type = EventType.Layout, mousePosition = e.mousePosition }, sortedBack, callOnGUI, true);
				RunPass(e, e.type == EventType.Repaint ? sortedBack : sortedFront, callOnGUI, false);
				if (e.type == EventType.MouseUp) hotControl = 0;
			}
			foreach (MonoBehaviour gone in new List<MonoBehaviour>(depths.Keys))
				if (!behaviours.Contains(gone)) depths.Remove(gone);
			last = pass;
			Event.current = Event.Idle;
		}

		static void StableSort(List<MonoBehaviour> list, Comparison<MonoBehaviour> cmp)
		{
			List<KeyValuePair<int, MonoBehaviour>> tmp = new List<KeyValuePair<int, MonoBehaviour>>();
			for (int i = 0; i < list.Count; i++) tmp.Add(new KeyValuePair<int, MonoBehaviour>(i, list[i]));
			tmp.Sort((a, b) => { int c = cmp(a.Value, b.Value); return c != 0 ? c : a.Key.CompareTo(b.Key); });
			for (int i = 0; i < list.Count; i++) list[i] = tmp[i].Value;
		}

		static void RunPass(Event e, List<MonoBehaviour> behaviours, Action<MonoBehaviour> callOnGUI, bool layout)
		{
			Event.current = e;
			pass = new List<GUIControl>();
			controlId = 0; textFieldIndex = 0;
			foreach (MonoBehaviour b in behaviours)
			{
				if (b == null || (layout && !b.useGUILayout)) continue;
				_skin = null; color = backgroundColor = contentColor = Color.white;
				enabled = true; changed = false; matrix = Matrix4x4.identity; tooltip = "";
				groups.Clear(); origin = new Vector2(0, 0); clip = new Rect(-1e6f, -1e6f, 2e6f, 2e6f);
				depth = 0;
				try { callOnGUI(b); }
				catch (Exception ex) { Debug.LogError(ex.InnerException ?? ex); }
				depths[b] = depth;
			}
		}

		// ---- geometry ----

		static Vector2 Apply(float x, float y)
		{
			Matrix4x4 m = matrix;
			return new Vector2(m.m00 * x + m.m01 * y + m.m03, m.m10 * x + m.m11 * y + m.m13);
		}

		static Rect ToScreen(Rect r)
		{
			float x = r.x + origin.x, y = r.y + origin.y;
			Vector2 a = Apply(x, y), b = Apply(x + r.width, y + r.height);
			return new Rect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
		}

		static Rect Intersect(Rect a, Rect b)
		{
			float x1 = Math.Max(a.x, b.x), y1 = Math.Max(a.y, b.y);
			float x2 = Math.Min(a.x + a.width, b.x + b.width), y2 = Math.Min(a.y + a.height, b.y + b.height);
			return new Rect(x1, y1, Math.Max(0, x2 - x1), Math.Max(0, y2 - y1));
		}

		static bool Over(Rect screen)
		{
			Vector2 m = Event.current.mousePosition;
			return screen.Contains(m) && clip.Contains(m);
		}

		static Rect Record(string kind, string text, Rect r)
		{
			Rect s = ToScreen(r);
			pass.Add(new GUIControl { Kind = kind, Text = text ?? "", ScreenRect = s });
			return s;
		}

		static string Text(GUIContent c) { return c != null ? c.text : ""; }

		static void Tip(Rect screen, GUIContent c)
		{
			if (c != null && !string.IsNullOrEmpty(c.tooltip) && Over(screen)) tooltip = c.tooltip;
		}

		// Press-and-release logic shared by clickable controls; true on the release over the control that took the press.
		static bool Clicked(Rect screen, int id)
		{
			if (!enabled) return false;
			Event e = Event.current;
			if (e.type == EventType.MouseDown && e.button == 0 && hotControl == 0 && Over(screen)) { hotControl = id; e.Use(); }
			else if (e.type == EventType.MouseUp && hotControl == id)
			{
				hotControl = 0; e.Use();
				if (Over(screen)) { changed = true; return true; }
			}
			return false;
		}

		// ---- plain drawing ----

		public static void Label(Rect position, string text) { Record("Label", text, position); }
		/// <summary>
		/// The style argument is ignored and nothing is drawn: only the kind, text and screen rect
		/// are recorded, whereas Unity lays the label out and draws it with the given style.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { Record("Label", text, position); }
		public static void Label(Rect position, Texture image) { Record("Label", image != null ? image.name : "", position); }
		public static void Label(Rect position, GUIContent content) { Label(position, content, GUIStyle.none); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Tip(Record("Label", Text(content), position), content); }

		public static void Box(Rect position, string text) { Record("Box", text, position); }
		/// <summary>
		/// As with Label, the style is ignored here, while Unity draws the box with it.
		/// </summary>
		public static void Box(Rect position, string text, GUIStyle style) { Record("Box", text, position); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Tip(Record("Box", Text(content), position), content); }

		public static void DrawTexture(Rect position, Texture image) { Record("Texture", image != null ? image.name : "", position); }

		// ---- controls ----

		public static bool Button(Rect position, string text) { return Button(position, new GUIContent(text), skin.button); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image) { return Button(position, new GUIContent(image), skin.button); }
		public static bool Button(Rect position, GUIContent content) { return Button(position, content, skin.button); }
		/// <summary>
		/// The style is never read in this stub; Unity uses it for drawing and for its hover and
		/// active look.
		/// </summary>
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			string text = Text(content);
			if (string.IsNullOrEmpty(text) && content != null && content.image != null) text = content.image.name;
			Rect s = Record("Button", text, position);
			Tip(s, content);
			return Clicked(s, ++controlId);
		}

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, text, skin.toggle); }
		/// <summary>
		/// The style is ignored here, unlike Unity, which draws the toggle with it.
		/// </summary>
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			Rect s = Record("Toggle", text, position);
			return Clicked(s, ++controlId) ? !value : value;
		}

		public static string TextField(Rect position, string text) { return TextField(position, text, -1); }
		public static string TextField(Rect position, string text, int maxLength) { return TextField(position, text, maxLength, skin.textField); }
		/// <summary>
		/// Key events never edit the text in this stub; it changes only when the host queues a
		/// string through InputFeed.Type. Unity instead edits the focused field from keyboard
		/// events.
		/// </summary>
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			int index = textFieldIndex++;
			++controlId;
			// Typed text arrives in a Repaint pass, whose controls are the ones LastPass lists.
			string typed;
			if (enabled && Event.current.type == EventType.Repaint && InputFeed.typed.TryGetValue(index, out typed))
			{
				InputFeed.typed.Remove(index);
				typed = typed ?? "";
				if (maxLength >= 0 && typed.Length > maxLength) typed = typed.Substring(0, maxLength);
				if (typed != text) changed = true;
				text = typed;
			}
			Record("TextField", text, position);
			return text ?? "";
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			int id = ++controlId;
			Rect s = ToScreen(position);
			if (enabled)
			{
				Event e = Event.current;
				bool grab = e.type == EventType.MouseDown && e.button == 0 && hotControl == 0 && Over(s);
				if (grab) hotControl = id;
				if (hotControl == id && (grab || e.type == EventType.MouseDrag || e.type == EventType.MouseUp))
				{
					float t = s.width > 0 ? Math.Max(0f, Math.Min(1f, (e.mousePosition.x - s.x) / s.width)) : 0f;
					float v = leftValue + (rightValue - leftValue) * t;
					if (v != value) { value = v; changed = true; }
					if (e.type == EventType.MouseUp) hotControl = 0;
					e.Use();
				}
			}
			Record("HorizontalSlider", value.ToString("0.###", CultureInfo.InvariantCulture), position);
			return value;
		}

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
		{
			int id = ++controlId;
			int n = texts != null ? texts.Length : 0;
			if (n == 0 || xCount <= 0) return selected;
			int rows = (n + xCount - 1) / xCount;
			float w = position.width / xCount, h = position.height / rows;
			Event e = Event.current;
			int result = selected;
			for (int i = 0; i < n; i++)
			{
				Rect cell = new Rect(position.x + (i % xCount) * w, position.y + (i / xCount) * h, w, h);
				Rect s = Record("SelectionGrid", texts[i], cell);
				if (!enabled || !Over(s)) continue;
				if (e.type == EventType.MouseDown && e.button == 0 && hotControl == 0) { hotControl = id; hotCell = i; e.Use(); }
				else if (e.type == EventType.MouseUp && hotControl == id && hotCell == i)
				{
					hotControl = 0; e.Use();
					if (i != selected) changed = true;
					result = i;
				}
			}
			return result;
		}

		// ---- groups ----

		public static void BeginGroup(Rect position) { PushGroup(position, null, new Vector2(0, 0)); }
		public static void BeginGroup(Rect position, string text) { PushGroup(position, text ?? "", new Vector2(0, 0)); }
		public static void BeginGroup(Rect position, string text, GUIStyle style) { PushGroup(position, text ?? "", new Vector2(0, 0)); }

		public static void EndGroup()
		{
			if (groups.Count == 0) return;
			Group g = groups.Pop();
			origin = g.origin; clip = g.clip;
		}

		/// <summary>
		/// No scrollbars are recorded and mouse input never moves the view, so the given
		/// scrollPosition always comes back unchanged. Unity returns the position as changed by the
		/// scrollbars or the scroll wheel.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			PushGroup(position, null, new Vector2(viewRect.x - scrollPosition.x, viewRect.y - scrollPosition.y));
			return scrollPosition;
		}

		public static void EndScrollView() { EndGroup(); }

		static void PushGroup(Rect position, string text, Vector2 inner)
		{
			Rect s = text != null ? Record("Group", text, position) : ToScreen(position);
			groups.Push(new Group { origin = origin, clip = clip });
			clip = Intersect(clip, s);
			origin = new Vector2(origin.x + position.x + inner.x, origin.y + position.y + inner.y);
		}
	}

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
		Repaint = 7, Layout = 8, Ignore = 11, Used = 12,
		mouseDown = 0, mouseUp = 1, mouseMove = 2, mouseDrag = 3, keyDown = 4, keyUp = 5, repaint = 7, layout = 8, used = 12,
	}

	public class Event
	{
		public EventType type;
		public Vector2 mousePosition;
		public Vector2 delta;
		public int button;
		public int clickCount;
		public KeyCode keyCode;
		public char character;
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }
		public void Use() { type = EventType.Used; }

		internal static Event Idle { get { return new Event { type = EventType.Layout, mousePosition = Input.GuiMouse() }; } }
		static Event _current;
		public static Event current { get { return _current ?? (_current = Idle); } set { _current = value; } }
	}

	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";
		public static readonly GUIContent none = new GUIContent();
		public GUIContent() { }
		public GUIContent(string text) { this.text = text ?? ""; }
		public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
		public GUIContent(string text, Texture image, string tooltip) { this.text = text ?? ""; this.image = image; this.tooltip = tooltip ?? ""; }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;

		public GUIStyle() { }
		public GUIStyle(string name) { this.name = name ?? ""; }
		public GUIStyle(GUIStyle other)
		{
			name = other.name; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
			alignment = other.alignment; wordWrap = other.wordWrap;
			normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
			hover = new GUIStyleState { textColor = other.hover.textColor, background = other.hover.background };
			active = new GUIStyleState { textColor = other.active.textColor, background = other.active.background };
		}

		public static GUIStyle none { get { return new GUIStyle(); } }

		// A style named by a string is looked up in the current skin; an unknown name gives a default style of that name.
		public static implicit operator GUIStyle(string str) { return GUI.skin.FindStyle(str) ?? new GUIStyle(str); }
	}

	public class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = new GUIStyle("box"), button = new GUIStyle("button"), toggle = new GUIStyle("toggle"),
			label = new GUIStyle("label"), textField = new GUIStyle("textfield"), textArea = new GUIStyle("textarea"),
			window = new GUIStyle("window"), horizontalSlider = new GUIStyle("horizontalslider"),
			horizontalSliderThumb = new GUIStyle("horizontalsliderthumb"), scrollView = new GUIStyle("scrollview");
		public GUIStyle[] customStyles = new GUIStyle[0];

		static GUISkin _default;
		internal static GUISkin Default { get { return _default ?? (_default = new GUISkin { name = "Default" }); } }

		public GUIStyle FindStyle(string styleName)
		{
			if (string.IsNullOrEmpty(styleName)) return null;
			foreach (GUIStyle s in new[] { box, button, toggle, label, textField, textArea, window, horizontalSlider, horizontalSliderThumb, scrollView })
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			if (customStyles != null)
				foreach (GUIStyle s in customStyles)
					if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}

		/// <summary>
		/// An unknown name gives a new blank style of that name. Unity's GetStyle instead logs a
		/// warning and returns the skin's error style.
		/// </summary>
		public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle(styleName); }
	}

	// A screen-space picture (legacy GUI element); plain state.
	public class GUITexture : Behaviour
	{
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Texture texture;
		public Rect pixelInset;
	}
}
