using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Localizes terms through the I2 localization sources. A term with no translation gives
/// Core.Str.EMPTY, as I2.Loc.ScriptLocalization does, and is logged once.
/// </summary>
public static class LocUtil
{
	/// <summary>
	/// Terms already logged as missing, so each is reported once.
	/// </summary>
	private static readonly HashSet<string> s_LoggedFailures = new HashSet<string>();

	public static string Localize(this string term)
	{
		if (Core.Str.IsEmpty(term))
		{
			return Core.Str.EMPTY;
		}
		string translation = I2.Loc.LocalizationManager.GetTranslation(term);
		if (Core.Str.IsEmpty(translation))
		{
			LogLocalizationFailure(term);
			return Core.Str.EMPTY;
		}
		return translation;
	}

	/// <summary>
	/// The translation with its {0}, {1}... filled from args.
	/// </summary>
	public static string Localize(string term, params object[] args)
	{
		string translation = Localize(term);
		if (args == null || args.Length == 0 || Core.Str.IsEmpty(translation))
		{
			return translation;
		}
		return string.Format(translation, args);
	}

	public static string Localize(string term, I2.Loc.Localize.TermModification modification)
	{
		string translation = Localize(term);
		switch (modification)
		{
			case I2.Loc.Localize.TermModification.ToUpper: return translation.ToUpperInvariant();
			case I2.Loc.Localize.TermModification.ToLower: return translation.ToLowerInvariant();
			case I2.Loc.Localize.TermModification.ToUpperFirst:
				return translation.Length == 0 ? translation : char.ToUpperInvariant(translation[0]) + translation.Substring(1);
			case I2.Loc.Localize.TermModification.ToTitle:
				return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(translation.ToLowerInvariant());
			default: return translation;
		}
	}

	/// <summary>
	/// Localizes a data value of an enumeration, such as a rarity ("Very Rare") or an affinity, by
	/// its term "Data_ENUM_" + the value without spaces.
	/// </summary>
	public static string LocalizeEnum(string value)
	{
		if (Core.Str.IsEmpty(value))
		{
			return Core.Str.EMPTY;
		}
		return Localize("Data_ENUM_" + value.Replace(" ", Core.Str.EMPTY));
	}

	public static void AssignText(Text text, string value)
	{
		if (text != null)
		{
			text.text = value;
		}
	}

	public static void LocalizeAndAssignText(Text text, string term, params object[] args)
	{
		AssignText(text, Localize(term, args));
	}

	public static void LocalizeAndAssignText(Text text, I2.Loc.Localize.TermModification modification, string term)
	{
		AssignText(text, Localize(term, modification));
	}

	public static void LogLocalizationFailure(string term)
	{
		if (s_LoggedFailures.Add(term ?? Core.Str.EMPTY))
		{
			Debug.LogWarning("LocUtil: no translation for the term \"" + term + "\".");
		}
	}
}
