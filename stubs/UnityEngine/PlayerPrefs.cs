// Stand-in for PlayerPrefs: a dictionary kept in persistentDataPath/stand-ins/PlayerPrefs.txt (a device keeps it outside the data folder), loaded once and written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>File lines: type (i, f or s), escaped key and escaped value, tab-separated.</summary>
	public class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, object> data;
		static string file;

		static Dictionary<string, object> Data
		{
			get
			{
				if (data != null) return data;
				file = Path.Combine(Application.persistentDataPath, "stand-ins", "PlayerPrefs.txt");
				data = new Dictionary<string, object>();
				if (File.Exists(file))
					foreach (var line in File.ReadAllLines(file))
					{
						var p = line.Split('\t');
						if (p.Length != 3) continue;
						string v = Uri.UnescapeDataString(p[2]);
						data[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
							: p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				return data;
			}
		}

		/// <summary>Forgets the loaded copy; the next access reads the file again.</summary>
		internal static void Drop() { lock (gate) data = null; }

		public static bool HasKey(string key) { lock (gate) return Data.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		static T Get<T>(string key, T defaultValue)
		{
			lock (gate) return Data.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
		}

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		/// <summary>
		/// Each change writes the file at once, where Unity keeps changes in memory until Save or
		/// quit.
		/// </summary>
		static void Set(string key, object value) { lock (gate) { Data[key] = value; Save(); } }
		public static void DeleteKey(string key) { lock (gate) { Data.Remove(key); Save(); } }
		public static void DeleteAll() { lock (gate) { Data.Clear(); Save(); } }

		public static void Save()
		{
			lock (gate)
			{
				var lines = Data.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key)
					+ "\t" + Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllLines(file + ".tmp", lines);
				File.Move(file + ".tmp", file, true);
			}
		}
	}
}
