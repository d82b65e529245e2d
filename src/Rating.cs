/*
 * Limits rating prompts to three within any rolling year per user. It keeps the last three rating
 * times as tick strings in PlayerPrefs, in slots 0 (oldest) to 2 (newest). The keys are the
 * prefix, the user ID (0 when nobody is logged in) and the slot index.
 */
using System;

using UnityEngine;

public class Rating
{
    private const int MAX_RATING_COUNT = 3;

    private const string RATING_COUNT_PREFS_KEY = "APP_RATING_COUNT_";

    /// <summary>
    /// Stored under the prefix plus the user ID with no slot suffix, so it is a separate key from
    /// the three rating-time slots.
    /// </summary>
    public static int RatingCount
    {
        get
        {
            int id = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
            return PlayerPrefs.GetInt(RATING_COUNT_PREFS_KEY + id, 0);
        }
        private set
        {
            int id = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
            PlayerPrefs.SetInt(RATING_COUNT_PREFS_KEY + id, value);
        }
    }

    /// <summary>
    /// An unused slot reads as 0 and always passes. Once all three slots hold times, a new rating
    /// is allowed only when the oldest is at least a year old.
    /// </summary>
    public static bool CanRate()
    {
        // See https://developer.apple.com/app-store/review/guidelines/#ratings-reviews
        long oneYearAgoTicks = DateTime.UtcNow.AddYears(-1).Ticks;

        // Since we store the last three ratings, we only need check the oldest (the first one)
        return oneYearAgoTicks >= GetRatingTime(0);
    }

    public static void Rate()
    {
        if (!CanRate())
            return;

        // Shifts the slots from [a, b, c] to [b, c, now], so a is dropped.
        for (int i = 0; i < MAX_RATING_COUNT - 1; ++i)
        {
            // Shift so the new rating overwrites the oldest one
            long value = GetRatingTime(i + 1);
            SetRatingTime(i, value);
        }
        SetRatingTime(MAX_RATING_COUNT - 1, DateTime.UtcNow.Ticks);
    }

    private static long GetRatingTime(int index)
    {
        string str = PlayerPrefs.GetString(GetPrefsKey(index), "0");
        return long.Parse(str);
    }

    private static void SetRatingTime(int index, long value)
    {
        PlayerPrefs.SetString(GetPrefsKey(index), value.ToString());
    }

    private static string GetPrefsKey(int index)
    {
        int id = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
        return RATING_COUNT_PREFS_KEY + id + "_" + index;
    }

    /// <summary>
    /// Writing 0 to every slot makes CanRate true again for this user.
    /// </summary>
    public static void ClearData()
    {
        for (int i = 0; i < MAX_RATING_COUNT; ++i)
        {
            SetRatingTime(i, 0);
        }
    }
}
