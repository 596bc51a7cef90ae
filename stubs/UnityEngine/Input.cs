// Stand-in for the Unity engine: keyboard, mouse and touch input, fed by the host through InputFeed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	// Key numbers as the engine numbers them (ASCII for printable keys), so int casts from game data keep their meaning.
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
		JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
		Joystick1Button0 = 350, Joystick2Button0 = 370, Joystick3Button0 = 390, Joystick4Button0 = 410,
	}

	public static class Input
	{
		// State seen by the game during the current frame.
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		static Vector3 mouse;
		static Touch[] touchList = new Touch[0];

		// IMGUI events produced this frame (in order), for GUI.InternalRunOnGUI.
		internal static readonly List<Event> guiEvents = new List<Event>();

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
		public static bool GetMouseButton(int button) { return button >= 0 && button < 3 && mouseHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && mouseDown[button]; }
		public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && mouseUp[button]; }
		public static bool anyKey { get { return held.Count > 0 || mouseHeld[0] || mouseHeld[1] || mouseHeld[2]; } }
		public static bool anyKeyDown { get { return down.Count > 0 || mouseDown[0] || mouseDown[1] || mouseDown[2]; } }
		public static int touchCount { get { return touchList.Length; } }
		public static Touch GetTouch(int index) { return touchList[index]; }
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }

		// No game pad is ever connected here, so every axis rests at zero.
		public static float GetAxisRaw(string axisName) { return 0f; }
		public static float GetAxis(string axisName) { return 0f; }

		// Applies the feed's steps for this frame.
		internal static void InternalBeginFrame()
		{
			down.Clear(); up.Clear();
			for (int i = 0; i < 3; i++) { mouseDown[i] = mouseUp[i] = false; }
			guiEvents.Clear();

			List<Touch> nextTouches = new List<Touch>();
			foreach (Touch t in touchList)
				if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
					nextTouches.Add(new Touch { fingerId = t.fingerId, position = t.position, phase = TouchPhase.Stationary, tapCount = t.tapCount, deltaTime = Time.deltaTime });

			List<InputFeed.Step> steps = InputFeed.TakeFrame();
			foreach (InputFeed.Step s in steps)
			{
				switch (s.kind)
				{
					case InputFeed.StepKind.Move:
						Vector3 old = mouse;
						mouse = new Vector3(s.x, s.y, 0);
						if (mouseHeld[0] && (old.x != s.x || old.y != s.y))
							guiEvents.Add(MouseEvent(EventType.MouseDrag, new Vector2(s.x - old.x, -(s.y - old.y))));
						break;
					case InputFeed.StepKind.MouseDown:
						mouseHeld[0] = mouseDown[0] = true;
						guiEvents.Add(MouseEvent(EventType.MouseDown, new Vector2(0, 0)));
						break;
					case InputFeed.StepKind.MouseUp:
						mouseHeld[0] = false; mouseUp[0] = true;
						guiEvents.Add(MouseEvent(EventType.MouseUp, new Vector2(0, 0)));
						break;
					case InputFeed.StepKind.KeyDown:
						held.Add(s.key); down.Add(s.key);
						guiEvents.Add(new Event { type = EventType.KeyDown, keyCode = s.key, character = KeyChar(s.key), mousePosition = GuiMouse() });
						break;
					case InputFeed.StepKind.KeyUp:
						held.Remove(s.key); up.Add(s.key);
						guiEvents.Add(new Event { type = EventType.KeyUp, keyCode = s.key, mousePosition = GuiMouse() });
						break;
					case InputFeed.StepKind.TouchBegin:
						nextTouches.RemoveAll(t => t.fingerId == s.finger);
						nextTouches.Add(new Touch { fingerId = s.finger, position = new Vector2(s.x, s.y), phase = TouchPhase.Began, tapCount = 1, deltaTime = Time.deltaTime });
						break;
					case InputFeed.StepKind.TouchMove:
					case InputFeed.StepKind.TouchEnd:
						for (int i = 0; i < nextTouches.Count; i++)
						{
							Touch t = nextTouches[i];
							if (t.fingerId != s.finger) continue;
							Vector2 p = new Vector2(s.x, s.y);
							t.deltaPosition = new Vector2(p.x - t.position.x, p.y - t.position.y);
							t.position = p;
							t.phase = s.kind == InputFeed.StepKind.TouchEnd ? TouchPhase.Ended : (t.phase == TouchPhase.Began ? TouchPhase.Began : TouchPhase.Moved);
							nextTouches[i] = t;
						}
						break;
				}
			}
			touchList = nextTouches.ToArray();
		}

		internal static void InternalEndFrame() { }

		// IMGUI coordinates: origin top-left.
		internal static Vector2 GuiMouse() { return new Vector2(mouse.x, Screen.height - mouse.y); }

		static Event MouseEvent(EventType type, Vector2 delta)
		{
			return new Event { type = type, button = 0, clickCount = 1, mousePosition = GuiMouse(), delta = delta };
		}

		static char KeyChar(KeyCode k)
		{
			int v = (int)k;
			if (v >= 32 && v < 127) return (char)v;
			if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return '\n';
			if (k == KeyCode.Tab) return '\t';
			if (v >= (int)KeyCode.Keypad0 && v <= (int)KeyCode.Keypad9) return (char)('0' + v - (int)KeyCode.Keypad0);
			return '\0';
		}
	}

	// Host API: simulated input, queued per frame and applied by Input at the start of each frame.
	// Coordinates are screen pixels with the origin at the bottom left, like Input.mousePosition.
	public static class InputFeed
	{
		internal enum StepKind { Move, MouseDown, MouseUp, KeyDown, KeyUp, TouchBegin, TouchMove, TouchEnd }
		internal struct Step { public StepKind kind; public float x, y; public KeyCode key; public int finger; }

		// frames[0] is applied at the next frame start, frames[1] the one after, ...
		static readonly List<List<Step>> frames = new List<List<Step>>();
		internal static readonly Dictionary<int, string> typed = new Dictionary<int, string>();

		/// <summary>Frames over which a Drag moves the mouse from its start to its end.</summary>
		public const int DragFrames = 5;

		// Each action starts after what is already queued, so actions given in a row happen one after another.
		static int Next { get { return frames.Count; } }
		static int Last { get { return Math.Max(0, frames.Count - 1); } }

		static void At(int frame, Step s)
		{
			while (frames.Count <= frame) frames.Add(new List<Step>());
			frames[frame].Add(s);
		}

		internal static List<Step> TakeFrame()
		{
			if (frames.Count == 0) return new List<Step>();
			List<Step> f = frames[0];
			frames.RemoveAt(0);
			return f;
		}

		/// <summary>True while queued input is still to be applied.</summary>
		public static bool Pending { get { return frames.Count > 0; } }

		public static void MoveMouse(float x, float y) { At(Last, new Step { kind = StepKind.Move, x = x, y = y }); }

		/// <summary>Moves there; button 0 goes down in the next frame and up in the one after.
		/// (Every action starts after the actions already queued.)</summary>
		public static void Click(float x, float y)
		{
			int f = Next;
			At(f, new Step { kind = StepKind.Move, x = x, y = y });
			At(f, new Step { kind = StepKind.MouseDown });
			At(f + 1, new Step { kind = StepKind.MouseUp });
		}

		/// <summary>Button 0 down at (x1,y1), moved over DragFrames frames to (x2,y2), released in the frame after.</summary>
		public static void Drag(float x1, float y1, float x2, float y2)
		{
			int f = Next;
			At(f, new Step { kind = StepKind.Move, x = x1, y = y1 });
			At(f, new Step { kind = StepKind.MouseDown });
			for (int i = 1; i <= DragFrames; i++)
			{
				float t = (float)i / DragFrames;
				At(f + i, new Step { kind = StepKind.Move, x = x1 + (x2 - x1) * t, y = y1 + (y2 - y1) * t });
			}
			At(f + DragFrames + 1, new Step { kind = StepKind.MouseUp });
		}

		/// <summary>One finger: Began in the next frame, Ended in the one after. As on a touch device,
		/// the first finger also drives the mouse (moved there, button 0 down, then up).</summary>
		public static void Tap(float x, float y)
		{
			int f = Next;
			At(f, new Step { kind = StepKind.TouchBegin, x = x, y = y });
			At(f, new Step { kind = StepKind.Move, x = x, y = y });
			At(f, new Step { kind = StepKind.MouseDown });
			At(f + 1, new Step { kind = StepKind.TouchEnd, x = x, y = y });
			At(f + 1, new Step { kind = StepKind.MouseUp });
		}

		/// <summary>Key down in the next frame, up in the one after.</summary>
		public static void Key(KeyCode key)
		{
			int f = Next;
			At(f, new Step { kind = StepKind.KeyDown, key = key });
			At(f + 1, new Step { kind = StepKind.KeyUp, key = key });
		}

		/// <summary>The textFieldIndex-th (0-based, in call order, as listed in GUI.LastPass) TextField returns text in the next Repaint pass.</summary>
		public static void Type(int textFieldIndex, string text) { typed[textFieldIndex] = text; }

		/// <summary>Drops all queued input (for tests).</summary>
		public static void Clear() { frames.Clear(); typed.Clear(); }
	}
}
