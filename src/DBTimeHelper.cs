using UnityEngine;
using System;
using System.Diagnostics;

public class DBTimeHelper
{
	public static readonly string TIMED_KEY_PERIOD_PROPERTY = "timed key period";
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static long s_LoginTime = 0;
	public static bool initialized = false;
	/// <summary>
	/// Elapsed time since the last server sync is measured locally and added to the server's time.
	/// </summary>
	private static System.Diagnostics.Stopwatch s_LoginStopWatch = null;
	private static bool s_Dirty = false;

	static DBTimeHelper()
	{
		s_LoginStopWatch = new Stopwatch();
	}

	public static bool IsDirty()
	{
		return s_Dirty;
	}

	public static void Reset()
	{
	}

	public static void SetLoginTime(long aTime)
	{
		s_LoginTime = aTime;
		s_LoginStopWatch.Stop();
		s_LoginStopWatch.Reset();
		s_LoginStopWatch.Start();

		initialized = true;
	}

	// Transforms the logintime into the server time: login time from server + the time that elapsed on the stopwatch
	public static long GetCurrentDBTimestamp()
	{
		// Whole seconds only; e.g. login time 1000 with 2.7 s elapsed gives 1002.
		return s_LoginTime + (long)s_LoginStopWatch.Elapsed.TotalSeconds;
	}

	public static DateTime GetCurrentDBDateTime()
	{
		return ConvertToDateTime(GetCurrentDBTimestamp());
	}
	
	public static int GetSecsTillNextDay()
	{
		// Seconds left until the next UTC midnight.
		return (int)(NextUTCAlignedPeriod(86400) - GetCurrentDBTimestamp());
	}

	//Get timestamp for UTC midnight taking daily offset into account
	public static long NextUTCMidnightTimestamp(int offsetSeconds)
	{
		// Shifting back by the offset makes the day roll over at offsetSeconds past UTC midnight,
		// e.g. 3600 gives 01:00 UTC.
		long utcOffsetCurrentTimestamp = (GetCurrentDBTimestamp() - offsetSeconds);
		DateTime dt = ConvertToDateTime(utcOffsetCurrentTimestamp);

		DateTime tomorrow = dt.Date.AddDays(1);
		return GetCurrentDBTimestamp() + (long)(tomorrow - dt).TotalSeconds;
	}

	//Calculates how many seconds it will take before the timestamp
	public static float SecondsUntilTimestamp(long timestamp)
	{
		return timestamp - GetCurrentDBTimestamp();
	}

	//Get timestamp for last period of periodSeconds based on UTC midnight
	public static long LastUTCAlignedPeriod(long periodSeconds)
	{
		long epochOffset = ConvertToTimestamp(GetCurrentDBDateTime().Date);
		long offset = GetCurrentDBTimestamp() - epochOffset;
		// Integer division floors to the start of the current period; with a 3600 period at 05:20
		// UTC this yields 05:00.
		long periodOffset = (offset / periodSeconds) * periodSeconds;

		return OffsetUTCAlignedPeriod(epochOffset + periodOffset);
	}

	public static long OffsetUTCAlignedPeriod(long seconds)
	{
		long offsetValue = 0;
		return seconds + offsetValue;
	}

	public static long NextUTCAlignedPeriodByProperty(string property)
	{
		long periodSeconds = GSProperties.ByIdAsInt(property);
		return NextUTCAlignedPeriod(periodSeconds);
	}

	//Get timestamp for next period of periodSeconds based on UTC midnight
	public static long NextUTCAlignedPeriod(long periodSeconds)
	{
		return LastUTCAlignedPeriod(periodSeconds) + periodSeconds;
	}

	public static void UpdateTimeFromServer(System.Action onComplete)
	{
		// Send request to server to get updated time
		ServerManager.Instance.SendMSG_villageGetTime(
			delegate(ServerObjects.ServerObj_Response resp)
		 {
		 	// A zero or negative time leaves the clock and the dirty flag unchanged, but
		 	// onComplete is still called.
		 	if (resp.currentTime > 0)
		 	{
				UnityEngine.Debug.Log("Received time from server: " + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(resp.currentTime) + " UTC");

				s_LoginTime = resp.currentTime;

				// Restarting the stopwatch together with the new base time keeps the sum equal to
				// server time.
				s_LoginStopWatch.Stop();
				s_LoginStopWatch.Reset();
		 		s_LoginStopWatch.Start();
		 		
		 		// Mark time as good
		 		s_Dirty = false;
		 	}

		 	if (onComplete != null)
		 		onComplete();

		 }
	 );
	}

	public static void SetTimeDirty()
	{
		s_Dirty = true;
	}

	public static long ConvertToTimestamp(DateTime value)
	{
		return (long)(value - DBTimeHelper.Epoch).TotalSeconds;
	}

	public static DateTime ConvertToDateTime(long timestamp)
	{
		return DBTimeHelper.Epoch.AddSeconds(timestamp);
	}
}
