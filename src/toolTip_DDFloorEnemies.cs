/*
 * Toggleable tooltip listing the enemy teams of a draft-dungeon floor. Initialize closes the
 * tooltip if it is shown; otherwise it opens it and rebuilds one panel per enemy team, each cloned
 * from a hidden template. A press of the primary button anywhere starts the close animation. Init
 * lazily fetches the ZoopAnimation on the first Initialize.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZoopAnimation))]
public class toolTip_DDFloorEnemies : MonoBehaviour
{
    public Text m_TitleText = null;
    public listItem_DDFloorBattleEnemies m_BattleSource = null;

    private ZoopAnimation m_Animation;
    private bool m_Init = false;
    private List<listItem_DDFloorBattleEnemies> m_Battles = new List<listItem_DDFloorBattleEnemies>(DraftDungeonManager.MAX_BATTLES_PER_FLOOR);

    private void Awake()
    {
        // If Initialize ran before the object's first activation, m_Init is already true and the
        // object stays active.
        if (!m_Init)
        {
            gameObject.SetActive(false);
        }
    }

    private void Init()
    {
        if (m_Init)
        {
            return;
        }
        m_Init = true;

        m_Animation = GetComponent<ZoopAnimation>();
    }

    public void Initialize(int floorIndex, GSDraftDungeonFloor floor)
    {
        Init();

        if (gameObject.activeSelf)
        {
            Close();
        }
        else
        {
            m_Animation.ZoopEvent(true);

            LocUtil.LocalizeAndAssignText(m_TitleText, floor.floorName);
            // Hides the template so that only the clones are visible.
            m_BattleSource.gameObject.SetActive(false);
            foreach (listItem_DDFloorBattleEnemies battlePanel in m_Battles)
            {
                Destroy(battlePanel.gameObject);
            }
            m_Battles.Clear();

            var enemyTeams = new List<List<Character>>(DraftDungeonManager.MAX_BATTLES_PER_FLOOR);
            Singleton<DraftDungeonManager>.Instance.FindEnemiesForFloor(floorIndex, enemyTeams);

            int battleNumber = 1;
            foreach (List<Character> enemyTeam in enemyTeams)
            {
                listItem_DDFloorBattleEnemies battlePanel = Instantiate(m_BattleSource);
                battlePanel.gameObject.SetActive(true);
                battlePanel.transform.SetParent(m_BattleSource.transform.parent, false);

                // Battle IDs continue across floors. With four battles per floor, the first battle
                // on floor index 2 gets 2 × 4 + 1 = 9.
                int battleID = floorIndex * DraftDungeonManager.MAX_BATTLES_PER_FLOOR + battleNumber;
                battlePanel.Initialize(battleID, enemyTeam);

                m_Battles.Add(battlePanel);

                ++battleNumber;
            }
        }
    }

    private void Close()
    {
        // A press while an animation is running does nothing.
        if (!m_Animation.IsZooping())
        {
            m_Animation.ZoopEvent(false);
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Close();
        }
    }
}
