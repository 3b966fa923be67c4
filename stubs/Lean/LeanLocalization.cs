// Stand-in for Lean Localization's LeanLocalization: a working replacement that reads the phrases of every
// language from the TextAsset "Translations" (src/Resources/Translations.json, {"Language": {"Phrase": "Text"}}),
// keeps the current language (the file's first language until set) and answers null for an unknown phrase.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Lean
{
	public class LeanLocalization
	{
		private static LeanLocalization instance;

		private readonly Dictionary<string, Dictionary<string, string>> phrasesByLanguage = new Dictionary<string, Dictionary<string, string>>();

		public List<string> Languages { get; } = new List<string>();

		public string CurrentLanguage { get; set; }

		public static LeanLocalization Instance
		{
			get { return GetInstance(); }
		}

		public static LeanLocalization GetInstance()
		{
			if (instance == null)
			{
				instance = new LeanLocalization();
			}
			return instance;
		}

		private LeanLocalization()
		{
			TextAsset file = Resources.Load<TextAsset>("Translations");
			if (file == null)
			{
				Debug.LogWarning("LeanLocalization: no Translations file in Resources");
				return;
			}
			using (JsonDocument document = JsonDocument.Parse(file.text))
			{
				foreach (JsonProperty language in document.RootElement.EnumerateObject())
				{
					var phrases = new Dictionary<string, string>();
					foreach (JsonProperty phrase in language.Value.EnumerateObject())
					{
						phrases[phrase.Name] = phrase.Value.GetString();
					}
					phrasesByLanguage[language.Name] = phrases;
					Languages.Add(language.Name);
				}
			}
			if (Languages.Count > 0)
			{
				CurrentLanguage = Languages[0];
			}
		}

		/// <summary>The phrase's text in the current language, or null when the phrase or language is unknown.</summary>
		public static string GetTranslationText(string phraseName)
		{
			LeanLocalization localization = GetInstance();
			Dictionary<string, string> phrases;
			string text;
			if (phraseName == null || localization.CurrentLanguage == null
				|| !localization.phrasesByLanguage.TryGetValue(localization.CurrentLanguage, out phrases)
				|| !phrases.TryGetValue(phraseName, out text))
			{
				return null;
			}
			return text;
		}

		/// <summary>Callers pass the flag with or without expecting the phrase; a missing one answers null either way.</summary>
		public static string GetTranslationText(string phraseName, bool flag)
		{
			return GetTranslationText(phraseName);
		}
	}
}
