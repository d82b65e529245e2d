/*
 * Fills a container with one dice-event item row per entry in the event data, cloning a template
 * object and passing each row its item and the shared localized resource name.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventProgressionDiceEventTracker : MonoBehaviour
{
    [SerializeField] private GameObject m_ExampleDiceItem = null;
    [SerializeField] private RectTransform m_DiceItemParent = null;

    private DiceEvent m_EventData;
    private string m_LocalizedResourceName;

    public void Setup(DiceEvent eventData, string localizedResourceName)
    {
        m_EventData = eventData;
        m_LocalizedResourceName = localizedResourceName;

        for (int i = 0; i < m_EventData.items.Count; ++i)
        {
            GameObject item = Instantiate(m_ExampleDiceItem);
            item.transform.SetParent(m_DiceItemParent, false);

            EventProgressionDiceEventItem eventItem = item.GetComponent<EventProgressionDiceEventItem>();
            eventItem.Setup(m_EventData.items[i], m_LocalizedResourceName);
        }

        // The template is hidden only after cloning, because clones copy its active state and
        // would otherwise start hidden.
        m_ExampleDiceItem.SetActive(false);
    }
}
