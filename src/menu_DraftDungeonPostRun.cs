/*
 * Shows the end-of-run panel of a draft dungeon with rank, record and available heroes, then asks
 * the manager to update rankings. While visible, a dungeon-changed callback keeps the rank text
 * current. Awake hides the panel unless Initialize has already run.
 */
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class menu_DraftDungeonPostRun : MonoBehaviour
{
    [SerializeField]
    private Text m_RankText;
    [SerializeField]
    private Text m_RecordText;
    [SerializeField]
    private Text m_HeroesAvailableText;

    private bool m_Initialized;
    
    public void Initialize()
    {
        m_Initialized = true;
		
        LocUtil.AssignText(m_RankText, GameUtil.FormatNumber(DraftDungeonManager.Instance.GetCurrentRank()));
        LocUtil.AssignText(m_RecordText, GameUtil.FormatNumber(DraftDungeonManager.Instance.GetHighScore()));
        LocUtil.AssignText(m_HeroesAvailableText, DraftDungeonManager.Instance.GetAvailableHeroCount() + " / " + BlitzHelper.currentUser.units.Count);
        BattleUIManager.Instance().tapoutsideDetector.SetActive(false);
        BattleUIManager.Instance().FadeOutBattleOptions();
        // Called after the texts are set. Any rank change it causes reaches the screen through
        // OnDungeonChanged.
        DraftDungeonManager.Instance.UpdateRankings();
        
        gameObject.SetActive(true);
    }

    public void ButtonVillage()
    {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        BattleInitData.returnToVillageHome = true;
        PostBattleClearManager.Instance.EnterVillage();
    }

    private void Awake()
    {
        // Initialize sets the flag before activating, so the Awake triggered by that first
        // activation leaves the panel visible.
        if (!m_Initialized)
        {
            gameObject.SetActive( false );
        }
    }
    
    /// <summary>
    /// The handler is attached only while the panel is enabled and removed in OnDisable.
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
}
