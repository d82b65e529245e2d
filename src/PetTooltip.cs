/*
 * Shows one pet's image, name, rarity, passive skill and stats in a panel placed near the mouse.
 * OpenTooltip only stores the pet; the next Update builds the content, positions the panel and
 * animates it in, then clears the stored pet so this happens once per request. A left click or
 * Escape animates it out. Awake registers the component in a static field for Get to return.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;

public class PetTooltip : MonoBehaviour
{
    private static PetTooltip s_Singleton = null;

    [SerializeField]
    ZoopAnimation m_MainPanel;

    [SerializeField]
    SpriteSwapper m_PetImage;

    [SerializeField]
    Text m_PetNameText;

    [SerializeField]
    Text m_RarityText;

    [SerializeField]
    Text m_PassiveText;

    [SerializeField]
    Text m_StatText;

    RectTransform m_RectTransform;
    Pet m_Pet;

    public static PetTooltip Get()
    {
        return s_Singleton;
    }

    public void OpenTooltip(Pet pet)
    {
        m_Pet = pet;
    }

    void DisplayTooltip()
    {
		m_PetImage.SetSprite( m_Pet.image );
        
		m_PetNameText.text = m_Pet.localizedName;
        m_RarityText.text = m_Pet.localizedRarity;
        m_RarityText.color = m_Pet.rarityColor;
        m_PassiveText.text = m_Pet.staticSkill.localizedDescription;
        m_StatText.text = GetStatString();

        if (m_RectTransform == null)
        {
            m_RectTransform = GetComponent<RectTransform>();
        }

        float canvasScale = Core.Util.GetCanvasScale(m_RectTransform);

        // The panel is briefly activated and its layout rebuilt so its rect reports a current size
        // for the clamp below; it is deactivated again before ZoopEvent(true) is called.
        m_MainPanel.gameObject.SetActive(true);
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);

        RectTransform panelRectTransform = m_MainPanel.GetComponent<RectTransform>();

        // Position is the mouse in canvas units, nudged 5 left and 5 up, then clamped with a
        // 2-unit margin. Example: scale 2, screen 1920x1080, mouse (100, 1000), panel 300x200
        // gives x 45 clamped to [302, 958] = 302, and y 505 clamped to [2, 338] = 338.
        m_RectTransform.anchoredPosition = new Vector2(
            Mathf.Clamp( Input.mousePosition.x / canvasScale - 5, (panelRectTransform.rect.width + 2), (float)Screen.width / canvasScale - 2 ),
            Mathf.Clamp( Input.mousePosition.y / canvasScale + 5, 2, ((float)Screen.height / canvasScale - panelRectTransform.rect.height) - 2)
        );

        m_MainPanel.ZoopEvent(true);

        m_Pet = null;
    }

    /// <summary>
    /// Builds one line per stat with no trailing newline, and returns an empty string when there
    /// are no stats. A percent stat of amount 0.15 becomes RoundToInt(15) = 15, which is formatted,
    /// followed by % and then the stat bar name.
    /// </summary>
    string GetStatString()
    {
        StringBuilder str = new StringBuilder();
        string template = "+{0}{1} {2}";

        for (int i = 0; i < m_Pet.stats.Count; i++)
        {
            Pet.Stat stat = m_Pet.stats[i];
            float factor = 1f;
            string symbol = string.Empty;

            if (stat.isPercent == true)
            {
                factor = 100f;
                symbol = "%";
            }

            string valueString = GameUtil.FormatNumber(Mathf.RoundToInt(stat.amount * factor));
            string nameString = stat.statBarName;
            str.AppendFormat(template, valueString, symbol, nameString);

            if (i < m_Pet.stats.Count - 1)
            {
                str.Append("\n");
            }
        }

        return str.ToString();
    }

    private void Awake()
    {
        s_Singleton = this;
        m_MainPanel.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        s_Singleton = null;
    }


	void Update()
    {
		if ( Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape)  )
        {
            m_MainPanel.ZoopEvent(false);
        }

        if (m_Pet != null)
        {
            DisplayTooltip();
        }
    }
}
