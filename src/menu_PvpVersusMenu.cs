using UnityEngine;
using UnityEngine.UI;
using Core;
using System;

public partial class menu_PvpVersusMenu : GameMenu, IGameMenu
{
	public SubMenu_PvpTeamSelect m_TeamSelect;
	public bool isClosing = false;

	private bool m_CloseToVillage = false;
	/// <summary>
	/// closeToVillage decides whether closing returns to the village or reopens the PvP menu.
	/// </summary>
	public  void Setup(ServerObjects.ServerObj_Response opponentData, TournamentEvent tournament, bool closeToVillage)
	{
		// Time to configure some header info
		m_TeamSelect.Initialize(opponentData, tournament);

		// Sets the flag ChangeTopConfig reads, so it must be set before the call below.
		m_IsTournament = tournament != null;
		if (m_IsTournament)
		{
			// Need to set some tournament-specific UI
			LocUtil.LocalizeAndAssignText(m_DragText, "TXT_UI_Versus_DragNDrop_Tournament");
		}
		
		Singleton<LoadingManager>.Instance.HideSmallLoad(null);
		m_CloseToVillage = closeToVillage;
		ChangeTopConfig();
	}

	public override void CloseMenu()
	{
		// Must be before NOT CloseToVillage, otherwise FullScreen on PvP won't get closed for some reason
		if(!m_CloseToVillage)
		{
			// Runs before the close callback and base close, which the existing comment says is
			// required.
			VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Pvp);
		}

		// Set before the callback so the callback already sees the menu as closing.
		isClosing = true;	//so match manager knows to cancel searching for fake opponents

		// The callback runs on every close and is never cleared here.
		if (m_OnCloseCallback != null)
		{
			m_OnCloseCallback();
		}
		base.CloseMenu();
	}

	// The callback to execute after this menu is closed.
	private Action m_OnCloseCallback = null;
	public void SetOnCloseCallback(Action onCloseCallback)
	{
		m_OnCloseCallback = onCloseCallback;
	}

	[SerializeField] private Text m_DragText = null;
	private bool m_IsTournament = false;

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	//implement IGameMenu
	public void ChangeTopConfig()
	{
		 if (VillageManager.Instance != null)
		{
			// The two layouts differ in the top-bar flags and readout category; tournaments use
			// tournamentTeamSelect.
			if (!m_IsTournament)
				VillageManager.Instance.SetTopVisible(true, false, true, false, false,  false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
			else
				VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.tournamentTeamSelect);
		}
	}

	public void ShowEventTooltip(String tooltipID)
	{
		// An empty ID shows nothing; the tooltip opens at the info button's screen rect.
		if (tooltipID != String.Empty)
		{
			RectTransform targetTransform = m_TeamSelect.m_InfoButton.transform as RectTransform;
			if (targetTransform != null)
			{
				Rect infoButtonRect = Util.ScreenRectForRectTransform(targetTransform);
				Tooltip.Get().OpenTooltip(tooltipID, infoButtonRect.position);
			}
		}
	}
}
