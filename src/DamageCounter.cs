/*
 * Shows a raid-event damage total that counts from its previous value to a new one over 0.8
 * seconds. Initialize hides the object outside raid events and otherwise displays the stored
 * value. StartDamageCountAnimation records the start and target values. Update then drives
 * UpdateAnimation, which interpolates linearly and writes floored values until EndAnimation writes
 * the exact target.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageCounter : MonoBehaviour
{
	[SerializeField]
	Text m_DamageCounterText;

	[SerializeField]
	Text m_PersonalBestText;

	[SerializeField]
	UIAnimationSequence m_PersonalBestAnimationSequence;

	int m_PersonalBest = 0;
	int m_CurrentDamage = 0;
	int m_FromDamage = 0;
	int m_ToDamage = 0;

	bool m_Animating = false;
	float m_AnimationTimer = 0.0f;

	bool m_NewPersonalBest = false;
	
	static readonly float ANIMATION_DURATION = 0.8f;
		
//------------------------------------------------------------------------------------------------------------------------
public void Initialize()
{
	if(BattleInitData.isRaidEvent == false || BattleInitData.raidEvent == null)
	{
		gameObject.SetActive(false);
		return;
	}
	
	gameObject.SetActive(true);

	SetCurrentDamage(m_CurrentDamage);
}

//------------------------------------------------------------------------------------------------------------------------
public void StartDamageCountAnimation(int damageCount)
{
	m_Animating = true;
	m_AnimationTimer = 0.0f;

	float damageDelta = (damageCount - m_CurrentDamage);

	// Starts from the value currently shown, so a call during a running count continues from the
	// partial number, not the old target.
	m_FromDamage = m_CurrentDamage;
	m_ToDamage = damageCount;
}

//------------------------------------------------------------------------------------------------------------------------
void PlayPersonalBestAnimation()
{
}

//------------------------------------------------------------------------------------------------------------------------
void SetCurrentDamage(float currentDamage)
{
	// Outside a raid event the stored value and the text are both left unchanged.
	if(BattleInitData.isRaidEvent == false || BattleInitData.raidEvent == null)
		return;

	// The epsilon keeps an interpolated value such as 1199.9999, meant as 1200, from flooring to
	// 1199.
	m_CurrentDamage = Mathf.FloorToInt(currentDamage + Core.Util.EPSILON);
	LocUtil.AssignText(m_DamageCounterText, GameUtil.FormatNumber(m_CurrentDamage));
}

//------------------------------------------------------------------------------------------------------------------------
void EndAnimation()
{
	m_Animating = false;
	SetCurrentDamage(m_ToDamage);
}

//------------------------------------------------------------------------------------------------------------------------
void UpdateAnimation()
{
	m_AnimationTimer += Time.deltaTime;

	// Progress in 0..1; for example, at 0.4 s of 0.8 s, counting from 100 to 300 shows 200.
	float easeAmount = Mathf.Clamp01(m_AnimationTimer / ANIMATION_DURATION);

	SetCurrentDamage(Mathf.Lerp((float)m_FromDamage, (float)m_ToDamage, easeAmount));

	// EndAnimation clears m_Animating, so Update stops calling this, and it writes the exact
	// target.
	if(m_AnimationTimer > ANIMATION_DURATION)
		EndAnimation();
}

//------------------------------------------------------------------------------------------------------------------------
void Update()
{
	if(m_Animating)
		UpdateAnimation();
}

}
