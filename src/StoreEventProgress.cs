/// <summary>
/// The user's progress in a store event, as the server sends it in EventProgress.
/// </summary>
public class StoreEventProgress
{
}
