using System.Collections.Generic;

/// <summary>
/// The user's progress in one challenge event, as the server sends it in EventProgress: the ids of
/// the challenge battles won and of those whose rewards were collected.
/// </summary>
public class ChallengeEventProgress
{
	public string eventID;
	public List<string> completed = new List<string>();
	public List<string> collected = new List<string>();

	public bool IsCompleted(string battleID)
	{
		return completed != null && completed.Contains(battleID);
	}

	public bool IsCollected(string battleID)
	{
		return collected != null && collected.Contains(battleID);
	}
}
