using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What DonationsPopup's prefab holds that the game's code does not make (the prefab files are not
/// here): the donate button draws with its own image (its target graphic), and the list's entry
/// prefab is a prefab asset (UI/ListItems/DonationListItem) rather than a child of the popup.
/// </summary>
public partial class DonationsPopup
{
	private void OnEnable()
	{
		if (m_DonateButton.targetGraphic == null)
		{
			m_DonateButton.targetGraphic = m_DonateButton.GetComponent<Image>();
		}
		if (m_EntryPrefab != null && m_EntryPrefab.transform.parent == transform)
		{
			Destroy(m_EntryPrefab);
			m_EntryPrefab = Resources.Load<GameObject>("UI/ListItems/DonationListItem");
		}
	}
}
