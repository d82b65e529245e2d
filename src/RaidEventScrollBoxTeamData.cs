/*
 * Holds one guild team row: its units, a total power computed once at construction, and a
 * placement and qualification flag set later via SetPlacement. ListItemType maps the row to
 * listItem_RaidEventTeam.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RaidEventScrollBoxTeamData : ScrollBox2DataSource
{
	public int Placement { get; private set; }
	public bool QualifiedForEvent { get; private set; }
    public RaidEventUnitData[] Units { get; private set; }
    public int TotalPower { get; private set; }
    /// <summary>
    /// Alternates row backgrounds: placements 0, 2, 4… are dark and odd ones are light; Placement
    /// stays 0 until SetPlacement is called.
    /// </summary>
    public string BackgroundSpriteName { get { return Placement % 2 == 0 ? "Bg_RoundedPanel_Dark" : "Bg_RoundedPanel_Light"; } }

    public RaidEventScrollBoxTeamData(RaidEventUnitData[] units)
    {
        Units = units;
        TotalPower = CalculateTotalPower();
    }

    public System.Type ListItemType()
	{
		return typeof(listItem_RaidEventTeam);
	}

    public void SetPlacement(int placement, bool qualifiedForEvent)
    {
        Placement = placement;
        QualifiedForEvent = qualifiedForEvent;
    }

    /// <summary>
    /// Sums each unit's float displayPower and truncates toward zero; e.g. 100.6 + 200.6 = 301.2
    /// becomes 301.
    /// </summary>
    private int CalculateTotalPower()
    {
        float totalPower = 0;
        for (int i = 0; i < Units.Length; ++i)
        {
            totalPower += Units[i].ToCharacter().displayPower;
        }
        return (int)totalPower;
    }
}
