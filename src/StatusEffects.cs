using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The status looks (materials) laid over characters while effects are on them: each application gets
/// an ID that ends it, a pulse marks a tick, and a character's looks can be hidden, moved to another
/// model (a boss that changes form) or cleared (on death).
/// </summary>
public static class StatusEffects
{
	public class AppliedEffect
	{
		public int m_ID;
		public Material m_Material;
		public bool m_Hidden;
		public float m_LastPulseTime = -1f;
	}

	private static readonly Dictionary<GameObject, List<AppliedEffect>> s_Applied = new Dictionary<GameObject, List<AppliedEffect>>();
	private static int s_NextID = 1;

	/// <summary>
	/// The looks now on character, in the order applied.
	/// </summary>
	public static List<AppliedEffect> GetEffects(GameObject character)
	{
		List<AppliedEffect> list;
		if (character != null && s_Applied.TryGetValue(character, out list))
		{
			return list;
		}
		return new List<AppliedEffect>();
	}

	public static int ApplyEffect(GameObject character, Material material)
	{
		if (character == null || material == null)
		{
			return -1;
		}
		List<AppliedEffect> list;
		if (!s_Applied.TryGetValue(character, out list))
		{
			list = new List<AppliedEffect>();
			s_Applied.Add(character, list);
		}
		AppliedEffect applied = new AppliedEffect { m_ID = s_NextID++, m_Material = material };
		list.Add(applied);
		return applied.m_ID;
	}

	public static void EndEffect(GameObject character, int id)
	{
		List<AppliedEffect> list;
		if (character != null && s_Applied.TryGetValue(character, out list))
		{
			list.RemoveAll(x => x.m_ID == id);
		}
	}

	public static void PulseEffect(GameObject character, int id)
	{
		foreach (AppliedEffect applied in GetEffects(character))
		{
			if (applied.m_ID == id)
			{
				applied.m_LastPulseTime = Time.time;
			}
		}
	}

	public static void HideEffects(GameObject character)
	{
		foreach (AppliedEffect applied in GetEffects(character))
		{
			applied.m_Hidden = true;
		}
	}

	/// <summary>
	/// Moves the looks of one model onto another, shown again there.
	/// </summary>
	public static void TransferEffects(GameObject from, GameObject to)
	{
		List<AppliedEffect> moved = GetEffects(from);
		if (to == null || moved.Count == 0)
		{
			return;
		}
		s_Applied.Remove(from);
		foreach (AppliedEffect applied in moved)
		{
			applied.m_Hidden = false;
		}
		List<AppliedEffect> list;
		if (s_Applied.TryGetValue(to, out list))
		{
			list.AddRange(moved);
		}
		else
		{
			s_Applied.Add(to, moved);
		}
	}

	public static void ClearEffects(GameObject character)
	{
		if (character != null)
		{
			s_Applied.Remove(character);
		}
	}
}
