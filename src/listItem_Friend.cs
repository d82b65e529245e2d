/*
 * Shows a friend entry with a hero portrait looked up by class ID, a level label and a progress
 * bar. Instantiate loads the prefab from Resources and fills its fields directly. On click, the
 * row looks up the current user's own unit with that class ID and opens hero info only if one
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_Friend : MonoBehaviour {

	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField] private Text m_TxtFriendLvl;
	[SerializeField] private ProgressBarBehaviour m_ExpBar;
	[SerializeField] private Button m_Button;

	private int 		m_Level;
	private GSCharacter m_StaticCharacter;

	private void Awake() {
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public static listItem_Friend Instantiate(Unit unitInfo, int friendLvl, float fProgress) {
		listItem_Friend itemInfo = Instantiate(Resources.Load<listItem_Friend>("UI/ListItems/listItem_Friend"));
		itemInfo.m_TxtFriendLvl.text = friendLvl.ToString();
		// Only the class ID is taken from the passed unit; the portrait shows that class's static
		// character data.
		itemInfo.m_StaticCharacter = GSCharacter.ByClassID(unitInfo.classID);
		itemInfo.m_CharacterPortrait.InitializeStaticCharacter(itemInfo.m_StaticCharacter, string.Empty);
		itemInfo.m_ExpBar.SetCurrentFill(fProgress);
		itemInfo.m_Level = friendLvl;
		return itemInfo;
	}

	public int FriendLvl
	{
		get { return m_Level; }
	}

	private void OnButtonClicked() {
		// Uses the current user's unit, not the one passed to Instantiate; nothing opens if the
		// user doesn't own that class.
		Character unit = BlitzHelper.currentUser.GetUnitByClassID(m_StaticCharacter.classID);
		if (unit != null) {
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) => {
				menu.Setup(unit, false);
			});
		}
	}
}
