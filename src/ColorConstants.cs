using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's named UI colours, rarity colours, and hex colour parsing.
/// </summary>
public static class ColorConstants
{
	public static readonly Color buttonBlue = FromHex("#3A8FD9");
	public static readonly Color buttonRed = FromHex("#D64545");
	public static readonly Color buttonYellow = FromHex("#F2C230");
	public static readonly Color buttonGrey = FromHex("#8C8C8C");

	public static readonly Color outOfResources = FromHex("#FF4D4D");
	public static readonly Color invalidRed = FromHex("#E53B3B");
	public static readonly Color textRed = FromHex("#FF5A5A");
	public static readonly Color textTeal = FromHex("#43D1C4");
	public static readonly Color rankTeal = FromHex("#2BB5A8");
	public static readonly Color skillNameYellow = FromHex("#FFD75E");
	public static readonly Color potionQtyBlue = FromHex("#6FC8FF");
	public static readonly Color storeLightBlue = FromHex("#9FD8FF");
	public static readonly Color bossDarkened = FromHex("#404040");

	public static readonly Color pvpTextRed = FromHex("#FF6464");
	public static readonly Color pvpDefeatRed = FromHex("#E04040");
	public static readonly Color pvpVictoryGreen = FromHex("#5BD65B");

	public static readonly Color difficultyEasy = FromHex("#5BBF4A");
	public static readonly Color difficultyHard = FromHex("#E0852B");
	public static readonly Color difficultyDoom = FromHex("#B02A2A");

	public static readonly Color xpBarReward = FromHex("#7A4FD0");
	public static readonly Color xpBarRewardGain = FromHex("#B98CFF");
	public static readonly Color xpBarRewardFull = FromHex("#FFD24A");

	/// <summary>
	/// Hex colours for rich text tags: &lt;color=...&gt;.
	/// </summary>
	public const string negativeStatTextRedHex = "#FF5050";
	public const string positiveStatTextGreenHex = "#5BE05B";
	public const string shieldStatTextBlueHex = "#6FC8FF";

	private static readonly Color[] s_RarityColors =
	{
		FromHex("#C8C8C8"),	// 1 common
		FromHex("#4FC24F"),	// 2 rare
		FromHex("#3D8EF0"),	// 3 very rare
		FromHex("#B05CF0"),	// 4 epic
		FromHex("#F2A230"),	// 5 legendary
		FromHex("#FF4F6A"),	// 6 super legendary
	};

	/// <summary>
	/// The colour of a rarity from 1 (common) to 6 (super legendary); white for any other.
	/// </summary>
	public static Color RarityColor(int rarity)
	{
		if (rarity < 1 || rarity > s_RarityColors.Length)
		{
			return Color.white;
		}
		return s_RarityColors[rarity - 1];
	}

	/// <summary>
	/// Parses "#RRGGBB" or "#RRGGBBAA" (the '#' may be left out). An empty or malformed value gives
	/// white.
	/// </summary>
	public static Color FromHex(string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return Color.white;
		}
		string digits = hex.StartsWith("#") ? hex.Substring(1) : hex;
		uint value;
		if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
		{
			return Color.white;
		}
		if (digits.Length == 6)
		{
			value = (value << 8) | 0xFF;
		}
		return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
	}
}
