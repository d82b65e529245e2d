/*
 * Shows the progress panel after a draft dungeon battle: floor name, battle number, progress on
 * the floor, rank, record and the floor's chest. Initialize fills it in and hides the battle
 * options, and ButtonNext brings them back and hides the panel. While visible, the panel listens
 * for dungeon changes to refresh the rank.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class menu_DraftDungeonPostBattle : MonoBehaviour
{
    [SerializeField]
    private Text m_FloorNumberText;
    [SerializeField]
    private Text m_BattleNumberText;
    [SerializeField]
    private Text m_ProgressText;
    [SerializeField]
    private Text m_RankText;
    [SerializeField]
    private Text m_RecordText;
    [SerializeField]
    private Image m_ProgressBar;
    [SerializeField]
    private GameObject m_FloorCompleteGlow;
    [SerializeField]
    private Button m_NextButton;
    [SerializeField]
    private SpriteSwapper m_ChestIcon;

    private int m_FloorIndex;
    
    private bool m_Initialized;

    public void Initialize()
    {
        m_Initialized = true;
        DraftDungeonManager manager = DraftDungeonManager.Instance;
        // m_FloorIndex is kept so ButtonReward shows the items of the floor displayed here.
        m_FloorIndex = manager.GetFloorIndex();

        int battleIndex = manager.GetBattleIndex();
        // A battle index of 0 means a floor was just finished. Stepping back shows that floor as
        // complete and hides Next.
        if (battleIndex == 0)
        {
            --m_FloorIndex;
            battleIndex = DraftDungeonManager.MAX_BATTLES_PER_FLOOR;
            m_NextButton.gameObject.SetActive( false );
        }

        // Overall battle count. For example, if the per-floor maximum were 5, floor index 2 at
        // battle 3 gives 13.
        int battleNumber = DraftDungeonManager.MAX_BATTLES_PER_FLOOR * m_FloorIndex + battleIndex;

        GSDraftDungeonFloor floor = manager.GetFloor( m_FloorIndex );
        string floorName = Core.Str.EMPTY;
        if (floor != null)
        {
            floorName = LocUtil.Localize( floor.floorName );
        }

        // A floor without a localized name falls back to the battle-number text.
        if (Core.Str.IsEmpty( floorName ))
        {
            floorName = string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber( battleNumber ));
        }

        LocUtil.AssignText( m_FloorNumberText, floorName );
        LocUtil.AssignText( m_BattleNumberText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber( battleNumber )) );
        LocUtil.AssignText( m_ProgressText, GameUtil.FormatNumber( battleIndex ) + " / " + GameUtil.FormatNumber( DraftDungeonManager.MAX_BATTLES_PER_FLOOR ) );
        // Cast to float so the fill is fractional rather than integer division.
        m_ProgressBar.fillAmount = (float)battleIndex / (float)DraftDungeonManager.MAX_BATTLES_PER_FLOOR;

        // The glow lights when the floor is full, as in the zero-index case above.
        m_FloorCompleteGlow.SetActive( battleIndex >= DraftDungeonManager.MAX_BATTLES_PER_FLOOR );
        
        LocUtil.AssignText(m_RankText, GameUtil.FormatNumber(manager.GetCurrentRank()));
        LocUtil.AssignText(m_RecordText, GameUtil.FormatNumber(manager.GetHighScore()));
        m_ChestIcon.SetSprite( DB.PvpDB.GetSmallLeagueChest( manager.GetPvPTier() ) );
        BattleUIManager.Instance().tapoutsideDetector.SetActive(false);
        BattleUIManager.Instance().FadeOutBattleOptions();
        gameObject.SetActive(true);
    }

    public void ButtonVillage()
    {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        BattleInitData.returnToVillageHome = true;
        PostBattleClearManager.Instance.EnterVillage();
    }

    public void ButtonNext()
    {
        if (BattleUIManager.Instance() != null)
        {
            BattleUIManager.Instance().tapoutsideDetector.SetActive(true);
            BattleUIManager.Instance().FadeInBattleOptions();
        }
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        // Initialize sets the flag before activating the object, so the Awake that follows a first
        // activation must not hide the panel again.
        if (!m_Initialized)
        {
            gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Subscribes only while visible, and OnDisable removes the same handler.
    /// </summary>
    private void OnEnable()
    {
        DraftDungeonManager.Instance.AddDungeonChangedAction(OnDungeonChanged);
    }
    
    private void OnDisable()
    {
        DraftDungeonManager.Instance.RemoveDungeonChangedAction(OnDungeonChanged);
    }

    private void OnDungeonChanged()
    {
        LocUtil.AssignText(m_RankText, GameUtil.FormatNumber(DraftDungeonManager.Instance.GetCurrentRank()));
    }

    public void ButtonReward()
    {
        RewardTooltip.Get().OpenTooltip(DraftDungeonManager.Instance.GetFloorItems(m_FloorIndex), default(Vector2?), "TXT_UI_QuickLoot_PossibleRewards");
    }
}
