using System;
using ServerObjects;

/// <summary>
/// A hero in a team picker's list (ScrollBox2), shown by a MapHeroPanel: the hero, its place in the
/// list, what a tap, the start of a drag and a hold on it do, whether it is in the team already
/// (Selected), the side quest it is away on, and the rarity and level shown in place of its own
/// (a tournament's caps).
/// </summary>
public class MapHeroPanelData : ScrollBox2DataSource
{
	public enum SetupFunction
	{
		Simple,
		Advanced,
	}

	public SetupFunction SetupType = SetupFunction.Simple;

	public readonly int Index;
	public readonly Action<Character, int> OnSelect;
	public readonly Action<Character, int> OnDragStart;
	public readonly Action<Character, int> OnHold;

	public Character Character { get; private set; }
	public bool Selected { get; private set; }
	public UserSideQuest SideQuest { get; private set; }

	public bool HasPowerOverrides { get; private set; }
	public int RarityOverride { get; private set; }
	public int LevelOverride { get; private set; }
	public bool MaxLevelOverride { get; private set; }

	public MapHeroPanelData(int index, Character character, Action<Character, int> onSelect, Action<Character, int> onDragStart, Action<Character, int> onHold)
	{
		Index = index;
		Character = character;
		OnSelect = onSelect;
		OnDragStart = onDragStart;
		OnHold = onHold;
	}

	public Type ListItemType()
	{
		return typeof(MapHeroPanel);
	}

	public int GetUnitID()
	{
		return Character.unitID;
	}

	public void SetSelected(bool selected)
	{
		Selected = selected;
	}

	public void SetSideQuest(UserSideQuest sideQuest)
	{
		SideQuest = sideQuest;
	}

	public void SetPowerOverrides(int rarity, int level, bool maxLevel)
	{
		HasPowerOverrides = true;
		RarityOverride = rarity;
		LevelOverride = level;
		MaxLevelOverride = maxLevel;
	}
}
