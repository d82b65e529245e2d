/*
 * Runs the draft pick screen of a draft dungeon, where the player takes one of two candidate
 * heroes from a draft queue and the other is discarded. ReplaceDeadCharacter (mid-battle, with a
 * countdown) and DraftForCharacterSetup (team building, no countdown) fill the team row and then
 * call Initialize, which takes the candidates off the front of the queue. A pick starts a download
 * of the chosen hero. Update polls until loading ends, then drafts or spawns the hero. The screen
 * zoops out only once both the pick animation and the load have finished, tracked by two shared
 * flags.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class menu_DraftDungeonBattleSelect : MonoBehaviour
{
    /// <summary>
    /// Property id whose float value Initialize reads as the countdown length in seconds.
    /// </summary>
    static private readonly string TIME_LIMIT_PROPERTY = "time limit draft dungeon choosing";

    /// <summary>
    /// Maps a lowercased enemy affinity to its icon in m_OpponentProperties. Every enemy affinity
    /// must be one of these keys, since the indexer throws on an unknown key.
    /// </summary>
    static private readonly Dictionary<string, int> PROPERTY_INDICES = new Dictionary<string, int>() {
        { "gaea", 0 }, { "mirror", 1 }, { "elemental", 2 }, { "wyld", 3 }, { "dark", 4 } };

	[SerializeField]
    private Button m_SelectCharacterOneButton;
	[SerializeField]
    private Button m_SelectCharacterTwoButton;
    [SerializeField]
    private SimpleCharacterPortrait m_CharacterPortraitOne;
    [SerializeField]
    private SimpleCharacterPortrait m_CharacterPortraitTwo;
    [SerializeField]
    private SimpleCharacterPortrait[] m_ActiveCharacterPortraits = new SimpleCharacterPortrait[0];
    [SerializeField]
    private Text m_FloorNameText;
    [SerializeField]
    private Text m_HeroesAvailableText;
    [SerializeField]
    private Image[] m_OpponentProperties = new Image[0];
	[SerializeField]
	private Text m_TimeLimitText;
	[SerializeField]
	private Image m_TimeLimitBar;
	[SerializeField]
	private GameObject m_TimeLimitPanel;

	[SerializeField]
	private UIAnimationSequence m_SelectedAnimationSequence;

	[SerializeField]
	private Transform m_SelectedZingTarget;

	[SerializeField]
	private Zinger m_SelectedZinger;
	[SerializeField]
	private Zinger m_DiscardedZinger;

    [SerializeField]
    private SimpleCharacterPortrait m_SelectedCharacterPortrait1;
    [SerializeField]
    private SimpleCharacterPortrait m_SelectedCharacterPortrait2;
    [SerializeField]
    private SimpleCharacterPortrait m_DiscardedCharacterPortrait;
    [SerializeField]
    private Material m_DesaturateMaterial;
    [SerializeField]
    private SimpleCharacterPortrait m_NextUp1;
    [SerializeField]
    private SimpleCharacterPortrait m_NextUp2;

	/// <summary>
	/// Non-null means replace mode: it turns on the countdown and makes a finished load call Spawn
	/// instead of Draft.
	/// </summary>
	private BattleCharacter m_DeadCharacter;
    /// <summary>
    /// The caller's own list, held by reference, so Draft appends to the caller's team. It is null
    /// in replace mode, where Draft is never reached.
    /// </summary>
    private List<Character> m_DraftedCharacters;
    private Character m_SelectedChar;
    /// <summary>
    /// The two current candidates. Either may be null when the queue runs short.
    /// </summary>
    private Character m_Char1;
    private Character m_Char2;
	/// <summary>
	/// Position of the first empty team slot, where the picked portrait flies to.
	/// </summary>
	private Transform m_FirstEmptySlot;

	/// <summary>
	/// Both this flag and m_LoadFinished must be true before the screen zoops out. Whichever
	/// finishes last triggers it.
	/// </summary>
	private bool m_SelectAnimationFinished;
	private bool m_LoadFinished = true;
	private bool m_WaitingForSelection;
	private float m_TimeLimit;
	private float m_Timer;

    private void Awake()
    {
        // Stays hidden until Initialize activates it at the end of an entry call.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Skips dead heroes when filling the team row, so the first empty slot follows the living
    /// ones.
    /// </summary>
    public void ReplaceDeadCharacter(BattleCharacter deadCharacter, List<Character> draftList)
    {
        m_DeadCharacter = deadCharacter;
        m_SelectedChar = null;
        m_DraftedCharacters = null;

        int i = 0;
        foreach (BattleCharacter hero in BattleManager.Instance().characterManager.heroes.Values)
        {
            if (hero.character.isDead)
            {
                continue;
            }

            // The counter is not advanced here, so every extra hero logs again and no portrait
            // index goes out of range.
            if (i >= m_ActiveCharacterPortraits.Length)
            {
                Debug.LogError("menu_DraftDungeonBattleSelect.Initialize: More active heroes than anticipated.");
                continue;
            }
            
            m_ActiveCharacterPortraits[i].InitializeStaticCharacter(hero.character, string.Empty);
            ++i;
        }

        // With no empty slot there is nowhere to put a new hero, so the screen stays hidden and
        // Initialize is skipped. For example, 4 portraits and 4 living heroes.
        if (i >= m_ActiveCharacterPortraits.Length)
        {
            gameObject.SetActive(false);
            return;
        }

		m_FirstEmptySlot = m_ActiveCharacterPortraits[i].transform;

        for (int j = i; j < m_ActiveCharacterPortraits.Length; ++j)
        {
            m_ActiveCharacterPortraits[j].InitializeEmpty();
        }

        Initialize(draftList);
    }

    /// <summary>
    /// Same flow as ReplaceDeadCharacter, but the row shows the heroes drafted so far. Picks are
    /// appended to draftedCharacters.
    /// </summary>
    public void DraftForCharacterSetup(List<Character> draftedCharacters, List<Character> draftList)
    {
        m_DeadCharacter = null;
        m_SelectedChar = null;
        m_DraftedCharacters = draftedCharacters;

        int i = 0;
        foreach (Character character in draftedCharacters)
        {
            if (i >= m_ActiveCharacterPortraits.Length)
            {
                Debug.LogError("menu_DraftDungeonBattleSelect.Initialize: More active heroes than anticipated.");
                continue;
            }

            m_ActiveCharacterPortraits[i].InitializeStaticCharacter(character, string.Empty);
            ++i;
        }

        if (i >= m_ActiveCharacterPortraits.Length)
        {
            gameObject.SetActive(false);
            return;
        }

		m_FirstEmptySlot = m_ActiveCharacterPortraits[i].transform;

        for (int j = i; j < m_ActiveCharacterPortraits.Length; ++j)
        {
            m_ActiveCharacterPortraits[j].InitializeEmpty();
        }

        Initialize(draftList);
    }

    /// <summary>
    /// Also invoked by Update when the countdown runs out.
    /// </summary>
    public void ButtonHero1()
    {
        SelectCharacter(m_Char1, m_Char2);
		PlaySelectAnimation(m_CharacterPortraitOne.transform, m_CharacterPortraitTwo.transform);
    }

    public void ButtonHero2()
    {
        SelectCharacter( m_Char2, m_Char1 );
		PlaySelectAnimation(m_CharacterPortraitTwo.transform, m_CharacterPortraitOne.transform);
    }

	/// <summary>
	/// Animation event. If the download is still running, a small loading indicator is shown, and
	/// Draft or Spawn hides it later.
	/// </summary>
	public void SelectAnimationFinishedEvent()
	{
		m_SelectAnimationFinished = true;

		if (m_LoadFinished)
		{
			ZoopAnimation.StartZoop(gameObject);
		}
		else
		{
			LoadingManager.Instance.ShowSmallLoad();
		}
	}

	private void Initialize(List<Character> draftList)
	{
		// The countdown runs only in replace mode.
		m_WaitingForSelection = m_DeadCharacter != null;
		m_TimeLimit = GSProperties.ByIdAsFloat(TIME_LIMIT_PROPERTY);
		m_Timer = 0;

		UpdateTimer();

		LocUtil.AssignText(m_HeroesAvailableText, DraftDungeonManager.Instance.GetAvailableHeroCount() + " / " + BlitzHelper.currentUser.units.Count);

		GSDraftDungeonFloor currentFloor = DraftDungeonManager.Instance.GetCurrentFloor();
		if (currentFloor != null)
		{
            m_FloorNameText.text = LocUtil.Localize(currentFloor.floorName, I2.Loc.Localize.TermModification.ToUpper) + " " + LocUtil.Localize("TXT_UI_EventChallenge_Enemies", I2.Loc.Localize.TermModification.ToUpper);
  		}
		else
		{
			m_FloorNameText.text = Core.Str.EMPTY;
		}

        // All affinity icons start desaturated. A null material restores the default look only for
        // affinities present among the enemies.
        foreach (Image img in m_OpponentProperties)
        {
            img.material = m_DesaturateMaterial;
        }

		Dictionary<int, List<Character>> enemyGroup = DraftDungeonManager.Instance.GetEnemyGroups();
        foreach (List<Character> blitzEnemies in enemyGroup.Values)
        {
            foreach (Character character in blitzEnemies)
            {
                int propertyIndex = PROPERTY_INDICES[character.affinity.ToLower()];
                m_OpponentProperties[propertyIndex].material = null;
            }
        }
        
        m_Char1 = null;
        m_Char2 = null;

        // Removes the candidates from the caller's list. For example, [A,B,C,D,E] gives candidates
        // A and B, leaves [C,D,E], and shows C and D as next up.
        if (draftList.Count > 0)
        {
            m_Char1 = draftList[0];
            draftList.RemoveAt( 0 );
        }

        if (draftList.Count > 0)
        {
            m_Char2 = draftList[0];
            draftList.RemoveAt( 0 );
        }

        // A missing candidate gets an empty, disabled, desaturated button.
        if (m_Char1 == null)
        {
            m_CharacterPortraitOne.InitializeEmpty();
			m_SelectCharacterOneButton.interactable = false;
			UIDesaturater.SetDesaturated(m_SelectCharacterOneButton.gameObject, true);
        }
        else
        {
            m_CharacterPortraitOne.InitializeCharacter( m_Char1 );
			m_SelectCharacterOneButton.interactable = true;
			UIDesaturater.SetDesaturated(m_SelectCharacterOneButton.gameObject, false);
		}

        if (m_Char2 == null)
        {
            m_CharacterPortraitTwo.InitializeEmpty();
			m_SelectCharacterTwoButton.interactable = false;
			UIDesaturater.SetDesaturated(m_SelectCharacterTwoButton.gameObject, true);
		}
        else
        {
            m_CharacterPortraitTwo.InitializeCharacter( m_Char2 );
			m_SelectCharacterTwoButton.interactable = true;
			UIDesaturater.SetDesaturated(m_SelectCharacterTwoButton.gameObject, false);
		}

		// Shows a preview of the queue, without removing anything from it.
		if (draftList.Count > 0)
		{
			m_NextUp1.InitializeCharacter(draftList[0]);
			UIDesaturater.SetDesaturated(m_NextUp1.gameObject, false);
		}
		else
		{
			m_NextUp1.InitializeEmpty();
			UIDesaturater.SetDesaturated(m_NextUp1.gameObject, true);
		}

		if (draftList.Count > 1)
		{
			m_NextUp2.InitializeCharacter(draftList[1]);
			UIDesaturater.SetDesaturated(m_NextUp2.gameObject, false);
		}
		else
		{
			m_NextUp2.InitializeEmpty();
			UIDesaturater.SetDesaturated(m_NextUp2.gameObject, true);
		}

		ZoopAnimation.ForceZoop(m_CharacterPortraitOne.gameObject, true);
		ZoopAnimation.ForceZoop(m_CharacterPortraitTwo.gameObject, true);
        gameObject.SetActive( true );
	}

	private void PlaySelectAnimation(Transform selectedCharacterTransform, Transform discardedCharacterTransform)
	{
		m_SelectAnimationFinished = false;

		// Moves the fly target onto the empty team slot so the picked portrait lands where the new
		// hero goes.
		m_SelectedZingTarget.position = m_FirstEmptySlot.position;

		m_SelectedZinger.SetOriginPosition(selectedCharacterTransform.position);
		m_SelectedZinger.ResetEvent();

		m_DiscardedZinger.SetOriginPosition(discardedCharacterTransform.position);
		m_DiscardedZinger.ResetEvent();
		
		m_SelectedAnimationSequence.gameObject.SetActive(true);
	}

    /// <summary>
    /// Disables both buttons so a second pick can't follow. The other candidate is discarded
    /// through the manager.
    /// </summary>
    private void SelectCharacter(Character selectedCharacter, Character discardedCharacter)
    {
        if (selectedCharacter == null)
        {
            Debug.LogError("menu_DraftDungeonBattleSelect.SelectCharacter: Trying to select a null character.");
            return;
        }

		m_WaitingForSelection = false;
		
        m_SelectCharacterOneButton.interactable = false;
        m_SelectCharacterTwoButton.interactable = false;
        m_SelectedChar = selectedCharacter;

        m_SelectedCharacterPortrait1.InitializeCharacter(selectedCharacter);
        m_SelectedCharacterPortrait2.InitializeCharacter(selectedCharacter);
        if (discardedCharacter != null)
        {
            DraftDungeonManager.Instance.DiscardCharacter(discardedCharacter);
            m_DiscardedCharacterPortrait.InitializeCharacter(discardedCharacter);
        }
        else
        {
            m_DiscardedCharacterPortrait.InitializeEmpty();
        }

		// Clearing the flag starts the polling in Update, which waits for the download to end.
		m_LoadFinished = false;
        BattleManager.Instance().DownloadSingleCharacter( m_SelectedChar );
    }

    /// <summary>
    /// Called only in draft mode. Records the pick both in the caller's list and in the manager.
    /// </summary>
    private void Draft()
    {
        m_DraftedCharacters.Add(m_SelectedChar);
        DraftDungeonManager.Instance.DraftCharacter( m_SelectedChar );

		m_LoadFinished = true;
		if (m_SelectAnimationFinished)
		{
			LoadingManager.Instance.HideSmallLoad();
			ZoopAnimation.StartZoop(gameObject);
		}
	}

    /// <summary>
    /// Called only in replace mode. Swaps the picked hero into the battle in place of the dead one.
    /// </summary>
    private void Spawn()
    {
        BattleManager.Instance().SwapCharacter(m_SelectedChar, m_DeadCharacter);

		m_LoadFinished = true;
		if (m_SelectAnimationFinished)
		{
			LoadingManager.Instance.HideSmallLoad();
			ZoopAnimation.StartZoop(gameObject);
		}
	}

	/// <summary>
	/// Remaining time is clamped and rounded up. For example, a 30 s limit with 12.4 s elapsed
	/// shows 18 s, and the bar fills 1 - 12.4/30 ≈ 0.59.
	/// </summary>
	private void UpdateTimer()
	{
		m_TimeLimitPanel.gameObject.SetActive(m_DeadCharacter != null);
		LocUtil.AssignText(m_TimeLimitText, TimeStringConverter.SecToString(Mathf.CeilToInt(Mathf.Clamp(m_TimeLimit - m_Timer, 0, m_TimeLimit)), TimeStringConverter.timeFormat.dayHourMinSec_Letters));
		m_TimeLimitBar.fillAmount = 1 - Mathf.Clamp01(m_Timer / m_TimeLimit);
	}

	private void Update()
	{
		if (!m_LoadFinished)
		{
			// Polls each frame. The first frame on which nothing is loading ends the wait.
			if (!CharABM.Get().IsLoading())
			{
				m_LoadFinished = true;

				if (m_DeadCharacter == null)
				{
					Draft();
				}
				else
				{
					Spawn();
				}
			}
		}

		if (m_WaitingForSelection)
		{
			// Uses unscaled time, so the countdown keeps running when the game's time scale is
			// changed.
			m_Timer += Time.unscaledDeltaTime;
			UpdateTimer();

			if (m_Timer > m_TimeLimit)
			{
				// Cleared before picking so the auto pick fires only once.
				m_WaitingForSelection = false;
				// Auto pick takes hero 1 unless hero 2 has clearly higher display power. EPSILON
				// makes ties go to hero 1, so 1000 vs 1000 picks hero 1. A missing hero 2 also
				// picks hero 1.
				if (m_Char2 == null || (m_Char1 != null && m_Char1.displayPower + Core.Util.EPSILON >= m_Char2.displayPower) )
				{
					ButtonHero1();
				}
				else
				{
					ButtonHero2();
				}
			}
		}
	}
}
