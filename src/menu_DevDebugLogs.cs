using UnityEngine;
using System.Collections.Generic;
using System;

public class menu_DevDebugLogs : GameMenu
{
	// Max length a single log message can be before it is truncated
	public const int MAX_MESSAGE_SIZE = 15000;
	
	// List of log messages received since the app started up
	private static List<LogMessage> s_LogsReceived;

	[SerializeField] private ScrollBox2 m_ScrollBox;
	[SerializeField] private GameObject m_ListItemPrefab;
	[SerializeField] private UnityEngine.UI.Button m_ClearFilterButton;
	[SerializeField] private FilterButton[] m_FilterButtons;
	[SerializeField] private GameObject m_FullMessageContainer;
	[SerializeField] private UnityEngine.UI.Text m_FullMessageText;

	private LogType? m_FilterType;

	private static menu_DevDebugLogs Instance { get; set; }

	[RuntimeInitializeOnLoadMethod]
	static void InitializeOnLoad()
	{
		// Starts before any scene loads so messages logged before this menu first opens are still
		// kept.
		s_LogsReceived = new List<LogMessage> ();
		Application.logMessageReceived += LogMessageReceived;
	}

	private static void LogMessageReceived(string condition, string stackTrace, LogType type)
	{
		LogMessage message = new LogMessage(condition, stackTrace, type);
		// Newest first; the list grows without bound for the life of the app.
		s_LogsReceived.Insert(0, message);

		// If we're showing it, add the new message
		if(menu_DevDebugLogs.Instance != null && menu_DevDebugLogs.Instance.isActiveAndEnabled)
		{
			// The static handler reaches the live menu through Instance, which is set in Awake and
			// cleared in OnDestroy.
			menu_DevDebugLogs.Instance.AddMessage(message);
		}
	}

	public static string GetLogMessageText(LogMessage message)
	{
		string messageText = string.Format("{0}\n{1}", message.Condition, message.StackTrace);
		if(messageText.Length > MAX_MESSAGE_SIZE)
		{
			// Example: a 20000-character message keeps its first 15000 characters plus the
			// truncation marker.
			messageText = messageText.Substring(0, MAX_MESSAGE_SIZE) + "\n...\n<truncated>";
		}

		return messageText;
	}

	void Awake()
	{
		Instance = this;
		m_FullMessageContainer.SetActive(false);

		m_ClearFilterButton.onClick.AddListener(OnClearFilterButtonClicked);

		for(int i = 0; i < m_FilterButtons.Length; i++)
		{
			LogType buttonType = m_FilterButtons[i].LogType;
			// Copy to a local so each listener captures its own button's type rather than the loop
			// variable.
			m_FilterButtons[i].Button.onClick.AddListener(() => { OnApplyFilterButtonClicked(buttonType); });
		}
	}

	void OnDestroy()
	{
		Instance = null;
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		// Using LazyLoad would break the ScrollBox since it relies on the scroll container to size the items,
		// when lazy loading it doesn't get any sizing info
		m_ListItemPrefab.SetActive(true);
		m_ScrollBox.AddItems<LogMessage>(s_LogsReceived, m_ListItemPrefab, /*LazyLoaded*/ false);
		m_ListItemPrefab.SetActive(false);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Items are rebuilt from s_LogsReceived on every enable, so clearing here avoids
		// duplicates.
		m_ScrollBox.Clear();
	}

	private void AddMessage(LogMessage message)
	{
		// Using LazyLoad would break the ScrollBox since it relies on the scroll container to size the items,
		// when lazy loading it doesn't get any sizing info
		m_ScrollBox.Insert<LogMessage>(0, message, m_ListItemPrefab, /*LazyLoaded*/ false);
	}

	private void OnClearFilterButtonClicked()
	{
		m_FilterType = null;
		m_ScrollBox.ClearFilter();
	}

	private void OnApplyFilterButtonClicked(LogType logtype)
	{
		m_FilterType = logtype;
		m_ScrollBox.ApplyFilter(ScrollBoxFilter);
	}

	private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
	{
		// With no filter every item is shown, including items that are not LogMessage.
		if(m_FilterType == null)
		{
			return true;
		}
		else
		{
			LogMessage message = dataSource as LogMessage;
			if(message == null)
			{
				return false;
			}
			
			return message.LogType == m_FilterType.Value;
		}
	}

	public void ShowFullMessage(LogMessage message)
	{
		m_FullMessageText.text = GetLogMessageText(message);

		// Any other LogType value leaves the previous text color in place.
		switch(message.LogType)
		{
		case LogType.Assert:
		case LogType.Error:
		case LogType.Exception:
			m_FullMessageText.color = Color.red;
			break;
		case LogType.Warning:
			m_FullMessageText.color = Color.yellow;
			break;
		case LogType.Log:
			m_FullMessageText.color = Color.white;
			break;
		}

		m_FullMessageContainer.SetActive(true);
	}

	/// <summary>
	/// Holds one received log entry as a ScrollBox2 data source, drawn by LogMessageListItem.
	/// </summary>
	public class LogMessage : ScrollBox2DataSource
	{
		public string Condition { get; private set; }
		public string StackTrace { get; private set; }
		public LogType LogType { get; private set; }

		public LogMessage(string condition, string stackTrace, LogType logType)
		{
			this.Condition = condition;
			this.StackTrace = stackTrace;
			this.LogType = logType;
		}

		public Type ListItemType ()
		{
			return typeof(LogMessageListItem);
		}
	}

	[Serializable]
	private class FilterButton
	{
		[SerializeField] private UnityEngine.UI.Button m_Button;
		[SerializeField] private LogType m_LogType = LogType.Log;
		public UnityEngine.UI.Button Button { get { return m_Button; } }
		public LogType LogType { get { return m_LogType; } }
	}
}
