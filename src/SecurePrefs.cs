/*
 * Values calls Load on first use, so reads and writes need no setup. Setters mark the cache dirty
 * only on a real change, and Save writes once, both when called and at process exit. Ints and
 * floats are stored as invariant-culture strings; when parsing fails, the caller's default is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// All saved values live in memory and are written to PlayerPrefs as one entry: a hash line, then
// one base64 "key:value" line each. Save writes only when something changed (and at exit); a
// stored entry whose hash does not match (edited by hand) is discarded.
public static class SecurePrefs {
	private const string storageKey = "SecurePrefs";
	private const string salt = "nain";
	private static Dictionary<string, string> values;
	private static bool dirty;

	static SecurePrefs() {
		// Registered once, when the class is first used, so changes still unsaved are written as
		// the process exits.
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => Save();
	}

	private static Dictionary<string, string> Values {
		get {
			if (values == null) {
				Load();
			}
			return values;
		}
	}

	public static void Load() {
		// Starts empty, so a missing or rejected entry leaves only defaults.
		values = new Dictionary<string, string>();
		dirty = false;
		string stored = PlayerPrefs.GetString(storageKey, "");
		int split = stored.IndexOf('\n');
		// Without a newline there is no body, and every value stays unset.
		if (split < 0) {
			return;
		}
		string body = stored.Substring(split + 1);
		// The salt is prepended on both Load and Save, so the two must match.
		if (stored.Substring(0, split) != Purchasing.SHA256(salt + body)) {
			Debug.Log("SecurePrefs: saved data failed its check, starting afresh.");
			return;
		}
		foreach (string line in body.Split('\n')) {
			int colon = line.IndexOf(':');
			// colon > 0 skips blank lines. Base64 never contains ':', so the first colon always
			// separates key from value.
			if (colon > 0) {
				values[Decode(line.Substring(0, colon))] = Decode(line.Substring(colon + 1));
			}
		}
	}

	public static void Save() {
		if (!dirty) {
			return;
		}
		StringBuilder body = new StringBuilder();
		foreach (KeyValuePair<string, string> pair in values) {
			if (body.Length > 0) {
				// Lines are joined with no trailing newline, matching the Split in Load.
				body.Append('\n');
			}
			body.Append(Encode(pair.Key)).Append(':').Append(Encode(pair.Value));
		}
		string text = body.ToString();
		PlayerPrefs.SetString(storageKey, Purchasing.SHA256(salt + text) + "\n" + text);
		PlayerPrefs.Save();
		dirty = false;
	}

	public static string GetString(string key, string defaultValue) {
		string value;
		return Values.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static void SetString(string key, string value) {
		if (value == null) {
			value = "";
		}
		string oldValue;
		// An unchanged value leaves dirty clear, so Save can skip writing.
		if (Values.TryGetValue(key, out oldValue) && oldValue == value) {
			return;
		}
		// Values above has loaded the cache, so the field is not null here.
		values[key] = value;
		dirty = true;
	}

	public static int GetInt(string key, int defaultValue) {
		int value;
		return int.TryParse(GetString(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetInt(string key, int value) {
		SetString(key, value.ToString(CultureInfo.InvariantCulture));
	}

	public static float GetFloat(string key, float defaultValue) {
		float value;
		return float.TryParse(GetString(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
	}

	public static void SetFloat(string key, float value) {
		// "R" formats the float so it parses back to the same value.
		SetString(key, value.ToString("R", CultureInfo.InvariantCulture));
	}

	public static void DeleteKey(string key) {
		if (Values.Remove(key)) {
			dirty = true;
		}
	}

	private static string Encode(string text) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	private static string Decode(string text) {
		return Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}
}
