/*
 * Shows or hides a village effect and this object depending on whether the current user holds any
 * item of category 4 with a positive count. Checks run at start, on each ItemManager.OnItemsUpdate
 * event, and when SetShowable turns visibility back on. isShowable can block showing but not
 * hiding.
 */
using System.Collections.Generic;
using UnityEngine;



public class SummonKeyNotifier : MonoBehaviour
{
    private bool                m_NewKeysAvailable;
    private GameObject          m_FxGameObject;

    private bool                loop	     = true;
	private bool				isActive     = true;
	private bool				isShowable	 = true;



    void Start()
    {
        // The subscription stays active while this object is deactivated, so an item update can
        // show it again; OnDestroy removes it.
        ItemManager.OnItemsUpdate += CheckForAvailableSummons;

        m_FxGameObject = GameObject.Find( "MotherKey_VillageFX");

        CheckForAvailableSummons( null, null);

        Debug.LogWarning(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>> summon key notifier active");
    }



    void OnDestroy()
    {
        ItemManager.OnItemsUpdate -= CheckForAvailableSummons;
    }
	
	
	
    
	// Functions



	public void SetShowable(bool showable)
	{
		// New beacause we can't check for new keys here.
		bool  becomingShowable = showable && !isShowable;
		
		isShowable = showable;
		
		// This only hides; turning visibility on waits for the check below so the visuals follow
		// the real key count.
		if ( !isShowable && gameObject.activeInHierarchy )
			SetVisualsActive(false);
		
		
		// If we're turning on, force a check.
		if ( becomingShowable )
			CheckForAvailableSummons(null, null);
		
	}


    public void CheckForAvailableSummons(Dictionary<int,int> newItems, string source)
    {
        m_NewKeysAvailable = false;

        if ( BlitzHelper.currentUser.items != null )
        {
		    // Keys are copied into a list so the loop does not enumerate the dictionary itself.
		    List<int> keys = new List<int>(BlitzHelper.currentUser.items.Keys);
            for ( int i = 0; i < keys.Count; i++ )
            {
                int      itemID = keys[i];
                GSItem   item   = DB.ItemDB.GetItem(itemID);
                
                if ( item == null )
                {
                    Debug.LogWarning("couldn't find item for itemID " + itemID + " while looking for summon keys");
                    continue;
                }

                if ( item.category == 4 && BlitzHelper.currentUser.items[itemID] > 0 )
                {
                    m_NewKeysAvailable = true;
                    break;
                }
            }
        }

        if ( !m_NewKeysAvailable )
        {
            SetVisualsActive(false);
        }
        else if ( m_NewKeysAvailable && isShowable )
        {
            SetVisualsActive(true);
        }
    }
    
    
    
    
    private void SetVisualsActive(bool b)
    {
        // If the effect object was not found earlier, it is looked up again but only toggled on
        // the next call.
        if ( m_FxGameObject != null )
            m_FxGameObject.SetActive(b);
        else
            m_FxGameObject = GameObject.Find( "MotherKey_VillageFX");


        this.gameObject.SetActive(b);
    }


}
