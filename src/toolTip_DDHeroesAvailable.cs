/*
 * Tooltip showing how many heroes remain in the draft dungeon, with the same open and close toggle
 * as the floor tooltips. When the dungeon manager reports the player stuck, the count and title
 * turn red and the stuck text replaces the description; otherwise they turn teal and the
 * description shows.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZoopAnimation))]
public class toolTip_DDHeroesAvailable : MonoBehaviour
{
    public Text m_TitleText = null;
    public Text m_HeroCountText = null;
    public Text m_DescriptionText = null;
    public Text m_StuckText = null;

    private ZoopAnimation m_Animation;
    private bool m_Init = false;

    private void Awake()
    {
        if (!m_Init)
        {
            gameObject.SetActive(false);
        }
    }

    private void Init()
    {
        if (m_Init)
        {
            return;
        }
        m_Init = true;

        m_Animation = GetComponent<ZoopAnimation>();
    }

    public void Initialize(string heroCount)
    {
        Init();

        if (gameObject.activeSelf)
        {
            Close();
        }
        else
        {
            // heroCount is shown exactly as given, so the caller formats it.
            m_HeroCountText.text = heroCount;

            // Both branches set all four elements, so nothing carries over from an earlier opening
            // in the other state.
            if (Singleton<DraftDungeonManager>.Instance.IsStuck())
            {
                m_HeroCountText.color = ColorConstants.pvpTextRed;
                m_TitleText.color = ColorConstants.pvpTextRed;
                m_StuckText.gameObject.SetActive(true);
                m_DescriptionText.gameObject.SetActive(false);
            }
            else
            {
                m_HeroCountText.color = ColorConstants.textTeal;
                m_TitleText.color = ColorConstants.textTeal;
                m_StuckText.gameObject.SetActive(false);
                m_DescriptionText.gameObject.SetActive(true);
            }

            // Opening starts only after the content is set, so the tooltip never animates in with
            // stale text.
            m_Animation.ZoopEvent(true);
        }
    }

    private void Close()
    {
        if (!m_Animation.IsZooping())
        {
            m_Animation.ZoopEvent(false);
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Close();
        }
    }
}
