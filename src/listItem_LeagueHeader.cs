using DB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The header of a league (PvpDB tier): its name, banner and icon and the trophies that make it.
/// </summary>
public class listItem_LeagueHeader : MonoBehaviour
{
	[SerializeField] private Text m_LeagueName;
	[SerializeField] private Text m_TrophyRange;
	[SerializeField] private SpriteSwapper m_Banner;
	[SerializeField] private SpriteSwapper m_Icon;

	public void Setup(int league)
	{
		PvpDB.pvpTier tier = PvpDB.GetPVPTier(league);
		if (tier == null)
		{
			Debug.LogError("listItem_LeagueHeader.Setup: no league " + league);
			return;
		}
		m_LeagueName.text = tier.localizedName;
		m_TrophyRange.text = tier.minTrophy + " - " + tier.maxTrophy;
		m_Banner.SetSprite(tier.banner);
		m_Icon.SetSprite(tier.icon);
	}
}
