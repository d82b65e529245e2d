/*
 * Rebuilds the lifetime-awards list for a player profile. Setup removes every existing child under
 * the awards parent, creates one prefab per award in the profile's sorted order, hands each award
 * to its list item, and shows the award count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class submenu_PlayerProfileLifetimeAwards : GameMenu
{
    [SerializeField] GameObject         m_LifetimeAwardPrefab;
    [SerializeField] RectTransform      m_LifetimeAwardsParent;
    [SerializeField] Text               m_AwardCountText;
    ServerObjects.PlayerProfile         m_Profile;


    // Public methods

    public void Setup(ServerObjects.PlayerProfile profile)
    {
        while (m_LifetimeAwardsParent.childCount > 0)
        {
            Transform child = m_LifetimeAwardsParent.GetChild(0);
            // Detaching first is needed because Destroy is deferred to the end of the frame.
            // Without SetParent(null), childCount would never drop and this loop would not end.
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        m_Profile = profile;

        List<ServerObjects.LifetimeAward> awards = m_Profile.GetSortedLifetimeAwards();

        for (int i = 0; i < awards.Count; ++i)
        {
            GameObject lifetimeAward = GameObject.Instantiate(m_LifetimeAwardPrefab);
            lifetimeAward.transform.SetParent(m_LifetimeAwardsParent, false);

            listItem_LifetimeAward item = lifetimeAward.GetComponent<listItem_LifetimeAward>();

            item.Setup(awards[i]);
        }

        m_AwardCountText.text           = awards.Count.ToString();
    }
}
