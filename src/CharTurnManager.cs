using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The turn order of a wave: every unit in the wave acts once a round, in BattleCharacter.CompareTo
/// order (units that go first, then the fastest...). The order of the turns still to come in a
/// round follows speed changes as they happen, and each round (BattleManager counts them in
/// currentRound) is ordered anew. BattleManager walks sortedCharacters with activeCharacterIndex.
/// </summary>
public class CharTurnManager : MonoBehaviour
{
	public delegate void charTurnUpdate(List<TurnOrderData> turnOrder);

	/// <summary>
	/// Fires at each turn's start with the order from the acting unit on.
	/// </summary>
	public static event charTurnUpdate onCharTurnUpdate;

	public TurnIndicatorManager indicatorManager;

	[System.NonSerialized]
	public BattleCharacter activeCharacter;

	[System.NonSerialized]
	public int activeCharacterIndex;

	/// <summary>
	/// The round of the wave, from 1.
	/// </summary>
	[System.NonSerialized]
	public int currentRound = 1;

	private List<BattleCharacter> m_SortedCharacters = new List<BattleCharacter>();
	private int m_SortedForRound;

	public List<BattleCharacter> sortedCharacters
	{
		get
		{
			if (m_SortedForRound != currentRound)
			{
				m_SortedCharacters.Sort();
				m_SortedForRound = currentRound;
			}
			return m_SortedCharacters;
		}
	}

	/// <summary>
	/// Who acts after the active unit: the next living unit this round, or the first of the next.
	/// </summary>
	public BattleCharacter nextCharacter
	{
		get
		{
			for (int i = activeCharacterIndex + 1; i < m_SortedCharacters.Count; i++)
			{
				if (IsAlive(m_SortedCharacters[i]))
				{
					return m_SortedCharacters[i];
				}
			}
			List<BattleCharacter> nextRound = m_SortedCharacters.Where(IsAlive).ToList();
			nextRound.Sort();
			return nextRound.FirstOrDefault();
		}
	}

	public void OnWaveStart(List<BattleCharacter> characters)
	{
		m_SortedCharacters = characters.Where(x => x != null).ToList();
		m_SortedCharacters.Sort();
		activeCharacterIndex = 0;
		activeCharacter = null;
		currentRound = 1;
		m_SortedForRound = currentRound;
		// The wave's fight begins, the walk over: a battle cry may ring out.
		if (DialogueManager.Get() != null)
		{
			DialogueManager.Get().BattleStarting();
		}
	}

	/// <summary>
	/// The active unit's turn begins: the turns after it this round are put in order again.
	/// </summary>
	public void StartTurn()
	{
		SortFrom(activeCharacterIndex + 1);

		if (indicatorManager != null)
		{
			indicatorManager.showTurnIndicator(activeCharacter);
		}

		if (onCharTurnUpdate != null)
		{
			onCharTurnUpdate(GetTurnOrder());
		}
	}

	/// <summary>
	/// The living units from the active one on: the rest of this round, then the next round.
	/// </summary>
	public List<TurnOrderData> GetTurnOrder()
	{
		List<TurnOrderData> order = new List<TurnOrderData>();
		int start = Mathf.Clamp(activeCharacterIndex, 0, m_SortedCharacters.Count);
		for (int i = start; i < m_SortedCharacters.Count; i++)
		{
			if (IsAlive(m_SortedCharacters[i]))
			{
				order.Add(new TurnOrderData(m_SortedCharacters[i]));
			}
		}
		List<BattleCharacter> nextRound = m_SortedCharacters.Where(IsAlive).ToList();
		nextRound.Sort();
		foreach (BattleCharacter character in nextRound)
		{
			order.Add(new TurnOrderData(character));
		}
		return order;
	}

	/// <summary>
	/// A unit joining mid-wave takes its place among the turns still to come.
	/// </summary>
	public void AddCharacter(BattleCharacter character)
	{
		if (character == null || m_SortedCharacters.Contains(character))
		{
			return;
		}
		m_SortedCharacters.Add(character);
		SortFrom(activeCharacterIndex + 1);
	}

	public void RemoveCharacter(BattleCharacter character)
	{
		int index = m_SortedCharacters.IndexOf(character);
		if (index < 0)
		{
			return;
		}
		m_SortedCharacters.RemoveAt(index);
		if (index < activeCharacterIndex)
		{
			activeCharacterIndex--;
		}
		if (activeCharacter == character)
		{
			activeCharacter = null;
		}
	}

	public void CleanUp()
	{
		m_SortedCharacters.Clear();
		activeCharacter = null;
		activeCharacterIndex = 0;
		currentRound = 1;
		m_SortedForRound = currentRound;
	}

	private void SortFrom(int start)
	{
		if (start >= m_SortedCharacters.Count)
		{
			return;
		}
		start = Mathf.Max(0, start);
		m_SortedCharacters.Sort(start, m_SortedCharacters.Count - start, null);
	}

	private static bool IsAlive(BattleCharacter character)
	{
		return character != null && character.character != null && !character.character.isDead;
	}
}
