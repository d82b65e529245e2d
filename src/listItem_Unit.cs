using UnityEngine;

/// <summary>
/// An owned hero in a list: its card, and the hero it stands for. Made from the prefab under
/// Resources; the list wires the button on it.
/// </summary>
public class listItem_Unit : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_Unit";

	[SerializeField] private SimpleCharacterPortrait m_Portrait;

	private Character m_Unit;

	public static listItem_Unit Instantiate(Character unit)
	{
		listItem_Unit item = Object.Instantiate(Resources.Load<listItem_Unit>(PREFAB_PATH));
		item.m_Unit = unit;
		item.m_Portrait.InitializeCharacter(unit);
		return item;
	}

	public Character GetUnitInfo()
	{
		return m_Unit;
	}
}
