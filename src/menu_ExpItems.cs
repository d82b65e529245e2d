/*
 * Lists the experience items the user owns for one selected hero. Items tied to an affinity appear
 * only if it matches the hero's class affinity. Each entry gets the hero, the item, the owned
 * count and the use callback. Setup rebuilds both lists from scratch, and OnDisable empties them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class menu_ExpItems : SubMenu
{
    public ScrollBox m_ExpItemList;
    public ScrollBox m_ExpItemPropertyList;
    private Character m_selectedUnit;
    private Action<int,int> m_UsePotionAction;


    public override void CloseMenu()
    {
        // Closing is refused during the intro tutorial.
        if (IntroTutorialManager.isTutorial) return;

        base.CloseMenu();
    }

    void OnEnable()
    {
    }

	void OnDisable()
    {
        m_ExpItemList.Clear();
        m_ExpItemPropertyList.Clear();
    }

    public void Setup( Character selectedUnit, Action<int,int> usePotionAction )
    {
        // Clearing first lets Setup be rerun, as ItemsUpdated does, without duplicating entries.
        m_ExpItemList.Clear();
        m_ExpItemPropertyList.Clear();
        this.m_selectedUnit = selectedUnit;
        this.m_UsePotionAction = usePotionAction;

        foreach (int itemID in BlitzHelper.currentUser.items.Keys)
        {
            GSItem invItem = DB.ItemDB.GetItem(itemID);
            if (invItem.category == (int)DB.ItemDB.ItemCategory.EXPERIENCE)
            {
                if (invItem.property != (int)DB.ClassDB.Affinity.NONE)
                {//only show exp items for this unit
                    // Compares the class affinity string with the enum member name, so the strings
                    // must match exactly.
                    if(GSCharacter.ByClassID(selectedUnit.classID).affinity != ((DB.ClassDB.Affinity)invItem.property).ToString())
                    {
                        continue;
                    }
                }

                GameObject go = (GameObject)GameObject.Instantiate((GameObject)Resources.Load("UI/ListItems/listItem_ExpCrystal"));
                go.GetComponent<listItem_ExpCrystal>().Setup( selectedUnit.unitID, itemID, BlitzHelper.currentUser.items[itemID], usePotionAction );
                Debug.LogWarning("[xp menu] adding xp item: " + invItem.ID + " of property" + invItem.property);
                // Items with a positive property go to the affinity list, and all others go to the
                // general list.
                if (invItem.property > 0)
                {
                    m_ExpItemPropertyList.AddItem(go.GetComponent<RectTransform>());
                }
                else
                {
                    m_ExpItemList.AddItem(go.GetComponent<RectTransform>());
                }
            }
        }
    }

    public override void OnMenuClose()
    {
        VillageManager.TryGetMenu<menu_HeroCollections>().SubmenuClosed();

    }

    void ItemsUpdated(Dictionary<int, int> newItems, string source)
    {
        // Rebuilds with the stored hero and callback, but only after Setup has set a hero.
        if (m_selectedUnit != null) Setup(m_selectedUnit, m_UsePotionAction);
    }
}
