using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One slot of the Battle Tester's teams: a hero chosen from the dropdown (entry 0 is "None") at the
/// level typed in, made as a unit for the test battle (character). The choice is remembered by slot;
/// each choice is shown on the tester's hero info.
/// </summary>
public class listItem_BattleTesterHeroSelect : MonoBehaviour
{
	private static readonly string HERO_PREFKEY = "BattleTesterSlotHero{0}";
	private static readonly string LEVEL_PREFKEY = "BattleTesterSlotLevel{0}";

	public class Entry
	{
		public Dropdown.OptionData option;
		public GSCharacter unitData;

		public Entry(Dropdown.OptionData option, GSCharacter unitData)
		{
			this.option = option;
			this.unitData = unitData;
		}
	}

	public Dropdown dropdown;
	public InputField levelInput;

	/// <summary>
	/// The unit of the slot, or null for "None".
	/// </summary>
	public Character character { get; private set; }

	private int m_Index;
	private List<Entry> m_Entries = new List<Entry>();
	private Action<Character, listItem_BattleTesterHeroSelect> m_OnSelected;

	public void Setup(int index, List<Entry> entries, Action<Character, listItem_BattleTesterHeroSelect> onSelected)
	{
		m_Index = index;
		m_Entries = entries;
		m_OnSelected = onSelected;

		dropdown.onValueChanged.RemoveAllListeners();
		levelInput.onEndEdit.RemoveAllListeners();
		dropdown.ClearOptions();
		dropdown.AddOptions(entries.Select(x => x.option).ToList());
		string heroID = PlayerPrefs.GetString(string.Format(HERO_PREFKEY, index), string.Empty);
		dropdown.SetValueWithoutNotify(Mathf.Max(0, entries.FindIndex(x => x.unitData != null && x.unitData.id == heroID)));
		levelInput.text = PlayerPrefs.GetInt(string.Format(LEVEL_PREFKEY, index), 1).ToString();
		dropdown.onValueChanged.AddListener(value => Choose());
		levelInput.onEndEdit.AddListener(text => Choose());
		MakeCharacter();
	}

	private void Choose()
	{
		Entry entry = m_Entries[dropdown.value];
		PlayerPrefs.SetString(string.Format(HERO_PREFKEY, m_Index), entry.unitData != null ? entry.unitData.id : string.Empty);
		PlayerPrefs.SetInt(string.Format(LEVEL_PREFKEY, m_Index), Level());
		MakeCharacter();
		if (m_OnSelected != null)
		{
			m_OnSelected(character, this);
		}
	}

	private void MakeCharacter()
	{
		GSCharacter hero = dropdown.value >= 0 && dropdown.value < m_Entries.Count ? m_Entries[dropdown.value].unitData : null;
		character = hero != null ? Character.FromCharacter(hero, GSLevelExperience.total(Level(), hero.rarity), 1) : null;
	}

	private int Level()
	{
		int level;
		return int.TryParse(levelInput.text, out level) && level > 0 ? level : 1;
	}
}
