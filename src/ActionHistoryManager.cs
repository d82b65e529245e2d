/*
 * Records, per character carrying an ActionStateHandler, a running list of the states its timers
 * report, and shows the selected character's list as text. Each frame the manager's Update clears
 * every entry's active flag, lets each CharacterHistoryData flag again the entries whose timers
 * are still running, then seals any entry left unflagged so it is never reused. New characters
 * found in the scene get a history record and a cloned button. Clicking a button moves the
 * highlight and m_SelectedIndex, which UpdateHistory uses to choose whose history fills the text
 * box.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ActionHistoryManager : MonoBehaviour
{
    /// <summary>
    /// One stretch of time during which a single state is active. m_Active is the per-frame flag;
    /// m_InActive, once set by the manager, marks the stretch as finished so a later return of the
    /// same state starts a new entry.
    /// </summary>
    [System.Serializable]
    public class StateHistoryData
    {
        [SerializeField]
        private int m_Id = 0;
        [SerializeField]
        private string m_Name = string.Empty;
        public bool m_Active = true;
        public bool m_InActive = false;
        public float m_Timer = 0.0f;
        public float m_AnimationTimer = 0.0f;
        public float m_AnimationLength = 0.0f;

        public StateHistoryData(int id, string name)
        {
            m_Id = id;
            m_Name = name;
        }

        public int GetId()
        {
            return m_Id;
        }

        public string GetName()
        {
            return m_Name;
        }
    }

    /// <summary>
    /// History of one character, keyed by the instance ID of its ActionStateHandler so the manager
    /// can match it again each frame.
    /// </summary>
    [System.Serializable]
    public class CharacterHistoryData
    {
        [SerializeField]
        private int m_Id = 0;
        public ActionStateHandler m_ActionStateHandler = null;
        [SerializeField]
        private Animator m_Animator = null;

        public List<StateHistoryData> m_StateHistory = new List<StateHistoryData>();
        [SerializeField]
        private Dictionary<int, string> m_StateNames = new Dictionary<int, string>();
        private string m_Name = string.Empty;

        public CharacterHistoryData(ActionStateHandler actionStateHandler)
        {
            m_Id = actionStateHandler.GetInstanceID();
            m_ActionStateHandler = actionStateHandler;
            m_Name = m_ActionStateHandler.gameObject.name;
            m_Animator = actionStateHandler.GetComponentInChildren<Animator>();
            // Caches hash-to-name pairs from GetStates; the duplicate check keeps Add from
            // throwing when a name hash is already present.
            foreach (string stateName in GetStates(m_Animator))
            {
                int stateHash = Animator.StringToHash(stateName);
                if (m_StateNames.ContainsKey(stateHash))
                {
                    continue;
                }
                m_StateNames.Add(stateHash, stateName);
            }
        }

        public void Update()
        {
            // Unity's overloaded equality makes a destroyed handler compare equal to null, so
            // records of removed characters stop updating but stay in the list.
            if (m_ActionStateHandler == null)
            {
                return;
            }
            foreach (ActionStateHandler.StateEventTimer timer in m_ActionStateHandler.GetActiveTimers())
            {
                if (timer == null)
                {
                    continue;
                }
                // Newest entries are inserted at index 0, so Find returns the most recent entry
                // for this state. Example: a state active on frames 1 to 3, gone on frame 4 and
                // back on frame 5 finds a sealed entry on frame 5 and gets a second entry above
                // the first.
                StateHistoryData stateHistoryData = m_StateHistory.Find(x => x.GetId() == timer.m_NameHash);
                if (stateHistoryData == null || stateHistoryData.m_InActive)
                {
                    stateHistoryData = new StateHistoryData(timer.m_NameHash, GetStateName(timer));
                    m_StateHistory.Insert(0, stateHistoryData);
                }
                // Setting the flag here is what keeps the manager from sealing this entry at the
                // end of the frame.
                stateHistoryData.m_Active = true;
                stateHistoryData.m_Timer = timer.m_Time;
                stateHistoryData.m_AnimationTimer = timer.m_AnimationTime;
                stateHistoryData.m_AnimationLength = timer.m_AnimationLength;
            }
        }

        public int GetId()
        {
            return m_Id;
        }

        /// <summary>
        /// Builds one line for the character name and one per entry, newest first; "-&gt;" marks
        /// entries active this frame, and the SA column appears only when the state reported an
        /// animation length above zero.
        /// </summary>
        public override string ToString()
        {
            string content = m_Name + "\n";
            foreach (StateHistoryData stateHistoryData in m_StateHistory)
            {
                content += " ";
                if (stateHistoryData.m_Active)
                {
                    content += "->";
                }
                else
                {
                    content += "   ";
                }
                string time = string.Format("S:{0:0.00} ", stateHistoryData.m_Timer);
                time = time.PadRight(Mathf.Max(0, 8 - time.Length));
                string animationTime = string.Empty;
                if (stateHistoryData.m_AnimationLength > 0.0f)
                {
                    animationTime = string.Format("SA:{0:0.00} ", stateHistoryData.m_AnimationTimer);
                    animationTime = animationTime.PadRight(Mathf.Max(0, 8 - animationTime.Length));
                }
                string frames = string.Format("F:{0:00} ", Core.Util.SecondsToFrames(stateHistoryData.m_Timer));
                frames = frames.PadRight(Mathf.Max(0, 8 - frames.Length));
                string stateName = string.Format("{0}", stateHistoryData.GetName());
                content += time + animationTime + frames + stateName + "\n";
            }
            return content;
        }

        public void SelectAction()
        {
        }

        /// <summary>
        /// Prefers the name cached from the animator and falls back to the name the timer carries.
        /// </summary>
        private string GetStateName(ActionStateHandler.StateEventTimer timer)
        {
            if (m_StateNames.ContainsKey(timer.m_NameHash))
            {
                return m_StateNames[timer.m_NameHash];
            }
            return timer.m_Name;
        }
    }

    public RectTransform m_CharacterButtonSample;
    public Button m_HistoryButton;
    public Text m_HistoryText;
    public List<CharacterHistoryData> m_History = new List<CharacterHistoryData>();
    /// <summary>
    /// Index into m_History of the character shown in the text box; set by the character buttons.
    /// </summary>
    int m_SelectedIndex = 0;

    /// <summary>
    /// Height in UI units given to each text line when UpdateHistory resizes the text box.
    /// </summary>
    public static float LINE_HEIGHT = 15.75f;
    private static ActionHistoryManager s_Singleton = null;
    public static ActionHistoryManager Get()
    {
        return s_Singleton;
    }

    public static List<string> GetStates(Animator animator)
    {
        List<string> stateList = new List<string>();
        return stateList;
    }

    void Awake()
    {
        // Only the first instance becomes the one returned by Get; later instances keep running
        // but are not registered.
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }
        m_HistoryButton.onClick.AddListener(() =>
        {
            m_History[m_SelectedIndex].SelectAction();
        });
    }

    void Update()
    {
        // Order matters: flags are cleared first, set again by each character's Update, and only
        // entries still unflagged after every character has run are sealed below.
        foreach (CharacterHistoryData characterHistoryData in m_History)
        {
            foreach (StateHistoryData stateHistoryData in characterHistoryData.m_StateHistory)
            {
                stateHistoryData.m_Active = false;
            }
        }
        // Scans the scene every frame, so characters spawned later are picked up on the frame they
        // appear.
        foreach (ActionStateHandler actionStateHandler in FindObjectsOfType<ActionStateHandler>())
        {
            CharacterHistoryData characterHistoryData = m_History.Find(x => x.GetId() == actionStateHandler.GetInstanceID());
            if (characterHistoryData == null)
            {
                characterHistoryData = AddCharacter(actionStateHandler);
            }
            characterHistoryData.Update();
        }
        foreach (CharacterHistoryData characterHistoryData in m_History)
        {
            foreach (StateHistoryData stateHistoryData in characterHistoryData.m_StateHistory)
            {
                if (!stateHistoryData.m_Active)
                {
                    // Sealing is one-way; nothing here clears m_InActive, so a sealed entry keeps
                    // its last timer values for display.
                    stateHistoryData.m_InActive = true;
                }
            }
        }
        UpdateHistory();
    }

    private CharacterHistoryData AddCharacter(ActionStateHandler actionStateHandler)
    {
        CharacterHistoryData characterHistoryData = new CharacterHistoryData(actionStateHandler);
        if (m_CharacterButtonSample != null)
        {
            RectTransform parentRectTransform = m_CharacterButtonSample.parent.GetComponent<RectTransform>();
            // Sizes the button list from the child count taken before the new button is added.
            parentRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_CharacterButtonSample.rect.height * parentRectTransform.childCount);
            RectTransform rectTransform = Instantiate(m_CharacterButtonSample);
            rectTransform.gameObject.SetActive(true);
            rectTransform.SetParent(parentRectTransform, false);
            // New buttons go first, so the sample stays last. With only the sample and these
            // buttons under the parent, character i sits at child childCount - (i + 2): after two
            // adds the children are [button 1, button 0, sample], so i = 1 maps to 3 - 3 = 0 and i
            // = 0 to 3 - 2 = 1.
            rectTransform.SetAsFirstSibling();
            rectTransform.GetComponentInChildren<Text>().text = actionStateHandler.gameObject.name;
            // Captured before the Add below, so it equals the index this record will have in
            // m_History.
            int characterIndex = m_History.Count;
            rectTransform.GetComponent<Button>().onClick.AddListener(() =>
            {
                parentRectTransform.GetChild(parentRectTransform.childCount - (m_SelectedIndex + 2)).GetComponent<Image>().color = Color.white;
                m_SelectedIndex = characterIndex;
                parentRectTransform.GetChild(parentRectTransform.childCount - (m_SelectedIndex + 2)).GetComponent<Image>().color = Color.green;
            });
            // Invoking the listener selects the new character at once: it whitens the previous
            // selection and turns the new button green.
            rectTransform.GetComponent<Button>().onClick.Invoke();
        }
        m_History.Add(characterHistoryData);
        return characterHistoryData;
    }

    private void UpdateHistory()
    {
        // Skips when there is no text box or no record yet at the selected index, such as before
        // any character has been found.
        if (m_HistoryText == null || m_History.Count <= m_SelectedIndex)
        {
            return;
        }
        m_HistoryText.text = m_History[m_SelectedIndex].ToString();
        // One line per entry plus one for the name. Example: 3 entries give 15.75 × 4 = 63.
        m_HistoryText.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LINE_HEIGHT * (m_History[m_SelectedIndex].m_StateHistory.Count + 1.0f));
    }
}
