/*
 * Shows a scrolling strip of heroes that are newly released or limited-time and that the player
 * does not own yet, taking them from the character events scheduled for the current date.
 * CheckIfMenuShouldOpen builds one list item per qualifying event that has not been seen, then
 * marks every scanned event as seen, so a hero shows up on the first check only. Update shrinks
 * the info tooltip on any left click. The static helpers keep a separate per-id seen flag in
 * PlayerPrefs under their own key prefix.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SubMenu_NewHeroes : MonoBehaviour 
{
	public Transform m_ScrollBox;
	public menu_HeroGrid m_HeroGrid;
	public ScrollRect m_ScrollRect;
	public GameObject m_NewHeroTooltip;

	public static string s_STATUSPROPERTY = "Character_Status_Prefs_";
	public static int s_STATICNOTIFICATIONINT = 454656;

	private static string s_StaticID = "GSCharacterStatus_PlayerPrefs_Status_ID_";

	public bool CheckIfMenuShouldOpen()
    {

        // Clears the new-hero alert under its fixed id before scanning, whatever the result turns
        // out to be.
        AlertManager.Unnotify(s_STATICNOTIFICATIONINT, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);

        bool shouldOpen = false;

        List<CharacterEvent> events = GSSchedule.GetSchedulablesForCurrentDate<CharacterEvent>();

        for (int i = 0; i < events.Count; i ++ )
        {
            if (events[i].CurrentState == HeroState.New || events[i].CurrentState == HeroState.LimitedTime)
            {
                if (BlitzHelper.currentUser.GetUnitByClassID(events[i].ClassID) == null)
                {
                    // This check runs before the PlayerHasSeenStatus call below, so an event can
                    // still qualify on the check where it is first met.
                    if (!GSCharacterEvent.HasPlayerSeenThisStatus(events[i].id))
                    {
                        AddHeroToList(events[i]);
                        shouldOpen = true;
                    }
                }
            }

            // Every event is marked, including owned heroes and other states, so none of them can
            // open the menu on a later check.
            GSCharacterEvent.PlayerHasSeenStatus(events[i].id);
        }

        // Events have already been marked seen by this point, so heroes skipped during the
        // tutorial are not offered after it.
        if (IntroTutorialManager.isTutorial)
            shouldOpen = false;

        gameObject.SetActive(shouldOpen);

		if(shouldOpen)
		{
			// Resets the scroll position only when the items are wider than the viewport.
			if(m_ScrollRect.viewport.rect.width < m_ScrollRect.content.rect.width)
			{
				//set the scrollbar to the far left by default
				m_ScrollRect.horizontalNormalizedPosition = 0f;
				m_ScrollRect.velocity = new Vector2(0f, 0f);
			}
		}

		return shouldOpen;
	}

	public void AddHeroToList(CharacterEvent chara)
	{
		GSCharacter character = GSStaticData<GSCharacter>.ByID(chara.CharacterID);

		listItem_Character newUnitListItem = listItem_Character.InstantiateAsNewHero(character, m_HeroGrid.LockedUnitSelected, chara.CurrentState);

		newUnitListItem.transform.SetParent (m_ScrollBox, false);
	}

	public void CloseSubMenu()
	{
		gameObject.SetActive (false);
	}

	public void OpenInfoTooltip()
	{
		ZoopAnimation.StartZoop (m_NewHeroTooltip, true);
	}

	public void Update()
	{
		//Click anywhere to close
		if(Input.GetMouseButtonDown (0))
		{
			if(m_NewHeroTooltip.activeSelf)
			{
				ZoopAnimation.StartZoop (m_NewHeroTooltip, false);
			}
		}
	}

	//Player Prefs
	public static bool HasPlayerSeenCharacter(string id)
	{
        // A stored 1 means seen; a missing key reads as 0, so an unknown id counts as unseen.
        if (PlayerPrefs.GetInt(s_StaticID + id, 0) == 0)  //default value is 0 if player prefs doesnt have that key
        {
            return false;
        }
        else
        {
            return true;
        }
	}

	public static void PlayerHasSeenCharacter(string id)
	{
        PlayerPrefs.SetInt(s_StaticID + id, 1);
	}
}
