/*
 * Plays the raid-event result screen. A banner animation raises Spine events that trigger trumpets
 * and confetti, reveal the stats panel and start the reward list animation. PlaySequence records
 * damage, progress before and after the battle and both ranks, then draws the starting progress.
 * After the stats panel's zoop calls back, Update animates the bar from the starting to the final
 * value over a fixed duration. Whenever the animated value passes the current phase's goal, the
 * bar moves on to the next phase's goal.
 */
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class RewardSequenceRaidEvent : MonoBehaviour
{
	#region Constants

	/// <summary>
	/// Spine event names that OnSpineEvent matches to pick which step of the sequence to run.
	/// </summary>
	private static readonly string TRUMPETS_SPINE_EVENT_NAME = "Trumpets_Trigger";
	private static readonly string STATS_EVENT_NAME = "Middle_Stats_Trigger";
	private static readonly string REWARDS_EVENT_NAME = "1_Slot_Trigger";
	/// <summary>
	/// When the current language equals this one, Awake hides the subtitle text.
	/// </summary>
	private static readonly string UNSUBTITLED_LANGUAGE = "English (United States)";
	private static readonly string SHARED_TOOLTIP_ID = "raid event run shared";

	#endregion


	#region Fields

	[SerializeField] private SkeletonAnimation m_BannerAnimation;
	[SerializeField] private UIAnimationSequence m_BannerAnimationSequence;
	[SerializeField] private UIAnimationSequence m_TrumpetsAnimationSequence;
	[SerializeField] private ZoopAnimation m_StatsAnimation;
	[SerializeField] private AnimatedRewardList m_RewardsAnimation;
	[SerializeField] private ParticleSystem m_LeftConfettiEmitter;
	[SerializeField] private ParticleSystem m_RightConfettiEmitter;
	[SerializeField] private Button m_OkayButton;
	[SerializeField] private Button m_SharedButton;
	[SerializeField] private Text m_SubtitleText;
	[SerializeField] private Text m_DamageText;
	[SerializeField] private Text m_ProgressText;
	[SerializeField] private Image m_ProgressBar;
	[SerializeField] private Text m_YourRankText;
	[SerializeField] private Text m_GuildRankText;
	[SerializeField] private SpriteSwapper m_BossIcon;

	/// <summary>
	/// Goals of the phase holding the current progress and of the phase after it;
	/// UpdatePhaseProgress draws nothing while either is null.
	/// </summary>
	private GSProgressionEventGoal m_CurrentRaidEventPhaseGoal;
	private GSProgressionEventGoal m_NextRaidEventPhaseGoal;
	private int m_DamageDealt;
	/// <summary>
	/// Final is the event's progress after the battle, initial is final minus this battle's damage,
	/// and current moves from initial to final during the animation.
	/// </summary>
	private int m_FinalProgress;
	private int m_InitialProgress;
	private int m_CurrentProgress;
	private int m_YourRank;
	private int m_GuildRank;
	private Coroutine m_RewardsAnimationCoroutine;
	private bool m_ProgressAnimationPlaying;
	private float m_ProgressAnimationTimer;

	/// <summary>
	/// Shapes the animation's timing; the linear default maps elapsed time straight to progress.
	/// </summary>
	[SerializeField] private AnimationCurve m_ProgressAnimationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

	/// <summary>
	/// Seconds the progress bar takes to go from initial to final progress.
	/// </summary>
	public static float PROGRESS_ANIMATION_DURATION = 2.5f;

	#endregion


	#region Public, Sequencing API

	/// <summary>
	/// Starts the banner animation before any data checks, so the sequence plays even when event
	/// data is missing; in that case it logs an error and leaves the stats unfilled. Example: final
	/// progress 5400 with 400 damage starts the bar at 5000.
	/// </summary>
	public void PlaySequence(ServerObjects.ServerObj_Response response)
	{
		Core.Util.ScaleWorldCanvasToViewport(GetComponent<Canvas>(), Camera.main, true);

		if (BattleInitData.boss != null && !Core.Str.IsEmpty(BattleInitData.boss.bossIcon))
		{
			m_BossIcon.SetSprite(BattleInitData.boss.bossIcon);
		}

		m_RewardsAnimation.Initialize(response);
		// Removed before it is added, so calling PlaySequence twice fires each Spine event once.
		m_BannerAnimationSequence.SpineEvent -= OnSpineEvent;
		m_BannerAnimationSequence.SpineEvent += OnSpineEvent;
		m_BannerAnimationSequence.Play();

		if (BattleInitData.raidEvent == null)
		{
			Debug.LogError("RewardSequenceRaidEvent.Initialize: Current raid event is null.");
			return;
		}

		RaidEventData data = Singleton<RaidEventManager>.Instance.GetCachedEventData(BattleInitData.raidEvent.id);
		if (data == null)
		{
			Debug.LogError("RewardSequenceRaidEvent.Initialize: Raid event data is null.");
			return;
		}

		m_DamageDealt = BattleManager.Instance().GetBossDamageDealt();
		m_FinalProgress = BattleInitData.raidEvent.GetCurrentProgress();
		m_InitialProgress = m_FinalProgress - m_DamageDealt;
		m_CurrentProgress = m_InitialProgress;
		m_YourRank = data.PersonalRank;
		m_GuildRank = data.GuildRank;

		// The phase must be resolved before progress is drawn, because UpdatePhaseProgress reads
		// the goals it stores.
		UpdatePhase();
		UpdatePhaseProgress();

		LocUtil.AssignText(m_DamageText, GameUtil.FormatNumber(m_DamageDealt));
		LocUtil.AssignText(m_YourRankText, GameUtil.FormatNumber(m_YourRank));
		LocUtil.AssignText(m_GuildRankText, GameUtil.FormatNumber(m_GuildRank));
	}

	#endregion


	#region Button Handlers

	public void ButtonOkay()
	{
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
	}

	/// <summary>
	/// Greys out and disables the share button so the share is sent only once. It sends the damage,
	/// the next team user name from the cached event data and the base heroes, and does nothing
	/// with the response.
	/// </summary>
	public void ButtonShare()
	{
		UIDesaturater.SetDesaturated(m_SharedButton.gameObject, true);
		m_SharedButton.interactable = false;

		ServerManager.Instance.SendMsg_TeamShareRaid(m_DamageDealt, Singleton<RaidEventManager>.Instance.GetCachedEventData(BattleInitData.eventID).NextAvailableTeamUserName, BattleManager.Instance().characterManager.BaseHeros().ToArray(), (resp) =>
		{
		});
	}

	#endregion


	#region Animation Events

	public void ButtonsEvent()
	{
		ZoopAnimation.StartZoop(m_OkayButton.gameObject, true);
		ZoopAnimation.StartZoop(m_SharedButton.gameObject, true);
	}

	#endregion


	#region Internal, Sequencing API

	private void TrumpetsEvent()
	{
		m_TrumpetsAnimationSequence.Play();

		// Each emitter is activated, cleared and reset to time zero before playing, so the
		// confetti restarts from nothing.
		if (m_LeftConfettiEmitter != null)
		{
			m_LeftConfettiEmitter.gameObject.SetActive(true);
			m_LeftConfettiEmitter.Clear();
			m_LeftConfettiEmitter.Simulate(0);
			m_LeftConfettiEmitter.Play();
		}

		if (m_RightConfettiEmitter != null)
		{
			m_RightConfettiEmitter.gameObject.SetActive(true);
			m_RightConfettiEmitter.Clear();
			m_RightConfettiEmitter.Simulate(0);
			m_RightConfettiEmitter.Play();
		}
	}

	private void StatsEvent()
	{
		// ProgressEvent is handed to the zoop, and the bar starts moving only when that callback
		// runs.
		ZoopAnimation.StartZoop(m_StatsAnimation.gameObject, true, ProgressEvent);
	}

	private void RewardsEvent()
	{
		ZoopAnimation.StartZoop(m_RewardsAnimation.gameObject, true);
		m_RewardsAnimationCoroutine = StartCoroutine(m_RewardsAnimation.RewardListItemAnimate());
	}

	private void ProgressEvent()
	{
		m_ProgressAnimationPlaying = true;
		m_ProgressAnimationTimer = 0.0f;
	}

	#endregion


	#region Internal, Game Logic

	/// <summary>
	/// Dispatches banner events by name; names that match none of the three are ignored.
	/// </summary>
	private void OnSpineEvent(Spine.AnimationState state, int trackIndex, Spine.Event spineEvent)
	{
		if (Core.Str.Equals(spineEvent.Data.name, TRUMPETS_SPINE_EVENT_NAME))
		{
			TrumpetsEvent();
		}
		else if (Core.Str.Equals(spineEvent.Data.name, STATS_EVENT_NAME))
		{
			StatsEvent();
		}
		else if (Core.Str.Equals(spineEvent.Data.name, REWARDS_EVENT_NAME))
		{
			RewardsEvent();
		}
	}

	/// <summary>
	/// Looks up the phase holding the current progress and the phase after it, and stores their
	/// goals. A missing phase is logged and leaves the stored goals unchanged. A missing goal is
	/// stored as null, which stops UpdatePhaseProgress from drawing.
	/// </summary>
	private void UpdatePhase()
	{
		GSRaidEventPhase currentPhase = GSRaidEventPhase.GetPhaseFromProgress(BattleInitData.eventID, m_CurrentProgress);
		GSRaidEventPhase nextPhase = GSRaidEventPhase.GetNextPhaseFromProgress(BattleInitData.eventID, m_CurrentProgress);
		if (currentPhase == null)
		{
			Debug.LogError("RewardSequenceRaidEvent.Initialize: Current raid event phase is null.");
			return;
		}

		if (nextPhase == null)
		{
			Debug.LogError("RewardSequenceRaidEvent.Initialize: Next raid event phase is null.");
			return;
		}

		m_CurrentRaidEventPhaseGoal = currentPhase.ProgressionEventGoal;
		m_NextRaidEventPhaseGoal = nextPhase.ProgressionEventGoal;

		if (m_CurrentRaidEventPhaseGoal == null)
		{
			Debug.LogError("RewardSequenceRaidEvent.Initialize: Current raid event phase goal is null.");
			return;
		}

		if (m_NextRaidEventPhaseGoal == null)
		{
			Debug.LogError("RewardSequenceRaidEvent.Initialize: Next raid event phase goal is null.");
			return;
		}
	}

	/// <summary>
	/// Fills the bar within the current phase: when the two goal IDs differ, the current goal's
	/// count is taken off both progress and maximum. Example: goals of 4000 and 8000 with progress
	/// 5000 fill (5000-4000)/(8000-4000) = 0.25. The label shows current progress against the next
	/// goal's count.
	/// </summary>
	private void UpdatePhaseProgress()
	{
		if (m_CurrentRaidEventPhaseGoal == null || m_NextRaidEventPhaseGoal == null)
		{
			return;
		}

		int progressBarFinalAmount = m_CurrentProgress;
		int progressBarMaxAmount = m_NextRaidEventPhaseGoal.requiredCount;
		if (!Core.Str.Equals(m_CurrentRaidEventPhaseGoal.id, m_NextRaidEventPhaseGoal.id))
		{
			progressBarFinalAmount -= m_CurrentRaidEventPhaseGoal.requiredCount;
			progressBarMaxAmount -= m_CurrentRaidEventPhaseGoal.requiredCount;
		}

		float progressBarFillAmount = Mathf.Clamp01((float)progressBarFinalAmount / (float)progressBarMaxAmount);
		m_ProgressBar.fillAmount = progressBarFillAmount;
		LocUtil.AssignText(m_ProgressText, Core.Str.Build(GameUtil.FormatNumber(m_CurrentProgress), " / ", GameUtil.FormatNumber(m_NextRaidEventPhaseGoal.requiredCount)));
	}

	/// <summary>
	/// Adds frame time to the timer and maps it through the curve. For example, 1.25 s of 2.5 s on
	/// a linear curve gives 0.5, so progress is 5200 between 5000 and 5400. The epsilon keeps a
	/// value like 5199.9999 from flooring a step low, and past the duration t stays at 1, holding
	/// progress at final.
	/// </summary>
	private void AnimatePhaseProgress()
	{
		m_ProgressAnimationTimer += Time.deltaTime;
		float t = Mathf.Clamp01(m_ProgressAnimationTimer / PROGRESS_ANIMATION_DURATION);
		t = m_ProgressAnimationCurve.Evaluate(t);
		m_CurrentProgress = Mathf.FloorToInt(Mathf.Lerp(m_InitialProgress, m_FinalProgress, t) + Core.Util.EPSILON);

		// Once progress passes the current goal, the phases are looked up again so the bar
		// switches to the next goal.
		if (m_CurrentRaidEventPhaseGoal != null && m_CurrentProgress > m_CurrentRaidEventPhaseGoal.requiredCount)
		{
			UpdatePhase();
		}

		UpdatePhaseProgress();
	}

	#endregion


	#region Internal, Unity Handlers

	/// <summary>
	/// Hides the buttons and panels that the sequence reveals later through its events.
	/// </summary>
	private void Awake()
	{
		m_OkayButton.gameObject.SetActive(false);
		m_SharedButton.gameObject.SetActive(false);
		m_StatsAnimation.gameObject.SetActive(false);
		m_RewardsAnimation.gameObject.SetActive(false);
		m_SubtitleText.gameObject.SetActive(!Core.Str.Equals(I2.Loc.LocalizationManager.CurrentLanguage, UNSUBTITLED_LANGUAGE));
	}

	/// <summary>
	/// Animates progress only after ProgressEvent has started it.
	/// </summary>
	private void Update()
	{
		if (m_ProgressAnimationPlaying)
		{
			AnimatePhaseProgress();
		}
	}

	#endregion
}
