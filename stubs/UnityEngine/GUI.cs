// Stand-in for UnityEngine IMGUI: what OnGUI draws is recorded as text for the start's screen.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
	}

	public class GUIStyleState
	{
		public Color textColor = Color.white;
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public RectOffset padding = new RectOffset(0, 0, 0, 0);
		public int fontSize;
		public FontStyle fontStyle;

		public GUIStyle() { }
		public GUIStyle(string name) { }
	}

	public class GUIContent
	{
		public string text;
		public GUIContent(string text) => this.text = text;
	}

	public class GUISkin
	{
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		// Texts drawn by the last Draw().
		public static readonly List<string> drawn = new List<string>();

		public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);

		public static void Box(Rect position, string text, GUIStyle style) => drawn.Add(text);

		// For the start: clears the record and calls OnGUI on every active, enabled MonoBehaviour that has one.
		public static List<string> Draw()
		{
			drawn.Clear();
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour>())
				if (b.isActiveAndEnabled)
					b.GetType().GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(b, null);
			return drawn;
		}
	}

	public static class GUILayoutUtility
	{
		// Plain text metrics: 8 x 16 pixels a character, plus the style's padding.
		public static Rect GetRect(GUIContent content, GUIStyle style)
		{
			var lines = (content.text ?? "").Split('\n');
			var widest = 0;
			foreach (var l in lines) widest = Math.Max(widest, l.Length);
			return new Rect(0, 0, widest * 8 + style.padding.left + style.padding.right, lines.Length * 16 + style.padding.top + style.padding.bottom);
		}
	}
}
