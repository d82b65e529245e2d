using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The village home's player panel (VillageManager.m_villageMain): the player's name, shown again
/// when a menu renames the player (UsernameChanged), and the button that opens the player's own
/// profile.
/// </summary>
public class VillageMain : MonoBehaviour
{
	[SerializeField] private Text m_PlayerNameText;
	[SerializeField] private Button m_ButtonProfile;

	private void Awake()
	{
		m_ButtonProfile.onClick.AddListener(OnProfileButtonClicked);
	}

	private void Start()
	{
		UsernameChanged();
	}

	/// <summary>
	/// The name is kept encoded (GameUtil.EncodeNonAsciiString) and shown decoded.
	/// </summary>
	public void UsernameChanged()
	{
		m_PlayerNameText.text = BlitzHelper.currentUser != null ? GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername()) : string.Empty;
	}

	private void OnProfileButtonClicked()
	{
		if (BlitzHelper.currentUser != null)
		{
			VillageManager.Instance.OpenPlayerProfile(BlitzHelper.currentUser.ID);
		}
	}
}
