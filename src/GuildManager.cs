using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ServerObjects;

/// <summary>
/// The player's guild on the client side: sends the guild's messages (ServerManager.Guild.cs) and
/// keeps what their answers carry. The guild's feed, by id: the chat messages (the answer's
/// "guildChat" array, read from its rawJson), the activity logs, join requests and developer
/// messages, and the phase logs the event schedule adds; RebuildChatStack orders them by time into
/// the chat stack that menu_Guild shows (ChatStackSince). Also the player's unopened titan chests
/// (NextChest first) and whether the leadership may be taken over. An answer with errorCode 6 says
/// the player is in no guild.
/// </summary>
public class GuildManager : Singleton<GuildManager>
{
	/// <summary>
	/// One line of the chat stack: its id in its kind's dictionary, who it is about, its kind, its
	/// time (a DB timestamp) and the GSChatMessages row that draws it (null: the kind's first row).
	/// </summary>
	public class ChatEntry
	{
		public long m_id;
		public int m_UserId;
		public ChatType m_ChatType;
		public long m_ts;
		public string messageId;

		public ChatEntry(long id, int userID, ChatType chatType, long ts, string messageId)
		{
			m_id = id;
			m_UserId = userID;
			m_ChatType = chatType;
			m_ts = ts;
			this.messageId = messageId;
		}
	}

	public const int ERROR_NOT_IN_GUILD = 6;

	public Dictionary<long, GuildChatMessage> m_Messages = new Dictionary<long, GuildChatMessage>();
	public Dictionary<long, GuildActivityLog> m_GuildActivityLog = new Dictionary<long, GuildActivityLog>();
	public Dictionary<long, DeveloperMessages> m_DeveloperMessages = new Dictionary<long, DeveloperMessages>();
	public Dictionary<long, JoinRequest> m_JoinRequests = new Dictionary<long, JoinRequest>();

	private readonly Dictionary<long, GuildActivityLog> m_PhaseLogs = new Dictionary<long, GuildActivityLog>();
	private readonly Dictionary<long, long> m_JoinRequestTimes = new Dictionary<long, long>();
	private readonly List<ChatEntry> m_ChatStack = new List<ChatEntry>();
	private readonly List<GuildUnopenedChest> m_Chests = new List<GuildUnopenedChest>();
	private bool m_LeadershipTransferAvailable;
	private int m_FeedGuildID;

	public GuildUnopenedChest NextChest
	{
		get { return m_Chests.Count > 0 ? m_Chests[0] : null; }
	}

	public int ChestCount
	{
		get { return m_Chests.Count; }
	}

	public void AddChest(GuildUnopenedChest chest)
	{
		m_Chests.Add(chest);
	}

	public void SetChests(GuildUnopenedChest[] chests)
	{
		m_Chests.Clear();
		m_Chests.AddRange(chests);
	}

	/// <summary>
	/// The chest opened last (NextChest) is done with.
	/// </summary>
	public void ConsumeChest()
	{
		if (m_Chests.Count > 0)
		{
			m_Chests.RemoveAt(0);
		}
	}

	public void SetLeadershipTransfer(bool available)
	{
		m_LeadershipTransferAvailable = available;
	}

	public bool IsLeadershipTransferAvailable()
	{
		return m_LeadershipTransferAvailable;
	}

	/// <summary>
	/// The player's own guild: its info always, and what the flags ask for (the chat messages, join
	/// requests and developer messages; the members; the activity log; the unopened chests and the
	/// guild gifts; the members' trophies). Makes the player's Guild when he has none yet, and drops
	/// his guild id on errorCode 6.
	/// </summary>
	public void GetLocalGuildInfo(bool withMessages, bool withMembers, bool withActivityLog, bool withChests, bool withTrophies, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildGetInfo(withMessages, withMembers, withActivityLog, withChests, withTrophies, resp =>
		{
			LocalUser user = BlitzHelper.currentUser;
			if (resp.success && resp.guildInfo != null)
			{
				if (user.guild == null)
				{
					user.guild = new Guild();
				}
				user.guildId = resp.guildInfo.guildID;
				if (m_FeedGuildID != resp.guildInfo.guildID)
				{
					ClearGuild();
					m_FeedGuildID = resp.guildInfo.guildID;
				}
				if (withActivityLog)
				{
					m_GuildActivityLog.Clear();
				}
				if (resp.unopenedChests != null)
				{
					SetChests(resp.unopenedChests);
				}
				m_LeadershipTransferAvailable = resp.leadershipTransferAvailable;
				TakeFeed(resp);
			}
			else if (resp.errorCode == ERROR_NOT_IN_GUILD)
			{
				user.guildId = 0;
				ClearGuild();
			}
			Call(callback, resp);
		});
	}

	/// <summary>
	/// Another guild's info, with its members if asked.
	/// </summary>
	public void GetGuildInfo(int guildID, bool withMembers, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(guildID, withMembers, callback);
	}

	public void GuildJoinOpen(int guildID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildJoinOpen(guildID, resp =>
		{
			if (resp.success && resp.joinedGuildID > 0)
			{
				ClearGuild();
				m_FeedGuildID = resp.joinedGuildID;
			}
			Call(callback, resp);
		});
	}

	public void GuildJoinRequest(int guildID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildJoinRequest(guildID, callback);
	}

	/// <summary>
	/// On success the answer's guild and members (the new one among them) become the guild's, as
	/// menu_Guild.LoadGuildData takes them, and the open guild shows its count.
	/// </summary>
	public void AcceptJoinRequest(long requestID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildAcceptJoinRequest(requestID, resp =>
		{
			TakeMembers(resp);
			Call(callback, resp);
		});
	}

	// An answer's guild and members become the guild's (its donations among them), and the open guild shows them.
	private void TakeMembers(ServerObj_Response resp)
	{
		if (resp.success && resp.guildMembers != null && BlitzHelper.currentUser.guild != null)
		{
			BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
			BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<GuildMemberEntry>(resp.guildMembers);
			BlitzHelper.currentUser.guild.SetMembers(resp.guildMembers);
			menu_Guild menu = VillageManager.TryGetMenu<menu_Guild>();
			if (menu != null)
			{
				menu.cachedDonationPoints = 0;
				menu.RefreshGuildInfo();
			}
		}
	}

	public void RejectJoinRequest(long requestID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildRejectJoinRequest(requestID, callback);
	}

	public void RemoveJoinRequest(long requestID)
	{
		m_JoinRequests.Remove(requestID);
		RebuildChatStack();
	}

	public void AdjustRank(int memberID, int rank, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildAdjustRank(memberID, rank, callback);
	}

	/// <summary>
	/// On success the kicked member's activities leave the feed, as they leave the server's, and the
	/// answer's guild and members become the guild's, as after an accept.
	/// </summary>
	public void KickMember(int memberID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildKickMember(memberID, resp =>
		{
			TakeMembers(resp);
			if (resp.success)
			{
				foreach (long id in m_GuildActivityLog.Where(log => log.Value.userID == memberID).Select(log => log.Key).ToList())
				{
					m_GuildActivityLog.Remove(id);
				}
				RebuildChatStack();
			}
			Call(callback, resp);
		});
	}

	public void TransferLeadership(Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildTransferLeadership(callback);
	}

	public void Leave(Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildLeave(resp =>
		{
			if (resp.success)
			{
				ClearGuild();
			}
			Call(callback, resp);
		});
	}

	public void SendChatMessage(string message, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildSendChatMessage(message, callback);
	}

	/// <summary>
	/// The feed's lines after sinceID, and the pending join requests, added to the feed.
	/// </summary>
	public void GetLatestChatMessages(long sinceID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildGetChatMessages(sinceID, resp =>
		{
			if (resp.success)
			{
				TakeFeed(resp);
			}
			Call(callback, resp);
		});
	}

	/// <summary>
	/// Opens the chest the titan reached at titanExp; the caller consumes it (ConsumeChest) once
	/// its rewards are shown.
	/// </summary>
	public void OpenChest(int titanExp, int titanID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildOpenChest(titanExp, titanID, callback);
	}

	public void UnlockTitan(int titanID, Action<ServerObj_Response> callback)
	{
		ServerManager.Instance.SendMSG_GuildUnlockTitan(titanID, callback);
	}

	/// <summary>
	/// An event phase's line in the feed (GSRaidEvent); RebuildChatStack puts it in the stack.
	/// </summary>
	public void AddPhaseLog(GuildActivityLog log)
	{
		m_PhaseLogs[log.id] = log;
	}

	public GuildActivityLog GetLog(long id)
	{
		GuildActivityLog log;
		if (m_PhaseLogs.TryGetValue(id, out log) || m_GuildActivityLog.TryGetValue(id, out log))
		{
			return log;
		}
		return null;
	}

	/// <summary>
	/// The chat stack's lines after the one with that id (all of them for -1; an id gone from the stack,
	/// a join request answered, is followed by the server's later ids, the phase lines' hashed ids
	/// left out). An activity is held back while its member is not among the guild's members, as the
	/// server's feed shows only members' activities.
	/// </summary>
	public List<ChatEntry> ChatStackSince(long id)
	{
		int index = m_ChatStack.FindIndex(entry => entry.m_id == id);
		IEnumerable<ChatEntry> entries = index >= 0 || id == -1 ? m_ChatStack.Skip(index + 1) : m_ChatStack.Where(entry => entry.m_id > id && !m_PhaseLogs.ContainsKey(entry.m_id));
		Guild guild = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.guild : null;
		return entries.Where(entry => !IsActivity(entry) || (guild != null && guild.GetGuildMemberByID(entry.m_UserId) != null)).ToList();
	}

	/// <summary>
	/// Orders the feed into the chat stack, by time and then id. A player's message is his own or
	/// another's; a log's kind is its GSChatMessages row's type (messageId), else its activityType.
	/// </summary>
	public void RebuildChatStack()
	{
		int me = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.ID : 0;
		m_ChatStack.Clear();
		foreach (GuildChatMessage message in m_Messages.Values)
		{
			m_ChatStack.Add(new ChatEntry(message.id, message.userID, message.userID == me ? ChatType.messageOwn : ChatType.messageOther, message.ts, null));
		}
		foreach (GuildActivityLog log in m_GuildActivityLog.Values.Concat(m_PhaseLogs.Values))
		{
			GSChatMessages row = string.IsNullOrEmpty(log.messageId) ? null : GSStaticData<GSChatMessages>.ByID(log.messageId);
			m_ChatStack.Add(new ChatEntry(log.id, log.userID, row != null ? row.type : (ChatType)log.activityType, log.ts, log.messageId));
		}
		foreach (DeveloperMessages message in m_DeveloperMessages.Values)
		{
			m_ChatStack.Add(new ChatEntry(message.id, 0, ChatType.devMessage, message.ts, null));
		}
		foreach (JoinRequest request in m_JoinRequests.Values)
		{
			m_ChatStack.Add(new ChatEntry(request.requestID, request.userID, ChatType.joinRequested, m_JoinRequestTimes[request.requestID], null));
		}
		m_ChatStack.Sort((a, b) => a.m_ts != b.m_ts ? a.m_ts.CompareTo(b.m_ts) : a.m_id.CompareTo(b.m_id));
	}

	private bool IsActivity(ChatEntry entry)
	{
		switch (entry.m_ChatType)
		{
			case ChatType.messageOwn:
			case ChatType.messageOther:
			case ChatType.devMessage:
			case ChatType.joinRequested:
				return false;
			default:
				return !m_PhaseLogs.ContainsKey(entry.m_id);
		}
	}

	public override void Reset()
	{
		ClearGuild();
		m_PhaseLogs.Clear();
		base.Reset();
	}

	/// <summary>
	/// An answer's feed: the chat messages and logs join the feed; the join requests it carries are
	/// the pending ones, each timed when first seen.
	/// </summary>
	private void TakeFeed(ServerObj_Response resp)
	{
		JArray chat = string.IsNullOrEmpty(resp.rawJson) ? null : JObject.Parse(resp.rawJson)["guildChat"] as JArray;
		if (chat != null)
		{
			foreach (GuildChatMessage message in chat.ToObject<List<GuildChatMessage>>())
			{
				m_Messages[message.id] = message;
			}
		}
		foreach (GuildActivityLog log in resp.guildActivityLog ?? new GuildActivityLog[0])
		{
			m_GuildActivityLog[log.id] = log;
		}
		foreach (DeveloperMessages message in resp.developerMessages ?? new DeveloperMessages[0])
		{
			m_DeveloperMessages[message.id] = message;
		}
		if (resp.joinRequests != null)
		{
			m_JoinRequests.Clear();
			foreach (JoinRequest request in resp.joinRequests)
			{
				m_JoinRequests[request.requestID] = request;
				if (!m_JoinRequestTimes.ContainsKey(request.requestID))
				{
					m_JoinRequestTimes[request.requestID] = DBTimeHelper.GetCurrentDBTimestamp() - request.elapsedTime;
				}
			}
		}
		RebuildChatStack();
	}

	/// <summary>
	/// Forgets the guild's feed and chests (another guild, or none).
	/// </summary>
	private void ClearGuild()
	{
		m_Messages.Clear();
		m_GuildActivityLog.Clear();
		m_DeveloperMessages.Clear();
		m_JoinRequests.Clear();
		m_JoinRequestTimes.Clear();
		m_Chests.Clear();
		m_LeadershipTransferAvailable = false;
		m_FeedGuildID = 0;
		RebuildChatStack();
	}

	private static void Call(Action<ServerObj_Response> callback, ServerObj_Response resp)
	{
		if (callback != null)
		{
			callback(resp);
		}
	}
}
