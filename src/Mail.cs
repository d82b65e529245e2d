/// <summary>
/// A mail of the user's mailbox as the server sends it: its mail id and when it was read (0 while
/// unread).
/// </summary>
public class Mail
{
	/// <summary>
	/// The mail id of the mysterious letter, which the notifications point out until it is read.
	/// </summary>
	public const int MYSTERIOUS_LETTER_ID = 1;

	public int mailID;
	public int readTS;
}
