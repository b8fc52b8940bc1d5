// Stand-in for I2 Localization's LocalizationManager (I2.Loc): terms read from the CSV language source Resources/I2Languages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		// Raised after the language changed and the Localize components were updated.
		public static event OnLocalizeCallback OnLocalizeEvent;

		// The language source: one entry a language (its name and code), one row of translations a term.
		static List<string> languageNames;
		static List<string> languageCodes;
		static Dictionary<string, string[]> terms;

		static bool sourceLoaded;
		static bool warned;
		static string currentLanguage;
		static string currentLanguageCode;

		const string PrefKey = "I2 Language";
		const string SourceName = "I2Languages";

		// Codes of the languages a source names without one ("English" rather than "English [en]").
		static readonly Dictionary<string, string> knownCodes = new Dictionary<string, string>
		{
			{ "English", "en" }, { "French", "fr" }, { "German", "de" }, { "Spanish", "es" }, { "Russian", "ru" },
			{ "Portuguese (Brazil)", "pt-BR" }, { "Portuguese", "pt" }, { "Italian", "it" }, { "Polish", "pl" }, { "Turkish", "tr" },
			{ "Japanese", "ja" }, { "Korean", "ko" }, { "Chinese (Simplified)", "zh-CN" }, { "Chinese (Traditional)", "zh-TW" }, { "Chinese", "zh" }
		};

		// The source is read the first time it is needed (again on later calls while it can't be found, e.g. before the data
		// folder is set); the start-up language is the one saved in PlayerPrefs, else the first.
		static void initialize()
		{
			if (sourceLoaded)
				return;
			languageNames = new List<string>();
			languageCodes = new List<string>();
			terms = new Dictionary<string, string[]>();
			string csv = readSource();
			if (csv == null)
				return;
			sourceLoaded = true;
			parseSource(csv);
			if (currentLanguage == null)
			{
				string saved = PlayerPrefs.GetString(PrefKey, "");
				int index = findLanguage(saved);
				if (index < 0 && languageNames.Count > 0)
					index = 0;
				if (index >= 0)
				{
					currentLanguage = languageNames[index];
					currentLanguageCode = languageCodes[index];
				}
			}
		}

		static string readSource()
		{
			TextAsset asset = Resources.Load<TextAsset>(SourceName);
			if (asset != null)
				return asset.text;
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", SourceName + ".csv");
			if (File.Exists(path))
				return File.ReadAllText(path);
			if (!warned)
				Debug.LogWarning("I2 Localization: no language source " + SourceName + " in Resources");
			warned = true;
			return null;
		}

		static void parseSource(string csv)
		{
			List<List<string>> rows = ParseCsv(csv);
			if (rows.Count == 0)
				return;
			List<string> header = rows[0];
			for (int c = 1; c < header.Count; c++)
			{
				string name = header[c].Trim();
				string code = null;
				int open = name.LastIndexOf('[');
				if (open > 0 && name.EndsWith("]"))
				{
					code = name.Substring(open + 1, name.Length - open - 2).Trim();
					name = name.Substring(0, open).Trim();
				}
				if (code == null && !knownCodes.TryGetValue(name, out code))
					code = "";
				languageNames.Add(name);
				languageCodes.Add(code);
			}
			for (int r = 1; r < rows.Count; r++)
			{
				List<string> row = rows[r];
				if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
					continue;
				string[] translations = new string[languageNames.Count];
				for (int c = 1; c < row.Count && c <= languageNames.Count; c++)
					translations[c - 1] = row[c];
				terms[row[0]] = translations;
			}
		}

		// RFC 4180 CSV: fields separated by commas, quoted fields may hold commas, line breaks and doubled quotes.
		static List<List<string>> ParseCsv(string text)
		{
			List<List<string>> rows = new List<List<string>>();
			List<string> row = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			bool any = false;
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				if (quoted)
				{
					if (ch == '"')
					{
						if (i + 1 < text.Length && text[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
							quoted = false;
					}
					else
						field.Append(ch);
					continue;
				}
				if (ch == '"')
				{
					quoted = true;
					any = true;
				}
				else if (ch == ',')
				{
					row.Add(field.ToString());
					field.Clear();
					any = true;
				}
				else if (ch == '\r' || ch == '\n')
				{
					if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					if (any || field.Length > 0)
					{
						row.Add(field.ToString());
						rows.Add(row);
					}
					row = new List<string>();
					field.Clear();
					any = false;
				}
				else
				{
					field.Append(ch);
					any = true;
				}
			}
			if (any || field.Length > 0)
			{
				row.Add(field.ToString());
				rows.Add(row);
			}
			return rows;
		}

		// A language by name or code (a code also matches its region variants' base, "pt" for "pt-BR").
		static int findLanguage(string language)
		{
			if (string.IsNullOrEmpty(language))
				return -1;
			int index = languageNames.FindIndex(n => string.Equals(n, language, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
				index = languageCodes.FindIndex(c => string.Equals(c, language, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
				index = languageCodes.FindIndex(c => c.Length > 0 && baseCode(c) == baseCode(language).ToLowerInvariant());
			return index;
		}

		static string baseCode(string code)
		{
			int dash = code.IndexOf('-');
			return (dash > 0 ? code.Substring(0, dash) : code).ToLowerInvariant();
		}

		// The language's name; set it by name or code: it is saved in PlayerPrefs and every Localize is updated.
		public static string CurrentLanguage
		{
			get
			{
				initialize();
				return currentLanguage;
			}
			set
			{
				initialize();
				int index = findLanguage(value);
				if (index < 0 || currentLanguage == languageNames[index])
					return;
				currentLanguage = languageNames[index];
				currentLanguageCode = languageCodes[index];
				PlayerPrefs.SetString(PrefKey, currentLanguage);
				LocalizeAll(true);
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				initialize();
				return currentLanguageCode;
			}
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			initialize();
			return new List<string>(languageNames);
		}

		// The term's text in the current (or given) language; "---" stands for an empty text. A missing translation falls back
		// to the languages of the same base code, then to the others in source order; a missing term gives null, as in I2.
		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			initialize();
			if (string.IsNullOrEmpty(Term) || !terms.TryGetValue(Term, out string[] translations))
				return null;
			int index = overrideLanguage != null ? findLanguage(overrideLanguage) : languageNames.IndexOf(currentLanguage);
			if (index < 0)
				return null;
			string text = translations[index];
			if (text == "---")
				return string.Empty;
			if (!string.IsNullOrEmpty(text))
				return text;
			string code = baseCode(languageCodes[index]);
			for (int i = 0; i < translations.Length; i++)
				if (i != index && baseCode(languageCodes[i]) == code && !string.IsNullOrEmpty(translations[i]))
					return translations[i] == "---" ? string.Empty : translations[i];
			for (int i = 0; i < translations.Length; i++)
				if (i != index && !string.IsNullOrEmpty(translations[i]))
					return translations[i] == "---" ? string.Empty : translations[i];
			return null;
		}

		public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
		}

		// Updates every Localize component of the loaded scenes, then raises OnLocalizeEvent.
		public static void LocalizeAll(bool Force = false)
		{
			foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
				localize.OnLocalize(Force);
			OnLocalizeEvent?.Invoke();
		}

		// Forgets the source and the language (for tests): the next call reads them again.
		public static void Reset()
		{
			sourceLoaded = false;
			terms = null;
			languageNames = null;
			languageCodes = null;
			currentLanguage = null;
			currentLanguageCode = null;
		}
	}
}
