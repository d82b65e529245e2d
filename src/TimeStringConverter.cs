/*
 * Turns a count of seconds into display text in one of three formats. Two formats show the two
 * largest nonzero units with localized unit suffixes; one of these also shows zero seconds instead
 * of nothing. The third format is a colon-separated hours:minutes:seconds clock.
 */
using I2.Loc;
using System.Text;
using UnityEngine;

public class TimeStringConverter
{
    /// <summary>
    /// The ShowZeros variant differs from dayHourMinSec_Letters only when there is no whole second
    /// left, where it yields zero seconds instead of an empty string.
    /// </summary>
    public enum timeFormat
    {
        // 4 gör 3d 6h; 2m 34s...
        dayHourMinSec_Letters,
        // 4 gör 12:05:02
        hourMinSec_Dashes,
        dayHourMinSec_Letters_ShowZeros
    }

    // IMPORTANT: Should not be mixed with DB timestamps (returns seconds not timestamp for UTC time)
    public static string SecToString(int secLeft, TimeStringConverter.timeFormat aFormat)
    {
        // TimeSpan splits the seconds into days, hours, minutes and seconds; e.g. 93784 gives 1
        // day, 2 h, 3 min, 4 s. Negative input gives negative parts, which fail every > 0 test
        // below.
        System.TimeSpan ts = new System.TimeSpan(0, 0, secLeft);
        var stT = new StringBuilder();

        #region timeFormat.dayHourMinSec_Letters and dayHourMinSec_Letters_ShowZeros
        if (aFormat == TimeStringConverter.timeFormat.dayHourMinSec_Letters || aFormat == TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros)
        {
            // Only the largest nonzero unit and the one after it are shown: 93784 s becomes the
            // day count 1 and the hour count 2, and minutes and seconds are dropped.
            if (ts.Days > 0)
            {
                stT.Append(ts.Days);
                stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Day);
                // Parts of a positive TimeSpan are never negative, so this test always passes and
                // the second unit is printed even when it is 0.
                if (ts.Hours >= 0)
                {
                    stT.Append(" ");
                    stT.Append(ts.Hours);
                    stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Hour);
                }
            }
            else if (ts.Hours > 0)
            {
                stT.Append(ts.Hours);
                stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Hour);
                if (ts.Minutes >= 0)
                {
                    stT.Append(" ");
                    // Minutes and seconds are padded to two digits; days and hours are not.
                    if (ts.Minutes < 10)
                    {
                        stT.Append('0');
                    }
                    stT.Append(ts.Minutes);
                    stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Minute);
                }
            }
            else if (ts.Minutes > 0)
            {
                if (ts.Minutes < 10)
                {
                    stT.Append('0');
                }

                stT.Append(ts.Minutes);
                stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Minute);
                if (ts.Seconds >= 0)
                {
                    stT.Append(" ");
                    if (ts.Seconds < 10)
                    {
                        stT.Append('0');
                    }
                    stT.Append(ts.Seconds);
                    stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Second);
                }
            }
            else if (ts.Seconds > 0)
            {
                if (ts.Seconds < 10)
                {
                    stT.Append('0');
                }
                stT.Append(ts.Seconds);
                stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Second);
            }
            else if(aFormat == TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros)
            {
                stT.Append("00");
                stT.Append(ScriptLocalization.TXT_SCRIPTS_Time_Second);
            }
        }

        #endregion

        else if (aFormat == TimeStringConverter.timeFormat.hourMinSec_Dashes)
        {
            // Each field is padded to two digits, but days are never shown, so hours wrap: 90000
            // seconds (1 day 1 h) prints 01:00:00, and negative input prints 00:00:00.
            if (ts.Hours > 0)
            {
                if (ts.Hours < 10)
                {
                    stT.Append('0');
                }
                stT.Append(ts.Hours);
                stT.Append(':');
            }
            else
            {
                stT.Append("00:");
            }
            if (ts.Minutes > 0)
            {
                if (ts.Minutes < 10)
                {
                    stT.Append('0');
                }
                stT.Append(ts.Minutes);
                stT.Append(':');
            }
            else
            {
                stT.Append("00:");
            }
            if (ts.Seconds > 0)
            {
                if (ts.Seconds < 10)
                {
                    stT.Append('0');
                }
                stT.Append(ts.Seconds);
            }
            else
            {
                stT.Append("00");
            }
        }

        // A format value outside the three handled ones leaves the builder empty.
        return stT.ToString();
    }

}
