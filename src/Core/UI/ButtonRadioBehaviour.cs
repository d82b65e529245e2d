using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
	/// <summary>
	/// A group of buttons of which at most one is selected: pressing one selects it (its button
	/// stops being interactable while selected), DeSelect leaves none selected.
	/// </summary>
	public class ButtonRadioBehaviour : MonoBehaviour
	{
		public Button[] m_RadioGroup = new Button[0];

		private int m_SelectedIndex = -1;

		/// <summary>
		/// -1 while none is selected.
		/// </summary>
		public int GetSelectedIndex()
		{
			return m_SelectedIndex;
		}

		public void DeSelect()
		{
			Select(-1);
		}

		private void Select(int index)
		{
			m_SelectedIndex = index;
			for (int i = 0; i < m_RadioGroup.Length; ++i)
			{
				m_RadioGroup[i].interactable = i != index;
			}
		}

		private void Awake()
		{
			for (int i = 0; i < m_RadioGroup.Length; ++i)
			{
				int index = i;
				m_RadioGroup[i].onClick.AddListener(() => Select(index));
			}
		}
	}
}
