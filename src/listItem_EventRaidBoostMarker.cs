/*
 * Labels one rage-meter tier marker with its tier's MinLevel, as placed by
 * EventRaidRageBoostMeter.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_EventRaidBoostMarker : MonoBehaviour
{
    [SerializeField] private Text m_MultiplierLabel;

    private RaidEvent m_Event;

    public void Setup(RaidEvent raidEvent, GSRaidEventBoostTier tier)
    {
        m_Event = raidEvent;
        m_MultiplierLabel.text = tier.MinLevel.ToString();
    }
}
