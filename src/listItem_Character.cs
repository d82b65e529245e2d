/*
 * Builds hero-grid cards through three factories that share NewItem, which clones the prefab from
 * Resources. Instantiate fills an owned hero's card, and InstantiateLocked fills a card for a hero
 * not yet owned. InstantiateAsNewHero reuses the locked card and replaces its state and label. The
 * grid reads the chosen hero and state back through the getters.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's card in the hero grid: an owned hero (its level and power; "Hero_&lt;class ID&gt;"), or a
/// hero the player has not got yet (locked, or new in the shop's events; "LockedHero_&lt;class ID&gt;").
/// Pressing it (its own Button) hands the hero to the grid.
/// </summary>
[RequireComponent(typeof(Button))]
public class listItem_Character : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_Character";

	[SerializeField]
	private SimpleCharacterPortrait m_Portrait;
	[SerializeField]
	private Text m_TxtName;
	[SerializeField]
	private Text m_TxtLevel;
	[SerializeField]
	private Text m_TxtPower;
	[SerializeField]
	private Text m_TxtState;
	[SerializeField]
	private RankStars m_RankStars;
	[SerializeField]
	private GameObject m_LockedOverlay;

	private Character m_Character;
	private GSCharacter m_StaticCharacter;
	/// <summary>
	/// Owned cards keep None, locked cards get Locked, and new-hero cards get the state passed in.
	/// </summary>
	private HeroState m_State = HeroState.None;

	public static listItem_Character Instantiate(Character character, Action<Character> onSelected)
	{
		listItem_Character item = NewItem();
		item.m_Character = character;
		// The owned hero also fills the static data, so GetStaticCharacter returns a value for
		// every card.
		item.m_StaticCharacter = character;
		item.gameObject.name = "Hero_" + character.classID;
		item.m_Portrait.InitializeCharacter(character);
		item.m_TxtName.text = character.localizedDisplayName.ToUpper();
		item.m_TxtLevel.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + character.level;
		// Mathf.RoundToInt rounds a .5 value to the even integer, so a power of 1234.5 shows as
		// 1234 and 1235.5 shows as 1236.
		item.m_TxtPower.text = Mathf.RoundToInt(character.displayPower).ToString();
		item.m_TxtState.text = string.Empty;
		item.m_RankStars.SetStars(character.rank, character.maxRank);
		item.m_LockedOverlay.SetActive(false);
		item.GetComponent<Button>().onClick.AddListener(() => onSelected(character));
		return item;
	}

	public static listItem_Character InstantiateAsNewHero(GSCharacter character, Action<GSCharacter> onSelected, HeroState state)
	{
		// The card starts out locked, with the overlay and zero stars, and only its state and
		// label change here.
		listItem_Character item = InstantiateLocked(character, onSelected);
		item.m_State = state;
		// Only HeroState.New gets the new-hero label; any other state passed in shows the
		// limited-time label.
		item.m_TxtState.text = (state == HeroState.New ? I2.Loc.ScriptLocalization.TXT_UI_Summoner_NEWHERO : I2.Loc.ScriptLocalization.TXT_SCRIPTS_ListItemCharacter_LimitedTime).ToUpper();
		return item;
	}

	public static listItem_Character InstantiateLocked(GSCharacter character, Action<GSCharacter> onSelected)
	{
		listItem_Character item = NewItem();
		item.m_StaticCharacter = character;
		item.m_State = HeroState.Locked;
		item.gameObject.name = "LockedHero_" + character.classID;
		item.m_Portrait.InitializeStaticCharacter(character, string.Empty);
		item.m_TxtName.text = character.localizedDisplayName.ToUpper();
		item.m_TxtLevel.text = string.Empty;
		item.m_TxtPower.text = string.Empty;
		item.m_TxtState.text = string.Empty;
		// No rank is held yet, so the card shows zero filled stars out of the hero's maximum rank.
		item.m_RankStars.SetStars(0, character.maxRank);
		item.m_LockedOverlay.SetActive(true);
		item.GetComponent<Button>().onClick.AddListener(() => onSelected(character));
		return item;
	}

	/// <summary>
	/// The owned hero, or null for a hero not yet got.
	/// </summary>
	public Character GetCharacter()
	{
		return m_Character;
	}

	public GSCharacter GetStaticCharacter()
	{
		return m_StaticCharacter;
	}

	public HeroState GetState()
	{
		return m_State;
	}

	private static listItem_Character NewItem()
	{
		return Instantiate(Resources.Load<listItem_Character>(PREFAB_PATH));
	}
}
