/*
 * Holds one hero entry for a ScrollBox2 list: the character, whether to show its pet, and click
 * and hold callbacks. ListItemType tells the scroll box to render it with
 * listItem_SelectedRaidEventHero.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RaidEventScrollBoxHeroData : ScrollBox2DataSource
{
    public Character Character { get; private set; }
    public bool ShowPet { get; private set; }
    public Action<Character> OnClick { get; private set; }
    public Action<Character> OnHold { get; private set; }

    public RaidEventScrollBoxHeroData(Character character, bool showPet, Action<Character> onClick, Action<Character> onHold)
    {
        Character = character;
        ShowPet = showPet;
        OnClick = onClick;
        OnHold = onHold;
    }

    public System.Type ListItemType()
    {
        return typeof(listItem_SelectedRaidEventHero);
    }
}
