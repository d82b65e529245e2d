using System;

/// <summary>
/// A letter in the player's mailbox, as the server sends it; readTS is 0 until it is read.
/// </summary>
[Serializable]
public class Mail
{
	public const int MYSTERIOUS_LETTER_ID = 1;

	public int mailID;
	public int readTS;
}
