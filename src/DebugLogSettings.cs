/*
 * Exposes debug-log switches for chat, notifications and the battle system as static bools. Each
 * one reads GSDebugProperties by its string key on every access, and nothing is cached here, so a
 * property reflects the data at the moment it is read.
 */
using DB;

/// <summary>
/// Place to store debug settings for various parts of the game
/// </summary>
public static class DebugLogSettings {
    /// <summary>
    /// A flag is on only when the stored integer is exactly 1; 0, 2 or any other value reads as
    /// off.
    /// </summary>
    public static bool ChatLogs                             { get { return 1 == GSDebugProperties.ByIdAsInt("ChatLogs"); }}
    public static bool NotificationLogs                     { get { return 1 == GSDebugProperties.ByIdAsInt("NotificationLogs"); }}
    //Battle System
    public static bool BattleManagerGeneralLogs             { get { return 1 == GSDebugProperties.ByIdAsInt("BattleManager general logs"); } }
    public static bool BattleManagerInitializationLogs      { get { return 1 == GSDebugProperties.ByIdAsInt("BattleManager initialization logs"); } }
    public static bool BattleManagerWaveStartLogs           { get { return 1 == GSDebugProperties.ByIdAsInt("BattleManager wave start logs"); } }
    public static bool BattleManagerTurnOrderLogs           { get { return 1 == GSDebugProperties.ByIdAsInt("BattleManager turn order logs"); } }
    public static bool BattleManagerTimers                  { get { return 1 == GSDebugProperties.ByIdAsInt("BattleManager timers"); } }
    public static bool BattleCharacterGeneralLogs           { get { return 1 == GSDebugProperties.ByIdAsInt("BattleCharacter general logs"); } }
}
