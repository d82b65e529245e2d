using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the debug log menu (menu_DevDebugLogs): the log's first line, coloured by its type.
/// Tapping the row shows the whole message (with its stack trace) in the menu.
/// </summary>
public class LogMessageListItem : MonoBehaviour, ScrollBox2ListItem<menu_DevDebugLogs.LogMessage>
{
	[SerializeField] private Text m_MessageText;
	[SerializeField] private Button m_Button;

	private menu_DevDebugLogs.LogMessage m_Message;

	public menu_DevDebugLogs.LogMessage message
	{
		get { return m_Message; }
	}

	void Awake()
	{
		m_Button.onClick.AddListener(OnClicked);
	}

	public void Setup(menu_DevDebugLogs.LogMessage data)
	{
		m_Message = data;
		string condition = data.Condition ?? string.Empty;
		int lineEnd = condition.IndexOf('\n');
		m_MessageText.text = lineEnd >= 0 ? condition.Substring(0, lineEnd) : condition;

		switch (data.LogType)
		{
		case LogType.Assert:
		case LogType.Error:
		case LogType.Exception:
			m_MessageText.color = Color.red;
			break;
		case LogType.Warning:
			m_MessageText.color = Color.yellow;
			break;
		default:
			m_MessageText.color = Color.white;
			break;
		}
	}

	private void OnClicked()
	{
		menu_DevDebugLogs menu = GetComponentInParent<menu_DevDebugLogs>();
		if (menu != null && m_Message != null)
		{
			menu.ShowFullMessage(m_Message);
		}
	}
}
