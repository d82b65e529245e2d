using UnityEngine;

namespace UI
{
	/// <summary>
	/// UI helpers for icons: trophy and currency sprites, player avatars, and screen density.
	/// (Core.Util holds the general helpers; the two share no member.)
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// The class whose image stands for a player with no avatar of a known class.
		/// </summary>
		private const int DEFAULT_AVATAR_CLASS_ID = 86;

		/// <summary>
		/// Dots per inch assumed when the screen does not report its density.
		/// </summary>
		private const float DEFAULT_DPI = 160f;

		private const float MM_PER_INCH = 25.4f;

		/// <summary>
		/// The trophy sprite: guild (tournament) trophies or arena trophies.
		/// </summary>
		public static string GetPVPTrophyIcon(bool isGuildTrophy)
		{
			return isGuildTrophy ? "UI_Eco_GuildTrophy" : "UI_Eco_Trophy";
		}

		/// <summary>
		/// The sprite of a currency: 1 crowns, 2 coins, 42 the event coin; null for any other.
		/// </summary>
		public static string GetCurrencyIconPath(int currencyType)
		{
			switch (currencyType)
			{
				case 1: return "UI_Eco_Crowns";
				case 2: return "UI_Eco_Coin";
				case 42: return "UI_Eco_DaveCoin";
			}
			return null;
		}

		/// <summary>
		/// Shows the image of the character class the local user chose as avatar.
		/// </summary>
		public static void SetPlayerAvatarSprite(SpriteSwapper sprite)
		{
			SetAvatarSprite(sprite, BlitzHelper.currentUser.Stats.avatarClassID, DEFAULT_AVATAR_CLASS_ID);
		}

		/// <summary>
		/// Shows the image of the avatar's character class, or of the fallback class when the
		/// avatar's class is not known.
		/// </summary>
		public static void SetAvatarSprite(SpriteSwapper sprite, int avatarClassID, int fallbackClassID)
		{
			DB.ClassDB.UnitClass unitClass = DB.ClassDB.getUnitClass(avatarClassID);
			if (unitClass == null)
			{
				unitClass = DB.ClassDB.getUnitClass(fallbackClassID);
			}
			if (sprite != null && unitClass != null)
			{
				sprite.SetSprite(unitClass.img);
			}
		}

		/// <summary>
		/// Screen dots per millimetre.
		/// </summary>
		public static float GetDPMM()
		{
			float dpi = Screen.dpi > 0f ? Screen.dpi : DEFAULT_DPI;
			return dpi / MM_PER_INCH;
		}
	}
}
