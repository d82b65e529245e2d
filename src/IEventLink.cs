/// <summary>
/// Exposes the event type it handles, setup from an ISchedulable, and an update call.
/// </summary>
public interface IEventLink
{
    System.Type eventType { get; }

    void SetupLinkObject(ISchedulable sched);

    void UpdateLinkObject();
}
