using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's card: portrait, rarity and affinity, with a label (an owned hero's level, or the text
/// given); empty, it shows the empty slot and the plus sign. Lists, team pickers and tooltips use it.
/// </summary>
public partial class SimpleCharacterPortrait : MonoBehaviour
{
	private static readonly string EMPTY_SLOT_SPRITE = "PvP_Empty_Slot";

	public SpriteSwapper m_CharacterImage;
	public SpriteSwapper m_RarityImage;
	public SpriteSwapper m_AffinityImage;
	public Text m_LabelText;
	public Image m_iconPlus;

	public void InitializeStaticCharacter(GSCharacter character, string label = "")
	{
		m_CharacterImage.SetSprite(character.image);
		m_RarityImage.gameObject.SetActive(true);
		m_RarityImage.SetSprite(character.rarityIcon);
		m_AffinityImage.gameObject.SetActive(true);
		m_AffinityImage.SetSprite(character.affinityImage);
		m_iconPlus.gameObject.SetActive(false);
		m_LabelText.text = label;
		m_LabelText.gameObject.SetActive(!string.IsNullOrEmpty(label));
	}

	public void InitializeCharacter(Character character)
	{
		InitializeStaticCharacter(character, LocUtil.Localize("Text_LVL_Abreviated", character.level));
	}

	public void InitializeEmpty()
	{
		m_CharacterImage.SetSprite(EMPTY_SLOT_SPRITE);
		m_RarityImage.gameObject.SetActive(false);
		m_AffinityImage.gameObject.SetActive(false);
		m_LabelText.gameObject.SetActive(false);
		m_iconPlus.gameObject.SetActive(true);
	}

	public RectTransform GetRectTransform()
	{
		return (RectTransform)transform;
	}

	public void Desaturate(bool desaturate)
	{
		UIDesaturater.SetDesaturated(gameObject, desaturate);
	}
}
