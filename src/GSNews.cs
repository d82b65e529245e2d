/*
 * News event row whose seen state is a key on the current user. MarkSeen asks the server to add
 * that key only when the user lacks it.
 */
using DarkTonic.MasterAudio;
using Core;

[System.Serializable]
public class GSNews : GSEvent<GSNews>
{
	public string scheduleItemID;
	public string rightText;
	public string bottomText;
	public int seenKey;

	public bool seen
	{
		get
		{
			if (BlitzHelper.currentUser == null)
				return false;
			return BlitzHelper.currentUser.HasKey(seenKey);
		}
	}
	
	public void MarkSeen()
	{
		if (BlitzHelper.currentUser == null)
			return;
		if (!BlitzHelper.currentUser.HasKey(seenKey))
		{
			ServerManager.Instance.SendMSG_addKey(seenKey, false);
		}
	}
}
