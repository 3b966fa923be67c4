/*
 * Formats numbers, percentages and durations for display with a culture picked from the device
 * language and the configured language list. That culture is cached until SupportedLanguages is
 * set again. Large numbers become a mantissa plus a suffix: a power of ten, letters, or an English
 * short-scale word built from the three tables at the end. The StringBuilder overloads write into
 * the caller's builder and return its private string field read by reflection.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using Lean;
using System.Globalization;

namespace Melnovia
{
	// This class is used for localized text and exponential strings and time strings
	public class LocaHelper
	{
		public LocaHelper()
		{
		}

		/// <summary>
		/// Reflection handle on StringBuilder's private "_str" field, read by the StringBuilder
		/// overloads in place of ToString.
		/// </summary>
		private static FieldInfo _sb_str_info = typeof(StringBuilder).GetField("_str", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// Compared as-is with Get2LetterISOCodeFromSystemLanguage output, so entries must be
		/// uppercase like "DE"; null means English is always used.
		/// </summary>
		private static string[] supportedLanguages = null;

		private static CultureInfo culture;
		public static string[] SupportedLanguages 
		{
			get { return supportedLanguages; }
			// Clearing the cached culture makes the next Culture read choose again from the new
			// list.
			set { 
				supportedLanguages = value; 
				culture = null;
			}
		}

		public static CultureInfo Culture
		{ 
			get
			{
				// Example: a German device yields "DE"; if the list holds "DE" a specific German
				// culture is built, otherwise English.
				if (culture == null)
				{
					string my2LetterISOCode = Get2LetterISOCodeFromSystemLanguage();
					if (supportedLanguages != null && supportedLanguages.Contains(my2LetterISOCode))
					{
						culture = CultureInfo.CreateSpecificCulture(my2LetterISOCode);
					}
					else
					{
						culture = CultureInfo.CreateSpecificCulture("EN");
					}
				}

				return culture;
			}
		}

		public enum ExponentSystem
		{
			preferred = -1,
			scientific = 0,
			alphabetic = 1,
		}

		/// <summary>
		/// t counts minutes unless isInSeconds is set; after that split the local named seconds
		/// holds minutes and 1440 is minutes per day. Trace: t = 3725 in seconds gives secs 5 and
		/// 62 minutes, so "1h2min", and the 5s is dropped because an hour part was written.
		/// </summary>
		public static string AsTimeString(float t, bool isInSeconds = false, bool showMinutes = false)
		{
			string result;
			int seconds = (int)Math.Round(t);
			int secs = 0;
			bool wasDurationExecuted = false;
			bool wasDaysExecuted = false;
			if (isInSeconds)
			{
				secs = seconds % 60;
				seconds /= 60;
			}

			if (seconds >= 1440)
			{
				result = seconds / 1440 + (LeanLocalization.GetTranslationText("AbbreviationDays", true) ?? "d");
				seconds %= 1440;
				wasDurationExecuted = true;
				wasDaysExecuted = true;
			}
			else
			{
				result = string.Empty;
			}

			if (seconds >= 60)
			{
				result = result + seconds / 60 + (LeanLocalization.GetTranslationText("AbbreviationHours", true) ?? "h");
				wasDurationExecuted = true;
			}

			int minutes = seconds % 60;
			// Once days are shown, minutes appear only with showMinutes: 1505 minutes gives
			// "1d1h".
			if ((!wasDaysExecuted && minutes > 0) || showMinutes)
			{
				result = result + minutes + (LeanLocalization.GetTranslationText("AbbreviationMinutes", true) ?? "min");
			}

			// Seconds appear only without day or hour parts, or to avoid an empty result; without
			// isInSeconds secs stays 0, so t = 0 gives "0s".
			if ((!wasDurationExecuted && secs > 0) || string.IsNullOrEmpty(result))
			{
				result = result + secs + (LeanLocalization.GetTranslationText("AbbreviationSeconds", true) ?? "s");
			}

			return result;
		}

		/// <summary>
		/// Unless asMultiplier, forcePercent or a non-money value in (0,1) becomes a percentage:
		/// 0.5 gives "50%", 0.125 gives "12.50%" since 12.5 is not within 0.1 of a whole number.
		/// </summary>
		public static string AsExponentialString(double numberValue, bool isMoney = true, ExponentSystem exponentSystem = ExponentSystem.preferred, bool forcePercent = false, int maxParts=2, int digits=1, bool round = true, bool asMultiplier = false)
		{
			if (!asMultiplier)
			{
				if (forcePercent || (numberValue < 1.0d && numberValue > 0.0 && !isMoney))
				{
					double percent = numberValue * 100.0;
					if (Math.Abs(percent - Math.Round(percent)) < 0.1)
					{
						return string.Format(Culture, "{0:N0}%", percent);
					}
					else
					{
						return string.Format(Culture, "{0:N2}%", percent);
					}
				}
			}

			// From maxParts*3 on the value is scaled; exp - maxParts + 2 keeps exp for maxParts 2,
			// while maxParts 3 keeps one more integer digit: 1.5e10 gives exp 9 and mantissa 15.
			int exp = (int)Math.Log10(numberValue);

			string val = isMoney ? "$" : string.Empty;
			if (exp >= maxParts * 3)
			{
				if (asMultiplier)
				{
					val+="x";
				}
				exp = exp - maxParts + 2;
				numberValue = numberValue / (Math.Pow(10, (exp)));

				if (!round)
				{
					double fact = Math.Pow(10, 3);
					numberValue = Math.Floor(numberValue * fact) / fact;
				}
				// {0:N} uses the culture's default decimals; with English, 12,345,678 as money
				// gives "$1.23 e7", or "$1.23 b" in the alphabetic system.
				val += "{0:N} " + GetExpAsString(exp, exponentSystem);
			}
			else
			{
				if (asMultiplier)
				{
					val+="x{0:N2}";
				}
				else if (round || Math.Abs(numberValue - Math.Round(numberValue)) < 0.05)
				{
					val+="{0:N0}";
				}
				else
				{
					val+="{0:N1}";
				}
			}

			return string.Format(Culture, val, numberValue);
		}

		/// <summary>
		/// Scratch builder for the format string in the StringBuilder overload of
		/// AsExponentialString, shared by all calls and cleared before each use.
		/// </summary>
		static StringBuilder tempBuilder = new StringBuilder(50);

		/// <summary>
		/// Alphabetic suffixes start at 10^6: exponent 6 maps to "a", 7 to "b".
		/// </summary>
		public static string GetExpAsString(int exp, ExponentSystem exponentSystem)
		{
			if (exponentSystem == ExponentSystem.preferred)
			{
				exponentSystem = ExponentSystem.scientific;
			}
			switch (exponentSystem)
			{
				case ExponentSystem.scientific:
					return "e" + exp;
				case ExponentSystem.alphabetic:
					return DecToChars(exp - 6);
			}
			return "Error";
		}

		/// <summary>
		/// Writes base-26 digits with 'a' as zero, least significant first: 26 gives "ab", 27 gives
		/// "bb"; negative input skips the loop and returns an empty string.
		/// </summary>
		public static string DecToChars(int num)
		{
			if (num == 0)
			{
				return "a";
			}
			else
			{
				StringBuilder builder = new StringBuilder();
				int quotient;
				for (; num > 0; num = quotient)
				{
					quotient = num / 26;
					int rest = num - quotient * 26;
					builder.Append((char)((int)'a' + rest));
				}

				return builder.ToString();
			}
		}

		/// <summary>
		/// Same rules as the string overload, but the caller's builder is cleared and filled, and a
		/// '\0' is appended before the private field is returned, so builder.Length counts that
		/// terminator.
		/// </summary>
		public static string AsTimeString(StringBuilder builder, float t, bool isInSeconds = false, bool showMinutes = false)
		{
			builder.Length = 0;
			int seconds = (int)Math.Round(t);
			int secs = 0;
			bool wasDurationExecuted = false;
			bool wasDaysExecuted = false;
			if (isInSeconds)
			{
				secs = seconds % 60;
				seconds /= 60;
			}

			if (seconds >= 1440)
			{
				builder.Append(seconds / 1440);
				builder.Append(LeanLocalization.GetTranslationText("AbbreviationDays", true) ?? "d");
				seconds %= 1440;
				wasDurationExecuted = true;
				wasDaysExecuted = true;
			}

			if (seconds >= 60)
			{
				builder.Append(seconds / 60);	// hours
				builder.Append(LeanLocalization.GetTranslationText("AbbreviationHours", true) ?? "h");
				wasDurationExecuted = true;
			}

			int minutes = seconds % 60;
			if ((!wasDaysExecuted && minutes > 0) || showMinutes)
			{
				builder.Append(minutes);
				builder.Append(LeanLocalization.GetTranslationText("AbbreviationMinutes", true) ?? "min");
			}

			if ((!wasDurationExecuted && secs > 0) || builder.Length == 0)
			{
				builder.Append(secs);
				builder.Append(LeanLocalization.GetTranslationText("AbbreviationSeconds", true) ?? "s");
			}

			builder.Append('\0');
			return _sb_str_info.GetValue(builder) as string;
		}

		/// <summary>
		/// Scales by groups of three digits, writes digits decimal places and an "e" suffix without
		/// a space; percentages return builder.ToString() instead of the reflected field.
		/// </summary>
		public static string AsExponentialString(StringBuilder builder, double numberValue, bool isMoney, bool forcePercent = false, int maxParts=2, int digits=1, bool round = true, bool asMultiplier = false)
		{
			 builder.Length = 0;

			if (!asMultiplier)
			{
				if (forcePercent || (numberValue < 1.0d && numberValue > 0.0 && !isMoney))
				{
					double percent = numberValue * 100.0;
					if (Math.Abs(percent - Math.Round(percent)) < 0.1)
					{
						builder.AppendFormat(Culture, "{0:N0}%", percent);
						return builder.ToString();
					}
					else
					{
						builder.AppendFormat(Culture, "{0:N2}%", percent);
						return builder.ToString();
					}
				}
			}

			tempBuilder.Length = 0;

			int exp = (int)Math.Log10(numberValue);
			if (isMoney)
			{
				tempBuilder.Append("$");
			}
			// exp becomes whole thousands groups: 12,345,678 gives log10 7, 7/3 = 2, mantissa
			// 12.345678 and "$12.3e6" with defaults.
			exp/=3;
			if (exp >= maxParts)
			{
				if (asMultiplier)
				{
					tempBuilder.Append("x");
				}
				exp = exp - maxParts + 2;
				numberValue = numberValue / (Math.Pow(1000, (exp)));

				// Flooring keeps 12.38 at 12.3 where the format alone would show 12.4.
				if (!round)
				{
					double fact = Math.Pow(10, digits);
					numberValue = Math.Floor(numberValue * fact) / fact;
				}
				tempBuilder.Append("{0:N");
				tempBuilder.Append(digits);
				tempBuilder.Append("}");
				tempBuilder.Append("e");
				tempBuilder.Append(exp*3);
			}
			else
			{
				if (asMultiplier)
				{
					tempBuilder.Append("x{0:N2}");
				}
				else if (round || Math.Abs(numberValue - Math.Round(numberValue)) < 0.05)
				{
					tempBuilder.Append("{0:N0}");
				}
				else
				{
					tempBuilder.Append("{0:N1}");
				}
			}

			tempBuilder.Append('\0');
			builder.AppendFormat(Culture, _sb_str_info.GetValue(tempBuilder) as string, numberValue);
			builder.Append('\0');

			return _sb_str_info.GetValue(builder) as string;
		}

	

		/// <summary>
		/// Returns an empty string below 1000^maxParts; with defaults 12,345,678 gives "12.3
		/// million" through LookupTextNumber(1), and 5e9 gives "5.0 billion".
		/// </summary>
		public static string AsTextNumberString(double numberValue, bool isMoney, int maxParts=2, int digits=1, bool round = true)
		{
			int exp = (int)Math.Log10(numberValue);
			string val = isMoney ? "$" : string.Empty;
			exp/=3;
			if (exp >= maxParts)
			{
				exp = exp - maxParts + 2;
				numberValue = numberValue / (Math.Pow(1000, (exp)));

				if (!round)
				{
					double fact = Math.Pow(10, digits);
					numberValue = Math.Floor(numberValue * fact) / fact;
				}
				val += "{0:N" + digits + "} " + LookupTextNumber (exp -1);
			}
			else
			{
				return string.Empty;
			}

			return string.Format(Culture, val, numberValue);
		}

		/// <summary>
		/// shortScale n names 1000^(n+1); 1 to 19 come from BIG_NUMBER_BASE, 20 to 99 join a unit
		/// prefix to a tens word, and 100 or more give a fixed word.
		/// </summary>
		private static string LookupTextNumber(int shortScale)
		{
			if (shortScale < 0)
			{
				return string.Empty;
			}
			if (shortScale < BIG_NUMBER_BASE.Length + 1)
			{
				return BIG_NUMBER_BASE [shortScale - 1];
			}
			if (shortScale < 100) 
			{
				int unit = shortScale % 10;
				int ten = ((shortScale / 10) % 10);

				string tenStr = BIG_NUMBER_TENS[ten-1];
				if (unit == 0)
				{
					return tenStr;
				}
				string unitStr = BIG_NUMBER_UNITS[unit-1];

				// Units 3 and 6 take a joining letter before some tens: 23 gives
				// "tresvigintillion", 86 "sexoctogintillion".
				if (unit == 3 || unit == 6)
				{
					string addS = string.Empty;
					if (ten >= 2 && ten <= 5)
					{
						addS = "s";
					}
					else if (ten == 8)
					{
						addS = unit == 3 ? "s" : "x";
					}

					return unitStr + addS + tenStr;
				}
				else if (unit == 7 || unit == 9)
				{
					string addS = string.Empty;
					if (ten == 2 || ten == 8)
					{
						addS = "m";
					}
					else if (ten != 9)
					{
						addS = "n";
					}
					return unitStr + addS + tenStr;
				}

				return unitStr + tenStr;
			}
				
			else
			{
				return "unbelievableillion";
			}
		}

		/// <summary>
		/// Indexed by shortScale minus one, from 10^6 up to 10^60.
		/// </summary>
		public static readonly string[] BIG_NUMBER_BASE = 
		{
			"million",
			"billion",
			"trillion",
			"quadrillion",
			"quintillion",
			"sextillion",
			"septillion",
			"octillion",
			"nonillion",
			"decillion",
			"undecillion",
			"duodecillion",
			"tredecillion",
			"quattuordecillion",
			"quinquadecillion",
			"sedecillion",
			"septendecillion",
			"octodecillion",
			"novendecillion"
		};

		public static readonly string[] BIG_NUMBER_UNITS = 
		{
			"un",
			"duo",
			"tre",
			"quattuor",
			"quinqua",
			"se",
			"septe",
			"octo",
			"nove"
		};

		/// <summary>
		/// Indexed by the tens digit minus one; numbers 20 to 99 use digits 2 to 9.
		/// </summary>
		public static readonly string[] BIG_NUMBER_TENS =
		{
			"deci",
			"vigintillion",
			"trigintillion",
			"quadragintillion",
			"quinquagintillion",
			"sexagintillion",
			"septuagintillion",
			"octogintillion",
			"nonagintillion"
		};

		/// <summary>
		/// Unknown and unlisted languages give "EN"; the code is logged on each call.
		/// </summary>
		public static string Get2LetterISOCodeFromSystemLanguage()
		{
			SystemLanguage lang = Application.systemLanguage;
			string result = "EN";
			switch (lang)
			{
				case SystemLanguage.Afrikaans:
					result = "AF";
					break;
				case SystemLanguage.Arabic:
					result = "AR";
					break;
				case SystemLanguage.Basque:
					result = "EU";
					break;
				case SystemLanguage.Belarusian:
					result = "BY";
					break;
				case SystemLanguage.Bulgarian:
					result = "BG";
					break;
				case SystemLanguage.Catalan:
					result = "CA";
					break;
				case SystemLanguage.Chinese:
					result = "ZH";
					break;
				case SystemLanguage.Czech:
					result = "CS";
					break;
				case SystemLanguage.Danish:
					result = "DA";
					break;
				case SystemLanguage.Dutch:
					result = "NL";
					break;
				case SystemLanguage.English:
					result = "EN";
					break;
				case SystemLanguage.Estonian:
					result = "ET";
					break;
				case SystemLanguage.Faroese:
					result = "FO";
					break;
				case SystemLanguage.Finnish:
					result = "FI";
					break;
				case SystemLanguage.French:
					result = "FR";
					break;
				case SystemLanguage.German:
					result = "DE";
					break;
				case SystemLanguage.Greek:
					result = "EL";
					break;
				case SystemLanguage.Hebrew:
					result = "IW";
					break;
				case SystemLanguage.Hungarian:
					result = "HU";
					break;
				case SystemLanguage.Icelandic:
					result = "IS";
					break;
				case SystemLanguage.Indonesian:
					result = "IN";
					break;
				case SystemLanguage.Italian:
					result = "IT";
					break;
				case SystemLanguage.Japanese:
					result = "JA";
					break;
				case SystemLanguage.Korean:
					result = "KO";
					break;
				case SystemLanguage.Latvian:
					result = "LV";
					break;
				case SystemLanguage.Lithuanian:
					result = "LT";
					break;
				case SystemLanguage.Norwegian:
					result = "NO";
					break;
				case SystemLanguage.Polish:
					result = "PL";
					break;
				case SystemLanguage.Portuguese:
					result = "PT";
					break;
				case SystemLanguage.Romanian:
					result = "RO";
					break;
				case SystemLanguage.Russian:
					result = "RU";
					break;
				case SystemLanguage.SerboCroatian:
					result = "SH";
					break;
				case SystemLanguage.Slovak:
					result = "SK";
					break;
				case SystemLanguage.Slovenian:
					result = "SL";
					break;
				case SystemLanguage.Spanish:
					result = "ES";
					break;
				case SystemLanguage.Swedish:
					result = "SV";
					break;
				case SystemLanguage.Thai:
					result = "TH";
					break;
				case SystemLanguage.Turkish:
					result = "TR";
					break;
				case SystemLanguage.Ukrainian:
					result = "UK";
					break;
				case SystemLanguage.Unknown:
					result = "EN";
					break;
				case SystemLanguage.Vietnamese:
					result = "VI";
					break;
			}
			Debug.Log("Lang: " + result);
			return result;
		}
	}
}
