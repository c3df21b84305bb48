/*
 * Game options live in SecurePrefs. Each name in defaults is a float parameter that Apply copies
 * into a public static field, clamping the volumes to 0..1 and the language index to the loaded
 * languages; other names stay plain strings. Initialize loads translations before applying,
 * because currentLanguage needs the languages array. SetParameter turns numeric input into an
 * invariant string, stores it, reapplies it and refreshes the ball scale for ballSize.
 * Translations map any language's text to its row. Fonts are found by name in allFonts, falling
 * back to the default font.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

public static class Settings {
	public static TMP_FontAsset[] allFonts;

	/// <summary>
	/// Set only through Apply, from stored values or the defaults.
	/// </summary>
	public static float difficultyLevel, gameSpeed, ballSize, screenshake, sensitivity, gravity;
	public static float musicVolumeFactored, effectsVolumeFactored;
	public static int extraLives, currentLanguage;

	// Numeric parameters and their defaults; any other name (hasAcceptedTerms) is a plain string.
	private static readonly Dictionary<string, float> defaults = new Dictionary<string, float> {
		{ "difficultyLevel", 1f },
		{ "gameSpeed", 1f },
		{ "extraLives", 3f },
		{ "ballSize", 1f },
		{ "screenshake", 1f },
		{ "sensitivity", 1f },
		{ "gravity", 0.5f },
		{ "musicVolume", 0.8f },
		{ "effectsVolume", 1f },
		{ "currentLanguage", 0f }
	};

	private const string translationFile = "translations";
	private const string defaultFontName = "Jardinains2 SDF";
	private static string[] languages;
	private static string[] languageFonts;
	private static Dictionary<string, string[]> translations;

	public static void Initialize() {
		LoadTranslations();
		foreach (string name in defaults.Keys) {
			Apply(name);
		}
	}

	public static void SetParameter(string name, string value) {
		float defaultValue;
		if (defaults.TryGetValue(name, out defaultValue)) {
			// A value that parses in neither culture is stored as the default.
			value = ParseFloat(value, defaultValue).ToString("R", CultureInfo.InvariantCulture);
		}
		SecurePrefs.SetString(name, value);
		Apply(name);
		if (name == "ballSize") {
			Ball.UpdateBallScale();
		}
	}

	// Only called for string parameters (hasAcceptedTerms).
	public static string GetParameterString(string name) {
		return SecurePrefs.GetString(name, "");
	}

	public static float GetParameterFloat(string name) {
		float defaultValue;
		// Names without a default fall back to 0.
		defaults.TryGetValue(name, out defaultValue);
		return ParseFloat(SecurePrefs.GetString(name, ""), defaultValue);
	}

	// Stored values are invariant; a slider's value.ToString() arrives in the current culture.
	private static float ParseFloat(string value, float defaultValue) {
		float result;
		// Invariant parsing comes first. In a comma-decimal culture, "0,5" fails invariant parsing
		// and is then read by the current culture as 0.5.
		if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ||
			float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result)) {
			return result;
		}
		return defaultValue;
	}

	private static void Apply(string name) {
		float value = GetParameterFloat(name);
		switch (name) {
			case "difficultyLevel":
				difficultyLevel = value;
				break;
			case "gameSpeed":
				gameSpeed = value;
				break;
			case "extraLives":
				// A stored 3.6 rounds to 4 lives.
				extraLives = Mathf.RoundToInt(value);
				break;
			case "ballSize":
				ballSize = value;
				break;
			case "screenshake":
				screenshake = value;
				break;
			case "sensitivity":
				sensitivity = value;
				break;
			case "gravity":
				gravity = value;
				break;
			case "musicVolume":
				musicVolumeFactored = Mathf.Clamp01(value);
				break;
			case "effectsVolume":
				effectsVolumeFactored = Mathf.Clamp01(value);
				break;
			case "currentLanguage":
				// With three languages, 5 becomes 2 and -1 becomes 0.
				currentLanguage = Mathf.Clamp(Mathf.RoundToInt(value), 0, languages.Length - 1);
				break;
		}
	}

	// Resources/translations.txt: '#' lines are comments; the first line names the languages, the
	// second their fonts, then one text a line in every language, tab-separated ("\n" = new line).
	private static void LoadTranslations() {
		// English and the default font remain if the file is missing or has fewer than two rows.
		languages = new string[] { "English" };
		languageFonts = new string[] { defaultFontName };
		translations = new Dictionary<string, string[]>();
		TextAsset file = Resources.Load(translationFile, typeof(TextAsset)) as TextAsset;
		if (file == null) {
			return;
		}
		List<string[]> rows = new List<string[]>();
		foreach (string line in file.text.Split('\n')) {
			// Drops the '\r' left by Windows line endings.
			string text = line.TrimEnd('\r');
			if (text != "" && text[0] != '#') {
				// A literal \n in the file becomes a real newline before the line is split into
				// columns.
				rows.Add(text.Replace("\\n", "\n").Split('\t'));
			}
		}
		if (rows.Count < 2) {
			return;
		}
		languages = rows[0];
		languageFonts = rows[1];
		// Any language's text finds its row, so already translated text can be translated back;
		// the first language's texts come first when two rows share a text.
		for (int column = 0; column < languages.Length; column++) {
			for (int row = 2; row < rows.Count; row++) {
				// Short rows and empty cells are skipped; an existing key is never overwritten.
				if (column < rows[row].Length && rows[row][column] != "" && !translations.ContainsKey(rows[row][column])) {
					translations[rows[row][column]] = rows[row];
				}
			}
		}
	}

	public static string[] GetLanguages() {
		return languages;
	}

	public static string GetTranslation(string text) {
		string[] row;
		// Unknown text, a short row or an empty cell falls back to the text as given.
		if (text != null && translations.TryGetValue(text, out row) && currentLanguage < row.Length && row[currentLanguage] != "") {
			return row[currentLanguage];
		}
		return text;
	}

	public static TMP_FontAsset GetCurrentLanguageFont() {
		return GetLanguageFont(currentLanguage);
	}

	// The dropdown shows each language in its own name; anything else gets the current language's font.
	public static TMP_FontAsset GetCurrentLanguageFontByLanguageName(string languageName) {
		int language = Array.IndexOf(languages, languageName);
		// A name that is not a language (-1) uses the current language's font.
		return GetLanguageFont(language >= 0 ? language : currentLanguage);
	}

	private static TMP_FontAsset GetLanguageFont(int language) {
		// Languages without a font entry use the default font.
		string fontName = language < languageFonts.Length ? languageFonts[language] : defaultFontName;
		TMP_FontAsset font = FindFont(fontName);
		// If the named font is not in allFonts, the default is tried, and that can still give
		// null.
		return font != null ? font : FindFont(defaultFontName);
	}

	private static TMP_FontAsset FindFont(string fontName) {
		if (allFonts != null) {
			foreach (TMP_FontAsset font in allFonts) {
				if (font != null && font.name == fontName) {
					return font;
				}
			}
		}
		return null;
	}
}
