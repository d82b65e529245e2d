using System;
using System.Collections.Generic;

/// <summary>
/// The player's mailbox: the mail of the latest server answer that carried any, and an event for
/// whoever shows it.
/// </summary>
public static class MailManager
{
	public static event Action<List<Mail>> onMailUpdated;

	private static List<Mail> s_Mail;

	/// <summary>
	/// Null until an answer has carried the mailbox.
	/// </summary>
	public static List<Mail> GetMail()
	{
		return s_Mail;
	}

	public static void UpdateMail(Mail[] mail)
	{
		s_Mail = new List<Mail>(mail);
		if (onMailUpdated != null)
		{
			onMailUpdated(s_Mail);
		}
	}
}
