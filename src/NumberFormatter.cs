/// <summary>
/// Appends an English ordinal suffix: 101 becomes 101st and 23 becomes 23rd, but 111 becomes 111th
/// because 11, 12 and 13 modulo 100 always take "th"; zero and negative numbers get no suffix.
/// </summary>
public class NumberFormatter
{
    /// <summary>
    /// Solely for nice-to-have english language locale
    /// </summary>
    public static string AddOrdinal(int num)
    {
        if (num <= 0)
            return num.ToString();

        switch (num % 100)
        {
            case 11:
            case 12:
            case 13:
                return num + "th";
        }

        switch (num % 10)
        {
            case 1:
                return num + "st";
            case 2:
                return num + "nd";
            case 3:
                return num + "rd";
            default:
                return num + "th";
        }
    }
}
