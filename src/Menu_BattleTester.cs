/*
 * Builds a battle test screen with five player slots and five enemy slots, each picking from the
 * static character table, plus area, battle and full-AI controls whose values are saved in
 * PlayerPrefs. Setup must run first: it builds the slot lists that FillCharacterSelect and
 * StartFight read, fills the dropdowns, restores saved choices and attaches listeners that save
 * later changes. FightPressed runs StartFight, which waits for the loading fade and writes the
 * map, enemies, heroes and flags into the static BattleInitData. It then asks
 * PreBattleClearManager to enter battle and waits until a battle is running before setting the
 * time scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

 

public class menu_BattleTester : MonoBehaviour
{
    public listItem_BattleTesterHeroSelect playerTeam1;
    public listItem_BattleTesterHeroSelect playerTeam2;
    public listItem_BattleTesterHeroSelect playerTeam3;
    public listItem_BattleTesterHeroSelect playerTeam4;
    public listItem_BattleTesterHeroSelect playerTeam5;

    public listItem_BattleTesterHeroSelect enemyTeam1;
    public listItem_BattleTesterHeroSelect enemyTeam2;
    public listItem_BattleTesterHeroSelect enemyTeam3;
    public listItem_BattleTesterHeroSelect enemyTeam4;
    public listItem_BattleTesterHeroSelect enemyTeam5;

    public submenu_BattleTesterHeroInfo heroInfo;

    public Dropdown areaDropdown;
    public Dropdown battleDropdown;
    public Toggle fullAIToggle;

    /// <summary>
    /// Built by Setup in slot order and null before that, so FillCharacterSelect and StartFight
    /// depend on Setup having run.
    /// </summary>
    private List<listItem_BattleTesterHeroSelect> playerTeamSelect;
    private List<listItem_BattleTesterHeroSelect> enemyTeamSelect;

    public void Setup()
    {
        playerTeamSelect = new List<listItem_BattleTesterHeroSelect>
        {
            playerTeam1,
            playerTeam2,
            playerTeam3,
            playerTeam4,
            playerTeam5
        };

        enemyTeamSelect = new List<listItem_BattleTesterHeroSelect>
        {
            enemyTeam1,
            enemyTeam2,
            enemyTeam3,
            enemyTeam4,
            enemyTeam5
        };

        // The sort buttons store 1 for alphabetical and 0 for data order; a missing key means data
        // order.
        bool sortedAlphabetically = false;
        if (PlayerPrefs.HasKey("BattleTesterCharacterSortedAlphabetically"))
        {
            sortedAlphabetically = PlayerPrefs.GetInt("BattleTesterCharacterSortedAlphabetically") == 1;
        }

        FillCharacterSelect(sortedAlphabetically);

        areaDropdown.ClearOptions();
        // Options follow the order of MapDB's values; StartFight finds the map again by the
        // caption text, not by index.
        areaDropdown.AddOptions(MapDB.getAllMaps().Values.Select(x => new Dropdown.OptionData(x.name)).ToList());

        if (PlayerPrefs.HasKey("BattleTesterAreaIndex"))
        {
            // Restored before the listener below is attached, so restoring does not write the
            // value back.
            areaDropdown.value = PlayerPrefs.GetInt("BattleTesterAreaIndex");
        }

        areaDropdown.onValueChanged.AddListener(delegate (int val)
        {
            PlayerPrefs.SetInt("BattleTesterAreaIndex", val);
        });

        battleDropdown.ClearOptions();
        // "Custom" sits at index 0, so dropdown value v maps to battle v - 1 in StartFight; for
        // example, value 3 picks the third battle.
        battleDropdown.AddOptions(new List<string>{"Custom"});
        battleDropdown.AddOptions(BattleDB.GetAllBattles().Values.Select(x => new Dropdown.OptionData(x.ID + " - " + x.localizedDisplayName)).ToList());

        if (PlayerPrefs.HasKey("BattleTesterBattleIndex"))
        {
            // Set before the listener is attached, so this restore does not update the enemy
            // slots; the loop after the listener does that.
            battleDropdown.value = PlayerPrefs.GetInt("BattleTesterBattleIndex");
        }

        battleDropdown.onValueChanged.AddListener(delegate (int val)
        {
            PlayerPrefs.SetInt("BattleTesterBattleIndex", val);

            foreach (var enemy in enemyTeamSelect)
            {
                // Enemy slots can only be edited in Custom mode, because a fixed battle supplies
                // its own enemies.
                enemy.dropdown.interactable = val == 0;
            }
        });

        // Manually check for the state once so it's up to date
        foreach (var enemy in enemyTeamSelect)
        {
            enemy.dropdown.interactable = battleDropdown.value == 0;
        }

        // Off unless a saved value says otherwise.
        fullAIToggle.isOn = false;

        if (PlayerPrefs.HasKey("BattleTesterFullAI"))
        {
            fullAIToggle.isOn = PlayerPrefs.GetInt("BattleTesterFullAI") == 1;
        }

        fullAIToggle.onValueChanged.AddListener(delegate (bool on)
        {
            PlayerPrefs.SetInt("BattleTesterFullAI", on ? 1 : 0);
        });

        gameObject.SetActive(true);
    }

    private void FillCharacterSelect(bool sortedAlphabetically = false)
    {
        // Player slots come first, so indices 0 to 4 are player slots and 5 to 9 are enemy slots
        // when passed to each item's Setup.
        var allTeams = new List<listItem_BattleTesterHeroSelect>(playerTeamSelect);
        allTeams.AddRange(enemyTeamSelect);

        List<listItem_BattleTesterHeroSelect.Entry> entries =
            new List<listItem_BattleTesterHeroSelect.Entry>(GSStaticData<GSCharacter>.data.Count + 1);

        // "None" carries a null character; StartFight drops null characters, so such slots are
        // left out of the battle.
        entries.Add(new listItem_BattleTesterHeroSelect.Entry(new Dropdown.OptionData("None"), null));

        // Characters without a resourceName are never offered.
        var allChars = GSStaticData<GSCharacter>.data.Values.Where(x => !string.IsNullOrEmpty(x.resourceName)).ToList();

        if (sortedAlphabetically)
        {
            // Sorted by display name and then name; OrderBy is stable, so ties keep data order.
            allChars = allChars.OrderBy(c => c.localizedDisplayName + " " + c.localizedName).ToList();
        }

        foreach (var unitData in allChars)
        {
            entries.Add(new listItem_BattleTesterHeroSelect.Entry(
                new Dropdown.OptionData(unitData.localizedDisplayName + " " + unitData.localizedName + " (" + unitData.id + ")"),
                unitData)
            );
        }

        for (int i = 0; i < allTeams.Count; i++)
        {
            listItem_BattleTesterHeroSelect listItem = allTeams[i];
            // All ten slots share one entries list, and picking in any slot shows that character
            // in heroInfo.
            listItem.Setup(i, entries, (character, listItemRef) =>
            {
                heroInfo.Setup(character, listItemRef);
            });
        }
    }

    void OnHeroSelected(Character c)
    {
    }

    public void FightPressed()
    {
        StartCoroutine(StartFight());
    }

    IEnumerator StartFight()
    {
        Singleton<LoadingManager>.Instance.ShowBigLoad(null);

        // Battle data is written only after the fade finishes.
        while (Singleton<LoadingManager>.Instance.isFading)
        {
            yield return null;
        }

        BattleDB.BattleDBItem battle = null;

        // Looked up by the visible caption, so the option text must be a name that getMap accepts.
        var map = MapDB.getMap(areaDropdown.captionText.text);

        if (battleDropdown.value == 0)
        {
            // Custom mode makes a single wave from the filled enemy slots.
            BattleInitData.enemies = new List<Character[]>()
            {
                enemyTeamSelect.Select(x => x.character).Where(x => x != null).ToArray()
            };
        }
        else
        {
            battle = BattleDB.GetAllBattles().Values.ToList()[battleDropdown.value - 1];
            // Each value from GSBattleEnemy for this battle becomes one array in the enemy list.
            BattleInitData.enemies = GSBattleEnemy.GetBattleEnemies(battle.ID).Values.Select(x => x.ToArray()).ToList();
        }

        if (map == null)
        {
            // Stops without entering battle; the enemies assigned above remain in BattleInitData.
            yield break;
        }

        BattleInitData.gameMode = GameMode.RaidEvent;
        BattleInitData.map = map;
        // Custom fights have no battle entry, so -10 is passed and both names fall back to the
        // arena text.
        BattleInitData.SetBattleID(battle != null ? battle.ID : -10);
        BattleInitData.levelName = battle != null ? battle.localizedDisplayName : ScriptLocalization.TXT_UI_Village_Arena.ToUpper();
        // The zone name is used only when the battle's zoneID exists in s_BattleZones.
        BattleInitData.areaName = battle != null && BattleDB.s_BattleZones.ContainsKey(battle.zoneID)
            ? BattleDB.s_BattleZones[battle.zoneID].localizedName
            : ScriptLocalization.TXT_UI_Village_Arena.ToUpper();
        // Empty player slots are dropped and the slot order is kept.
        BattleInitData.heroes = playerTeamSelect.Select(x => x.character).Where(x => x != null).ToList();
        BattleInitData.isBattleTest = true;
        BattleInitData.fullAIOverride = fullAIToggle.isOn;

        Singleton<PreBattleClearManager>.Instance.EnterBattle();

        // Waits for both the Battle state and a BattleManager before setting the time scale, so
        // the speed applies to the running battle.
        while (GameStateManager.GetGameState() != GameState.Battle || BattleManager.Instance() == null)
        {
            yield return null;
        }

        Core.TimeScaleManager.SetBaseTimeScale(1f);
    }

    public void DevStartButton()
    {
        SceneManager.LoadScene("real_start_scene");
    }

    public void SortAlphabetically()
    {
        FillCharacterSelect(true);
        // Saved after the refill and read by the next Setup.
        PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 1);
    }

    public void SortInDataOrder()
    {
        FillCharacterSelect(false);
        PlayerPrefs.SetInt("BattleTesterCharacterSortedAlphabetically", 0);
    }
}
