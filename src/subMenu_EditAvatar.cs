/*
 * Lists the profile's heroes as avatar choices, strongest first, and lets the player pick one as
 * their avatar. Tapping a hero fills a selection widget. Confirming through that widget sends the
 * change to the server, updates the local profile and the current user at once, closes the menu
 * and raises the static OnAvatarChanged event. Each frame, the top and bottom gradients show only
 * when the list can scroll further in that direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_EditAvatar : GameMenu, IGameMenu
{
    #region Unity Inspector Fields

    [SerializeField] private GameObject m_AvatarPrefab;

    [SerializeField] private RectTransform m_AvatarsParent;

    [SerializeField] private listItem_SelectedAvatar m_SelectedAvatarWidget;

    [SerializeField] private ScrollRect m_ScrollRect;

    [SerializeField] private GameObject m_TopGradient;

    [SerializeField] private GameObject m_BottomGradient;

    #endregion Unity Inspector Fields

    public static event Action OnAvatarChanged;

    private ServerObjects.PlayerProfile m_Profile;

    private Dictionary<listItem_Avatar, Character> m_Avatars;

    private listItem_Avatar m_SelectedAvatar;

    protected override void Update()
    {
        base.Update();

        // When the content is shorter than the viewport, neither gradient is shown. Otherwise the
        // top gradient shows below the top (position < 1) and the bottom one above the bottom
        // (position > 0).
        bool noScrollingNecessary =
            m_ScrollRect.content.rect.height < m_ScrollRect.viewport.rect.height;

        m_TopGradient.SetActive(!noScrollingNecessary && m_ScrollRect.verticalNormalizedPosition < 1);
        m_BottomGradient.SetActive(!noScrollingNecessary && m_ScrollRect.verticalNormalizedPosition > 0);
    }

    public void Setup(ServerObjects.PlayerProfile profile)
    {
        // remove existing avatars
        while (m_AvatarsParent.childCount > 0)
        {
            Transform child = m_AvatarsParent.GetChild(0);
            // The child is detached first because Destroy is deferred. Without this, childCount
            // would not drop and the loop would never end.
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        m_Profile = profile;
        m_SelectedAvatarWidget.gameObject.SetActive(false);
        m_SelectedAvatarWidget.SetSelectedCallback(OnAvatarSelected);

        m_Avatars = new Dictionary<listItem_Avatar, Character>();

        List<Character> heroes = new List<Character>(m_Profile.GetAllHeroes());
        // Sorts by displayPower in descending order: heroes with power 900, 1200 and 500 are
        // listed as 1200, 900, 500.
        heroes.Sort((Character x, Character y) => { return y.displayPower.CompareTo(x.displayPower); });
        foreach (Character hero in heroes)
        {
            GameObject go = Instantiate(m_AvatarPrefab);
            go.transform.SetParent(m_AvatarsParent, false);

            listItem_Avatar avatar = go.GetComponent<listItem_Avatar>();
            avatar.Setup(hero, OnAvatarPotentiallySelected);
            // Keyed by list item so that a tapped item can be mapped back to its hero in
            // OnAvatarPotentiallySelected.
            m_Avatars.Add(avatar, hero);
        }

        // Called directly so the gradients are correct before the next frame.
        Update(); // handles updating top and bottom gradients
    }

    private void OnAvatarPotentiallySelected(listItem_Avatar avatar)
    {
        m_SelectedAvatar = avatar;
        if (m_SelectedAvatarWidget.gameObject.activeInHierarchy)
        {
            m_SelectedAvatarWidget.gameObject.SetActive(false);
        }

        m_SelectedAvatarWidget.Setup(m_SelectedAvatar, m_Avatars[m_SelectedAvatar]);
    }

    private void OnAvatarSelected(Character character)
    {
        // The server reply is only logged. The menu closes and the local state changes without
        // waiting for it.
        ServerManager.Instance.SendMSG_changeAvatar(character.classID, (ServerObjects.ServerObj_Response response) =>
        {
            Debug.Log("avatar changed: " + response.success);
        });
        CloseMenu();

        m_Profile.EditAvatarID(character.classID);
        BlitzHelper.currentUser.Stats.avatarClassID = character.classID;
        OnAvatarChanged?.Invoke();
    }


    public void ChangeTopConfig()
	{
        if (VillageManager.Instance != null)
		{
		}
	}
}
