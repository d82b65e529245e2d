/*
 * Shows an invasion event menu whose timer text is rebuilt every update from the seconds left in
 * the event phase. ToMap closes the menu, and OnDisable then opens the map.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using I2.Loc;
using ServerObjects;

public class menu_EventInvasion : EventMenu<InvasionEvent> 
{
	[SerializeField]
	private Text m_PhaseTimer;
    private bool m_ToMap;

    protected override void OnUpdate() 
	{
        m_PhaseTimer.text = LocUtil.Localize("TXT_UI_Invasion_Timer", TimeStringConverter.SecToString(GSInvasionEventPhase.TimeLeft(m_Event), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
	}

    protected override void OnDisable()
    {
        if(m_ToMap)
        {
            VillageManager.Instance.ButtonMap();
        }
        base.OnDisable();
    }

    public void ToMap()
    {
        m_ToMap = true;
        CloseMenu();
    }
}
