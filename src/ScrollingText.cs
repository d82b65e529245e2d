/*
 * Spawns floating text that rises, slows down and fades, then destroys itself. SpawnText loads the
 * prefab from Resources, attaches it under the object named "Canvas", applies Setup and centres
 * it. Update moves it, fades it and deletes it after lifeTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollingText : MonoBehaviour
{
    public Text m_text;

    float m_timePassed;
    float m_textAlpha = 1;
    float m_acceleration = -0.7f;
    float m_speed = 2.0f;
    float lifeTime = 1.0f;

    static public ScrollingText SpawnText(string txt, Color c, int txtSize, float lifeTime)
    {
        GameObject ob = (GameObject)Instantiate(Resources.Load("UI/ScrollingText"));
        ob.name = "Text_scrolling";
        ob.transform.SetParent(GameObject.Find("Canvas").gameObject.transform);
        ScrollingText script = ob.GetComponent<ScrollingText>();
        script.Setup(txt, c, txtSize, lifeTime);

        RectTransform rect = ob.GetComponent<RectTransform>();
        if(rect != null)
        {
            rect.anchoredPosition = Vector2.zero;
            // Only z is overridden here; x and y keep the values set by the anchoredPosition
            // assignment above.
            rect.localPosition = new Vector3(rect.localPosition.x, rect.localPosition.y, -3614);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.localScale = new Vector3(1f, 1f, 1f);
        }

        return script;
    }

    public void Setup(string txt, Color c, int txtSize, float lifeTime)
    {
        m_text.text = txt;
        m_text.color = c;
        m_text.fontSize = txtSize;
        this.lifeTime = lifeTime;
    }


    /// <summary>
    /// Upward speed starts at 2 and drops by 0.7 per second, so it reaches zero after about 2.86 s.
    /// Alpha starts at 1 and drops by 1/1.8 per second, so it reaches zero at 1.8 s. The object is
    /// destroyed once lifeTime is exceeded, so with lifeTime 1 the text is still about 0.44 opaque
    /// when removed.
    /// </summary>
    void Update()
    {
        transform.Translate(0.0f, m_speed * Time.deltaTime, 0.0f);
        m_speed += m_acceleration * Time.deltaTime;

        m_textAlpha -= Time.deltaTime / 1.8f;
        if (m_textAlpha < 0)
            m_textAlpha = 0;
        m_text.color = new Color(m_text.color.r, m_text.color.g, m_text.color.b, m_textAlpha);

        m_timePassed += Time.deltaTime;
        if (m_timePassed > lifeTime)
            Destroy(gameObject);
    }
}
