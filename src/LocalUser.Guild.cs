using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// The part of LocalUser the guild's screens read: the guild gifts the player holds.
/// </summary>
public partial class LocalUser
{
	public List<GuildGift> GetGuildGifts()
	{
		return m_GuildGifts;
	}
}
