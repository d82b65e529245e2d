/*
 * Shows a hero's stats before and after a rank-up and counts each shown value up to its new
 * figure. Setup lowers the character's rank by one and reads its stats, then raises the rank back
 * and reads them again. It stores both sets and their differences, then fills the current-value
 * texts. StartStatsAnim lets Update raise each current value by one per step until all reach their
 * targets. When nothing is left to raise, AnimDone writes the '+gain' texts and loops the rank-up
 * spine's pulse animation. Setup must run before StartStatsAnim, because Update counts toward the
 * values Setup stores.
 */
using UnityEngine;
using System;
using UnityEngine.UI;


public class subMenu_RankUpgrade : SubMenu
{
	#region declarations
	/// <summary>
	/// Local offset given to every flash effect spawned on a stat text while that stat counts up.
	/// </summary>
	[SerializeField]
	private Vector2 m_EffectOffset = Vector2.zero;

	[SerializeField]
	private Text txtStats_curMaxLevel;
	[SerializeField]
	private Text txtStats_curHP;
	[SerializeField]
	private Text txtStats_curAtt;
	[SerializeField]
	private Text txtStats_curDef;
	[SerializeField]
	private Text txtStats_curSkl;
	[SerializeField]
	private Text txtStats_curSpeed;
	[SerializeField]
	private Text txtStats_curPower;

	[SerializeField]
	private Text txtStats_nextMaxLevel;
	[SerializeField]
	private Text txtStats_nextHP;
	[SerializeField]
	private Text txtStats_nextAtt;
	[SerializeField]
	private Text txtStats_nextDef;
	[SerializeField]
	private Text txtStats_nextSkl;
	[SerializeField]
	private Text txtStats_nextSpeed;
	[SerializeField]
	private Text txtStats_nextPower;

	[SerializeField]
	private Text txtHeroName;
	[SerializeField]
	private Text txtHeroClass;
	[SerializeField]
	private SpriteSwapper rarityGemImage;

	[SerializeField]
	private RankStars starsCurrent;

	[SerializeField]
	private GameObject m_RankupStarAnim;

	[SerializeField]
	private Spine.Unity.SkeletonAnimation m_RankupSpine;

	[SerializeField]
	private RarityBanner m_RarityBanner;

	/// <summary>
	/// Kept so AnimDone can read the final stats again after the count finishes.
	/// </summary>
	private Character m_Character;

	/// <summary>
	/// Values shown in the current column: Setup fills them with the lower-rank stats, and Update
	/// steps them up toward the matching m_StatNew values.
	/// </summary>
	private int m_StatCurrMaxLevel;
	private int m_StatCurrHP;
	private int m_StatCurrAtt;
	private int m_StatCurrDef;
	private int m_StatCurrSkl;
	private int m_StatCurrSpeed;
	private int m_StatCurrPower;

	/// <summary>
	/// Targets for the count; each holds the stat at the character's current rank, rounded to an
	/// int.
	/// </summary>
	private int m_StatNewMaxLevel;
	private int m_StatNewHP;
	private int m_StatNewAtt;
	private int m_StatNewSkl;
	private int m_StatNewDef;
	private int m_StatNewSpeed;
	private int m_StatNewPower;

	/// <summary>
	/// Differences of new minus current, shown as '+N' once the count ends; for example, HP going
	/// from 120 to 150 gives m_HpGain 30.
	/// </summary>
	private int m_MaxLevelGain;
	private int m_HpGain;
	private int m_DamageGain;
	private int m_DefenseGain;
	private int m_SkillGain;
	private int m_SpeedGain;
	private int m_PowerGain;

	/// <summary>
	/// m_AnimTick collects frame time until one count step is due; m_FxTick counts steps so that
	/// flashes and sounds come once per c_FxTickMax steps.
	/// </summary>
	float m_AnimTick = 0;
	float m_FxTick = 0;

	private bool m_AnimStarted = false;

	/// <summary>
	/// Each step raises a stat by exactly one, so a 30-point HP gain needs at least 30 steps, which
	/// is about 2.4 seconds at 0.08 s per step.
	/// </summary>
	private const float c_AnimTickMax = 0.08f;
	private const float c_FxTickMax = 5f;

	/// <summary>
	/// Filled with the rarity number; rarity 3 gives 'Gem_Big_03'.
	/// </summary>
	private const string c_RarityGemName = "Gem_Big_0{0}";
	#endregion
	
	#region public methods

	public void Setup( Character character )
	{
		// Clears every stat text, so the next column stays empty until AnimDone fills it.
		ResetDisplay();

		m_RankupStarAnim.SetActive(false);

		starsCurrent.SetStars(character.rank, -10);
				
		m_Character = character;
		// The rank is lowered by one only to read the pre-upgrade stats, then raised again below,
		// so the character leaves Setup at the rank it came in with.
		character.rank--;

		m_StatCurrMaxLevel	= character.maxLevel;
		m_StatCurrHP 		= Mathf.RoundToInt( character.maxHP );
		m_StatCurrAtt 		= Mathf.RoundToInt( character.attackDamageBasic );
		// Defense is scaled by 100, so a value of 0.25 shows as 25 and DisplayStats adds a '%'
		// suffix.
		m_StatCurrDef 		= Mathf.RoundToInt( character.Defense * 100f );
		m_StatCurrSkl 		= Mathf.RoundToInt( character.skillPower );
		m_StatCurrSpeed 	= Mathf.RoundToInt( character.speed );
		m_StatCurrPower 	= Mathf.RoundToInt( character.displayPower );

		character.rank++;
		m_StatNewMaxLevel 	= character.maxLevel;
		m_StatNewHP 		= Mathf.RoundToInt( character.maxHP );
		m_StatNewAtt 		= Mathf.RoundToInt( character.attackDamageBasic );
		m_StatNewDef 		= Mathf.RoundToInt( character.Defense * 100f );
		m_StatNewSkl 		= Mathf.RoundToInt( character.skillPower );
		m_StatNewSpeed 		= Mathf.RoundToInt( character.speed );
		m_StatNewPower 		= Mathf.RoundToInt( character.displayPower );

		m_MaxLevelGain	= m_StatNewMaxLevel - m_StatCurrMaxLevel;
		m_HpGain 		= Mathf.RoundToInt( m_StatNewHP - m_StatCurrHP );
		m_DamageGain 	= Mathf.RoundToInt( m_StatNewAtt - m_StatCurrAtt );
		m_DefenseGain 	= Mathf.RoundToInt( m_StatNewDef - m_StatCurrDef );
		m_SkillGain 	= Mathf.RoundToInt( m_StatNewSkl - m_StatCurrSkl );
		m_SpeedGain 	= Mathf.RoundToInt( m_StatNewSpeed - m_StatCurrSpeed );
		m_PowerGain 	= Mathf.RoundToInt( m_StatNewPower - m_StatCurrPower );

		// At max rank the gem of the next rarity is shown, so rarity 3 at max rank gives
		// 'Gem_Big_04'.
		rarityGemImage.SetSprite( string.Format( c_RarityGemName, character.isMaxRank ? ( character.rarity + 1 ) : character.rarity ) );
		
		DisplayStats();

		txtHeroClass.text = character.localizedName.ToUpper();
		txtHeroName.text = character.localizedDisplayName.ToUpper();
        m_RarityBanner.Initialize(character);
    }

	/// <summary>
	/// Only sets the flag; Update does the counting from the values Setup stored.
	/// </summary>
	public void StartStatsAnim()
	{
		m_AnimStarted = true;
	}

	/// <summary>
	/// Called from Update on the first step in which no stat rose.
	/// </summary>
	private void AnimDone()
	{
		txtStats_nextMaxLevel.text 	= "+" + m_MaxLevelGain;
		txtStats_nextHP.text 		= "+" + m_HpGain;
		txtStats_nextAtt.text 		= "+" + m_DamageGain;
		txtStats_nextSkl.text 		= "+" + m_SkillGain;
		txtStats_nextDef.text 		= "+" + m_DefenseGain + "%";
		txtStats_nextSpeed.text 	= "+" + m_SpeedGain;
		txtStats_nextPower.text 	= "+" + m_PowerGain;

		m_AnimStarted = false;

		// Set again from the character, which is at its upgraded rank, so the values shown at the
		// end are those of the new rank.
		m_StatCurrMaxLevel	= m_Character.maxLevel;
		m_StatCurrHP 		= Mathf.RoundToInt( m_Character.maxHP );
		m_StatCurrAtt 		= Mathf.RoundToInt( m_Character.attackDamageBasic );
		m_StatCurrDef 		= Mathf.RoundToInt( m_Character.Defense * 100f );
		m_StatCurrSkl 		= Mathf.RoundToInt( m_Character.skillPower );
		m_StatCurrSpeed 	= Mathf.RoundToInt( m_Character.speed );
		m_StatCurrPower 	= Mathf.RoundToInt( m_Character.displayPower );

		DisplayStats();

		m_RankupSpine.loop = true;
		m_RankupSpine.AnimationName = "Pulse"; // This spine file names it 'Pulse'!
	}
	#endregion

	#region private methods
	private void ResetDisplay()
	{
		txtStats_nextMaxLevel.text		= string.Empty;
		txtStats_nextHP.text 			= string.Empty;
		txtStats_nextAtt.text 			= string.Empty;
		txtStats_nextSkl.text 			= string.Empty;
		txtStats_nextDef.text 			= string.Empty;
		txtStats_nextSpeed.text 		= string.Empty;
		txtStats_nextPower.text 		= string.Empty;

		txtStats_curMaxLevel.text		= string.Empty;
		txtStats_curHP.text 			= string.Empty;
		txtStats_curAtt.text 			= string.Empty;
		txtStats_curSkl.text 			= string.Empty;
		txtStats_curDef.text 			= string.Empty;
		txtStats_curSpeed.text 			= string.Empty;
		txtStats_curPower.text 			= string.Empty;
	}

	/// <summary>
	/// Writes only the current column; the next column is filled by AnimDone.
	/// </summary>
	private void DisplayStats()
	{
		txtStats_curMaxLevel.text		= string.Empty + m_StatCurrMaxLevel;
		txtStats_curHP.text 			= string.Empty + m_StatCurrHP;
		txtStats_curAtt.text 			= string.Empty + m_StatCurrAtt;
		txtStats_curSkl.text 			= string.Empty + m_StatCurrSkl;
		txtStats_curDef.text 			= string.Empty + m_StatCurrDef + "%";
		txtStats_curSpeed.text 			= string.Empty + m_StatCurrSpeed;
		txtStats_curPower.text 			= string.Empty + m_StatCurrPower;
	}
	#endregion

	#region Monobehaviors
	/// <summary>
	/// Does nothing until StartStatsAnim sets m_AnimStarted, and stops again once AnimDone clears
	/// it.
	/// </summary>
	private void Update()
	{
		if( m_AnimStarted == false )
		{
			return;
		}

		m_AnimTick += Time.deltaTime;

		// Any time left over past c_AnimTickMax is dropped when m_AnimTick resets, so steps never
		// come faster than one per 0.08 s.
		if( m_AnimTick >= c_AnimTickMax )
		{
			// On the fifth step, each stat that is still rising gets a flash; the counter is reset
			// only after all seven stats have been checked.
			m_FxTick++;
			m_AnimTick = 0;

			// Set by any TryIncreaseNewStat call that raised its stat; it stays false only once
			// every stat has reached its target.
			bool somethingChanged = false;

			if( TryIncreaseNewStat( ref m_StatCurrMaxLevel, ref m_StatNewMaxLevel, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curMaxLevel.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			if( TryIncreaseNewStat( ref m_StatCurrHP, ref m_StatNewHP, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curHP.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			if( TryIncreaseNewStat( ref m_StatCurrAtt, ref m_StatNewAtt, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curAtt.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			if( TryIncreaseNewStat( ref m_StatCurrSkl, ref m_StatNewSkl, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curSkl.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			if( TryIncreaseNewStat( ref m_StatCurrDef, ref m_StatNewDef, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curDef.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			if( TryIncreaseNewStat( ref m_StatCurrSpeed, ref m_StatNewSpeed, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curSpeed.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			if( TryIncreaseNewStat( ref m_StatCurrPower, ref m_StatNewPower, ref somethingChanged ) )
			{
				if( m_FxTick >= c_FxTickMax )
				{
					// Print the effect
					VillageEffects.Get().InstantiateUIEffect( VillageEffects.EffectType.FX_Magic_YellowFlash_Small,
															 txtStats_curPower.rectTransform,
															 new Vector3( m_EffectOffset.x, m_EffectOffset.y, 0),
															 5f);
				}
			}

			// Resetting here, after all seven checks, lets every stat that rose on the fifth step
			// get its flash.
			if( m_FxTick >= c_FxTickMax )
			{
				m_FxTick = 0;
			}

			DisplayStats();

			// With nothing raised the count ends; otherwise the sounds play on the same step as
			// the flashes, because m_FxTick was just reset to 0.
			if( somethingChanged == false )
			{
				AnimDone();
			}
			else if( m_FxTick == 0 )
			{
				AudioManager.Instance.PlaySoundAndForget( "ui_character_rankup_shine" );// Shine
				AudioManager.Instance.PlaySoundAndForget( "ui_character_rankup_pop" ); // Pop
			}	
		}		
	}

	/// <summary>
	/// Raises i by one toward iNew and sets changed. A stat already at or above its target is left
	/// as it is and returns false without clearing changed, so results from the other stats carry
	/// through.
	/// </summary>
	private bool TryIncreaseNewStat( ref int i, ref int iNew, ref bool changed )
	{
		if( i < iNew )
		{
			i++;
			changed = true;
			return true;
		}
		else
		{
			return false;
		}
	}
	#endregion

	#region SubMenu overrides

	public override void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}

	#endregion
}
