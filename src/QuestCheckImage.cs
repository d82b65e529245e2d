/*
 * Shows a notification image while new quests exist or any active quest is complete. The new-quest
 * flag is read on enable and then kept by QuestManager's update and viewed events, which are
 * subscribed only while enabled. Completion is rechecked each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestCheckImage : MonoBehaviour {
    [SerializeField]
    private Image imgNotification;
    private bool newQuestsFound;

    private void OnEnable() {
        QuestManager.onQuestsUpdated += QuestsUpdated;
        QuestManager.onQuestsViewed += QuestsViewed;
        List<ActiveQuest> newQuests = QuestManager.Instance.GetNewQuests();

        // Enabling can set the flag but never clears a value left from earlier.
        if (newQuests != null && newQuests.Count > 0) {
            newQuestsFound = true;
        };
    }

    private void OnDisable() {
        QuestManager.onQuestsUpdated -= QuestsUpdated;
        QuestManager.onQuestsViewed -= QuestsViewed;
    }

    private void Update() {
        if (newQuestsFound || UnclaimedQuestRewards()) {
            imgNotification.gameObject.SetActive(true);
        } else {
            imgNotification.gameObject.SetActive(false);
        }
    }

    private void QuestsUpdated(List<ActiveQuest> updatedQuests) {
        newQuestsFound = (updatedQuests != null && updatedQuests.Count > 0);
    }

    /// <summary>
    /// Viewing clears the flag by treating it as an update with no quests.
    /// </summary>
    private void QuestsViewed() {
        QuestsUpdated(null);
    }

    private bool UnclaimedQuestRewards() {
        bool itemToClaim = false;
        foreach (ActiveQuest activeQuest in BlitzHelper.currentUser.activeQuests) {
            if (activeQuest.IsComplete()) {
                itemToClaim = true;
            }
        }
        return itemToClaim;
    }
}
