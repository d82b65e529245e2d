/*
 * Shows one hero's XP reward as a list row. Instantiate loads the prefab from Resources and calls
 * Setup, which fills the portrait, level text, power, gained-XP text and bonus banner. The level
 * text and power come from the XP bar's state after ShowExp. StartAnim must follow Setup, because
 * it replays the gain using the character and XP that Setup stored. It also subscribes LevelUp,
 * which rewrites the level text and power for each level the bar reports.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_RewardUnit : MonoBehaviour
{
	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField] private Text m_TxtLvl;
	[SerializeField] private Text m_TxtExp;
	[SerializeField] private Text m_HeroPower;
	[SerializeField] private RankStars m_Stars;
	[SerializeField] private RewardXPBar m_ExpBar;
	[SerializeField] private RectTransform m_FXAnchor;
	[SerializeField] private GameObject	m_LevelUpFX;
	[SerializeField] private GameObject mPrefabFXNumberCount;
	[SerializeField] private TooltipButton m_XPLock;
	[SerializeField] private GameObject m_BonusXPBanner;
	[SerializeField] private GameObject m_BonusLegendaryBanner;
	[SerializeField] private Text m_BonusXPText;
	
	private Character m_Character;
	private int m_CurrentUnitExp;
	private float m_ExpAnimationTimer = float.MaxValue;
	private float m_ExpAnimationDuration = 1f;
	private int m_newXp;
	
	/// <summary>
	/// Loads the prefab and clones it on every call. The clone has no parent, so the caller must
	/// place it. xpMultiplier defaults to 0, which hides the bonus banner.
	/// </summary>
	public static listItem_RewardUnit Instantiate(Character c, int currXP, int newXP, float xpMultiplier = 0f)
	{
		listItem_RewardUnit prefab = Resources.Load<listItem_RewardUnit>("UI/ListItems/listItem_RewardUnit");
		listItem_RewardUnit newInit = GameObject.Instantiate<listItem_RewardUnit>(prefab);
		newInit.Setup(c, currXP, newXP, xpMultiplier);
		return newInit;
	}
	
	public void Setup(Character c, int currXP, int newXP, float xpMultiplier)
	{
		m_Character = c;
		m_CharacterPortrait.InitializeCharacter(m_Character);
		
		// Initialize xp fx to xp gain color
		Spine.Unity.SkeletonGraphic levelUpFXSkeletonGraphic = mPrefabFXNumberCount.GetComponent<Spine.Unity.SkeletonGraphic>();
		if (levelUpFXSkeletonGraphic)
		{
			levelUpFXSkeletonGraphic.color = ColorConstants.xpBarRewardGain;
		}
		
		// ShowExp must run before the level text and power below, because both read
		// GetCurrentLevel from the bar.
		m_ExpBar.ShowExp(m_Character, newXP);
		// Hide the exp bar if at max level already
		m_ExpBar.gameObject.SetActive(m_ExpBar.GetCurrentLevel() < 60);
		
		// At max level the whole row gets a Button and bloop component that open the MaxHeroLevel
		// tooltip. The level text then shows the localized lock header instead of a level count.
		if (m_Character.level >= m_Character.maxLevel)
		{
			Button btn = gameObject.AddComponent<Button>();
			btn.onClick.AddListener(()=> {Tooltip.Get().OpenTooltip("MaxHeroLevel");});
			gameObject.AddComponent<UIButtonBloop>();
			
			m_TxtLvl.text = LocUtil.Localize("Data_GSTooltip_headerText_xplock").ToUpper();
		}
		else
		{
			m_TxtLvl.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + 
				" " + m_ExpBar.GetCurrentLevel() + " / " + m_Character.maxLevel;
		}
		
		if (m_HeroPower != null)
		{
			string pstr;
			// Power is computed at the bar's level, not at the character's stored level; rarity,
			// awakening, rank and multiplier come from the character unchanged.
			float power = Character.Power(m_ExpBar.GetCurrentLevel(), m_Character.rarity, m_Character.awakenedLevel, 
			                              m_Character.maxAwakeningLevel, m_Character.rank, m_Character.multiplier, out pstr);
			float displayPower = Character.DisplayPower(power, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.activePet);	
			m_HeroPower.text = Mathf.RoundToInt(displayPower).ToString();
		}
		
		m_newXp = newXP;
		// The gained-XP text is only switched on here, never off, so a zero gain leaves it as the
		// prefab set it.
		if (m_TxtExp != null && newXP > 0)
		{
			m_TxtExp.gameObject.SetActive(true);
			m_TxtExp.text = string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_RewardsSequence_XPGained, newXP);
		}
		
		// The banner needs a positive multiplier and a character not at max level. Rarity 5 or
		// higher picks the legendary banner. Example: multiplier 2 on a rarity-3 hero shows
		// m_BonusXPBanner, with 2 formatted into the localized text.
		if (xpMultiplier > 0 && m_Character.level != m_Character.maxLevel)
		{
			if (m_Character.rarity >= 5)
			{
				m_BonusLegendaryBanner.SetActive(true);
			}
			else
			{
				m_BonusXPBanner.SetActive(true);
			}
			m_BonusXPText.gameObject.SetActive(true);
			m_BonusXPText.text = LocUtil.Localize("TXT_UI_ExpEvent_SideQuestBanner", xpMultiplier);
		}
		else
		{
			// Both banners and the text are cleared so that no bonus shows for this row.
			m_BonusXPBanner.SetActive(false);
			m_BonusLegendaryBanner.SetActive(false);
			m_BonusXPText.gameObject.SetActive(false);
			m_BonusXPText.text = Core.Str.EMPTY;
		}
	}
	
	/// <summary>
	/// Starts the bar's gain animation from the state Setup stored, then attaches LevelUp to the
	/// bar's OnLevelUp.
	/// </summary>
	public void StartAnim()
	{
		m_ExpBar.ShowExpGainAnimated(m_Character, m_newXp);
		m_ExpBar.OnLevelUp += LevelUp;
	}
	
	/// <summary>
	/// Runs for each level the bar reports. It plays the level-up sound and shows the FX, then
	/// rebuilds the level text and power for newLvl the same way Setup does. The lock header is
	/// used only when newLvl equals maxLevel.
	/// </summary>
	private void LevelUp(int newLvl)
	{
	    Singleton<AudioManager>.Instance.PlaySoundAndForget("!ui_victorypanel_character_levelup");
		m_LevelUpFX.gameObject.SetActive(true);
		
		if (newLvl == m_Character.maxLevel)
		{
			m_TxtLvl.text = LocUtil.Localize("Data_GSTooltip_headerText_xplock").ToUpper();
		}
		else
		{
			m_TxtLvl.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " 
				+ newLvl.ToString() + " / " + m_Character.maxLevel;
		}
		
		string pstr;
		float power = Character.Power(newLvl, m_Character.rarity, m_Character.awakenedLevel, 
		                              m_Character.maxAwakeningLevel, m_Character.rank, m_Character.multiplier, out pstr);
		float displayPower = Character.DisplayPower(power, m_Character.awakenedLevel, m_Character.maxAwakeningLevel, m_Character.activePet);	
		
		m_HeroPower.text = Mathf.RoundToInt(displayPower).ToString();
	}
}
