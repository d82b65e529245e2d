/*
 * Shows one guild's header details and member list, and lets the viewing player join, request to
 * join, leave, edit, or change other members' ranks. Setup builds a hidden member-options popup
 * and hides the header and buttons. It then fills them from members already on the Guild, or after
 * a server fetch. In both paths rows are populated before SetDataForGuild, so the edit privilege
 * found while populating decides the edit button in SetButtons. Row clicks go through the static
 * currentSelected into OnMemberClicked and the promote, demote, kick and profile handlers, and
 * Update closes the popups on clicks elsewhere. Pending join-request IDs are read from player
 * prefs in Setup and written back in OnMenuClose.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Events;

public partial class menu_GuildMembers : GameMenu, IGameMenu
{
    /// <summary>
    /// Orderings understood by SortByType; each one sorts descending by the named value.
    /// </summary>
    private enum SortType
    {
        Rank,
        Donations,
        Trophies,
        Event,
    }
    /// <summary>
    /// Set while populating rows, when the guild-leader entry is reached: true only if that entry's
    /// player is the current user.
    /// </summary>
    private bool isLeader;
    /// <summary>
    /// Becomes true in PopulateMembers when the current user's own entry has a rank value above
    /// 800. SetButtons reads it to show the edit button.
    /// </summary>
    private bool hasEditPrivilege;
    /// <summary>
    /// IDs of private guilds the player has asked to join. It round-trips through the
    /// "PendingGuildIds" prefs key as JSON: Setup reads it and OnMenuClose writes it.
    /// </summary>
    public List<int> pendingGuildApprovalIds = new List<int>();
    public GameObject guildMemberPrefab;
    public Transform guildMemberTransform;
    public GameObject joinButton;
    public GameObject requestJoinButton;
    public GameObject leaveButton;
    public GameObject editButton;
    public GuildMemberModify guildMemberModifyPrefab;
    public Text guildNameText;
    public Text guildLevelText;
    public Text guildTitanLevelText;
    public Text guildRankText;
    public Text guildMembersText;
    public Text guildType;
    public Text tagText;
    public Text languageText;
    public Text guildDescription;
    public SpriteSwapper guildProperty;
    public SpriteSwapper guildFlag;
    public SpriteSwapper guildTitanImage;

    public ScrollRect scrollRect;

    private Canvas canvas;
    /// <summary>
    /// Static, so it is shared by every instance of this menu. The promote, demote, kick, profile
    /// and popup handlers all act on whichever row it holds. Update resets it to null when a click
    /// lands away from rows and rank elements.
    /// </summary>
    public static GuildMemberItem currentSelected = null;
    /// <summary>
    /// Row components in display order. PopulateMembers only appends to it, so RefreshMembers must
    /// empty it first to avoid duplicate rows.
    /// </summary>
    public List<GuildMemberItem> guildMembers = new List<GuildMemberItem>();
    /// <summary>
    /// Once true, OnJoinClicked shows a pending tooltip instead of sending another request. It is
    /// set either by SetButtons finding the guild in the pending list, or by sending a request.
    /// </summary>
    private bool waitingForApproval;
    public CanvasGroup canvasGroup;

    public Transform m_FrameParent;
    /// <summary>
    /// Per-menu instance of the member-options popup, created in Setup under m_FrameParent and
    /// reused for every row click.
    /// </summary>
    private GuildMemberModify guildMemberModify;
    private GameObject gmm_guildMemberModifyGO;
    private Text gmm_modifyNameText;
    /// <summary>
    /// Optional leaderboard event. When set, members are ranked by its points, and
    /// GetLeaderboardPoints fetches fresh points for the guild.
    /// </summary>
    private GSLeaderboardEvent m_OverrideEvent;
    public GuildRankInfo guildRankInfo;
    private bool leadershipTransferAvailable;
    /// <summary>
    /// Guards UpdateMemberPoints. Point responses can arrive before the async member fetch has
    /// built the rows, so they wait on this flag.
    /// </summary>
    private bool m_MembersPopulated;
    private System.Action m_CloseCallback;
    private Guild guild;

    /// <summary>
    /// Maps a titan affinity to its sprite name. An affinity missing from this table leaves the
    /// titan image hidden in SetDataForGuild.
    /// </summary>
    public Dictionary<string, string> titanSprites = new Dictionary<string, string> ()
    { 
        { "Mirror", "guildgod_mirror" },
        { "Dark", "guildgod_dark" },
        { "Gaea", "guildgod_gaea" },
        { "Elemental", "guildgod_elemental" },
        { "Wyld", "guildgod_wyld" }
    };

    /// <summary>
    /// Entry point after the menu opens. Call it before the player interacts, because Update and
    /// the click handlers use the popup, canvas and guild that it sets.
    /// </summary>
    public void Setup(Guild guild, System.Action onCloseCallback = null, GSLeaderboardEvent overrideEvent = null)
    {
        m_CloseCallback = onCloseCallback;
        m_OverrideEvent = overrideEvent;

        m_MembersPopulated = false;

        // A fresh popup is instantiated on every Setup call. It starts inactive and is shown by
        // ZoopAnimation when a row is clicked.
        guildMemberModify = Instantiate(guildMemberModifyPrefab);
        guildMemberModify.transform.SetParent(m_FrameParent, false);
        guildMemberModify.gameObject.SetActive(false);

        gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
        // Its rect is used by Update to ignore clicks that fall inside the popup.
        gmm_guildMemberRect = guildMemberModify.m_RectTransform;
        gmm_modifyNameText = guildMemberModify.m_Playername;

        // Header texts, images and buttons stay hidden until SetDataForGuild has real guild data,
        // so no stale prefab values show while loading.
        guildNameText.gameObject.SetActive(false);
        guildLevelText.gameObject.SetActive(false);
        guildTitanLevelText.gameObject.SetActive(false);
        guildType.gameObject.SetActive(false);
        guildMembersText.gameObject.SetActive(false);
        guildProperty.gameObject.SetActive(false);
        guildTitanImage.gameObject.SetActive(false);
        guildDescription.gameObject.SetActive(false);
        guildFlag.gameObject.SetActive(false);
        joinButton.SetActive(false);
        requestJoinButton.SetActive(false);
        leaveButton.SetActive(false);
        editButton.SetActive(false);
        gmm_guildMemberModifyGO.SetActive(true);

        guildRankInfo.Initialize();
        guildRankInfo.gameObject.SetActive(false);

        // The whole menu stays invisible until data is ready. If guild is null, the early return
        // below leaves it at alpha 0.
        canvasGroup.alpha = 0;

        // Update reads canvas.worldCamera for its hit test, so a missing canvas is logged here.
        canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
        if(canvas == null)
        {
            Debug.LogError("Canvas is null!", null);
        }

        if (guild == null)
        {
            Debug.LogError("Guild is null!", null);
            return;
        }

        string pendingGuildIds = BlitzPlayerPrefs.GetString("PendingGuildIds", null);
        if (!string.IsNullOrEmpty(pendingGuildIds))
        {
            pendingGuildApprovalIds = JsonConvert.DeserializeObject<List<int>>(pendingGuildIds);
        }

        // A player who already belongs to a guild has no reason to keep pending requests, so the
        // saved list is dropped.
        if(BlitzHelper.currentUser.guild != null)
        {
            pendingGuildApprovalIds.Clear();
        }

        this.guild = guild;

        // When members are already loaded, everything is drawn at once. Otherwise the guild is
        // fetched by ID and drawn in the callback.
        if (guild.Members != null)
        {
            // Rows must be built before SetDataForGuild, because PopulateMembers sets
            // hasEditPrivilege, which SetButtons reads.
            RefreshMembers();
            SetDataForGuild();
            LoadingManager.Instance.HideSmallLoad();
            canvasGroup.alpha = 1;
        }
        else
        {
            GuildManager.Instance.GetGuildInfo(guild.guildInfo.guildID, true, (response) =>
            {
                // If the response has no member list, no rows are built, and the header still
                // shows with a member count of 0.
                if (response.guildMembers != null)
                {
                    guild.SetMembers(response.guildMembers);
                    RefreshMembers();
                }

                if (response.guildInfo != null)
                {
                    guild.PopulateFromGuildInfo(response.guildInfo);
                }

                SetDataForGuild();
                LoadingManager.Instance.HideSmallLoad();
                canvasGroup.alpha = 1;
            });
        }

        // Runs right after Setup, without waiting for the fetch above. OnMemberPointsReceived
        // therefore handles points that arrive before the rows exist.
        GetLeaderboardPoints();
    }

    /// <summary>
    /// Re-reads the current user's own guild from the server and redraws the header and buttons. It
    /// replaces this.guild with the user's guild object but does not rebuild member rows.
    /// </summary>
    public void RefreshGuildData()
    {
        GuildManager.Instance.GetLocalGuildInfo(false, true, false, false, false, (resp) =>
        {
            if (resp != null && resp.success)
            {
                Debug.Log("Received guild info response.\n" + resp.ToString(), null);
                if (resp.guildInfo != null)
                {
                    BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
                    if (resp.guildMembers != null)
                    {
                        // The member entries are copied into a new list, so later changes to the
                        // response list do not reach the stored guild info.
                        BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<ServerObjects.GuildMemberEntry>(resp.guildMembers);
                    }
                    this.guild = BlitzHelper.currentUser.guild;
                    SetDataForGuild();
                }
                // The leadership-transfer flag is forwarded whenever the response succeeds, even
                // when it carries no guild info.
                GuildManager.Instance.SetLeadershipTransfer(resp.leadershipTransferAvailable);
            }
        });
    }

    public override void CloseMenu()
    {
        // The close callback runs before the base close, while this menu is still in place.
        if (m_CloseCallback != null)
        {
            m_CloseCallback();
        }
       
        base.CloseMenu();
    }

    /// <summary>
    /// Fills every assigned header widget from guild.guildInfo and makes it visible, then refreshes
    /// the buttons. Widgets left unassigned are skipped.
    /// </summary>
    private void SetDataForGuild()
    {
        if(guildNameText != null)
        {
            guildNameText.gameObject.SetActive(true);
            guildNameText.text = guild.guildInfo.name;
        }
        
        if(guildTitanLevelText != null)
        {
            guildTitanLevelText.gameObject.SetActive(true);
            guildTitanLevelText.text = "Lv " + guild.guildInfo.currentTitanLvl;
		}
        if(guildLevelText != null)
        {
            guildLevelText.gameObject.SetActive(true);
            guildLevelText.text = guild.guildInfo.level.ToString();
		}
        if(guildType != null)
        {
            guildType.gameObject.SetActive(true);
            // guildType 0 means public. Any other value is shown as private, which matches
            // SetButtons, where 1 selects the request button.
            guildType.text = guild.guildInfo.guildType == 0 ? ScriptLocalization.TXT_SCRIPTS_GuildMembers_Public : ScriptLocalization.TXT_SCRIPTS_GuildMembers_Private;
		}
        if(guildMembersText != null)
        {
            guildMembersText.gameObject.SetActive(true);
            // Shows current over maximum members, for example 12 members with a limit of 30 gives
            // "12/30". A null member list counts as 0.
            guildMembersText.text = string.Format("{0}/{1}", guild.Members != null ? guild.Members.Count : 0, GSProperties.ByIdAsInt("guild max members"));
		}
		if(guildProperty != null && guild.Titan != null)
        {
            guildProperty.gameObject.SetActive(true);
            guildProperty.SetSprite(guild.Titan.affinityImage);
		}
		if(guildTitanImage != null && guild.Titan != null && titanSprites.ContainsKey(guild.Titan.affinity))
        {
            guildTitanImage.gameObject.SetActive(true);
            guildTitanImage.SetSprite(titanSprites[guild.Titan.affinity]);
		}
		if(guildDescription != null)
        {
            guildDescription.gameObject.SetActive(true);
            guildDescription.text = guild.guildInfo.description;
		}
		if(guildFlag != null)
        {
            guildFlag.gameObject.SetActive(true);
            guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(guild.guildInfo.flag));
		}
		if(languageText != null)
        {
            languageText.gameObject.SetActive(true);
            // The language value is used directly as an index into VillageManager's languages
            // collection.
            languageText.text = VillageManager.Instance.languages[guild.guildInfo.language];
        }

        SetButtons();
    }

    /// <summary>
    /// Only one of join or request-to-join is visible, and only to players without a guild. Leave
    /// and edit appear only when viewing the player's own guild, and edit also needs
    /// hasEditPrivilege.
    /// </summary>
    private void SetButtons()
    {
        bool isInGuild = BlitzHelper.currentUser.guild != null;

        joinButton.SetActive(!isInGuild && guild.guildInfo.guildType == 0);
        requestJoinButton.SetActive(!isInGuild && guild.guildInfo.guildType == 1);
        // This only marks the request as pending. It never clears a desaturation set earlier.
        if(pendingGuildApprovalIds.Contains(guild.guildInfo.guildID))
        {
            UIDesaturater.SetDesaturated(requestJoinButton, true);
            waitingForApproval = true;
        }
        leaveButton.SetActive(isInGuild && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID);
        editButton.SetActive(isInGuild && guild.guildInfo.guildID == BlitzHelper.currentUser.guild.guildInfo.guildID && hasEditPrivilege);
    }

    /// <summary>
    /// Builds one row per member. Rows are ordered by event score when there is an override or
    /// current tournament event, and by donation points otherwise. Each row gets a shared position
    /// number. Call it only through RefreshMembers, because rows are appended.
    /// </summary>
    private void PopulateMembers(List<GuildMember> members)
    {
        if (m_OverrideEvent != null)
        {
            // Override-event scores come from the locally cached leaderboard, so rows show
            // whatever points are cached at this moment.
            foreach (GuildMember member in members)
            {
                member.eventScore = LeaderboardEvent.GetEventPointsForUser(m_OverrideEvent.id, member.PlayerID);
            }
        }

        // Sorting by rank first and then by score relies on OrderByDescending being stable.
        // Members with equal scores stay ordered by higher rank first.
        List<GuildMember> orderedMembers = members.OrderByDescending(o => (int)o.MemberRank).ToList();
        if (m_OverrideEvent != null || TournamentEvent.currentEvent != null)
        {
            // sort by event score
            orderedMembers = orderedMembers.OrderByDescending(o => o.eventScore).ToList();
        }
        else
        {
            // sort by donation points
            orderedMembers = orderedMembers.OrderByDescending(o => o.guildPointsDonated).ToList();
        }

        // Positions work like dense ranks. The counter only rises when the score drops, or when
        // the score stays the same but the guild rank drops. Scores 50 (rank 900), 50 (rank 900),
        // 40 give positions 1, 1, 2.
        int rank = 0;
        // Both trackers start at int.MaxValue, so the first member normally starts at position 1.
        int lastRank = int.MaxValue;
        int lastScore = int.MaxValue;

        foreach (GuildMember guildMember in orderedMembers)
        {
            GameObject memberItem = Instantiate(guildMemberPrefab);
            memberItem.name = guildMember.Username;
            memberItem.transform.SetParent(guildMemberTransform, false);
            memberItem.transform.localScale = Vector3.one;

            GuildMemberItem guildMemberItem = memberItem.GetComponent<GuildMemberItem>();
            // Row clicks go to OnMemberClicked, which reads the static currentSelected for the
            // clicked member.
            guildMemberItem.clickCallback = OnMemberClicked;
            guildMemberItem.Initialize(guildMember, m_OverrideEvent);

            int relevantScoreToSortOn = 0;
            if(m_OverrideEvent != null || TournamentEvent.currentEvent != null)
            {
                relevantScoreToSortOn = guildMember.eventScore;
            }
            else
            {
                relevantScoreToSortOn = guildMember.guildPointsDonated;
            }

            if ((int)guildMember.MemberRank < lastRank || relevantScoreToSortOn < lastScore)
            {
                ++rank;
            }

            lastRank = (int)guildMember.MemberRank;
            lastScore = relevantScoreToSortOn;

            guildMemberItem.SetRanking(rank);

            guildMembers.Add(guildMemberItem);

            if (guildMember.MemberRank == GuildRank.GuildLeader)
            {
                isLeader = guildMember.PlayerID == BlitzHelper.currentUser.ID;
            }

            // The same rank threshold, above 800, unlocks the edit button in SetButtons.
            if(BlitzHelper.currentUser.ID == guildMember.PlayerID && (int)guildMember.MemberRank > 800)
            {
                hasEditPrivilege = true;
            }
        }

        // Lets UpdateMemberPointsCoroutine go ahead with applying event points.
        m_MembersPopulated = true;
    }

    /// <summary>
    /// Rebuilds all rows from guild.Members, which must not be null because PopulateMembers sorts
    /// it directly.
    /// </summary>
    public void RefreshMembers()
    {
        while (guildMembers.Count > 0)
        {
            GuildMemberItem toDestroy = guildMembers.Last();
            // Destroy only takes effect at the end of the frame, so the row is deactivated first
            // to hide it straight away.
            toDestroy.gameObject.SetActive(false);
            guildMembers.Remove(toDestroy);
            Destroy(toDestroy.gameObject);
        }

        PopulateMembers(guild.Members);
    }

    /// <summary>
    /// With enable true, the popup opens at the given position for currentSelected, so that field
    /// must already be set. Full management actions are offered only when the selected player is in
    /// the current user's own guild; anyone else gets the profile action only. With enable false,
    /// the popup just closes.
    /// </summary>
    public void OnMemberClicked(Vector3 position , bool enable)
    {
        if (enable)
        {
            if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelected.GetMember().PlayerID) != null)
            {
                guildMemberModify.InitializeGuildMember(
                    currentSelected.GetMember(),
                    OnProfileClicked,
                    OnDemote,
                    OnKick,
                    OnPromote);
            }
            else
            {
                guildMemberModify.InitializeNonMember(OnProfileClicked);
            }

            guildMemberModify.SetPosition(position);

            ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);

            if (gmm_modifyNameText != null)
            {
                gmm_modifyNameText.text = currentSelected.nameText.text;
            }
        }
        else
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// Hides the member popup while the list scrolls, so it does not stay at a position that no
    /// longer matches its row.
    /// </summary>
    public void OnScrollViewDragged(BaseEventData data)
    {
        if (guildMemberModify.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// Open guilds (type 0) are joined at once. For other guilds a request is sent and the guild ID
    /// is remembered as pending. A request that is already pending only shows a tooltip.
    /// </summary>
    public void OnJoinClicked()
    {
        if (waitingForApproval)
        {
            Tooltip.Get().OpenTooltip("GuildPendingJoin");
        }
        else
        {
            if (guild.guildInfo.guildType == 0)
            {
                GuildManager.Instance.GuildJoinOpen(guild.guildInfo.guildID,
                        (response) =>
                        {
                            if (response.success)
                            {
                                // A successful response with no positive joined ID leaves the
                                // user's guild unchanged, but the menu still closes below.
                                if (response.joinedGuildID > 0)
                                {
                                    // The viewed Guild object becomes the user's guild, and its
                                    // info is replaced with the server's copy.
                                    BlitzHelper.currentUser.guild = guild;
                                    BlitzHelper.currentUser.guild.guildInfo = response.guildInfo;
                                    BlitzHelper.currentUser.guildId = response.joinedGuildID;

                                    AnalyticsManager.Instance.GuildJoined(false);

                                    VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_GuildHub);
                                    VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, (menu) =>
                                    {
                                        menu.Setup();
                                    });

                                    QuestManager.Instance.OnGuildJoinedOrCreated();
                                }
                            }

                            // Runs after every join response, whether it succeeded or failed.
                            CloseMenu();
                        });
            }
            else
            {
                // The button is greyed out and the pending flag set before the server replies,
                // which prevents a second request in the meantime.
                UIDesaturater.SetDesaturated(requestJoinButton, true);
                waitingForApproval = true;

                GuildManager.Instance.GuildJoinRequest(guild.guildInfo.guildID, response =>
                {
                    if (response.success)
                    {
                        Tooltip.Get().OpenTooltip("JoinRequestConfirmed");
                        // Checking Contains first keeps each guild ID in the list only once.
                        if (!pendingGuildApprovalIds.Contains(guild.guildInfo.guildID))
                        {
                            pendingGuildApprovalIds.Add(guild.guildInfo.guildID);
                        }
                    }
                });
            }
        }
    }

    public void OnLeaveClicked()
    {
        PopupManager.Instance().NewYesNoPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_LeaveGuild, ScriptLocalization.TXT_SCRIPTS_GuildMembers_SureWantToLeave, OnLeaveConfirmed);
    }

    /// <summary>
    /// On a confirmed, successful leave, both guild menus close and all guild state on the current
    /// user is cleared: guild, ID, join-notification pref and gifts. Badges are then recounted.
    /// </summary>
    private void OnLeaveConfirmed(bool confirmed)
    {
        if (confirmed)
        {
            GuildManager.Instance.Leave(response =>
            {
                if (response.success)
                {
                    CloseMenu();
                    VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);

                    AnalyticsManager.Instance.GuildLeft();

                    BlitzHelper.currentUser.guild = null;
                    BlitzHelper.currentUser.guildId = 0;
                    BlitzPlayerPrefs.SetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, 0);
                    BlitzHelper.currentUser.SetGuildGifts(new List<ServerObjects.GuildGift>());

                    VillageManager.Instance.m_TrackingBadgeList.UpdateBadges();
                }
            });
        }
    }

    /// <summary>
    /// Opens the rank info panel only when it is hidden. Update closes it on a click outside.
    /// </summary>
    public void OnRankInfoClicked()
    {
        if (!guildRankInfo.gameObject.activeSelf)
        {
            ZoopAnimation.StartZoop(guildRankInfo.gameObject, true);
        }
    }

    RectTransform gmm_guildMemberRect;
    /// <summary>
    /// Closes both popups when a left click lands on nothing that handles it. Clicks inside the
    /// member popup, on a row named "GuildMemberItem", or on anything whose name contains "Rank"
    /// are left alone, so those elements can act on the click.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (Input.GetMouseButtonDown(0))
        {
            Debug.Log("GetMouseButtonDown(0)");
            if (RectTransformUtility.RectangleContainsScreenPoint(gmm_guildMemberRect, Input.mousePosition, canvas.worldCamera))
            {
                return;
            }
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            if (results.Count > 0)
            {
                foreach (var result in results)
                {
                    if (result.gameObject.name == "GuildMemberItem")
                    {
                        return;
                    }
                    else if (result.gameObject.name.Contains("Rank"))
                    {
                        return;
                    }
                }
            }
            
            // Clears the selection first, so later handlers do not act on a member whose popup has
            // closed.
            currentSelected = null;

            if (guildMemberModify.gameObject.activeSelf)
            {
                // When the popup was open, the row under the release must not treat the next
                // mouse-up as a new click and reopen it.
                GuildMemberItem.IgnoreNextMouseUp(true);
            }

            if (guildMemberModify.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
            }

            if (guildRankInfo.gameObject.activeSelf)
            {
                ZoopAnimation.StartZoop(guildRankInfo.gameObject, false);
            }
        }
    }

    /// <summary>
    /// Shows a short loading indicator, then opens the guild hub in edit mode and closes this menu.
    /// </summary>
    public void EditClicked()
    {
        LoadingManager.Instance.ShowSmallLoad(0.6f, () =>
        {
            VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, delegate(menu_GuildHub menu)
            {
                menu.Setup(menu_GuildHub.GuildHubType.Edit);
            });
            CloseMenu();
        });
    }

    /// <summary>
    /// Sets the selected member to the rank chosen in the popup's selector. The chosen rank must be
    /// numerically below the current user's own rank. The button stays disabled while the request
    /// is pending.
    /// </summary>
    public void OnPromote()
    {
        Button btn = guildMemberModify.promoteButton.GetComponentInChildren<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }

        GuildMember member = currentSelected.GetMember();
        GuildMember promotingMember = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && promotingMember != null)
        {
            GuildRank promotionRank = guildMemberModify.GetSelectedRank();

            // For example, a promoter with rank value 500 cannot hand out 500 or higher, so nobody
            // can raise another member to their own level.
            if ((int)promotionRank >= (int)promotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank);

                if (btn != null)
                {
                    btn.interactable = true;
                }
                return;
            }

            guildMemberModify.CloseRankSelector();
            GuildManager.Instance.AdjustRank(member.PlayerID, (int)promotionRank, (response) =>
            {
                if (response.success)
                {
                    if (btn != null)
                    {
                        btn.interactable = true;
                    }

                    GuildRank previousRank = member.MemberRank;
                    // The local member is updated only after the server confirms the change, so
                    // the row and popup match the stored rank.
                    member.MemberRank = promotionRank;

                    // Reuses promotionRank to hold the next rank up. The promote button stays
                    // visible only while that next rank would still be below the promoter's own
                    // rank.
                    promotionRank = Guild.GetNextHigherRank(member.MemberRank);
                    var gmi = guildMembers.FirstOrDefault(x => x.GetMember().PlayerID == member.PlayerID);
                    if (gmi != null)
                    {
                        gmi.rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
                    }


                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive((int)promotionRank < (int)promotingMember.MemberRank);

                    AnalyticsManager.Instance.GuildManagement((int)member.PlayerID, (int)previousRank, (int)member.MemberRank);
                    currentSelected.Initialize(member, m_OverrideEvent);
                }
            });
        }
    }

    /// <summary>
    /// Sets the selected member to the rank chosen in the popup's selector. Unlike promotion, the
    /// check compares the target's current rank with the demoter's rank, not the chosen rank.
    /// </summary>
    public void OnDemote()
    {
        Button btn = guildMemberModify.demoteButton.GetComponentInChildren<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }

        GuildMember member = currentSelected.GetMember();
        GuildMember demotingMember = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && demotingMember != null)
        {
            GuildRank demotionRank = guildMemberModify.GetSelectedRank();

            // A member at or above the demoter's own rank value cannot be demoted.
            if ((int)member.MemberRank >= (int)demotingMember.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank);
                if (btn != null)
                {
                    btn.interactable = true;
                }
                return;
            }
            guildMemberModify.CloseRankSelector();
            GuildManager.Instance.AdjustRank(member.PlayerID, (int)demotionRank, (response) =>
            {
                if (response.success)
                {
                    if (btn != null)
                    {
                        btn.interactable = true;
                    }
                    GuildRank previousRank = member.MemberRank;

                    member.MemberRank = demotionRank;

                    var gmi = guildMembers.FirstOrDefault(x => x.GetMember().PlayerID == member.PlayerID);
                    if (gmi != null)
                    {
                        gmi.rankText.text = menu_Guild.GetRankStringForRank(member.MemberRank);
                    }

                    // Demote is hidden once the member reaches Goblin. Promote is hidden only if
                    // the member is GuildLeader.
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive(member.MemberRank != GuildRank.GuildLeader);


                    AnalyticsManager.Instance.GuildManagement((int)member.PlayerID, (int)previousRank, (int)member.MemberRank);
                    currentSelected.Initialize(member, m_OverrideEvent);
                }
            });
        }
    }

    /// <summary>
    /// Stops a second kick flow from starting while a confirmation popup or kick request is still
    /// open.
    /// </summary>
    private bool kickInProgress = false;

    /// <summary>
    /// Removes the selected member after a rank check and a confirmation popup. Cancelling, or
    /// getting any server response, clears kickInProgress so the player can kick again.
    /// </summary>
    public void OnKick()
    {
        if (kickInProgress)
        {
            return;
        }

        Button btn = guildMemberModify.kickButton.GetComponentInChildren<Button>();
        if (btn != null)
        {
            btn.interactable = false;
        }
        kickInProgress = true;

        GuildMember member = currentSelected.GetMember();
        GuildMember tryingToKick = guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && tryingToKick != null)
        {
            // Only members whose rank value is below the kicker's can be kicked.
            if ((int)member.MemberRank >= (int)tryingToKick.MemberRank)
            {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKick, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKickHigherRank);

                kickInProgress = false;
                if (btn != null)
                {
                    btn.interactable = true;
                }
                return;
            }

            PopupManager.Instance().NewConfirmationPopup(
                ScriptLocalization.TXT_UI_GuildMenu_KickMember.ToUpper(),
                string.Format(ScriptLocalization.TXT_UI_GuildMenu_KickMemberConfirmation, member.Username),
                ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(),
                ScriptLocalization.TXT_UI_Generic_OKAY.ToUpper(),
                () =>
                {
                    kickInProgress = false;
                    if (btn != null)
                    {
                        btn.interactable = true;
                    }
                },
                () =>
                {
                    GuildManager.Instance.KickMember(member.PlayerID, (response) =>
                    {
                        kickInProgress = false;
                        if (response.success)
                        {
                            if (btn != null)
                            {
                                btn.interactable = true;
                            }

                            // Analytics records the change as moving from the member's current
                            // rank to 0.
                            AnalyticsManager.Instance.GuildManagement((int)member.PlayerID, (int)member.MemberRank, 0);
                            GuildMemberItem foundMemberItem = guildMembers.FirstOrDefault(x => x.GetMember().PlayerID == member.PlayerID);
                            if (foundMemberItem != null && foundMemberItem.gameObject != null)
                            {
                                Destroy(foundMemberItem.gameObject);
                                guildMembers.Remove(foundMemberItem);
                                // The member is removed from the current user's guild list.
                                // SetDataForGuild below reads this.guild's list for the count, so
                                // the count drops when both refer to the same guild.
                                BlitzHelper.currentUser.guild.Members.Remove(member);
                                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
                            }
                            SetDataForGuild();
                        }
                    });
                }, ColorConstants.buttonRed, ColorConstants.buttonYellow);
        }
    }

    /// <summary>
    /// Opens the profile of whichever member currentSelected holds.
    /// </summary>
    public void OnProfileClicked()
    {
        VillageManager.Instance.OpenPlayerProfile(currentSelected.GetMember().PlayerID);
    }

    public void OnPropertyClicked()
    {
        // Needs guild.Titan to be set. The affinity string is used as the tooltip key.
        Tooltip.Get().OpenTooltip(this.guild.Titan.affinity);
    }

    public override void OnMenuClose()
    {
        // Saves the pending request IDs so the next Setup can restore them.
        string json = JsonConvert.SerializeObject(pendingGuildApprovalIds);
        BlitzPlayerPrefs.SetString("PendingGuildIds", json);
        base.OnMenuClose();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }

    /// <summary>
    /// Only an override event triggers a fetch of per-member event points for this guild.
    /// </summary>
    private void GetLeaderboardPoints()
    {
        if (m_OverrideEvent != null)
        {
            ServerManager.Instance.SendMSG_GetEventPointsForGuildUsers(m_OverrideEvent.id, guild.guildInfo.guildID, OnMemberPointsReceived);
        }
    }

    /// <summary>
    /// Caches the points in LeaderboardEvent, then applies them to the rows. If the rows are not
    /// built yet, it waits on a coroutine until they are.
    /// </summary>
    private void OnMemberPointsReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success)
        {
            LeaderboardEvent.UpdateEntries(m_OverrideEvent.id, response);
            if (response.users != null)
            {
                if (m_MembersPopulated)
                {
                    UpdateMemberPoints(response.users);
                }
                else
                {
                    StartCoroutine(UpdateMemberPointsCoroutine(response.users));
                }
            }
        }
    }

    private IEnumerator UpdateMemberPointsCoroutine(List<ServerObjects.LeaderboardUser> users)
    {
        // WaitUntil checks the flag once per frame until PopulateMembers has finished.
        yield return new WaitUntil(() => m_MembersPopulated);

        UpdateMemberPoints(users);
    }

    /// <summary>
    /// Matches each leaderboard user to a row by user ID and updates that row's points text. Users
    /// with no row are skipped.
    /// </summary>
    private void UpdateMemberPoints(List<ServerObjects.LeaderboardUser> users)
    {
        for (int i = 0; i < users.Count; i++)
        {
            GuildMemberItem memberItem = guildMembers.Find(member => member.GetUserID() == users[i].userID);
            if (memberItem != null)
            {
                memberItem.UpdatePointsText(users[i].points);
            }
        }
    }

    /// <summary>
    /// Returns a new list sorted by the chosen key, leaving the input list unchanged. Only the
    /// default branch sorts twice: by donations, then stably by rank, so rank decides the order and
    /// donations break ties.
    /// </summary>
    List<GuildMember> SortByType(SortType sortType, List<GuildMember> members)
    {
        List<GuildMember> orderedMembers = members;
        switch (sortType)
        {
            case SortType.Donations:
                orderedMembers = orderedMembers.OrderByDescending(o => o.guildPointsDonated).ToList();
                break;
            case SortType.Event:
                orderedMembers = orderedMembers.OrderByDescending(o => o.eventScore).ToList();
                break;
            case SortType.Rank:
                orderedMembers = orderedMembers.OrderByDescending(o => (int)o.MemberRank).ToList();
                break;
            case SortType.Trophies:
                orderedMembers = orderedMembers.OrderByDescending(o => o.trophies).ToList();
                break;
            default:
                orderedMembers = orderedMembers.OrderByDescending(o => o.guildPointsDonated).ToList();
                orderedMembers = orderedMembers.OrderByDescending(o => (int)o.MemberRank).ToList();
                break;
        }
        return orderedMembers;
    }
}
