/*
 * A two-image toggle that acts like a radio button among its siblings. Awake shows the selected or
 * deselected image according to defaultOn, and Select turns this one on and calls Deselect on
 * every other SimpleToggle under the same parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleToggle : MonoBehaviour
{
  public bool defaultOn = false;
  public Image selected;
  public Image deselected;

  void Awake()
  {
    selected.gameObject.SetActive(defaultOn);
    deselected.gameObject.SetActive(!defaultOn);
  }


  public void Select()
  {
    selected.gameObject.SetActive(true);
    deselected.gameObject.SetActive(false);
    if (transform.parent != null)
    {
      foreach(Transform t in transform.parent)
      {
        if (t == this.transform) continue;
        SimpleToggle otherToggle = t.GetComponent<SimpleToggle>();
        if(otherToggle != null)
        {
          otherToggle.Deselect();
        }
      }
    }
  }

  public void Deselect()
  {
    selected.gameObject.SetActive(false);
    deselected.gameObject.SetActive(true);
  }
}
