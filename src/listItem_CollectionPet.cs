using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pet's card in the pet list: image, rarity, level and the hero it is on; it glows while
/// selected and shows its mark while chosen for a mass sell. Tapping it hands the pet to the list.
/// The card is named "Pet_&lt;pet ID&gt;"; its Button is the card's own.
/// </summary>
[RequireComponent(typeof(Button))]
public class listItem_CollectionPet : MonoBehaviour, ScrollBox2ListItem<PetItemData>
{
	[SerializeField]
	private SpriteSwapper m_PetImage;
	[SerializeField]
	private SpriteSwapper m_RarityImage;
	[SerializeField]
	private Text m_TxtLevel;
	[SerializeField]
	private Text m_TxtEquippedTo;
	[SerializeField]
	private GameObject m_Glow;
	[SerializeField]
	private GameObject m_MassSellMark;

	private PetItemData m_Data;

	private void Awake()
	{
		GetComponent<Button>().onClick.AddListener(ButtonTapped);
	}

	public void Setup(PetItemData data)
	{
		m_Data = data;
		gameObject.name = "Pet_" + data.Pet.petID;
		UpdateDisplay();
	}

	public PetItemData GetData()
	{
		return m_Data;
	}

	public void UpdateDisplay()
	{
		if (m_Data == null)
		{
			return;
		}
		Pet pet = m_Data.Pet;
		m_PetImage.SetSprite(pet.image, false);
		m_RarityImage.SetSprite(pet.rarityIcon, false);
		m_TxtLevel.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + pet.level;
		Character hero = pet.unitID != 0 && BlitzHelper.currentUser.units.ContainsKey(pet.unitID) ? BlitzHelper.currentUser.units[pet.unitID] : null;
		m_TxtEquippedTo.text = hero != null ? hero.localizedDisplayName : string.Empty;
		m_Glow.SetActive(m_Data.GlowState);
		m_MassSellMark.SetActive(m_Data.MassSellState);
	}

	public void SetGlowActive(bool active)
	{
		m_Glow.SetActive(active);
	}

	public void SetMassSellState(bool active)
	{
		m_MassSellMark.SetActive(active);
	}

	public void ButtonTapped()
	{
		if (m_Data != null)
		{
			m_Data.Tapped();
		}
	}
}
