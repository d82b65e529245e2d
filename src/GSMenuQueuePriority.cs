/// <summary>
/// Static table row holding a menu queue priority and an enabled flag.
/// </summary>
[System.Serializable]
public class GSMenuQueuePriority : GSStaticData<GSMenuQueuePriority>
{
	public int priority;
	public bool enabled;
}
