/*
 * A list row that shows a unit name, keeps an id, and forwards its clicks to the UnitListScroller
 * found among its parents in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UnitListItem : MonoBehaviour
{

    [SerializeField] private Text unitName;
    [SerializeField] private Button btn;

    private int id;
    private UnitListScroller uls;

    void Start () {
        uls = GetComponentInParent<UnitListScroller>();
    }

    public void clicked()
    {
        uls.buttonClicked(this);
    }

    /// <summary>
    /// Sets the label text and the id that getID returns; UnitListScroller.addItem calls this right
    /// after instantiating the row.
    /// </summary>
    public void setup(string unitName, int id)
    {
        this.unitName.text = unitName;
        this.id = id;
    }

    public int getID()
    {
        return id;
    }
}
