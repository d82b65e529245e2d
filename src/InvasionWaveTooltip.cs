/*
 * Shows a tooltip for an invasion's enemy wave at the current difficulty: a title, a description
 * naming the zone, a portrait for each enemy found in static character data, and the summed power.
 * SetUp rebuilds the portraits from a hidden template on every call. Display then places the panel
 * near the mouse and zooms it in. A click or an Escape release zooms it out.
 */
using Core;
using DB;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InvasionWaveTooltip : MonoBehaviour
{
	public ZoopAnimation m_MainPanel;
	public Text m_TitleText;
	public Text m_TotalPowerText;
	public Text m_Description;
	public SimpleCharacterPortrait m_CharacterPortraitSource;
	RectTransform m_RectTransform;
	List<SimpleCharacterPortrait> portraitInstances = new List<SimpleCharacterPortrait>( 5 );
	
	public void SetUp( InvasionEvent invasion, int zoneID )
	{
		string locZoneName = Str.EMPTY;
		BattleDB.BattleZone zone = null;
		// An unknown zone ID yields an empty zone name.
		if( DB.BattleDB.s_BattleZones.TryGetValue( zoneID, out zone ) )
		{
			locZoneName = zone.localizedName.ToUpper();
		}

		SetUp( invasion, locZoneName );
	}

	public void SetUp( InvasionEvent invasion, string localizedZoneName )
	{		
		// With no progress or an empty wave, the tooltip is left unchanged and not shown.
		if( invasion.progress == null )
			return;
		
		List<GSBattleEnemy> enemies = GSInvasionEventWave.GetEnemies( invasion.id, invasion.progress.difficulty );
		if( enemies.Count == 0 )
			return;

		m_TitleText.text = LocUtil.Localize( invasion.invasionTargetLoc );
		m_Description.text = LocUtil.Localize( "TXT_TT_InvasionWave_Desc", LocUtil.Localize( invasion.invasionTargetLoc ), localizedZoneName );

		foreach( SimpleCharacterPortrait p in portraitInstances )
			Destroy( p.gameObject );
		portraitInstances.Clear();

		float totalPower = 0;
		foreach( GSBattleEnemy e in enemies ) {
			// Power is summed as multiplier times power, e.g. 1.5×200 + 1×100 = 400, then rounded
			// to the nearest integer for display.
			totalPower += e.statMultiplier * e.power;
			
			GSCharacter character = GSStaticData<GSCharacter>.ByID( e.enemyID );
			if( character != null ) {
				SimpleCharacterPortrait instance = Instantiate( m_CharacterPortraitSource );
				instance.transform.SetParent( m_CharacterPortraitSource.transform.parent, false );
				instance.InitializeStaticCharacter( character, string.Empty );
				instance.gameObject.SetActive( true );
				portraitInstances.Add( instance );
			}
		}
		m_TotalPowerText.text = ( Mathf.RoundToInt( totalPower ) ).ToString();
		
		Display();
	}
	
	void Display()
	{
		if( m_RectTransform == null )
			m_RectTransform = transform.GetChild(0) as RectTransform;
		float canvasScale = Util.GetCanvasScale( m_RectTransform );
		
		m_MainPanel.gameObject.SetActive( true );
		// Briefly activating the panel and forcing a canvas update makes its rect size current
		// before it is used to clamp the position.
		Canvas.ForceUpdateCanvases();
		m_MainPanel.gameObject.SetActive( false );
		
		RectTransform panelRect = m_MainPanel.GetComponent<RectTransform>();
		// Works in canvas units: x is the pointer 5 units left, held between panel width plus 2
		// and screen width minus 2; y is the pointer 5 units up, kept so the panel's height fits
		// below the top with a 2-unit margin.
		m_RectTransform.anchoredPosition = new Vector2( Mathf.Clamp( Input.mousePosition.x/canvasScale - 5, panelRect.rect.width + 2, (Screen.width/canvasScale) - 2 ),
		                                                Mathf.Clamp( Input.mousePosition.y/canvasScale + 5, 2, (Screen.height/canvasScale) - panelRect.rect.height - 2 ) );
		
		m_MainPanel.ZoopEvent( true );
	}

	void Awake()
	{
		m_MainPanel.gameObject.SetActive( false );
		m_CharacterPortraitSource.gameObject.SetActive( false );
	}
	
	void Update()
	{
		if( Input.GetMouseButtonDown( 0 ) || Input.GetKeyUp( KeyCode.Escape ) ) {
			m_MainPanel.ZoopEvent( false );
		}
	}
}
