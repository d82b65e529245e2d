/// <summary>
/// Notification kinds numbered 0 to 16; Inactive01 through Inactive06 take the consecutive values 4
/// to 9.
/// </summary>
public enum NotificationType
{
    None = 0,
    TimedKeyReady = 1,
    DailyRewardReady = 2,
    BrawlOver = 3,
    Inactive01 = 4,
    Inactive02 = 5,
    Inactive03 = 6,
    Inactive04 = 7,
    Inactive05 = 8,
    Inactive06 = 9,
    StaminaFull = 10,
    LeaveAppWithKeys = 11,
    LeaveAppWithUnclaimedGoals = 12,
    DailyGoalExpireWarning = 13,
    MysteriousLetter = 14,
    QuestComplete = 15,
    BrawlEnding = 16,
}
