/*
 * Tints the banner and writes the upper-cased rarity name, from a static character definition or
 * an owned character. The first overload skips either UI reference when it is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class RarityBanner : MonoBehaviour {

    [SerializeField]
    private Image m_BannerImage;
    [SerializeField]
    private Text m_RarityText;

    public void Initialize(GSCharacter character) {
        if (m_BannerImage != null) m_BannerImage.color = character.rarityColor;
        if (m_RarityText != null) m_RarityText.text = character.localizedRarityName.ToUpper();
    }

    public void Initialize(Character character) {
        m_BannerImage.color = character.rarityColor;
        m_RarityText.text = character.localizedDisplayRarity.ToUpper();
    }
}
