/*
 * Tracks account experience for the current user and raises level and experience events. AddExp
 * adds to the stored experience and calls SetLevel only when AccountLevelDB's level for the new
 * total exceeds the current level. It then reports progress toward the next level through
 * OnEXPUpdated. SetExp writes experience without raising any event.
 */
using DB;
using Core;

public class LevelManager {
    public delegate void levelUpdated(bool newLvl);
    /// <summary>
    /// Invoked every time a change in account level occurs.
    /// </summary>
    public static event levelUpdated OnLevelUpdate;

    //Whenever exp is updated
    public delegate void expUpdated(float expPercent);
	public static event expUpdated OnEXPUpdated;

    public static void AddExp(long amount) {
        // The comparison only fires on a rise, so a negative amount never lowers the level here.
        bool shouldSetLevel = AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp + amount) > BlitzHelper.currentUser.GetLevel();

        BlitzHelper.currentUser.exp += amount;

        if(shouldSetLevel) {
            SetLevel(AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp));
        }

        if(OnEXPUpdated != null) {
            OnEXPUpdated(AccountLevelDB.GetExpPctToNextLevel());
        }
    }
    
    public static void SetExp(long newExp) {
        BlitzHelper.currentUser.exp = newExp;
    }

    public static void SetLevel(int newLevel) {
        BlitzHelper.currentUser.SetLevel(newLevel);

        if(OnLevelUpdate != null) {
            // Listeners always receive true, even when SetLevel is called directly with a lower
            // level.
            OnLevelUpdate(true);
        }
    }


}
