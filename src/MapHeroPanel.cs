using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A hero's panel in a team picker: an item of the heroes' list (Setup from a MapHeroPanelData) or a
/// team slot. It shows the hero's card, power and level, its pet, whether it is chosen, and what a
/// slot asks for (a hero class or an affinity, with the "required" text). A tap on it, the start of a
/// drag and a hold (HOLD_DURATION) call the picker's actions with the hero and the panel's index. An
/// empty slot (InvalidateCharacter) shows the empty card; a locked slot keeps its hero.
/// </summary>
public class MapHeroPanel : MonoBehaviour, ScrollBox2ListItem<MapHeroPanelData>, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler
{
	public static readonly float HOLD_DURATION = 0.5f;

	public SimpleCharacterPortrait m_CharacterPortrait;
	public Text m_HeroPower;
	public GameObject m_LevelText;
	public GameObject m_MaxLevel;
	public GameObject m_Selected;
	public GameObject m_Dragging;
	public GameObject m_Pet;
	public GameObject m_SideQuestAway;
	public Text m_RequiredText;
	public Button m_Button;

	[NonSerialized]
	public bool isLocked;

	/// <summary>
	/// What the slot asks for (a side quest's requirement), or null.
	/// </summary>
	[NonSerialized]
	public DB.SideQuestDB.SideQuestRequirements requirement;

	/// <summary>
	/// The hero class shown (0 for none).
	/// </summary>
	[NonSerialized]
	public int m_ClassID;

	/// <summary>
	/// The unit shown (0 for none).
	/// </summary>
	[NonSerialized]
	public int m_UnitID;

	private Character m_Character;
	private int m_Index;
	private bool m_Away;
	private Action<Character, int> m_OnSelect;
	private Action<Character, int> m_OnDragStart;
	private Action<Character, int> m_OnHold;
	private float m_HoldTime = -1f;

	private void Awake()
	{
		m_Button.onClick.AddListener(Tapped);
	}

	/// <summary>
	/// As an item of the heroes' list.
	/// </summary>
	public void Setup(MapHeroPanelData data)
	{
		// A list item's tap is named after its hero ("Hero_<class ID>"), as the hero grid's cards are.
		m_Button.name = "Hero_" + data.Character.classID;
		if (data.SetupType == MapHeroPanelData.SetupFunction.Advanced)
		{
			AdvancedSetUp(data.Index, data.Character, data.OnSelect, data.OnDragStart, data.OnHold);
		}
		else
		{
			SimpleSetUp(data.Character.classID, data.Character.displayPower);
			m_Character = data.Character;
			m_UnitID = data.Character.unitID;
			m_Index = data.Index;
			m_OnSelect = data.OnSelect;
			m_OnDragStart = data.OnDragStart;
			m_OnHold = data.OnHold;
		}
		if (data.HasPowerOverrides)
		{
			SetLevel(data.RarityOverride, data.LevelOverride, data.MaxLevelOverride);
		}
		m_Away = data.SideQuest != null;
		m_SideQuestAway.SetActive(m_Away);
		m_Selected.SetActive(data.Selected);
	}

	/// <summary>
	/// A unit of the player's (or an opponent's), shown as it is.
	/// </summary>
	public void Setup(Character character)
	{
		AdvancedSetUp(0, character, null, null, null);
	}

	/// <summary>
	/// A unit, with what a tap, a drag's start and a hold on it do.
	/// </summary>
	public void AdvancedSetUp(int index, Character character, Action<Character, int> onSelect, Action<Character, int> onDragStart, Action<Character, int> onHold)
	{
		m_Character = character;
		m_Index = index;
		m_OnSelect = onSelect;
		m_OnDragStart = onDragStart;
		m_OnHold = onHold;
		m_ClassID = character.classID;
		m_UnitID = character.unitID;
		m_Away = false;
		m_SideQuestAway.SetActive(false);
		m_CharacterPortrait.InitializeCharacter(character);
		m_HeroPower.text = Mathf.RoundToInt(character.displayPower).ToString();
		m_LevelText.SetActive(false);
		m_MaxLevel.SetActive(false);
		UpdatePetDisplay();
	}

	/// <summary>
	/// A hero class (no unit of the player's), with the power given; a class the tables do not hold
	/// shows the empty card.
	/// </summary>
	public void SimpleSetUp(int classID, float power)
	{
		m_Character = null;
		m_ClassID = classID;
		m_UnitID = 0;
		GSCharacter hero = GSCharacter.ByClassID(classID);
		if (hero != null)
		{
			m_CharacterPortrait.InitializeStaticCharacter(hero);
		}
		else
		{
			m_CharacterPortrait.InitializeEmpty();
		}
		m_HeroPower.text = Mathf.RoundToInt(power).ToString();
		m_Pet.SetActive(false);
	}

	/// <summary>
	/// A slot that asks for a hero of the affinity.
	/// </summary>
	public void AffinitySetUp(string affinity)
	{
		m_Character = null;
		m_ClassID = 0;
		m_UnitID = 0;
		m_CharacterPortrait.InitializeEmpty();
		m_CharacterPortrait.m_AffinityImage.gameObject.SetActive(true);
		m_CharacterPortrait.m_AffinityImage.SetSprite(GSProperties.ByIdAsString(affinity.ToLower() + " icon"));
		m_Pet.SetActive(false);
	}

	public void RequiredTextEnable(bool enable)
	{
		m_RequiredText.gameObject.SetActive(enable);
	}

	/// <summary>
	/// The level shown (a tournament's cap), marked when it is the rarity's highest.
	/// </summary>
	public void SetLevel(int rarity, int level, bool maxLevel)
	{
		m_LevelText.SetActive(true);
		m_LevelText.GetComponentInChildren<Text>(true).text = LocUtil.Localize("Text_LVL_Abreviated", level);
		m_MaxLevel.SetActive(maxLevel);
	}

	/// <summary>
	/// Empties the slot.
	/// </summary>
	public void InvalidateCharacter()
	{
		m_Character = null;
		m_ClassID = 0;
		m_UnitID = 0;
		m_CharacterPortrait.InitializeEmpty();
		m_HeroPower.text = string.Empty;
		m_Pet.SetActive(false);
		m_SideQuestAway.SetActive(false);
		Unselect();
	}

	public void UpdatePetDisplay()
	{
		m_Pet.SetActive(m_Character != null && m_Character.activePet != null);
	}

	/// <summary>
	/// Marks the slot as a place to drop the hero being dragged.
	/// </summary>
	public void SetDragging(bool dragging)
	{
		m_Dragging.SetActive(dragging);
	}

	public Character GetCharacter()
	{
		return m_Character;
	}

	public int GetUnitID()
	{
		return m_UnitID;
	}

	public void Select()
	{
		m_Selected.SetActive(true);
	}

	public void Unselect()
	{
		m_Selected.SetActive(false);
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		m_HoldTime = 0f;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		m_HoldTime = -1f;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		m_HoldTime = -1f;
		if (m_OnDragStart != null && m_Character != null && !m_Away && !isLocked)
		{
			m_OnDragStart(m_Character, m_Index);
		}
	}

	private void Tapped()
	{
		if (m_OnSelect != null && m_Character != null && !m_Away)
		{
			m_OnSelect(m_Character, m_Index);
		}
	}

	private void Update()
	{
		if (m_HoldTime < 0f)
		{
			return;
		}
		m_HoldTime += Time.unscaledDeltaTime;
		if (m_HoldTime >= HOLD_DURATION)
		{
			m_HoldTime = -1f;
			if (m_OnHold != null && m_Character != null)
			{
				m_OnHold(m_Character, m_Index);
			}
		}
	}
}
