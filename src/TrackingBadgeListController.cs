/*
 * Rebuilds a row of HUD tracker badges whenever quests update or scheduled events start or end,
 * once SetReadyToTrack has been called. Setup clears the badge parent, then fills up to a
 * screen-dependent limit in order: scheduled items by priority, daily-quest badges for low-level
 * users, then a brawl badge. The brawl may arrive asynchronously, with m_GettingBrawl blocking a
 * second fetch meanwhile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrackingBadgeListController : MonoBehaviour
{

    [SerializeField]
    private Transform m_TrackingBadgeParent;


    private bool m_ReadyForTracking = false;

	private bool m_GettingBrawl;

	private void OnEnable ()
    {
        QuestManager.onQuestsUpdated += QuestsUpdated;
        ScheduleManager.Instance.OnEventsStarted += OnEventsStarted;
        ScheduleManager.Instance.OnEventsEnded += OnEventsEnded;
        // Before SetReadyToTrack has run, enabling only subscribes; the first build waits for that
        // call.
        if (m_ReadyForTracking) Setup();
    }

    private void OnDisable()
    {
        QuestManager.onQuestsUpdated -= QuestsUpdated;
        ScheduleManager.Instance.OnEventsStarted -= OnEventsStarted;
        ScheduleManager.Instance.OnEventsEnded -= OnEventsEnded;
    }

    public void SetReadyToTrack()
    {
        m_ReadyForTracking = true;
        Setup();
    }

    private void Setup ()
    {
        /* -- clear existing badges -- */
        if (m_TrackingBadgeParent != null)
        {
            foreach (Transform child in m_TrackingBadgeParent)
            {
                Destroy(child.gameObject);
            }
        }

        if (IntroTutorialManager.isTutorial)
        {
            return;
        }

        int trackingIndex = 0;
        int MAX_BADGES_TO_SHOW = 3;
        // Screens narrower than 1.4:1 (4:3 is 1.33) get four slots; wider ones such as 16:9 (1.78)
        // get three.
        float aspectRatio = (float)Screen.width / (float)Screen.height;
        if (aspectRatio < 1.4f)
        {
            MAX_BADGES_TO_SHOW = 4;
        }

        List<ISchedulable> schedulables = GSSchedule.GetSchedulablesForTrackerBadges();
        // Keeps schedulables whose showsHudBadge is 1, or 2 with a visible badge, sorted by
        // ascending priority value.
        schedulables = schedulables.Where(SchedulableIsValid).OrderBy(x => x.schedule.priority).ToList();

		for (int i = 0; i < schedulables.Count && trackingIndex < MAX_BADGES_TO_SHOW; i++)
        {
            ISchedulable schedulable = schedulables[i];
            // Type 1 entries pass the filter regardless of visibility, so they are checked again
            // here; hidden ones use no slot.
            if (!schedulable.BadgeVisible()) continue;

            listItem_TrackerBadge schedulableItem = listItem_TrackerBadge.InstantiateAsSchedulable(schedulable);
            schedulableItem.transform.SetParent(m_TrackingBadgeParent);
            schedulableItem.transform.localScale = Vector3.one;
            var localPosition = schedulableItem.transform.localPosition;
            localPosition.z = 0;
            schedulableItem.transform.localPosition = localPosition;
            trackingIndex++;
         }
        
        /* -- instantiate active quests as trackers -- */

        if (trackingIndex < MAX_BADGES_TO_SHOW)
        {
            int lastLevel = GSProperties.ByIdAsInt("show daily goal badges until level");
            if (BlitzHelper.currentUser.GetLevel() <= lastLevel)
            {
                // Quest badges are capped at half the limit, rounded down (1 of 3, 2 of 4), as
                // well as by the slots left.
                int maxProgressBadges = MAX_BADGES_TO_SHOW / 2;
                for (int i = 0, pIdx = 0; i < BlitzHelper.currentUser.activeQuests.Length && (trackingIndex < MAX_BADGES_TO_SHOW && pIdx < maxProgressBadges); ++i)
                {
                    var aq = BlitzHelper.currentUser.activeQuests[i];

                    var questData = DB.QuestDB.GetDataForActiveQuest(aq);
                    int displayKey = questData.displayKey;
                    // A quest with a nonzero display key shows only if the user holds that key; a
                    // skipped quest counts toward neither cap.
                    if (displayKey != 0 && !BlitzHelper.currentUser.keys.ContainsKey(displayKey))
                    {
                        continue;
                    }
                    listItem_TrackerBadge questTracker = listItem_TrackerBadge.InstantiateAsQuestTracker(aq);
                    questTracker.transform.SetParent(m_TrackingBadgeParent);
                    questTracker.transform.localScale = Vector3.one;

                    ++trackingIndex;
                    ++pIdx;
                }
            }
        }

		// The brawl badge only takes a remaining slot, needs key 13, and is skipped while an
		// earlier fetch is pending.
		if (trackingIndex < MAX_BADGES_TO_SHOW && !m_GettingBrawl && BlitzHelper.currentUser.HasKey(13))
		{
			Brawl cachedBrawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
            if (cachedBrawl != null)
            {
                TryAddBrawlBadge(cachedBrawl);
            }
            else
            {
                // Set before the request so any Setup run meanwhile starts no second fetch;
                // TryAddBrawlBadge clears it.
                m_GettingBrawl = true;
				Singleton<BrawlManager>.Instance.GetBrawl((result) =>
				{
				   TryAddBrawlBadge(result);
				}, null, false);
            }
		}
	}

	private void TryAddBrawlBadge(Brawl brawl)
	{
		m_GettingBrawl = false;

        // If the active brawl has a big brawl running, a listing is created for that in the UI
        if (brawl != null && brawl.season != null && brawl.season.BigBrawlIsActive())
		{
			listItem_TrackerBadge brawlItem = listItem_TrackerBadge.InstantiateAsBrawlTracker(brawl);
			brawlItem.transform.SetParent(m_TrackingBadgeParent);
			brawlItem.transform.localScale = Vector3.one;
		}
	}


    public static bool SchedulableIsValid(ISchedulable x)
    {
        // Value 1 always qualifies, 2 only while the badge is visible, any other value never.
        return x.schedule.showsHudBadge == 1 || (x.schedule.showsHudBadge == 2 && x.BadgeVisible());
    }



    public void UpdateBadges()
    {
        Setup();
    }

    private void QuestsUpdated(List<ActiveQuest> newQuests)
    {
        UpdateBadges();
    }

    private void OnEventsStarted(ISchedulable[] schedulables)
    {
        Setup();
    }

    private void OnEventsEnded(ISchedulable[] schedulables)
    {
        Setup();
    }
}
