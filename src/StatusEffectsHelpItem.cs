using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of the status-effect help list holding an effect's icon, title and duration.
/// </summary>
public class StatusEffectsHelpItem : MonoBehaviour
{
    public SpriteSwapper icon;
    public Text title;
    public Text duration;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
