/*
 * Builds UnitListItem rows under listPanel and logs clicks on rows and on the panel. Start fills
 * the list with 22 test rows named "unit 0" to "unit 21", with ids 0 to 21.
 */
using UnityEngine;

public class UnitListScroller : MonoBehaviour {

    [SerializeField] private UnityEngine.RectTransform listPanel;
    [SerializeField] private UnitListItem unitListItem;

    // Use this for initialization
    void Start ()
    {
        addTestItems();
    }

    public void buttonClicked(UnitListItem uli)
    {
        Debug.Log("Button Clicked "+uli.name);
    }

    public void panelClicked()
    {
        Debug.Log("Panel Clicked");
    }

    public void addItem(string unitName, int id)
    {
        UnitListItem item = Instantiate(unitListItem);
        // Passing false keeps the prefab's local layout values instead of its world position, so
        // the new row takes its place under listPanel.
        item.transform.SetParent(listPanel, false);
        item.name = unitName;
        item.setup(unitName, id);
    }

    public void addTestItems()
    {
        for(int i=0;i<22;i++)
        {
            addItem("unit " + i, i);
        }
    }
}
