/*
 * Shows floating combat text by cloning a sample UI object, animating its position, scale, alpha
 * and rotation from per-type curves, and destroying it once its duration runs out. Awake builds
 * two dictionaries keyed by text type from the Inspector arrays. Every static entry point works
 * through the instance held in s_Singleton and does nothing if there is none. Queued text waits in
 * a long-term queue per queue ID until TriggerQueue, or a queued start on the same ID, moves it
 * into the matching short-term queue. Update then starts the head of each short-term queue with a
 * time stagger, and it advances and removes all active text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BattleTextManager : MonoBehaviour
{
    [System.Serializable]
    public class AnimationData
    {
        /// <summary>
        /// Maps normalized time to the lerp factor between the origin and the origin raised by
        /// m_VerticalOffset; the default rises linearly over the whole duration.
        /// </summary>
        public AnimationCurve m_PositionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        /// <summary>
        /// Gives the uniform local scale at each normalized time; the default keeps it at 1
        /// throughout.
        /// </summary>
        public AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
        // Fade in, stay, fade out
        public AnimationCurve m_AlphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.1f, 1), new Keyframe(0.9f, 1), new Keyframe(1f, 0f));
        /// <summary>
        /// Amplitude of the rotation wiggle, clamped to 0..1 when read; the default flat zero
        /// leaves rotation at identity for the whole animation.
        /// </summary>
        public AnimationCurve m_WiggleCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0));

        /// <summary>
        /// Length in unscaled seconds; every curve is sampled at the timer divided by this value,
        /// and the text counts as done once the timer passes it.
        /// </summary>
        public float m_Duration = 1.0f;
        public float m_VerticalOffset = 1.0f;
        /// <summary>
        /// Base time of one swing, shortened in proportion to the current wiggle amplitude.
        /// </summary>
        public float m_WigglePeriod;
    }

    [System.Serializable]
    public class BattleTextData
    {
        /// <summary>
        /// Key used by every Start and Queue call; Awake throws on a repeated value because
        /// Dictionary.Add rejects duplicate keys.
        /// </summary>
        public string m_TextType = "default";
        /// <summary>
        /// Index into m_AnimationData, resolved once in Awake; an index outside that array throws
        /// there.
        /// </summary>
        public int m_AnimationIndex = 0;
        public Color m_TextColor = Color.white;
        /// <summary>
        /// Multiplies the sample's font size once in the BattleText constructor and is truncated to
        /// int, so a size of 30 with a scale of 1.25 becomes 37.
        /// </summary>
        public float m_FontScale = 1.0f;

        public bool m_ColorGradient;
        public Color m_GradientTopColor = Color.white;
        public Color m_GradientBottomColor = Color.black;
        public Color m_OutlineColor = Color.black;
    }

    /// <summary>
    /// Set by the first manager to wake; all public static methods reach the instance data through
    /// it.
    /// </summary>
    private static BattleTextManager s_Singleton = null;


    /// <summary>
    /// Template cloned for every text; clones are parented to its parent, and that parent decides
    /// which canvas the clones find.
    /// </summary>
    [SerializeField]
    private GameObject m_SampleObject = null;

    /// <summary>
    /// Minimum seconds between the starts of two texts in the same short-term queue, measured on
    /// the timer of the previously started text.
    /// </summary>
    [SerializeField]
    private float m_BattleTextStaggering = 0.25f;

    /// <summary>
    /// Screen-offset step per increment for world text; with the default -5 and a count of 3, the
    /// text sits 15 units lower.
    /// </summary>
    [SerializeField]
    private float m_BattleTextYOffsetIncrements = -5.0f;

    /// <summary>
    /// Shared animation presets, chosen per text type through m_AnimationIndex.
    /// </summary>
    [SerializeField]
    private AnimationData[] m_AnimationData = new AnimationData[] { new AnimationData() };

    [SerializeField]
    private BattleTextData[] m_BattleTextData = new BattleTextData[] { new BattleTextData() };

    /// <summary>
    /// Both dictionaries are filled together in Awake, and InstantiateBattleText accepts a type
    /// only when it is present in both.
    /// </summary>
    Dictionary<string, AnimationData> m_AnimationDataDictionary = new Dictionary<string, AnimationData>();
    Dictionary<string, BattleTextData> m_BattleTextDataDictionary = new Dictionary<string, BattleTextData>();

    /// <summary>
    /// Per-ID queues whose text Update starts one at a time; a queue stays in the list after it
    /// empties.
    /// </summary>
    List<BattleTextQueue> m_ShortTermQueues = new List<BattleTextQueue>();
    /// <summary>
    /// Per-ID holding queues; their text is not shown until it moves into the short-term queue of
    /// the same ID.
    /// </summary>
    List<BattleTextQueue> m_LongTermQueues = new List<BattleTextQueue>();
    /// <summary>
    /// Every text that has started and not yet finished, whether it came from a queue or was
    /// started directly.
    /// </summary>
    List<BattleText> m_ActiveText = new List<BattleText>();

    // Public Functions

    // Returns the keys of all text types that the system could show
    public static List<string> GetTextTypes()
    {
        if (s_Singleton == null)
        {
            return new List<string>();
        }

        // Returns a copy of the keys, so callers can change the list without touching the
        // dictionary.
        return new List<string>(s_Singleton.m_BattleTextDataDictionary.Keys);
    }

    // Battle Text can be any type defined in the Inspector. Starts one in world space, offset vertically by offsetIncrementCount times the
    // offset increment defined in the Inspector
    public static void StartWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount)
    {
        StartWorldText(position, textType, text, null, queueID, offsetIncrementCount);
    }

    // Essentially the same thing, but now there may be an additional icon sprite
    public static void StartWorldText(Vector3 position, string textType, string text, string icon, int queueID, int offsetIncrementCount)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, icon, 1.0f, queueID, false);
        if (battleText == null)
        {
            return;
        }

        // Negative counts become zero, so the offset only ever moves in the direction of the
        // increment.
        offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
        battleText.SetupWorldScrolling(position, 0.0f, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
        // Goes through the short-term queue of queueID, so the text waits its stagger turn behind
        // text already there, and text held in the long-term queue of that ID is released behind
        // it.
        s_Singleton.StartBattleText(battleText, queueID);
    }

    // Starts the text right away. Not Queued
    public static void StartWorldText(Vector3 position, string textType, string text, string icon, int offsetIncrementCount)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, icon, 1.0f, 0, false);
        if (battleText == null)
        {
            return;
        }

        offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
        battleText.SetupWorldScrolling(position, 0.0f, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
        // Bypasses every queue: the text starts and becomes active within this call.
        s_Singleton.StartBattleText(battleText);
    }

    // Insert Queue Text : the text takes first position in the queue id
    public static void InsertQueueWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, null, queueID, true, offsetIncrementCount);
    }

    // Insert queue text with icon, takes first position in the queue id
    public static void InsertQueueWorldText(Vector3 position, string textType, string text, string icon, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, icon, queueID, true, offsetIncrementCount);
    }

    // Queued text is not displayed until the queue is triggered, to display it right away use "StartWorldText" instead
    public static void QueueWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, null, queueID, false, offsetIncrementCount);
    }

    // Same use as above, with sprite again
    public static void QueueWorldText(Vector3 position, string textType, string text, string icon, int queueID, int offsetIncrementCount)
    {
        QueueWorldText(position, textType, text, icon, queueID, false, offsetIncrementCount);
    }

    // Similar to world space, but positioned in screen space.
    // Starting screen text plays an overlay sound.
    public static void StartScreenText(Vector2 position, string textType, string text, int queueID)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, null, 1f, queueID, false);
        if (battleText == null)
        {
            return;
        }

        battleText.SetupScreenScrolling(position);
        s_Singleton.StartBattleText(battleText, queueID);
        // The sound plays at once, even when the text itself still has to wait its turn in the
        // short-term queue.
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_text_overlay", false);
    }

    // Queues screen space text, without playing a sound
    public static void QueueScreenText(Vector2 position, string textType, string text, int queueID)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, null, 1.0f, queueID, false);
        if (battleText == null)
        {
            return;
        }

        battleText.SetupScreenScrolling(position);
        // Screen text also goes to the long-term queue, in arrival order because jumpQueue is
        // false.
        s_Singleton.QueueBattleText(battleText, queueID);
    }

    // Moves the queued text with the given queue ID into the active queue, where it is shown one after another
    public static void TriggerQueue(int queueID)
    {
        if (s_Singleton == null)
            return;
        s_Singleton.StartQueuedBattleText(queueID);
    }

    // Checks whether an active queue exists for the queue ID
    public static bool IsTextQueued(int queueID)
    {
        if (s_Singleton == null)
        {
            return false;
        }

        // Only short-term queues are checked, and they are kept after emptying, so this stays true
        // for any ID that was ever started or triggered until ClearAllText runs.
        return s_Singleton.FindQueueIndex(queueID, s_Singleton.m_ShortTermQueues) >= 0;
    }

    // Destroys all active text and clears the active queues
    public static void ClearAllText()
    {
        if (s_Singleton == null)
        {
            return;
        }

        // Text still waiting in short-term queues has its object destroyed too, while text in
        // long-term queues is left alone and can still be triggered later.
        foreach (BattleTextQueue queue in s_Singleton.m_ShortTermQueues)
        {
            foreach (BattleText queuedText in queue.m_QueuedText)
            {
                queuedText.CleanUp();
            }
        }
        s_Singleton.m_ShortTermQueues.Clear();
        foreach (BattleText battleText in s_Singleton.m_ActiveText)
        {
            battleText.CleanUp();
        }
        s_Singleton.m_ActiveText.Clear();
    }


    // Private Functions

    private static void QueueWorldText(Vector3 position, string textType, string text, string icon, int queueID, bool jumpQueue, int offsetIncrementCount)
    {
        if (s_Singleton == null)
        {
            return;
        }

        BattleText battleText = s_Singleton.InstantiateBattleText(textType, text, icon, 1.0f, queueID, jumpQueue);
        if (battleText == null)
        {
            return;
        }

        offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
        battleText.SetupWorldScrolling(position, 0.0f, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
        s_Singleton.QueueBattleText(battleText, queueID);
    }

    /// <summary>
    /// Starts the text immediately, outside any queue.
    /// </summary>
    private void StartBattleText(BattleText battleText)
    {
        battleText.StartText();
        s_Singleton.m_ActiveText.Add(battleText);
    }

    /// <summary>
    /// Appends to the short-term queue of the ID, creating that queue at the end of the list if it
    /// is absent, then pulls in the long-term text of the same ID behind it.
    /// </summary>
    private void StartBattleText(BattleText battleText, int queueID)
    {
        int queueIndex = FindQueueIndex(queueID, m_ShortTermQueues);
        if (queueIndex < 0)
        {
            queueIndex = m_ShortTermQueues.Count;
            m_ShortTermQueues.Add(new BattleTextQueue(queueID));
        }

        m_ShortTermQueues[queueIndex].m_QueuedText.Add(battleText);

        // Passes the index already found, which avoids a second search.
        StartQueuedBattleText(queueID, queueIndex);
    }

    private void QueueBattleText(BattleText battleText, int queueID)
    {
        int queueIndex = FindQueueIndex(queueID, m_LongTermQueues);
        if (queueIndex < 0)
        {
            queueIndex = m_LongTermQueues.Count;
            m_LongTermQueues.Add(new BattleTextQueue(queueID));
        }

        // A jump-queue text goes to the front, so when two jump-queue texts arrive in a row, the
        // later one is shown first.
        if(battleText.JumpQueue())
            m_LongTermQueues[queueIndex].m_QueuedText.Insert(0, battleText);
        else
            m_LongTermQueues[queueIndex].m_QueuedText.Add(battleText);
    }

    private void StartQueuedBattleText(int queueID)
    {
        StartQueuedBattleText(queueID, FindQueueIndex(queueID, m_ShortTermQueues));
    }

    /// <summary>
    /// Creates missing queues on both sides so the move always has a source and a target; an ID
    /// with nothing held still leaves an empty queue of each kind behind.
    /// </summary>
    private void StartQueuedBattleText(int queueID, int shortTermQueueIndex)
    {
        if (shortTermQueueIndex < 0)
        {
            shortTermQueueIndex = m_ShortTermQueues.Count;
            m_ShortTermQueues.Add(new BattleTextQueue(queueID));
        }

        int longTermQueueIndex = FindQueueIndex(queueID, m_LongTermQueues);
        if (longTermQueueIndex < 0)
        {
            longTermQueueIndex = m_LongTermQueues.Count;
            m_LongTermQueues.Add(new BattleTextQueue(queueID));
        }

        // Order is kept, so the front of the long-term queue becomes the next short-term entry
        // after anything already waiting there.
        foreach (BattleText text in m_LongTermQueues[longTermQueueIndex].m_QueuedText)
        {
            m_ShortTermQueues[shortTermQueueIndex].m_QueuedText.Add(text);
        }

        // Cleared after copying rather than inside the loop, because a List cannot be modified
        // while it is being enumerated.
        m_LongTermQueues[longTermQueueIndex].m_QueuedText.Clear();
    }

    // Validates the text type against the data dictionaries and creates the battle text
    private BattleText InstantiateBattleText(string textType, string text, string icon, float iconScale, int queueID, bool jumpQueue)
    {
        // Logs an error and returns null for an unknown type; every caller checks for null and
        // then returns without doing anything.
        if (!m_BattleTextDataDictionary.ContainsKey(textType) || !m_AnimationDataDictionary.ContainsKey(textType))
        {
            Debug.LogError(GetType().Name + ".InstantiateBattleText: Text type " + textType + " does not exist.");
            return null;
        }

        return new BattleText(m_SampleObject, m_BattleTextDataDictionary[textType], m_AnimationDataDictionary[textType], text, icon, iconScale, queueID, jumpQueue);
    }

    // Returns the index of the queue with the given id, or -1 if there is none
    private int FindQueueIndex(int queueID, List<BattleTextQueue> queues)
    {
        // Linear search in which the first queue with a matching ID wins.
        for (int i = 0; i < queues.Count; ++i)
        {
            if (queueID == queues[i].GetId())
            {
                return i;
            }
        }

        return -1;
    }


    // MonoBehaviour Functions

    private void Awake()
    {
        // A later manager does not replace the first one, but it still builds its own
        // dictionaries.
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }

        foreach (BattleTextData data in m_BattleTextData)
        {
            m_BattleTextDataDictionary.Add(data.m_TextType, data);
            m_AnimationDataDictionary.Add(data.m_TextType, m_AnimationData[data.m_AnimationIndex]);
        }
    }

    /// <summary>
    /// Once the sample is destroyed, this manager cannot clone any more text.
    /// </summary>
    private void OnDestroy()
    {
        m_BattleTextDataDictionary.Clear();
        m_AnimationDataDictionary.Clear();
        Destroy(m_SampleObject);
        m_SampleObject = null;
    }

    private void Update()
    {
        // Queued Updates ---
        // Only the Short term queues are evaluated

        for (int i = 0; i < m_ShortTermQueues.Count; ++i)
        {
            if (m_ShortTermQueues[i].m_QueuedText.Count == 0)
                continue;

            // A new text starts when nothing has been started on this queue yet, or when the last
            // started text has run longer than m_BattleTextStaggering or has finished; with the
            // default 0.25, three texts triggered together start after about 0, 0.25 and 0.5
            // seconds.
            bool startNewText = m_ShortTermQueues[i].m_LastActivatedText == null || m_ShortTermQueues[i].m_LastActivatedText.GetTimer() > m_BattleTextStaggering
                || m_ShortTermQueues[i].m_LastActivatedText.IsDone();

            if (startNewText)
            {
                // The head is started, made active and then removed; m_LastActivatedText keeps a
                // reference to it for the next stagger check.
                m_ShortTermQueues[i].m_LastActivatedText = m_ShortTermQueues[i].m_QueuedText[0];
                m_ShortTermQueues[i].m_LastActivatedText.StartText();
                m_ActiveText.Add(m_ShortTermQueues[i].m_LastActivatedText);
                m_ShortTermQueues[i].m_QueuedText.RemoveAt(0);
            }
        }

        // Update/Destroy ---
        // Both short-term and long-term text are destroyed

        for (int i = 0; i < m_ActiveText.Count; ++i)
        {
            // After RemoveAt, decrementing i keeps the loop on the element that slid into this
            // slot.
            if (m_ActiveText[i].IsDone())
            {
                m_ActiveText[i].CleanUp();
                m_ActiveText.RemoveAt(i);
                i--;
            }
            else
            {
                // Unscaled time keeps text animating while Time.timeScale is zero.
                m_ActiveText[i].Update(Time.unscaledDeltaTime);
            }
        }
    }


    /// <summary>
    /// Wraps one cloned UI object and drives it from the data of its type; as a plain class it
    /// updates only when the manager calls Update, and CleanUp destroys its object.
    /// </summary>
    private class BattleText
    {
        private RectTransform m_RectTransform;
        private Text m_Text;
        private SpriteSwapper m_Icon;
        private BattleTextData m_BattleTextData;
        private AnimationData m_AnimationData;
        private bool m_ScreenSpaceScrolling;

        /// <summary>
        /// Seconds since StartText in unscaled time; it stays at 0 while the text waits in a queue.
        /// </summary>
        private float m_Timer;

        /// <summary>
        /// Starts at infinity so the first frame with a nonzero wiggle picks a swing target at
        /// once.
        /// </summary>
        private float m_WiggleTimer = float.PositiveInfinity;
        private float m_PreviousWiggle = 0f;
        private float m_CurrentWiggle = 0f;

        private bool m_JumpQueue = false;


        /// <summary>
        /// Canvas-unit position for screen text, or world position for world text.
        /// </summary>
        private Vector3 m_OriginPosition = Vector3.zero;
        /// <summary>
        /// Used only by world text, where it is added to the projected canvas position.
        /// </summary>
        private Vector3 m_ScreenOffset = Vector3.zero;

        // C'Tor, creates the battle text instance ---
        public BattleText(GameObject sample, BattleTextData textData, AnimationData animationData, string text, string icon, float iconScale, int queueID, bool jumpQueue)
        {
            GameObject go = Instantiate(sample);
            go.name = text + " " + queueID;
            // With false, the clone keeps the sample's local layout rather than its world
            // position.
            go.transform.SetParent(sample.transform.parent, false);
            m_RectTransform = go.GetComponent<RectTransform>();
            m_Text = go.GetComponentInChildren<Text>();
            m_Icon = go.GetComponentInChildren<SpriteSwapper>();
            m_BattleTextData = textData;
            m_AnimationData = animationData;

            m_Text.fontSize = (int)(m_Text.fontSize * m_BattleTextData.m_FontScale);
            m_Text.text = text;

            m_JumpQueue = jumpQueue;

            // A null icon hides the icon child; every call from the manager passes an icon scale
            // of 1.
            if (icon != null)
            {
                m_Icon.gameObject.SetActive(true);
                m_Icon.SetSprite(icon, false);
                m_Icon.transform.localScale = Vector3.one * iconScale;
            }
            else
            {
                m_Icon.gameObject.SetActive(false);
            }
        }

        public bool JumpQueue()
        {
            return m_JumpQueue;
        }
        
        // Battle Text Screen Space Behaviour
        public void SetupScreenScrolling(Vector2 originPosition)
        {
            m_ScreenSpaceScrolling = true;
            // Converts the normalized position into canvas units, centred on the canvas
            Canvas canvas = m_RectTransform.GetComponentInParent<Canvas>();
            // Dividing by scaleFactor turns pixels into canvas units: a 1920x1080 pixel rect at
            // scale factor 2 gives 960x540.
            Vector2 canvasSize = canvas.pixelRect.size / (canvas.scaleFactor);
            // Subtracting 0.5 from each component makes (0.5, 0.5) the centre of the canvas, which
            // maps to zero.
            m_OriginPosition = Core.Util.Vector2Mul(originPosition-Vector2.one*0.5f, canvasSize);
            
        }

        public void SetupWorldScrolling(Vector3 originPosition, float xOffset, float yOffset)
        {
            m_ScreenSpaceScrolling = false;
            m_OriginPosition = originPosition;
            m_ScreenOffset = new Vector3(xOffset, yOffset, 0.0f);
        }

        // Start the Battle Text animation, based off the curves defined in the BattleTextManager Inspector.
        public void StartText()
        {
            m_RectTransform.gameObject.SetActive(true);
            // The last sibling renders above the earlier ones, so newer text draws over older
            // text.
            m_RectTransform.SetAsLastSibling();
            m_Text.color = m_BattleTextData.m_TextColor;
            // An Outline must exist on the Text object or below it, because the result is used
            // without a null check.
            m_Text.GetComponentInChildren<Outline>().effectColor = m_BattleTextData.m_OutlineColor;

            // Applies the first animation frame right away, so the text never shows for a frame at
            // the sample's layout.
            Update(0);
        }

        public void CleanUp()
        {
            Destroy(m_RectTransform.gameObject);
        }

        private void OnDestroy()
        {
            s_Singleton = null;
        }

        // Called from the manager's Update with unscaled delta time.
        public void Update(float deltaTime)
        {
            // If no rect transform, or the timer has been elapsed by the curve durations, no updates.
            if (IsDone() || m_RectTransform == null)
            {
                return;
            }

            // Example: with a duration of 2 and a timer of 0.5, the normalized time is 0.25.
            m_Timer += deltaTime;

            // This normalizes the duration between 0 and 1, and clamps the Timer to 0 and 1, through the duration.
            float normalizedTimerClamp = Mathf.Clamp01(m_Timer / m_AnimationData.m_Duration);

            // World Space vs Screen Functions, for the given particular canvas.
            if (m_ScreenSpaceScrolling)
            {
                // Scroll upwards from the origin along the position curve
                m_RectTransform.anchoredPosition = Vector3.Lerp(m_OriginPosition, m_OriginPosition + Vector3.up * m_AnimationData.m_VerticalOffset,
                    m_AnimationData.m_PositionCurve.Evaluate(normalizedTimerClamp));
            }
            else
            {
                // World space position projected onto the canvas, and offset by the screen offset
                Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(m_RectTransform);

                // Find actual position of text on canvas
                Vector3 canvasPosition = Core.Util.ProjectOntoCanvas(m_OriginPosition, canvas, 0) + m_ScreenOffset;
                // Reset from the projection every frame, so the text follows its world point as
                // the camera moves, and the lerp below starts from this fresh position instead of
                // accumulating.
                m_RectTransform.position = canvasPosition;

                // Offset this but don't Lerp back towards the canvasPosition
                m_RectTransform.anchoredPosition = Vector2.Lerp(m_RectTransform.anchoredPosition, 
                    m_RectTransform.anchoredPosition + Vector2.up * m_AnimationData.m_VerticalOffset + (Vector2)m_ScreenOffset,
                    m_AnimationData.m_PositionCurve.Evaluate(normalizedTimerClamp));
            }

            // Scale out over the duration
            m_RectTransform.localScale = Vector3.one * m_AnimationData.m_ScaleCurve.Evaluate(normalizedTimerClamp);

            // Alpha from the alpha curve
            float a = m_AnimationData.m_AlphaCurve.Evaluate(normalizedTimerClamp);
            // Correct alpha for the icon
            m_Icon.myImg.color = Core.Util.NewColor(m_Icon.myImg.color, a);
            // Correct alpha for the text
            m_Text.color = Core.Util.NewColor(m_BattleTextData.m_TextColor, a);

            // Wiggle, alternating left and right
            float currentWiggle = Mathf.Clamp01(m_AnimationData.m_WiggleCurve.Evaluate(normalizedTimerClamp));
            // When the amplitude is below EPSILON, the rotation snaps back to identity.
            if (currentWiggle > Core.Util.EPSILON)
            {
                float wigglePeriodInv = Mathf.Max(Core.Util.EPSILON, m_AnimationData.m_WigglePeriod);
                wigglePeriodInv = Mathf.Max(Core.Util.EPSILON, m_AnimationData.m_WigglePeriod * currentWiggle);
                // The swing time is the period times the amplitude: a period of 0.2 with an
                // amplitude of 0.5 gives 0.1 seconds per swing.
                if (m_WiggleTimer > wigglePeriodInv)
                {
                    m_WiggleTimer = 0.0f;
                    // Each target is the amplitude times 180 degrees, with the sign opposite the
                    // previous target; Mathf.Sign(0) is 1, so with an amplitude of 0.5 the swings
                    // go to -90, then +90, and so on.
                    m_PreviousWiggle = m_CurrentWiggle;
                    m_CurrentWiggle = Random.Range(currentWiggle * 45.0f, currentWiggle * 180.0f);
                    m_CurrentWiggle = currentWiggle * 180.0f;
                    m_CurrentWiggle *= -Mathf.Sign(m_PreviousWiggle);
                }

                m_WiggleTimer += deltaTime;

                // Rotation eases linearly from the previous target to the current one over the
                // swing time, then holds there until the next swing.
                float wiggleLerp = Mathf.Lerp(m_PreviousWiggle, m_CurrentWiggle, Mathf.Clamp01(m_WiggleTimer / wigglePeriodInv));
                m_RectTransform.localRotation = Quaternion.Euler(Vector3.forward * wiggleLerp);
            }
            else
            {
                m_RectTransform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Read by the manager's stagger check.
        /// </summary>
        public float GetTimer()
        {
            return m_Timer;
        }

        public bool IsDone()
        {
            // Strictly greater than, so a text whose timer equals its duration gets one more
            // update.
            return m_Timer > m_AnimationData.m_Duration;
        }
    }

    // Just keep track of some queue values
    private class BattleTextQueue
    {
        /// <summary>
        /// Texts not yet started, in the order they will start.
        /// </summary>
        public List<BattleText> m_QueuedText = new List<BattleText>();
        /// <summary>
        /// The text last started from this queue, used for the stagger check; it is never reset to
        /// null.
        /// </summary>
        public BattleText m_LastActivatedText = null;

        private int m_QueueId = 0;

        public BattleTextQueue(int id)
        {
            m_QueueId = id;
        }
        
        public int GetId()
        {
            return m_QueueId;
        }
    }
}
