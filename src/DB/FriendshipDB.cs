namespace DB
{
    /// <summary>
    /// Nothing in the game reads from this table; the restart (StartSceneManager) resets it with
    /// the other DB tables, and it holds nothing to drop.
    /// </summary>
    public static class FriendshipDB
    {
        public static void Reset()
        {
        }
    }
}
