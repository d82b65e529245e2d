/*
 * Schedules and cancels rich iOS notifications through the server, limiting scheduling per
 * notification type with an expiry time kept in PlayerPrefs.
 */
using System;
using UnityEngine;
using Core;
using ServerObjects;

public class PushNotifications: MonoBehaviour {
#region Constants

	const string PREF_KEY_BASE				= "PushNotification_";

#endregion // Constants

#region Variables

	/// <summary>
	/// Set by Init; controls whether cancellation is logged.
	/// </summary>
	bool m_ShowLogs;

#endregion // Variables

#region Methods

	public void Init( bool showLogs )
	{
		m_ShowLogs = showLogs;
	}

	public void ScheduleNotification( NotificationType notificationType, string message, string image, int periodSeconds )
	{
		// The stored value is the DateTime ticks at which the last scheduled notification fires; a
		// missing key reads as 0.
		long lastTriggeredDateTicks = Convert.ToInt64( PlayerPrefs.GetString( PREF_KEY_BASE + notificationType.ToString(), "0" ) );
		DateTime lastTriggeredDateTime = new DateTime( lastTriggeredDateTicks );

		// push notification was not scheduled or it is expired
		if( lastTriggeredDateTicks == 0L || lastTriggeredDateTime < DateTime.Now )
		{
			// Stores the new expiry before sending. Example: with periodSeconds 3600, any further
			// call for this type within the hour does nothing.
			PlayerPrefs.SetString( PREF_KEY_BASE + notificationType.ToString(), DateTime.Now.AddSeconds( periodSeconds ).Ticks.ToString() );

			ServerManager.Instance.SendMSG_scheduleRichIOSNotification( notificationType.ToString(), periodSeconds, message, image, ( ServerObj_Response obj ) =>
			{
			});
		}
	}

	public void CancelNotitfication( string scheduledNotificationID )
	{
		// An empty ID returns without a server call.
		if( Str.IsEmpty( scheduledNotificationID ) )
		{
			return;
		}

		if( m_ShowLogs )
		{
			Debug.Log( Str.Build( "PushNotificationManager.CancelNotification: Canceling notification with id \"", scheduledNotificationID, "\"." ) );
		}

		ServerManager.Instance.SendMSG_cancelRichIOSNotification( scheduledNotificationID, null );
	}

#endregion // Methods
}
