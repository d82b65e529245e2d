/*
 * Drives a map overlay for an invasion event: a marker on the zone of the current phase's battle,
 * timer and phase texts, bounty icons on matching zones, and a wave tooltip. Awake maps each
 * battle zone ID to a child found by a name built from "Zone" and the ID, and to the SpriteSwapper
 * beneath it, then hides everything. OnSetup finds a bounty event sharing the schedule link and
 * marks the zones its point rules match. During the main phase only, OnUpdate refreshes through
 * UpdateLocator about once a second. The marker moves and replays its animation only when it is
 * hidden or the phase ID has changed.
 */
using DB;
using Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class InvasionMapEventLink : EventLinkBase<InvasionEvent>
{	
	public RectTransform m_ZoneMarker;
	public SpriteSwapper m_ZoneMarkerImage;
	public Image m_ZoneLockedImage;
	
	public RectTransform m_TextPanel;
	public Text m_ZoneText;
	public Text m_HuntTargetText;

	public Text m_TimerText;
	public Text m_CurrentPhaseText;
	public GameObject m_PhaseCompletePanelObject;
	public Text m_PhaseCompleteText;
	public Text m_PhaseCompleteTimerText;
	
	public InvasionWaveTooltip m_WaveTooltipPrefab;
	private InvasionWaveTooltip m_WaveTooltip;

	/// <summary>
	/// Keyed by zone ID; zones with no matching child are absent from both maps.
	/// </summary>
	private Dictionary<int, RectTransform> m_ZoneLocators;
	private Dictionary<int, SpriteSwapper> m_ZoneIcons;
	private string m_InitialPhase = Str.EMPTY;
	/// <summary>
	/// The first refresh comes 0.25 seconds after the main phase starts, and later refreshes come
	/// every 1 second.
	/// </summary>
	private float m_UpdateTimer = 0.25f;

	private void Awake()
	{
		m_ZoneLocators = new Dictionary<int, RectTransform>( DB.BattleDB.GetAllBattleZones().Count );
		m_ZoneIcons = new Dictionary<int, SpriteSwapper>( DB.BattleDB.GetAllBattleZones().Count );
		
		foreach( DB.BattleDB.BattleZone zone in DB.BattleDB.GetAllBattleZones().Values ) {
			RectTransform locator = Util.FindInTransformChildren( transform, Str.Build( "Zone", zone.ID.ToString() ) ) as RectTransform;
			if( locator == null )
				continue;
			
			m_ZoneLocators.Add( zone.ID, locator );

			SpriteSwapper icon = locator.GetComponentInChildren<SpriteSwapper>();
			if( icon != null )
				m_ZoneIcons.Add( zone.ID, icon );
		}
		
		HideAll();
		
		m_WaveTooltip = Instantiate( m_WaveTooltipPrefab );
		m_WaveTooltip.transform.SetParent( transform, false );
	}

	private void HideAll()
	{
		m_ZoneMarker.gameObject.SetActive( false );
		m_CurrentPhaseText.gameObject.SetActive( false );
		m_PhaseCompletePanelObject.SetActive( false );
		
		foreach( SpriteSwapper icon in m_ZoneIcons.Values )
			icon.gameObject.SetActive( false );
	}

	protected override void OnSetup()
	{
		m_ZoneMarkerImage.SetSprite( m_Event.zoneMarkerImage, false );
		
		ProgressionEvent bountyEvent = null;
		List<GSEventPointRules> rules = null;
		List<ISchedulable> list = GSSchedule.ByLinkID( m_Event.schedule.linkingId );
		foreach( ISchedulable s in list ) {
			ProgressionEvent progEvent = s as ProgressionEvent;
			// Takes the first linked bounty progression event that is in its main phase and has a
			// resource sprite; only that event's point rules are used.
			if ( progEvent != null && progEvent.progressionType == GSProgressionEvent.ProgressionType.bounty && progEvent.schedule.state == ScheduleState.MainPhase && !Str.IsEmpty( progEvent.GetResourceSprite() ) ) {
				bountyEvent = progEvent;
				rules = GSEventPointRules.ByEventID( bountyEvent.id );
				break;
			}
		}
		
		foreach( int zoneID in m_ZoneIcons.Keys ) {
			SpriteSwapper icon = m_ZoneIcons[ zoneID ];
			// Every icon starts hidden here. Matching zones get a sprite and tooltip, and
			// UpdateLocator later zoops only icons whose image has a sprite.
			icon.gameObject.SetActive( false );
			
			if( rules != null && GSEventPointRules.ZoneMatchesRule( zoneID, rules ) ) {
				icon.SetSprite( bountyEvent.GetResourceSprite(), false );
				TooltipButton tooltipButton = icon.GetComponent<TooltipButton>();
				if ( tooltipButton != null ) {
					tooltipButton.SetTooltip( bountyEvent.resourceTooltipID );
				}
			}
		}
		
		// Storing the starting phase ID lets UpdateLocator detect a phase change by comparing IDs.
		GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase( m_Event );
		if( phase != null )
			m_InitialPhase = phase.id;
	}

	protected override void OnUpdate()
	{
		// Outside the main phase everything is hidden every frame, and the refresh timer does not
		// advance.
		if( m_Event.schedule.state != ScheduleState.MainPhase ) {
			HideAll();
			return;
		}
		
		m_UpdateTimer -= Time.deltaTime;
		if( m_UpdateTimer < 0.0f ) {
			m_UpdateTimer = 1.0f;
			UpdateLocator();
		}
	}

	private void UpdateLocator()
	{
		m_ZoneText.text = Str.EMPTY;

		string timeLeft = TimeStringConverter.SecToString( GSInvasionEventPhase.TimeLeft( m_Event ), TimeStringConverter.timeFormat.dayHourMinSec_Letters );
		m_TimerText.text = timeLeft;
		m_HuntTargetText.text = LocUtil.Localize( m_Event.invasionTargetLoc );

		m_PhaseCompleteTimerText.text = timeLeft;		
		m_PhaseCompleteText.text = LocUtil.Localize( m_Event.phaseCompleteTimerLoc, LocUtil.Localize( m_Event.invasionTargetLoc ) );
		// The completion panel shows whenever its loc key is set; the active-phase path below
		// hides it again.
		m_PhaseCompletePanelObject.SetActive( !Str.IsEmpty( m_Event.phaseCompleteTimerLoc ) );

		m_CurrentPhaseText.gameObject.SetActive( false );
		
		foreach( SpriteSwapper icon in m_ZoneIcons.Values )  {
			if( icon.myImg != null && icon.myImg.sprite != null )
				ZoopAnimation.StartZoop( icon.gameObject, true );
		}

		GSInvasionEventPhase phase = GSInvasionEventPhase.GetCurrentPhase( m_Event );
		if( phase == null )
			return;

		DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByName( phase.battle_name );
		if( battle == null )
			return;

		if( DB.BattleDB.s_BattleZones.ContainsKey( battle.zoneID ) ) {
			m_ZoneText.text = DB.BattleDB.s_BattleZones[battle.zoneID].localizedName.ToUpper();
		}
		
		// For a completed phase the zone name and completion panel stay, the phase text stays
		// hidden, the icons keep their zoop, and the marker is not moved.
		if( m_Event.IsCurrentPhaseComplete( phase ) )
			return;
		
		m_CurrentPhaseText.text = LocUtil.Localize( m_Event.phaseTimerLoc, LocUtil.Localize( m_Event.invasionTargetLoc ) );
		m_CurrentPhaseText.gameObject.SetActive( !Str.IsEmpty( m_Event.phaseTimerLoc ) );
		m_PhaseCompletePanelObject.SetActive( false );

		foreach( SpriteSwapper icon in m_ZoneIcons.Values )
			icon.gameObject.SetActive( false );

		RectTransform locator = null;
		// A battle zone with no locator child leaves the marker where it was.
		if( !m_ZoneLocators.TryGetValue( battle.zoneID, out locator ) )
			return;
		
		if( !m_ZoneMarker.gameObject.activeInHierarchy || !Str.Equals( m_InitialPhase, phase.id ) ) {
			m_InitialPhase = phase.id;
			m_ZoneMarker.transform.position = locator.transform.position;
			m_TextPanel.gameObject.SetActive( false );

			// The zone counts as locked only if none of the battles returned for it is unlocked.
			// In that case the lock image replaces the marker image, and ButtonInvasionWaveTooltip
			// shows the locked tooltip instead of the wave.
			bool allLocked = true;
			foreach( DB.BattleDB.BattleDBItem zoneBattle in DB.BattleDB.GetBattlesInZone( battle.zoneID, 0 ) ) {
				if( DB.BattleDB.BattleIsUnlocked( zoneBattle.ID ) ) {
					allLocked = false;
					break;
				}
			}

			m_ZoneLockedImage.gameObject.SetActive( allLocked );
			m_ZoneMarkerImage.gameObject.SetActive( !allLocked );
			// ZoopButton is passed as the callback, so the text panel hidden just above zooms in
			// after the marker.
			ZoopAnimation.ForceZoop( m_ZoneMarker.gameObject, true, ZoopButton );
		}
	}
	
	void ZoopButton()
	{
		ZoopAnimation.StartZoop( m_TextPanel.gameObject, true );
	}

	public void ButtonInvasionWaveTooltip()
	{
		//display lock screen
		if( m_ZoneLockedImage.gameObject.activeSelf ) {
			Tooltip.Get().OpenTooltip( "InvasionEvent_ZoneLocked" );
		}
		else {
			// Passes the displayed zone text, which stays empty when the battle's zone is not in
			// s_BattleZones.
			m_WaveTooltip.SetUp( m_Event, m_ZoneText.text );
		}
	}
}
