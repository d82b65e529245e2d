using UnityEngine;

/// <summary>
/// The player's quick loot stamina (the kitsune tokens a quick loot of a beaten battle spends). The
/// server names it with a time (an answer's quickLootStamina and quickLootStaminaTimestamp, handed
/// over by SetQuickLootStamina); from that time it fills one point every "quick loot stamina regen
/// seconds" (GSProperties) up to the account level's maxStamQuickLoot (AccountLevelDB). Before the
/// server has named it, it is full.
/// </summary>
public class QuickLootStaminaManager : Singleton<QuickLootStaminaManager>
{
	private const string REGEN_PROPERTY = "quick loot stamina regen seconds";

	private float m_Stamina = -1f;
	private long m_Timestamp;

	public void SetQuickLootStamina(float stamina, long timestamp)
	{
		m_Stamina = stamina;
		m_Timestamp = timestamp > 0 ? timestamp : DBTimeHelper.GetCurrentDBTimestamp();
	}

	public float GetQuickLootStaminaMax()
	{
		int level = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
		DB.AccountLevelObj levelData = DB.AccountLevelDB.GetAccountLevelData(level);
		return levelData != null ? levelData.maxStamQuickLoot : 0f;
	}

	public float GetQuickLootStamina()
	{
		float max = GetQuickLootStaminaMax();
		if (m_Stamina < 0f)
		{
			return max;
		}
		if (m_Stamina >= max)
		{
			return m_Stamina;
		}
		float regen = GSProperties.ByIdAsFloat(REGEN_PROPERTY);
		float filled = regen > 0f ? Mathf.Floor((DBTimeHelper.GetCurrentDBTimestamp() - m_Timestamp) / regen) : max;
		return Mathf.Min(max, m_Stamina + Mathf.Max(0f, filled));
	}

	public float GetSecondsUntilFullQuickLootStam()
	{
		float missing = GetQuickLootStaminaMax() - GetQuickLootStamina();
		if (missing <= 0f)
		{
			return 0f;
		}
		float regen = GSProperties.ByIdAsFloat(REGEN_PROPERTY);
		float intoPoint = (DBTimeHelper.GetCurrentDBTimestamp() - m_Timestamp) % Mathf.Max(1f, regen);
		return missing * regen - intoPoint;
	}
}
