using UnityEngine;

/// <summary>
/// The player's PvE stamina. The server names it with a time (an answer's stamina and
/// staminaTimestamp, handed over by SetStamina); from that time it fills one point every
/// "stamina regen seconds" (GSProperties) up to the account level's maxStamPVE (AccountLevelDB).
/// Before the server has named it, it is full.
/// </summary>
public class StaminaManager : Singleton<StaminaManager>
{
	private const string REGEN_PROPERTY = "stamina regen seconds";

	private float m_Stamina = -1f;
	private long m_Timestamp;

	public void SetStamina(float stamina, long timestamp)
	{
		m_Stamina = stamina;
		m_Timestamp = timestamp > 0 ? timestamp : DBTimeHelper.GetCurrentDBTimestamp();
	}

	public float GetStaminaMax()
	{
		int level = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
		DB.AccountLevelObj levelData = DB.AccountLevelDB.GetAccountLevelData(level);
		return levelData != null ? levelData.maxStamPVE : 0f;
	}

	/// <summary>
	/// The stamina now: what the server named plus what has filled since, up to the maximum (a
	/// value above the maximum, from a refill, stays until spent).
	/// </summary>
	public float GetStamina()
	{
		float max = GetStaminaMax();
		if (m_Stamina < 0f)
		{
			return max;
		}
		if (m_Stamina >= max)
		{
			return m_Stamina;
		}
		float regen = RegenSeconds();
		float filled = regen > 0f ? Mathf.Floor((DBTimeHelper.GetCurrentDBTimestamp() - m_Timestamp) / regen) : max;
		return Mathf.Min(max, m_Stamina + Mathf.Max(0f, filled));
	}

	public float GetSecondsUntilFullStam()
	{
		float missing = GetStaminaMax() - GetStamina();
		if (missing <= 0f)
		{
			return 0f;
		}
		float regen = RegenSeconds();
		float intoPoint = (DBTimeHelper.GetCurrentDBTimestamp() - m_Timestamp) % Mathf.Max(1f, regen);
		return missing * regen - intoPoint;
	}

	private static float RegenSeconds()
	{
		return GSProperties.ByIdAsFloat(REGEN_PROPERTY);
	}
}
