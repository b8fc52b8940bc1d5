using System.Collections.Generic;
using I2.Loc;

// What the game needs to know of the current language (I2 Localization's).
public static class Language
{
	// languages translated by people; the others in the language source were machine translated
	public static readonly List<string> HumanTranslated = new List<string> { "English", "French", "German", "Spanish", "Russian", "Portuguese (Brazil)" };
	public static readonly List<string> MachineTranslated = new List<string> { "Italian", "Polish", "Turkish", "Japanese", "Korean", "Chinese (Simplified)", "Chinese (Traditional)" };

	static readonly string[] asianCodes = { "zh", "ja", "ko" };

	static string code
	{
		get { return LocalizationManager.CurrentLanguageCode ?? ""; }
	}

	// English text is written in the data; other languages come from the terms
	public static bool IsEnglish
	{
		get { return string.IsNullOrEmpty(code) || code.StartsWith("en"); }
	}

	// a letter of these scripts says more, so their lines stay longer on screen
	public static bool IsAsianCharacter
	{
		get
		{
			foreach (var asian in asianCodes)
			{
				if (code.StartsWith(asian))
				{
					return true;
				}
			}
			return false;
		}
	}
}
