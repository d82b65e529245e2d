/*
 * Shows the defeat panel after a battle: a reward card for each unit with its experience gain, a
 * random pair of localized whisper and help lines, and a world map button. Setup must be called
 * with the server response; it fades the panel in and starts the card animations. Awake hides the
 * map button up front, and OnDestroy stops the looping experience sounds and destroys the spawned
 * cards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;

public class DefeatSequence : MonoBehaviour
{
    [SerializeField]
    private Transform m_UnitRewardArea;

    [SerializeField]
    private Button m_WorldMapButton;

    [SerializeField]
    private ZoopAnimation m_ChatBubble;

	public Text chatBubbleText;
	public Text helpText;

    private List<listItem_RewardUnit> m_RewardUnits = new List<listItem_RewardUnit>();

	public CanvasGroup canvasGroup;

	public void Setup(ServerObjects.ServerObj_Response respObj)
    {
        // Tutorial battles keep the map button hidden.
        if (BattleManager.Instance().isTutorialBattle)
        {
            m_WorldMapButton.gameObject.SetActive(false);
        }
        else
        {
            m_WorldMapButton.gameObject.SetActive(true);
        }
            
        //Unit XP Label
        if (BattleOverData.unitExpGained == null)
        {
            // Created here so the hero injection below always has a dictionary to add to.
            BattleOverData.unitExpGained = new Dictionary<int, int>();
        }

        // HACK - this injects the hero unit even if player is unable to gain exp because he is a max level, etc.
        foreach (Character hero in BattleInitData.heroes)
        {
            if (!BattleOverData.unitExpGained.ContainsKey(hero.unitID) && BlitzHelper.currentUser.units.ContainsKey(hero.unitID))
            {
                BattleOverData.unitExpGained.Add(hero.unitID, 0);
            }
        } 

        // Every key must be a unit in BlitzHelper.currentUser.units, because the card is built by
        // indexing that dictionary.
        foreach (int unitID in BattleOverData.unitExpGained.Keys)
        {
            float multiplier = 0f;

            // Units missing from xpMultipliersApplied, or a null map, get a multiplier of 0.
            if (respObj.xpMultipliersApplied != null)
            {
                respObj.xpMultipliersApplied.TryGetValue(unitID, out multiplier);
            }

            listItem_RewardUnit rewardUnit = listItem_RewardUnit.Instantiate(BlitzHelper.currentUser.units[unitID], BlitzHelper.currentUser.units[unitID].displayExp, BattleOverData.unitExpGained[unitID], multiplier);
            m_RewardUnits.Add(rewardUnit);
            rewardUnit.transform.SetParent(m_UnitRewardArea, false);
            // Each card is scaled and then sized by a LayoutElement and an AspectRatioFitter.
            // Height follows width at a 0.65 width-to-height ratio, about 215 for a width of 140.
            rewardUnit.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
            LayoutElement layout = rewardUnit.gameObject.AddComponent<LayoutElement>();
            layout.preferredWidth = 140;

            AspectRatioFitter aspect = rewardUnit.gameObject.AddComponent<AspectRatioFitter>();
            aspect.aspectRatio = 0.65f;
            aspect.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
        }

        ZoopAnimation.StartZoop(m_ChatBubble.gameObject, true);

		var chatBubbleScripts = new List<string>(){"TXT_UI_Battle_Defeated_Whisperer", "TXT_UI_Battle_Defeated_Whisperer2", "TXT_UI_Battle_Defeated_Whisperer3"};

		var helpScripts = new List<string>(){"TXT_UI_DefeatHelpText", "TXT_UI_DefeatHelpText2", "TXT_UI_DefeatHelpText3"};

		// The integer Range excludes its upper bound, so each index is 0, 1 or 2, matching the
		// three keys in each list.
		int chatBubbleIndex = UnityEngine.Random.Range(0,3);
		int helpIndex = UnityEngine.Random.Range(0,3);

		chatBubbleText.gameObject.SetActive(true);
		helpText.gameObject.SetActive(true);
		LocUtil.LocalizeAndAssignText(chatBubbleText, chatBubbleScripts[chatBubbleIndex]);
		LocUtil.LocalizeAndAssignText(helpText, helpScripts[helpIndex]);
		
		// Activated before the fade and the coroutine, because StartCoroutine needs an active
		// object.
		gameObject.SetActive(true);
        canvasGroup.DOFade(1f, 0.5f);

        StartCoroutine(DoAnimSequence());
        ZoopAnimation.StartZoop(m_WorldMapButton.gameObject, true);
    }

    public void ButtonMap()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<PostBattleClearManager>.Instance.EnterVillage();
    }

    private IEnumerator AnimUnitXP()
    {
        foreach (Transform unitReward in m_UnitRewardArea)
        {
            unitReward.GetComponent<listItem_RewardUnit>().StartAnim();
        }

        // Waits one base bar duration after starting all cards together, not one duration per
        // card.
        yield return new WaitForSeconds(RewardXPBar.BASE_ANIMATION_DURATION);
    }

    private IEnumerator DoAnimSequence()
    {
        yield return StartCoroutine(AnimUnitXP());
    }

    private void Awake()
    {
        this.m_WorldMapButton.gameObject.SetActive(false);
    }
        
    private void OnDestroy()
    {
        // The null check covers teardown when no AudioManager instance remains.
        if (Singleton<AudioManager>.Instance != null)
        {
            Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_playerxp_count_loop", 0.1f);
            Singleton<AudioManager>.Instance.StopSound("ui_victorypanel_characterxp_count_loop", 0.1f);
        }

        foreach (listItem_RewardUnit unit in m_RewardUnits)
        {
            // Destroys each card's listItem_RewardUnit component; the list is emptied afterwards.
            Destroy(unit);
        }
        m_RewardUnits.Clear();
    }
}
