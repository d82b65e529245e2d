/*
 * Animates a battle character's health bar and label toward the character's current max health,
 * health and shield. Update polls the character, and when it reports a change UpdateValues queues
 * one step for each value that changed. LerpValues plays these steps one at a time over frames,
 * easing the stored m_MaxHealth, m_Health and m_Shield. UpdateDisplay compares the character's
 * preview values with the stored ones and draws the bars and text from them. SetBattleCharacter
 * must run first; it empties the queues and sets the values without animating. Guild titans in a
 * raid event take their values from event phase progress instead of their own stats.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class DMHealthBar : MonoBehaviour
{
	#region Static private fields
	/// <summary>
	/// Fraction of max health the bar moves per second: a change equal to the whole max health
	/// takes 1 / LERP_RATE seconds before the MAX_LERP_DURATION cap.
	/// </summary>
	private static readonly float LERP_RATE = 1f;
	/// <summary>
	/// Upper bound in seconds on any single animated step.
	/// </summary>
	private static readonly float MAX_LERP_DURATION = 1f;
	#endregion

	#region Private enumerations
	/// <summary>
	/// Which stored value the playing or queued step drives; None means no step is playing.
	/// </summary>
	private enum ValueUpdate
	{
		None,
		MaxHealth,
		Health,
		Shield,
	}
	#endregion

	#region Inspector private fields
	/// <summary>
	/// Eases the normalized step time before interpolating; a MaxHealth step evaluates it for both
	/// max health and health.
	/// </summary>
	[SerializeField] private AnimationCurve m_LerpCurve;
	[SerializeField] private SpriteSwapper m_BossIcon;
	[SerializeField] private Text m_HealthText;
	[SerializeField] private Image m_HealthBar;
	[SerializeField] private Image m_ShieldBar;
	/// <summary>
	/// The damage and heal bars, and the glow bar tinted with the matching colour, cover the span
	/// between the stored value and the preview value.
	/// </summary>
	[SerializeField] private Image m_DamageBar;
	[SerializeField] private Image m_HealBar;
	[SerializeField] private Image m_GlowBar;
	[SerializeField] private Color m_DamageGlowColour = Color.red;
	[SerializeField] private Color m_HealGlowColour = Color.green;
	#endregion

	#region Private fields
	private BattleCharacter m_BattleCharacter;

	/// <summary>
	/// Pending targets, consumed first in, first out. Each ValueUpdate entry pairs with the head of
	/// its own list, and m_ValueUpdates fixes the play order across the three lists.
	/// </summary>
	private List<float> m_MaxHealthUpdates = new List<float>();
	private List<float> m_HealthUpdates = new List<float>();
	private List<float> m_ShieldUpdates = new List<float>();
	private List<ValueUpdate> m_ValueUpdates = new List<ValueUpdate>();

	/// <summary>
	/// Values currently shown outside preview; they lag behind the character while steps play.
	/// </summary>
	private float m_MaxHealth;
	private float m_Health;
	private float m_Shield;

	private float m_LerpDuration;
	private float m_LerpTimer;
	private float m_FromValue;
	private float m_ToValue;
	/// <summary>
	/// Endpoints of the playing step. The from/to value pair drives health or shield, and the max
	/// health pair is read only in a MaxHealth step.
	/// </summary>
	private float m_FromMaxHealth;
	private float m_ToMaxHealth;
	private ValueUpdate m_ValueUpdate;

	/// <summary>
	/// Set whenever this frame changed something drawn; Update clears it before redrawing.
	/// </summary>
	private bool m_DisplayUpdateNeeded;

	/// <summary>
	/// Preview state from the previous UpdateValues call, so that leaving preview still forces one
	/// redraw.
	/// </summary>
	private bool m_InPreview;
	/// <summary>
	/// Recomputed by each UpdateDisplay and read afterwards by UpdateBars and UpdateText.
	/// </summary>
	private bool m_IsMaxHealthReducedPreview;
	private bool m_IsMaxHealthIncreasedPreview;
	private bool m_IsDamagePreview;
	private bool m_IsHealPreview;
	private bool m_IsShieldPreview;
	#endregion

	#region Public methods
	/// <summary>
	/// A null argument keeps the previous character bound. The queues are emptied before the values
	/// are set, so no step left from the old character plays against the new values, and the
	/// display is then drawn at once.
	/// </summary>
	public void SetBattleCharacter(BattleCharacter battleCharacter)
	{
		if (battleCharacter == null)
		{
			return;
		}

		m_BattleCharacter = battleCharacter;

		ClearValueUpdates();
		InitializeValues();
		UpdateDisplay();

		// The boss icon changes only when a name is given; otherwise it keeps its previous sprite.
		if (m_BossIcon != null && !Core.Str.IsEmpty(m_BattleCharacter.character.bossIcon))
		{
			m_BossIcon.SetSprite(m_BattleCharacter.character.bossIcon);
		}
	}

	/// <summary>
	/// Only unbinds the character: Update and OnEnable then do nothing, and the bars keep their
	/// last drawn state.
	/// </summary>
	public void ClearBattleCharacter()
	{
		m_BattleCharacter = null;
	}

	/// <summary>
	/// True while any step is queued or still playing.
	/// </summary>
	public bool IsUpdating()
	{
		return m_ValueUpdates.Count > 0 || m_ValueUpdate != ValueUpdate.None;
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Starts from the character's clamped stats and returns them unchanged when there is no raid
	/// event or a phase lookup fails. Otherwise progress is the event's stored progress plus this
	/// battle's boss damage, max health becomes the next phase goal, and health is what remains.
	/// Example: current goal 1000, next goal 3000 and progress 1800 in a non-final phase with
	/// different ids give max 2000, progress 800 and health 1200. Shield always keeps its plain
	/// value.
	/// </summary>
	private void CalculateCurrentTitanValues(out float maxHealth, out float health, out float shield)
	{
		maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1f);
		health = Mathf.Max(m_BattleCharacter.character.hp, 0f);
		shield = Mathf.Max(m_BattleCharacter.character.shield, 0f);

		// No event
		if (BattleInitData.raidEvent == null)
		{
			return;
		}

		// Get current event progress
		int progress = BattleInitData.raidEvent.GetCurrentProgress() + BattleManager.Instance().GetBossDamageDealt();

		// Get phases
		bool isFinalPhase = GSRaidEventPhase.IsFinalPhaseFromProgress(BattleInitData.eventID, progress);
		GSRaidEventPhase currentPhase = GSRaidEventPhase.GetPhaseFromProgress(BattleInitData.eventID, progress); // Current phase
		GSRaidEventPhase nextPhase = GSRaidEventPhase.GetNextPhaseFromProgress(BattleInitData.eventID, progress); // "Current" phase after progress updated

		// Error in phase calcs
		if (currentPhase == null || currentPhase.ProgressionEventGoal == null || nextPhase == null || nextPhase.ProgressionEventGoal == null)
		{
			return;
		}

		maxHealth = nextPhase.ProgressionEventGoal.requiredCount;

		// Nothing persistent, so use total damage dealt
		if (progress >= nextPhase.ProgressionEventGoal.requiredCount)
		{
			// Use total damage dealt and mod it
			progress = BattleManager.Instance().GetBossDamageDealt();
			// Once progress reaches the next goal, only this battle's damage counts, wrapped into
			// the goal; e.g. goal 3000 and 7500 damage give progress 1500 and health 1500.
			progress %= Mathf.RoundToInt(maxHealth);
		}
		// Progress has been made in this phase
		else if (!isFinalPhase && !Core.Str.Equals(currentPhase.id, nextPhase.id))
		{
			// Subtract previous phase goal required progress from each value
			maxHealth -= currentPhase.ProgressionEventGoal.requiredCount;
			progress -= currentPhase.ProgressionEventGoal.requiredCount;
		}

		// Can't have a health lower than 1
		health = Mathf.Max(maxHealth - progress, 1f);
	}

	/// <summary>
	/// Sets the stored values without animating. The titan calculation is used only when a raid
	/// event exists; any other character uses its plain clamped stats.
	/// </summary>
	private void InitializeValues()
	{
		if (m_BattleCharacter.character.isGuildTitan && BattleInitData.raidEvent != null)
		{
			CalculateCurrentTitanValues(out m_MaxHealth, out m_Health, out m_Shield);
			m_ValueUpdate = ValueUpdate.None;
		}
		else
		{
			// Max health stays at least 1, so the fractions in UpdateBars and LerpValues never
			// divide by zero. Health and shield stay non-negative.
			m_MaxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1f);
			m_Health = Mathf.Max(m_BattleCharacter.character.hp, 0f);
			m_Shield = Mathf.Max(m_BattleCharacter.character.shield, 0f);
			m_ValueUpdate = ValueUpdate.None;
		}
	}

	/// <summary>
	/// All four lists are emptied together, because each ValueUpdate entry consumes the head of its
	/// matching value list.
	/// </summary>
	private void ClearValueUpdates()
	{
		m_MaxHealthUpdates.Clear();
		m_HealthUpdates.Clear();
		m_ShieldUpdates.Clear();
		m_ValueUpdates.Clear();
	}

	/// <summary>
	/// Queues a step for each value that differs from its newest queued target, or from the stored
	/// value when none is queued, so repeated calls with unchanged stats queue nothing. Nothing is
	/// queued while the character is in preview, because UpdateDisplay draws the preview from the
	/// character directly.
	/// </summary>
	private void UpdateValues()
	{
		if (m_BattleCharacter == null)
		{
			Debug.LogError("DMHealthBar.UpdateValues: Trying to update values on a null battle character.");
			return;
		}

		if (m_BattleCharacter.character == null)
		{
			Debug.LogError("DMHealthBar.UpdateValues: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
			return;
		}

		// A redraw is needed when entering, staying in or leaving preview. m_InPreview still holds
		// the previous call's state here, so this line must run before it is overwritten.
		m_DisplayUpdateNeeded = m_InPreview || m_BattleCharacter.character.InPreview();
		m_InPreview = m_BattleCharacter.character.InPreview();

		if (!m_InPreview)
		{
			float maxHealth;
			float health;
			float shield;

			// Comparing with the newest queued target keeps the same value from being queued twice
			// while earlier steps still play.
			float checkMaxHealth = m_MaxHealthUpdates.Count > 0 ? m_MaxHealthUpdates[m_MaxHealthUpdates.Count - 1] : m_MaxHealth;
			float checkHealth = m_HealthUpdates.Count > 0 ? m_HealthUpdates[m_HealthUpdates.Count - 1] : m_Health;
			float checkShield = m_ShieldUpdates.Count > 0 ? m_ShieldUpdates[m_ShieldUpdates.Count - 1] : m_Shield;

			// Titan has different scaling needs
			if (m_BattleCharacter.character.isGuildTitan)
			{
				CalculateCurrentTitanValues(out maxHealth, out health, out shield);
			}
			// Normal
			else
			{
				maxHealth = Mathf.Max(m_BattleCharacter.character.maxHP, 1f);
				health = Mathf.Max(m_BattleCharacter.character.hp, 0f);
				shield = Mathf.Max(m_BattleCharacter.character.shield, 0f);
			}

			// Shield is queued first, so damage visibly strips the shield first. Max health is
			// queued before health, so health always ends on its real value.
			if (!Core.Util.Approximately(shield, checkShield))
			{
				m_ShieldUpdates.Add(shield);
				m_ValueUpdates.Add(ValueUpdate.Shield);
			}

			if (!Core.Util.Approximately(maxHealth, checkMaxHealth))
			{
				m_MaxHealthUpdates.Add(maxHealth);
				m_ValueUpdates.Add(ValueUpdate.MaxHealth);
			}

			if (!Core.Util.Approximately(health, checkHealth))
			{
				m_HealthUpdates.Add(health);
				m_ValueUpdates.Add(ValueUpdate.Health);
			}
		}
	}

	/// <summary>
	/// Advances the playing step by Time.deltaTime. The step ends once the timer passes its
	/// duration, so its last frame is computed with t clamped to 1. In the same frame the next
	/// queued step starts, taking its target from the head of its list.
	/// </summary>
	private void LerpValues()
	{
		if (m_ValueUpdate != ValueUpdate.None)
		{
			m_DisplayUpdateNeeded = true;
			m_LerpTimer += Time.deltaTime;
			float lerpT = Mathf.Clamp01(m_LerpTimer / m_LerpDuration);
			float lerpV = Mathf.Lerp(m_FromValue, m_ToValue, m_LerpCurve.Evaluate(lerpT));

			if (m_ValueUpdate == ValueUpdate.MaxHealth)
			{
				// Max health and health move on the same eased t, so the fill fraction changes
				// smoothly while the scale changes.
				m_MaxHealth = Mathf.Lerp(m_FromMaxHealth, m_ToMaxHealth, m_LerpCurve.Evaluate(lerpT));
				m_Health = lerpV;
			}
			else if (m_ValueUpdate == ValueUpdate.Health)
			{
				m_Health = lerpV;
			}
			else if (m_ValueUpdate == ValueUpdate.Shield)
			{
				m_Shield = lerpV;
			}

			if (m_LerpTimer > m_LerpDuration)
			{
				m_ValueUpdate = ValueUpdate.None;
			}
		}

		if (m_ValueUpdates.Count > 0 && m_ValueUpdate == ValueUpdate.None)
		{
			m_ValueUpdate = m_ValueUpdates[0];
			m_ValueUpdates.RemoveAt(0);

			if (m_ValueUpdate == ValueUpdate.MaxHealth)
			{
				m_FromMaxHealth = m_MaxHealth;
				m_ToMaxHealth = m_MaxHealthUpdates[0];
				m_FromValue = m_Health;
				// Health keeps its proportion when max health changes, with a minimum of 1. E.g.
				// 500/1000 going to max 2000 targets 1000. If a health change is queued, health
				// is only capped to the new max, since that change sets its real value.
				m_ToValue = m_HealthUpdates.Count > 0 ? Mathf.Min(m_Health, m_ToMaxHealth) : Mathf.Max(Mathf.RoundToInt(m_ToMaxHealth * m_Health / m_MaxHealth), 1f);
				m_MaxHealthUpdates.RemoveAt(0);
			}
			else if (m_ValueUpdate == ValueUpdate.Health)
			{
				m_FromValue = m_Health;
				m_ToValue = m_HealthUpdates[0];
				m_HealthUpdates.RemoveAt(0);
			}
			else if (m_ValueUpdate == ValueUpdate.Shield)
			{
				m_FromValue = m_Shield;
				m_ToValue = m_ShieldUpdates[0];
				m_ShieldUpdates.RemoveAt(0);
			}

			// Duration is the change as a fraction of the current max health, divided by LERP_RATE
			// and capped. E.g. health going from 800 to 300 with max 1000 takes 0.5 s, while a
			// 1500-point change is capped at 1 s.
			m_LerpDuration = Mathf.Min(Mathf.Abs(m_ToValue - m_FromValue) / m_MaxHealth / LERP_RATE, MAX_LERP_DURATION);
			m_LerpTimer = 0f;
		}
	}

	/// <summary>
	/// Shows the span between two fractions of the full width: the fill is the span's length and
	/// the anchored x is the start fraction times the bar's own width. The epsilon nudges pull both
	/// ends slightly inward before they are clamped to 0..1. Example: 0.25 to 0.75 on a bar 400
	/// wide gives fill 0.5 at x 100, ignoring the nudges.
	/// </summary>
	private void PositionAndFillBar(Image bar, float fromAmount, float toAmount)
	{
		// Make sure both amounts are clamped properly
		fromAmount = Mathf.Clamp01(fromAmount + Core.Util.SUPER_LOW_PRECISION_EPSILON);
		toAmount = Mathf.Clamp01(toAmount - Core.Util.SUPER_LOW_PRECISION_EPSILON);

		// Show bar
		bar.gameObject.SetActive(true);

		// Set the filled amount to the proper fill value
		// Instead of being offset and expanding to the right, we will stay centered and expand out in both directions
		bar.fillAmount = Mathf.Clamp01(toAmount - fromAmount);

		// Get components
		RectTransform rectTransform = bar.GetComponent<RectTransform>();

		// Position the bar at the proper x pos, keep y
		rectTransform.anchoredPosition = new Vector2(Mathf.Clamp01(fromAmount) * rectTransform.sizeDelta.x, rectTransform.anchoredPosition.y);
	}

	/// <summary>
	/// In preview, a non-titan shows the character's own max HP; titans, and any character outside
	/// preview, show the stored and possibly animating value.
	/// </summary>
	private float GetDisplayMaxHealth()
	{
		if (m_BattleCharacter.character.InPreview() && !m_BattleCharacter.character.isGuildTitan)
		{
			return m_BattleCharacter.character.maxHP;
		}

		return m_MaxHealth;
	}

	private float GetDisplayHealth()
	{
		// Titan currently will not go in the first preview expression, so just calculate preview expression from non-updated values
		// If update this scenario may change
		if (m_BattleCharacter.character.InPreview())
		{
			if (m_BattleCharacter.character.isGuildTitan)
			{
				return m_Health - m_BattleCharacter.character.GetDamagePreview();
			}

			return m_BattleCharacter.character.hp;
		}

		return m_Health;
	}

	private float GetDisplayShield()
	{
		if (m_BattleCharacter.character.InPreview())
		{
			return m_BattleCharacter.character.GetShieldPreview();
		}

		return m_Shield;
	}

	/// <summary>
	/// Every amount is a fraction of the display max health. The health bar normally fills from 0
	/// to the display health; with a shield it starts after the shield segment, and the damage span
	/// is then measured on the shield. A damage preview without a shield ends the health bar at the
	/// previewed health, and the damage and glow bars cover the lost span. Example: max 1000,
	/// stored 800, preview 500 and no shield give health 0–0.5 and damage 0.5–0.8.
	/// </summary>
	private void UpdateBars(float displayMaxHealth, float displayHealth, float displayShield)
	{
		// Initialize default bar behaviours
		float barFromAmount = 0f;
		float barToAmount = displayHealth / displayMaxHealth;
		float shieldFromAmount = 0f;
		float shieldToAmount = displayShield / displayMaxHealth;
		float damageFromAmount = displayHealth / displayMaxHealth;
		float damageToAmount = m_Health / displayMaxHealth;
		float healFromAmount = Mathf.Max(shieldToAmount, m_Health / displayMaxHealth);
		float healToAmount = displayHealth / displayMaxHealth;

		// Update damage/prevent preview for shield
		if (m_IsShieldPreview)
		{
			damageFromAmount = displayShield / displayMaxHealth;
			damageToAmount = m_Shield / displayMaxHealth;
			barFromAmount = m_IsDamagePreview ? damageToAmount : shieldToAmount;
			PositionAndFillBar(m_ShieldBar, shieldFromAmount, shieldToAmount);
		}
		else
		{
			m_ShieldBar.gameObject.SetActive(false);
		}

		// Update damage, heal and bar preview
		if (m_IsDamagePreview)
		{
			barToAmount = m_IsShieldPreview ? barToAmount : damageFromAmount;
			m_HealBar.gameObject.SetActive(false);
			PositionAndFillBar(m_DamageBar, damageFromAmount, damageToAmount);
			PositionAndFillBar(m_GlowBar, damageFromAmount, damageToAmount);
			UITintable.SetBaseColor(m_GlowBar, Core.Util.NewColor(m_DamageGlowColour, m_GlowBar.color.a));
		}
		else if (m_IsHealPreview)
		{
			m_DamageBar.gameObject.SetActive(false);
			PositionAndFillBar(m_HealBar, healFromAmount, healToAmount);
			PositionAndFillBar(m_GlowBar, healFromAmount, healToAmount);
			UITintable.SetBaseColor(m_GlowBar, Core.Util.NewColor(m_HealGlowColour, m_GlowBar.color.a));
		}
		else
		{
			m_DamageBar.gameObject.SetActive(false);
			m_HealBar.gameObject.SetActive(false);
			m_GlowBar.gameObject.SetActive(false);
		}

		// Update health bar
		PositionAndFillBar(m_HealthBar, barFromAmount, barToAmount);
	}

	/// <summary>
	/// Builds a "health/max" label from format slots 0 and 1, each optionally wrapped in a
	/// rich-text colour tag. For the health slot, damage wins over heal and heal over shield. The
	/// shown health includes the shield, and both numbers are rounded up after subtracting a small
	/// epsilon, so 499.00001 shows as 499.
	/// </summary>
	private void UpdateText(float displayMaxHealth, float displayHealth, float displayShield)
	{
		string healthFormat = "{0}";
		string maxHealthFormat = "{1}";

		// Max health update
		if (m_IsMaxHealthReducedPreview)
		{
			maxHealthFormat = Core.Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{1}</color>");
		}
		else if (m_IsMaxHealthIncreasedPreview)
		{
			maxHealthFormat = Core.Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{1}</color>");
		}

		// Health preview
		if (m_IsDamagePreview)
		{
			healthFormat = Core.Str.Build("<color=", ColorConstants.negativeStatTextRedHex, ">{0}</color>");
		}
		else if (m_IsHealPreview)
		{
			healthFormat = Core.Str.Build("<color=", ColorConstants.positiveStatTextGreenHex, ">{0}</color>");
		}
		else if (m_IsShieldPreview)
		{
			healthFormat = Core.Str.Build("<color=", ColorConstants.shieldStatTextBlueHex, ">{0}</color>");
		}

		// Texts
		if (m_HealthText != null)
		{
			if (m_BattleCharacter.character.IsRevivedBlockedPreview())
			{
				// When revive is blocked in preview, this text replaces the whole label.
				LocUtil.AssignText(m_HealthText, I2.Loc.ScriptLocalization.TXT_SCRIPTS_ReviveBlocked.ToUpper());
			}
			else
			{
				LocUtil.AssignText(m_HealthText, string.Format(Core.Str.Build(healthFormat, "/", maxHealthFormat),
					GameUtil.FormatNumber(Mathf.CeilToInt(displayHealth + displayShield - Core.Util.LOW_PRECISION_EPSILON)),
					GameUtil.FormatNumber(Mathf.CeilToInt(displayMaxHealth - Core.Util.EPSILON))));
			}
		}
	}

	/// <summary>
	/// The preview flags compare the preview-aware values with the stored ones, within a tolerance:
	/// damage is judged on health plus shield, and heal on health alone. They must be set before
	/// UpdateBars and UpdateText, which read them.
	/// </summary>
	private void UpdateDisplay()
	{
		float displayMaxHealth = GetDisplayMaxHealth();
		float displayHealth = GetDisplayHealth();
		float displayShield = GetDisplayShield();

		m_IsMaxHealthReducedPreview = displayMaxHealth < m_MaxHealth - Core.Util.LOW_PRECISION_EPSILON;
		m_IsMaxHealthIncreasedPreview = displayMaxHealth > m_MaxHealth + Core.Util.LOW_PRECISION_EPSILON;
		m_IsDamagePreview = displayHealth + displayShield < m_Health + m_Shield - Core.Util.LOW_PRECISION_EPSILON;
		m_IsHealPreview = displayHealth > m_Health + Core.Util.LOW_PRECISION_EPSILON;
		m_IsShieldPreview = !Character.IsStatValueZero(displayShield);

		UpdateBars(displayMaxHealth, displayHealth, displayShield);
		UpdateText(displayMaxHealth, displayHealth, displayShield);
	}
	#endregion

	#region Unity methods
	/// <summary>
	/// Re-reads the values on enable so that a change made while the component was disabled is
	/// queued.
	/// </summary>
	private void OnEnable()
	{
		if (m_BattleCharacter != null)
		{
			UpdateValues();
		}
	}

	/// <summary>
	/// Each frame queues changes when the character asks for it, advances the animation, and
	/// redraws only when a step played or the preview state required it.
	/// </summary>
	private void Update()
	{
		if (m_BattleCharacter == null)
		{
			return;
		}

		if (m_BattleCharacter.IsValueUpdateRequired())
		{
			UpdateValues();
		}

		LerpValues();

		if (m_DisplayUpdateNeeded)
		{
			m_DisplayUpdateNeeded = false;

			if (m_BattleCharacter != null)
			{
				UpdateDisplay();
			}
		}
	}
	#endregion
}
