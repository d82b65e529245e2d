/*
 * Builds one button per configured tester at startup. Each button is cloned from the sample
 * button, labelled with the tester's text type and wired to show that text through
 * BattleTextManager, either as screen text or as world text at the origin.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleTextTester : MonoBehaviour
{
	[System.Serializable]
	public class TextTypeTester
	{
		public bool m_ScreenScrolling = false;
		public string m_TextType = "default";
		public string m_Text = "test";

	}

	public Button m_SampleButton = null;
	public Toggle m_QueueToggle = null;

	public TextTypeTester[] m_Testers = new TextTypeTester[] { new TextTypeTester() };

	private void Start()
	{
		foreach(TextTypeTester tester in m_Testers)
		{
			Button newButton = Instantiate(m_SampleButton);
			newButton.gameObject.SetActive(true);
			// Passing false keeps the clone's local layout values when it moves under this
			// transform.
			newButton.transform.SetParent(transform, false);

			Text btnText = newButton.GetComponentInChildren<Text>();
			btnText.text = tester.m_TextType;

			string text = tester.m_Text;
			string textType = tester.m_TextType;

			// Empty text falls back to the upper-cased type, so type "crit" with no text shows
			// "CRIT".
			if(tester.m_Text.Length == 0)
			{
				text = textType.ToUpper();
			}

			if(tester.m_ScreenScrolling)
			{
				newButton.onClick.AddListener(() => 
				{
					// The screen position is passed as (0.5, 0.5) and the last argument as 0; the
					// world variant below uses Vector3.zero and two zeros.
					BattleTextManager.StartScreenText(new Vector2(0.5f, 0.5f), textType, 
						text, 0);
				});
			}
			else
			{
				newButton.onClick.AddListener(() => 
				{
					BattleTextManager.StartWorldText(Vector3.zero, textType, text, 
						0, 0); 
				});
			}
		}
	}
}
