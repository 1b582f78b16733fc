// Stand-in for UnityEngine: PlayerPrefs kept in a text file, one "kind<TAB>key<TAB>value" line per key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		// Stand-in only: the file; PLAYERPREFS_FILE or "PlayerPrefs.txt" in the working directory.
		public static string FilePath = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.txt";

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var p = line.Split('\t');
						if (p.Length != 3) continue;
						var key = Unescape(p[1]);
						if (p[0] == "i") values[key] = int.Parse(p[2], CultureInfo.InvariantCulture);
						else if (p[0] == "f") values[key] = float.Parse(p[2], CultureInfo.InvariantCulture);
						else values[key] = Unescape(p[2]);
					}
				return values;
			}
		}

		static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unescape(string s) => s.Replace("\\\\", "\u0001").Replace("\\t", "\t").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\u0001", "\\");

		public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Values[key] = value;
		public static void SetFloat(string key, float value) => Values[key] = value;
		public static void SetString(string key, string value) => Values[key] = value;
		public static void DeleteAll() => Values.Clear();

		/// <summary>
		/// Nothing reaches the file until Save is called; Unity also writes preferences when the
		/// application quits.
		/// </summary>
		public static void Save()
		{
			var lines = new List<string>();
			foreach (var p in Values)
			{
				var kind = p.Value is int ? "i" : p.Value is float ? "f" : "s";
				var text = p.Value is string s ? Escape(s) : Convert.ToString(p.Value, CultureInfo.InvariantCulture);
				lines.Add($"{kind}\t{Escape(p.Key)}\t{text}");
			}
			File.WriteAllLines(FilePath, lines);
		}

		internal static void Reset() => values = null;
	}
}
