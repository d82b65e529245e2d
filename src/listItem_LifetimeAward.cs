using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One lifetime award of a player's profile: the award of the best rank reached (GSLifetimeAward by
/// its linking id and the rank), with its icon, background, short text and name, the rank in the
/// award's colour and the day it was won.
/// </summary>
public class listItem_LifetimeAward : MonoBehaviour
{
	[SerializeField] private SpriteSwapper m_IconImage;
	[SerializeField] private SpriteSwapper m_BackgroundImage;
	[SerializeField] private Text m_ShortText;
	[SerializeField] private Text m_NameText;
	[SerializeField] private Text m_RankText;
	[SerializeField] private Text m_DateText;

	private ServerObjects.LifetimeAward m_Award;

	public void Setup(ServerObjects.LifetimeAward award)
	{
		m_Award = award;
		GSLifetimeAward data = m_Award.GetAwardData();

		m_RankText.text = "#" + m_Award.Rank;
		m_DateText.text = m_Award.Timestamp.ToString("d");

		// A rank no award row covers shows only its rank and date.
		if (data == null)
		{
			m_IconImage.gameObject.SetActive(false);
			m_ShortText.text = string.Empty;
			m_NameText.text = string.Empty;
			return;
		}

		m_IconImage.gameObject.SetActive(true);
		m_IconImage.SetSprite(data.IconImage);
		m_BackgroundImage.SetSprite(data.BackgroundImage);
		m_ShortText.text = data.LocalizedShortText;
		m_NameText.text = data.LocalizedName;
		m_RankText.color = data.RankTextColor;
	}
}
