/*
 * Locks a UI object until the player reaches the level that GSLevelUnlock gives for its feature,
 * or does the reverse when opposite is set. It re-evaluates on enable and on each new-level event.
 * It toggles a Button's interactable and raycast state, or otherwise the whole object's active
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelUnlock : MonoBehaviour
{
    public string feature;
    public GameObject[] goDestroyArr;
    public bool opposite = false;
    public bool alwaysSetInactive;

    public bool ShouldBeEnabled()
    {
        int required = GSLevelUnlock.ByFeature(feature);
        // Unlocked when the level is at least the required one: level 5 with 5 required passes.
        // With no current user it is locked, or unlocked when opposite is set.
        bool should = (BlitzHelper.currentUser != null && !(BlitzHelper.currentUser.GetLevel() < required));
        if(opposite)
            should = !should;
        return should;
    }

    void UpdateState()
    {
        if(gameObject == null)
        {
            return;
        }

        // Leaves the object as it is when it should unlock but UITutorialStateHandler still holds
        // it disabled.
        if((ShouldBeEnabled() && !UITutorialStateHandler.IsEnabled(gameObject)))
        {
            return;
        }

        if(gameObject.GetComponent<Button>() != null && alwaysSetInactive == false)
        {
            gameObject.GetComponent<Button>().interactable = ShouldBeEnabled();
            if(gameObject.GetComponent<Image>() != null)
            {
                gameObject.GetComponent<Image>().raycastTarget = ShouldBeEnabled();
            }
        }
        else
        {
            gameObject.SetActive(ShouldBeEnabled());
        }
    }

    void Awake()
    {
        LevelManager.OnLevelUpdate += LevelUpdated;



        if(goDestroyArr != null && ShouldBeEnabled()) {
            for(int i = 0; i < goDestroyArr.Length; i++) {
                if(goDestroyArr[i] != null) {
                    Destroy(goDestroyArr[i]);
                }
            }
            goDestroyArr = null;
        }
    }

    void LevelUpdated(bool newLevel)
    {
        if(newLevel)
        {
            UpdateState();
        }
    }

    void OnDestroy()
    {
        LevelManager.OnLevelUpdate -= LevelUpdated;
    }

    void OnEnable()
    {
        UpdateState();
    }
}
