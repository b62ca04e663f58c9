// Stands in for Unity's immediate-mode GUI and input (not rebuilt here): each frame records the controls
// drawn, and takes the player's keys, text, clicks, mouse movement and wheel.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		private class Control
		{
			internal string kind;
			internal Rect position;
			internal string text;
			internal string key;
		}

		public static GUISkin skin = new GUISkin();
		private static List<Control> drawn = new List<Control>();
		private static List<Control> lastFrame = new List<Control>();
		private static string focus;
		private static string nextName;
		internal static string typed;

		public static void Box(Rect position, string text) { Draw("Box", position, text, null); }
		public static void Label(Rect position, string text) { Draw("Label", position, text, null); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", position, text, null); }
		public static void DrawTexture(Rect position, Texture image) { Draw("DrawTexture", position, image == null ? "none" : image.name, null); }
		public static void SetNextControlName(string name) { nextName = name; }
		public static void FocusControl(string name) { focus = name; }

		// True in the frame of a click inside it.
		public static bool Button(Rect position, string text)
		{
			Draw("Button", position, text, null);
			return Input.TakeClick(position);
		}

		public static string TextField(Rect position, string text) { return Field("TextField", position, text, int.MaxValue, null); }
		public static string TextField(Rect position, string text, int maxLength) { return Field("TextField", position, text, maxLength, null); }
		public static string PasswordField(Rect position, string password, char maskChar, int maxLength) { return Field("PasswordField", position, password, maxLength, maskChar); }

		// A click inside the field gives it the keyboard focus; typed text goes into the focused field.
		private static string Field(string kind, Rect position, string text, int maxLength, char? mask)
		{
			string key = nextName ?? kind + position;
			if (Input.TakeClick(position)) focus = key;
			if (focus == key && typed != null)
			{
				text = text + typed;
				if (text.Length > maxLength) text = text.Substring(0, maxLength);
				typed = null;
			}
			Draw(kind, position, mask == null ? text : new string(mask.Value, text.Length), key);
			return text;
		}

		private static void Draw(string kind, Rect position, string text, string key)
		{
			nextName = null;
			drawn.Add(new Control { kind = kind, position = position, text = text, key = key });
		}

		internal static void BeginFrame()
		{
			if (Input.click != null) focus = null;
			drawn = new List<Control>();
		}

		internal static IEnumerable<string> Drawn()
		{
			foreach (Control control in lastFrame)
			{
				yield return control.kind + " " + control.position + (control.key != null && control.key == focus ? " [focus] " : " ") + control.text;
			}
		}

		internal static void EndFrame()
		{
			lastFrame = drawn;
			typed = null;
		}

		internal static void Reset()
		{
			drawn = new List<Control>();
			lastFrame = drawn;
			focus = null;
			nextName = null;
			typed = null;
		}
	}

	public class GUIStyle
	{
		public TextAnchor alignment;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
		}
	}

	public class GUISkin
	{
		public GUIStyle GetStyle(string styleName)
		{
			return new GUIStyle();
		}
	}

	public class Event
	{
		public KeyCode keyCode;

		public static Event current { get; internal set; } = new Event();
	}

	public static class Input
	{
		private static HashSet<KeyCode> down = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static Vector3 position;
		private static Vector3 motion;
		private static float wheel;
		internal static Vector3? click;

		public static Vector3 mousePosition { get { return position; } }

		public static bool GetKeyDown(string name) { return down.Contains(KeyOf(name)); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKey(KeyCode key) { return down.Contains(key) || held.Contains(key); }
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		// Mouse movement counts 0.1 a pixel and the wheel 0.1 a notch, as Unity's default axes do.
		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Direction(KeyCode.D, KeyCode.RightArrow) - Direction(KeyCode.A, KeyCode.LeftArrow);
				case "Vertical": return Direction(KeyCode.W, KeyCode.UpArrow) - Direction(KeyCode.S, KeyCode.DownArrow);
				case "Mouse X": return motion.x * 0.1f;
				case "Mouse Y": return motion.y * 0.1f;
				case "Mouse ScrollWheel": return wheel;
			}
			return 0;
		}

		private static float Direction(KeyCode key, KeyCode arrow)
		{
			return GetKey(key) || GetKey(arrow) ? 1 : 0;
		}

		internal static KeyCode KeyOf(string name)
		{
			return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}

		internal static void Press(KeyCode key)
		{
			down.Add(key);
			Event.current = new Event { keyCode = key };
		}

		// The player's points are from the top left, as GUI rects are; Unity's mouse position is from the bottom left.
		internal static void MoveMouse(float x, float y)
		{
			Vector3 next = new Vector3(x, Screen.height - y, 0);
			motion = next - position;
			position = next;
		}

		internal static void Click(float x, float y)
		{
			position = new Vector3(x, Screen.height - y, 0);
			click = new Vector3(x, y, 0);
		}

		internal static void Scroll(int notches)
		{
			wheel = notches * 0.1f;
		}

		internal static bool TakeClick(Rect rect)
		{
			if (click == null || !rect.Contains(click.Value)) return false;
			click = null;
			return true;
		}

		internal static void EndFrame()
		{
			down.Clear();
			Event.current = new Event();
			motion = Vector3.zero;
			wheel = 0;
			click = null;
			GUI.EndFrame();
		}

		internal static void Reset()
		{
			EndFrame();
			held.Clear();
			position = Vector3.zero;
		}
	}
}
