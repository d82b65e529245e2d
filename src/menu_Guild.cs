/*
 * Runs the guild screen: it shows the guild header and member count, a titan model that a
 * dedicated camera renders into a RawImage, the titan XP and donation progress bars, a chest
 * collection flow, and a scrolling log of chat and activity. Setup resets the widgets and the
 * prefab lookup, fills them from cached guild data, then LoadGuildData fetches fresh data and
 * fills them again on success. Update runs every frame. It reveals the canvas once both the titan
 * model and the guild info have loaded, polls the touch keyboard, polls the server for new chat on
 * a timer, keeps the log pinned to the bottom as it grows, and shows the chest button. Chat
 * entries go from GuildManager's chat stack through PopulateChat into GuildChatObject instances
 * kept in m_ChatObject, which the filter and rank-update methods walk later. Clicking a log entry
 * opens one shared GuildMemberModify panel, whose promote, demote and kick callbacks each check
 * ranks locally before asking the server.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class menu_Guild : GameMenu, IGameMenu {
    /// <summary>
    /// The despawn sequence plays when a chest is opened; the spawn sequence plays from
    /// ActivateChestButton while a chest is waiting.
    /// </summary>
    public UIAnimationSequence gauntletChestDespawnAnimation;
    public UIAnimationSequence gauntletChestSpawnAnimation;
    /// <summary>
    /// FadeOutChest fades the chest skeleton, and the reward sequence's close callback restores it
    /// to full alpha; the button skeleton is reset to a looping Idle animation at the same point.
    /// </summary>
    public SkeletonGraphic chestSkeletonGraphic;
    public SkeletonGraphic buttonSkeletonGraphic;
    /// <summary>
    /// DelayExplosion enables and restarts these two graphics with a burst animation named after
    /// the titan colour.
    /// </summary>
    public SkeletonGraphic explosionGraphic;
    public SkeletonGraphic floorGraphic;

    /// <summary>
    /// Setup instantiates this prefab under frameParent; the instance is the member panel shared by
    /// every log entry.
    /// </summary>
    public GuildMemberModify guildMemberModifyPrefab;
    GuildMemberModify guildMemberModify;
    GameObject gmm_guildMemberModifyGO;
    RectTransform gmm_guildMemberRect;
    /// <summary>
    /// OnActivityLogClicked writes the selected player's name into this text.
    /// </summary>
    Text gmm_modifyNameText;

    static readonly int kMAX_DONATION_LOGS = 3;
    /// <summary>
    /// Holds every chat object built by CreateChatObject. FilterActivityLog and
    /// UpdateRankOnAllChatMessages walk it. Setup destroys and clears its objects only when the
    /// player's guild ID has changed.
    /// </summary>
    private List<GuildChatObject> m_ChatObject = new List<GuildChatObject>();
    public Transform frameParent;

    float repeatTime = 5f;
    private float scrollBottomPosition = -0.2f;
    /// <summary>
    /// Setup sets this flag to true. Update clears it the first time the log content is taller than
    /// the viewport, after scrolling to the bottom.
    /// </summary>
    private bool needInitialScrollDown = true;

    /// <summary>
    /// While the touch keyboard is active, Update cuts its text to this length; for example, 150
    /// typed characters are cut to the first 140.
    /// </summary>
    private int chatCharacterLimit = 140;
    public Button gauntletChestButton;
    public GameObject donationArea;
    public GameObject titleBanner;
    public DonationsPopup donateTokenGO;

    /// <summary>
    /// Keyed by titan ID. LoadTitan indexes the dictionary directly, so any titan it loads must be
    /// one of these keys or the indexer throws.
    /// </summary>
    public Dictionary<int, string> titanBGColor = new Dictionary<int, string>() {
        { 295, "#2CB0FFFF" },
        { 296, "#2A722AFF" },
        { 297, "#633F00FF" },
        { 298, "#3A2A79FF" },
        { 299, "#974128FF" }
    };

    /// <summary>
    /// LateUpdate sizes the camera render texture from this rect's width, and rawImage displays
    /// that texture.
    /// </summary>
    public RectTransform rawImageRect;
    public RawImage rawImage;
    /// <summary>
    /// Update sets the alpha to 0 while the guild gods menu is open, and to 1 once the titan and
    /// the guild info have both loaded.
    /// </summary>
    public CanvasGroup canvasGroup;

    //Activity Log
    public Transform activityLogTransform;
    /// <summary>
    /// In a Unity ScrollRect, a verticalNormalizedPosition of 0 is the bottom and 1 is the top; the
    /// auto-scroll and the gradient toggles rely on this.
    /// </summary>
    public ScrollRect activityLogScrollRect;

    public Text titanName;
    public Text titanLevelText;
    public Text titanBonusText;
    public SpriteSwapper titanProperty;
    public Image titanBG;

    public GameObject leaderboardButton;
    public GameObject guildWarsButton;
    public GameObject borrowHeroesButton;
    /// <summary>
    /// Taken from guildInfo in PopupateGuildInfo and passed to the donation popup in
    /// DonateTokenClick; it stays null if the guild info never carried a bonus.
    /// </summary>
    private ServerObjects.DonationBonus m_DonationBonus;

    /// <summary>
    /// Setup sets this to true, so the first LateUpdate after it builds a fresh render texture from
    /// the rect size at that moment and then clears the flag.
    /// </summary>
    public bool m_RenderNotSetUp = true;

    public SpriteSwapper guildFlag;
    public Text guildName;
    /// <summary>
    /// Non-null while a keyboard opened by OnChatClicked is pending; Update polls it and sets it to
    /// null after sending.
    /// </summary>
    private TouchScreenKeyboard chatKeyboard;
    private string chatInput;

    //ui
    public GameObject titanChestCollectButton;
    /// <summary>
    /// The titan experience shown on the donation bar. UpdatePointsBar either replaces it or adds
    /// to it, depending on useAbsoluteValue.
    /// </summary>
    public int currentPoints;
    public Image progressBar;
    public Text progressText;
    public Text memberCountText;
    /// <summary>
    /// m_LastID is passed to ChatStackSince and moves forward to each built entry's id. Setup
    /// resets it to -1 when m_LastGuildID no longer matches the player's guild.
    /// </summary>
    long m_LastID = -1;
    int m_LastGuildID = -1;

    [SerializeField]
    private SpriteSwapper m_HeroImage;
    [SerializeField]
    private TooltipButton m_TT;

    private int lastChatMessageID;
    /// <summary>
    /// Adds up Time.deltaTime in Update; a chat poll fires once it exceeds guildChatUpdateTime, and
    /// then it goes back to 0.
    /// </summary>
    private float chatUpdateTimer;
    public int lastEntryId;
    public InputField input;
    public GameObject topGradient;
    public GameObject bottomGradient;
    /// <summary>
    /// Static. OnActivityLogClicked sets it when a log entry is opened, and the profile, promote,
    /// demote and kick handlers read it.
    /// </summary>
    public static int currentSelectedUserID;
    /// <summary>
    /// The log content height at the last auto-scroll; any growth past it scrolls the log to the
    /// bottom again.
    /// </summary>
    private float lastLogContentHeight;
    public int cachedDonationPoints;
    /// <summary>
    /// Update needs both guildInfoLoaded and titanLoaded to be true before it hides the small
    /// loading indicator and shows the canvas.
    /// </summary>
    private bool guildInfoLoaded;
    private bool titanLoaded;
    /// <summary>
    /// Holds a successful OpenChest response until the reward sequence reads it; the sequence's
    /// close callback clears it.
    /// </summary>
    private ServerObjects.ServerObj_Response currentResponse;

    /// <summary>
    /// Entries of these types count as chat for filtering, and every other type counts as an
    /// activity.
    /// </summary>
    private List<ChatType> m_ChatFilterTypes = new List<ChatType>() //List of chat types to decide how to filter them
    {
        ChatType.devMessage,
        ChatType.messageOther,
        ChatType.messageOwn
    };

    public List<GuildChatObject> m_ChatPrefabs = new List<GuildChatObject>(); //List of all possible chat object prefabs
    /// <summary>
    /// Keyed by prefab name. CreateChatObject indexes it with the prefab name from the chat message
    /// data, so every such name must appear in m_ChatPrefabs.
    /// </summary>
    private Dictionary<string, GuildChatObject> m_ChatPrefabsDictionary = new Dictionary<string, GuildChatObject>(); //Dictionary of all the prefabs used for lookup

    private int id = 295;

    /// <summary>
    /// Clears the guild gift, chat and chest alerts and hides widgets that are shown again once
    /// data arrives. It then builds the prefab lookup, creates the member panel, fills from the
    /// cached guild and asks the server for fresh data.
    /// </summary>
    public void Setup() {
        AlertManager.Unnotify(19, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(AlertManager.NOTIFICATION_ID_FOR_GUILD_CHAT_MESSAGE, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChatMessage);
        AlertManager.Unnotify(20, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);

        // Makes LateUpdate rebuild the camera render texture for this opening of the menu.
        m_RenderNotSetUp = true;

        input.gameObject.SetActive(false);

        gauntletChestButton.gameObject.SetActive(false);
        titanProperty.gameObject.SetActive(false);
        titanName.gameObject.SetActive(false);
        titanLevelText.gameObject.SetActive(false);
        titanBG.gameObject.SetActive(false);
        titanBonusText.gameObject.SetActive(false);

        guildName.gameObject.SetActive(false);
        guildFlag.gameObject.SetActive(false);

        progressBar.fillAmount = 0;
        progressText.text = string.Empty;

        //Set up the dictionary
        for (int i = 0; i < m_ChatPrefabs.Count; ++i) {
            if (!m_ChatPrefabsDictionary.ContainsKey(m_ChatPrefabs[i].name)) {
                m_ChatPrefabsDictionary.Add(m_ChatPrefabs[i].name, m_ChatPrefabs[i]);
            } else {
                m_ChatPrefabsDictionary[m_ChatPrefabs[i].name] = m_ChatPrefabs[i];
            }
        }

        guildMemberModify = Instantiate(guildMemberModifyPrefab);
        guildMemberModify.transform.SetParent(frameParent, false);
        guildMemberModify.gameObject.SetActive(false);

        gmm_guildMemberModifyGO = guildMemberModify.modifyGO;
        gmm_guildMemberRect = guildMemberModify.m_RectTransform;
        gmm_modifyNameText = guildMemberModify.m_Playername;

        //We're already in a guild, set up the guild UI
        if (BlitzHelper.currentUser.guild != null) {
            PopupateGuildInfo();
        }

        LoadGuildData();

        // If the event tournament menu is open as well, ReSetup is called on it.
        if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_EventTournament)) {
            VillageManager.Instance.GetMenu<menu_EventTournament>(VillageManager.MenuType.Menu_EventTournament).ReSetup();
        }
        UIDesaturater.SetDesaturated(guildWarsButton, true);
        UIDesaturater.SetDesaturated(borrowHeroesButton, true);
        needInitialScrollDown = true;

        AlertManager.Get().ClearNotification(AlertManager.NOTIFICATION_ID_FOR_GUILD_JOINED, AlertManager.AlertType.New, AlertManager.AlertCategory.GuildJoined, true);

        // A different guild ID means the existing log objects belong to another guild, so they are
        // destroyed and m_LastID is reset, letting the log be built again.
        if (m_LastGuildID != BlitzHelper.currentUser.guildId) {
            m_LastGuildID = BlitzHelper.currentUser.guildId;
            m_LastID = -1;
            for (int i = 0; i < m_ChatObject.Count; i++) {
                Destroy(m_ChatObject[i].gameObject);
            }
            m_ChatObject.Clear();
        }
    }

    /// <summary>
    /// Releases any previous target texture, then builds one with a 24-bit depth buffer, as wide as
    /// the rect and 0.85 times as tall as it is wide. For example, an 800-unit-wide rect gives 800
    /// by 680.
    /// </summary>
    void LateUpdate() {
        if (m_RenderNotSetUp) {
            if (VillageManager.Instance.menuGuildCamera.targetTexture != null) {
                VillageManager.Instance.menuGuildCamera.targetTexture.Release();
            }
            VillageManager.Instance.menuGuildCamera.targetTexture = new RenderTexture((int)rawImageRect.rect.width, (int)(rawImageRect.rect.width * 0.85f), 24);
            rawImage.texture = VillageManager.Instance.menuGuildCamera.targetTexture;
            VillageManager.Instance.SetGuildCamera(true);
            m_RenderNotSetUp = false;
        }
    }

    /// <summary>
    /// Assumes that the current user's guild and its guildInfo are set, because both are read
    /// without checks. The header and member count are always refreshed; with didTitanChange, it
    /// also refreshes the level text, both bars and the titan model.
    /// </summary>
    public void RefreshGuildInfo(bool didTitanChange = false) {
        if (didTitanChange) {
            titanLevelText.text = "Lv " + BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl;
            UpdatePointsBar(BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl, BlitzHelper.currentUser.guild.guildInfo.currentTitanExp, false, true);
            SetTitanXPBar(BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl, BlitzHelper.currentUser.guild.guildInfo.currentTitanExp);
            LoadTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
        }

        SetGuildHeader(BlitzHelper.currentUser.guild.guildInfo.name, BlitzHelper.currentUser.guild.guildInfo.flag);
        SetMemberAndPointText(BlitzHelper.currentUser.guild.guildInfo.numMembers, GSProperties.ByIdAsInt("guild max members"), BlitzHelper.currentUser.guild.guildInfo.currentTitanExp);
    }

    /// <summary>
    /// Does nothing without guildInfo. Otherwise it fills the header, the counts, the level and
    /// both bars, appends any new chat, and shows the donation bonus hero with its tooltip.
    /// </summary>
    public void PopupateGuildInfo() {
        Guild guild = BlitzHelper.currentUser.guild;
        //Sanity check to avoid error
        if (guild.guildInfo == null) {
            return;
        }

        SetGuildHeader(guild.guildInfo.name, guild.guildInfo.flag);
        SetMemberAndPointText(guild.guildInfo.numMembers, GSProperties.ByIdAsInt("guild max members"), guild.guildInfo.currentTitanExp);

        titanLevelText.text = "Lv " + guild.guildInfo.currentTitanLvl;

        UpdatePointsBar(guild.guildInfo.currentTitanLvl, guild.guildInfo.currentTitanExp, false, true);
        SetTitanXPBar(guild.guildInfo.currentTitanLvl, guild.guildInfo.currentTitanExp);

        //Do not need to load again if the same guild
        if (currentTitanID != guild.guildInfo.guildTitanID) {
            LoadTitan(guild.guildInfo.guildTitanID);
        }

        PopulateChat();

        // The bonus item ID is looked up as a hero token; if no character matches, the icon and
        // tooltip keep their earlier values and an error is logged.
        if (guild.guildInfo.donationBonus != null) {
            m_DonationBonus = guild.guildInfo.donationBonus;
            var character = GSCharacter.ByTokenID(m_DonationBonus.itemID);
            if (character != null) {
                var iconName = character.image;
                m_HeroImage.SetSprite(iconName);
                m_TT.SetCustomTooltipWithHeroToken(LocUtil.Localize("Text_ToolTip_Bonus_Title"), LocUtil.Localize("Text_ToolTip_Bonus_Desc", character.localizedName), character.id);
            } else {
                Debug.LogError("Missing GSCharacter for itemID " + m_DonationBonus.itemID);
            }
        }
    }

    public void LoadGuildData() {
        // A null response is ignored.
        GuildManager.Instance.GetLocalGuildInfo(true, true, true, true, true, (ServerObjects.ServerObj_Response resp) => {
            if (resp != null) {
                // For error code 6, the cached guild is cleared, the guild hub opens in Create
                // mode and this menu closes. The success branch below is still checked afterwards.
                if (resp.errorCode == 6) {
                    BlitzHelper.currentUser.guild = null;
                    Debug.Log("Closing menu)Guild errorCode 6");
                    VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu_GuildHub menu) => {
                        menu.Setup(menu_GuildHub.GuildHubType.Create);
                    });
                    CloseMenu();
                }
                if (resp.success) {
                    Debug.Log("Received guild info response.\n" + resp);
                    if (resp.guildInfo != null) {
                        BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);

                        // Populate guild members
                        if (resp.guildMembers != null) {
                            // Copies the response's list into a new list, so the guild info does
                            // not share the response's list object.
                            BlitzHelper.currentUser.guild.guildInfo.guildMembers = new List<ServerObjects.GuildMemberEntry>(resp.guildMembers);
                        }

                        PopupateGuildInfo();
                    }

                    // Show if the user has any items from the guild chest to accept
                    if (resp.gGifts != null) {
                        // Uses the same alert ID and category that Setup clears, so the gift badge
                        // shows the server's current gift count.
                        AlertManager.Notify(19, resp.gGifts.Count, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
                    }

                    if (resp.guildMembers != null) {
                        BlitzHelper.currentUser.guild.SetMembers(resp.guildMembers);
                    }

                    PopulateChat();

                    // Populated the guild data
                    if (resp.guildInfo == null) {
                        CloseMenu();
                    }
                    // Send guild ID for join notification
                    else {
                        BlitzPlayerPrefs.SetInt(LoginManager.GUILD_ID_FOR_JOIN_NOTIFICATION, resp.guildInfo.guildID);
                    }

                    GuildManager.Instance.SetLeadershipTransfer(resp.leadershipTransferAvailable);
                    // Together with titanLoaded, this lets Update reveal the canvas.
                    guildInfoLoaded = true;
                } else {
                    Debug.LogError("GetGuildInfo failed response false");
                }
            }
        });
    }

    /// <summary>
    /// After the end of the frame, rebuilds the render texture at the rect's full width and height,
    /// rather than the 0.85 width ratio that LateUpdate uses.
    /// </summary>
    IEnumerator WaitAFrame() {
        yield return new WaitForEndOfFrame();
        if (VillageManager.Instance.menuGuildCamera.targetTexture != null) {
            VillageManager.Instance.menuGuildCamera.targetTexture.Release();
        }
        VillageManager.Instance.menuGuildCamera.targetTexture = new RenderTexture((int)rawImageRect.rect.width, (int)rawImageRect.rect.height, 24);
        rawImage.texture = VillageManager.Instance.menuGuildCamera.targetTexture;
        VillageManager.Instance.SetGuildCamera(true);
    }

    public int currentTitanID;

    public Image titanXPImage;
    GameObject currentTitanGO = null;

    /// <summary>
    /// Placement entries for each titan, matched on PositionData.id in LoadTitan; the camera
    /// entries also carry the orthographic size.
    /// </summary>
    public PositionData[] titanValues;
    public PositionData[] cameraValues;

    /// <summary>
    /// Unloads the previous model and destroys its GameObject, places the camera, loads the new
    /// model asynchronously and then refreshes the titan labels and background. The camera entry is
    /// read without a null check, so each titan ID needs a cameraValues entry.
    /// </summary>
    public void LoadTitan(int id) {
        MenuModelLoader.Unload3DModel(currentTitanID);
        currentTitanID = id;

        if (currentTitanGO != null) {
            Destroy(currentTitanGO);
        }

        float scale = 1.0f;

        // FirstOrDefault returns null for these class entries when no ID matches; only the titan
        // entry is checked for null.
        var foundTitanPosition = titanValues.Where(x => x.id == id).FirstOrDefault();
        var foundCameraPosition = cameraValues.Where(x => x.id == id).FirstOrDefault();

        // Set camera position
        VillageManager.Instance.menuGuildCamera.transform.position = foundCameraPosition.pos;
        VillageManager.Instance.menuGuildCamera.transform.rotation = Quaternion.Euler(foundCameraPosition.rot);
        VillageManager.Instance.menuGuildCamera.orthographicSize = foundCameraPosition.size;

        if (foundTitanPosition != null) {
            MenuModelLoader.Load3DModel(
                id, null,
                foundTitanPosition.pos, Quaternion.Euler(foundTitanPosition.rot), scale,
                VillageManager.Instance.menuGuildCamera, gameObject,
                (go) => {
                    // Set before the null check, so a load that returns no object still counts as
                    // loaded for Update's reveal.
                    titanLoaded = true;
                    if (go) {
                        Core.Util.SetLayer(go, LayerMask.NameToLayer("character layer"));
                        currentTitanGO = go;
                        // The scale is also applied here, after the load, as the model's local
                        // scale.
                        go.transform.localScale = new Vector3(scale, scale, scale);
                    }
                }
            );
        } else {
            Debug.LogError("LoadTitan position data not found!");
        }

        if (BlitzHelper.currentUser.guild != null) {
            if (BlitzHelper.currentUser.guild.Titan != null) {
                Debug.Log("Refreshing Titan Data on Menu_Guild");
                titanProperty.gameObject.SetActive(true);
                titanName.gameObject.SetActive(true);
                titanLevelText.gameObject.SetActive(true);
                titanBonusText.gameObject.SetActive(true);
                // The bonus text comes from the passive bonus for this titan at the guild's
                // current level.
                SetTitanBonusText(titanBonusText, BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);
                if (titanProperty != null) {
                    titanProperty.SetSprite(BlitzHelper.currentUser.guild.Titan.affinityImage);
                    titanProperty.gameObject.AddComponent<TooltipButton>().SetTooltip(BlitzHelper.currentUser.guild.Titan.affinity);
                }

                if (titanName != null) {
                    titanName.text = BlitzHelper.currentUser.guild.Titan.localizedDisplayName.ToUpper();
                }
            }
        }

        titanBG.gameObject.SetActive(true);
        // Throws if the ID is not a key of titanBGColor.
        titanBG.color = ColorConstants.FromHex(titanBGColor[id]);
    }

    /// <summary>
    /// The order of work each frame is canvas visibility, then keyboard input, then chat polling,
    /// then auto-scroll and gradients, then the chest state.
    /// </summary>
    void Update() {
        if (VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildGods))
        {
            canvasGroup.alpha = 0f;
        }
        else
        {
            if (titanLoaded && guildInfoLoaded)
            {
                Singleton<LoadingManager>.Instance.HideSmallLoad();
                canvasGroup.alpha = 1f;
            }
        }

        if (chatKeyboard != null) {
            // A finished, non-cancelled keyboard sends its trimmed text once; then the reference
            // is dropped so it is not sent again.
            if (chatKeyboard.done && !chatKeyboard.wasCanceled) {
                var fixedText = FilterBullshit(chatKeyboard.text);
                SendChatMessage(fixedText);
                chatKeyboard = null;
            } else if (chatKeyboard.active && chatKeyboard.text.Length > chatCharacterLimit) {
                chatKeyboard.text = chatKeyboard.text.Substring(0, chatCharacterLimit);
            }
        }

        chatUpdateTimer += Time.deltaTime;

        if (chatUpdateTimer > BlitzHelper.currentUser.guildChatUpdateTime) {
            chatUpdateTimer = 0;
            // lastChatMessageID is passed to the request, and whatever the reply is, PopulateChat
            // then builds any new entries from GuildManager's chat stack.
            GuildManager.Instance.GetLatestChatMessages(lastChatMessageID, (ServerObjects.ServerObj_Response resp) => {
                PopulateChat();
            });
        }

        // Initial scroll down
        if ((needInitialScrollDown && activityLogScrollRect.content.rect.height > activityLogScrollRect.viewport.rect.height) ||
            (activityLogScrollRect.content.rect.height > lastLogContentHeight)) {
            activityLogScrollRect.verticalNormalizedPosition = 0;
            needInitialScrollDown = false;
            lastLogContentHeight = activityLogScrollRect.content.rect.height;
        }

        // Near the top (above 0.95), the top gradient is hidden; near the bottom (below 0.05), the
        // bottom gradient is hidden. In between, both are shown. In the two end branches, the
        // other gradient keeps its current state.
        if (activityLogScrollRect.verticalNormalizedPosition > 0.95f) {
            topGradient.SetActive(false);
        } else if (activityLogScrollRect.verticalNormalizedPosition < 0.05f) {
            bottomGradient.SetActive(false);
        } else {
            topGradient.SetActive(true);
            bottomGradient.SetActive(true);
        }

        // Checked every frame: while GuildManager holds a chest, the chest button is shown and the
        // donation area is hidden.
        if (GuildManager.Instance.NextChest != null) {
            SetChestReadyToOpen();
        } else {
            donationArea.SetActive(true);
        }
    }

    /// <summary>
    /// Trims only leading and trailing CR and LF characters; newlines inside the text and
    /// surrounding spaces are kept. For example, "hi\n" becomes "hi".
    /// </summary>
    private string FilterBullshit(string raw) {
        var filteredWithoutNewLine = raw.Trim(new char[] { '\n', '\r' });
        return filteredWithoutNewLine;
    }

    void SetChestReadyToOpen() {
        ActivateChestButton();
        donationArea.SetActive(false);
    }

    /// <summary>
    /// Each widget is optional; a null reference just skips that part.
    /// </summary>
    public void SetGuildHeader(string name, int flagId) {
        if (guildName != null) {
            guildName.gameObject.SetActive(true);
            guildName.text = name;
        }
        if (guildFlag != null) {
            guildFlag.gameObject.SetActive(true);
            guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(flagId));
        }
    }

    /// <summary>
    /// Builds an object for each entry that ChatStackSince returns, moves m_LastID forward and
    /// stores each entry's timestamp as the last seen chat, so the last entry's timestamp is the
    /// one kept. A null list builds nothing.
    /// </summary>
    private void PopulateChat() {
        List<GuildManager.ChatEntry> tempData = GuildManager.Instance.ChatStackSince(m_LastID);
        if (tempData != null) {
            foreach (GuildManager.ChatEntry entry in tempData) {
                CreateChatObject(entry);
                m_LastID = entry.m_id;
                BlitzPlayerPrefs.SetString("LastSeenChat", entry.m_ts.ToString());
            }
        }
    }

    private void CreateChatObject(GuildManager.ChatEntry entry) {
        GSChatMessages chatMessage = GSChatMessages.ByChatTypeId(entry.m_ChatType, entry.messageId);
        // The dictionary indexer throws if the message's prefab name was not registered in Setup.
        GuildChatObject chatObject = GuildChatObject.InstantiateObject(entry.m_ChatType, entry, activityLogTransform, chatMessage, m_ChatPrefabsDictionary[chatMessage.prefab]); //The chat object is created and has data entered into it
        if (chatObject != null) {
            chatObject.ClickCallback = new System.Action<Vector3, int, string, bool>(OnActivityLogClicked);
            m_ChatObject.Add(chatObject);
            // Applies the current filter at once, so new entries obey whichever log view is
            // selected.
            SetObjectActiveForFilter(chatObject);
        }
    }

    /// <summary>
    /// Re-posts the gift alert with the current gift count, posts a chest alert if chests are
    /// waiting, releases the camera texture and destroys the titan model before the base close.
    /// </summary>
    public override void CloseMenu() {
        if (BlitzHelper.currentUser.GuildGiftsCount() > 0) {
            AlertManager.Unnotify(19, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
            AlertManager.Notify(19, BlitzHelper.currentUser.GuildGiftsCount(), AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildGifts);
        }

        //Check if there is a chest in the chest stack
        if (GuildManager.Instance.ChestCount > 0) {
            AlertManager.Notify(20, GuildManager.Instance.ChestCount, AlertManager.AlertType.ActionAvailable, AlertManager.AlertCategory.GuildChest);
        }

        if (VillageManager.Instance.menuGuildCamera.targetTexture != null) {
            VillageManager.Instance.menuGuildCamera.targetTexture.Release();
        }

        if (currentTitanGO != null) {
            Destroy(currentTitanGO);
        }

        base.CloseMenu();
    }

    public void MembersClick() {
        //Close the Edit modifier window if it is open
        if (guildMemberModify.gameObject.activeSelf) {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, (menu_GuildMembers menu) => {
            menu.Setup(BlitzHelper.currentUser.guild);
        });
    }

    public void SearchClick() {
        //Close the Edit modifier window if it is open
        if (guildMemberModify.gameObject.activeSelf) {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        VillageManager.Instance.OpenMenu<menu_GuildHub>(VillageManager.MenuType.Menu_GuildHub, (menu_GuildHub menu) => {
            menu.Setup(menu_GuildHub.GuildHubType.Search);
        });
    }

    public void DonateTokenClick() {
        //Close the Edit modifier window if it is open
        if (guildMemberModify.gameObject.activeSelf) {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        donateTokenGO.Init(m_DonationBonus);
    }
    public void DonateTokenClose() {
        donateTokenGO.Close();
    }

    //Turn off the rendered Titan
    public override void OnMenuClose() {
        base.OnMenuClose();

        if (currentTitanGO != null) {
            Destroy(currentTitanGO);
        }

        MenuModelLoader.Unload3DModel(currentTitanID);
        VillageManager.Instance.SetGuildCamera(false);
    }

    //GUILD REWARDS, Open tooltip and show possible items user can earn.
    public void OpenRewardToolTip() {
        List<DB.CraftingDB.QuantityChanceItem> qcList = GSGuildTitanReward.GetRewardQuantityChanceItemsForTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID, BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl);
        if (qcList != null) {
            RewardTooltip.Get().OpenTooltip(qcList);
        }
    }


    /// <summary>
    /// Blocks input while the server opens the next chest. On success, the response is stored and
    /// the chest animation plays. In either case, the donation area is shown again and input is
    /// unblocked. The chest is only consumed later, when the reward sequence closes.
    /// </summary>
    public void TitanChestCollectButton() {
        if (GuildManager.Instance.NextChest != null) {
            LoadingManager.Instance.EnableInputBlocker();

            GuildManager.Instance.OpenChest(GuildManager.Instance.NextChest.titanExp, GuildManager.Instance.NextChest.titanID, (ServerObjects.ServerObj_Response resp) => {
                if (resp.success) {
                    currentResponse = resp;
                    PlayChestAnimation();
                    AnalyticsManager.Instance.GuildRewardCollected(BlitzHelper.currentUser.guild.guildInfo);
                } else {
                    Debug.LogError("No Chest Items!");
                }
                donationArea.SetActive(true);
                LoadingManager.Instance.DisableInputBlocker();
            });
        }
    }

    void PlayChestAnimation() {
        gauntletChestDespawnAnimation.Play();
        StartCoroutine(FadeOutChest());
    }

    /// <summary>
    /// Lowers alpha by 0.15 every 0.1 seconds. The values set are 1.0, 0.85, 0.70, 0.55, 0.40, 0.25
    /// and 0.10; the next value, -0.05, ends the loop. That is seven steps over about 0.7 seconds.
    /// </summary>
    public IEnumerator FadeOutChest() {
        float alpha = 1.0f;
        float r = chestSkeletonGraphic.color.r;
        float g = chestSkeletonGraphic.color.g;
        float b = chestSkeletonGraphic.color.b;

        while (alpha >= 0.0f) {
            chestSkeletonGraphic.color = new Color(r, g, b, alpha);
            alpha -= 0.15f;
            yield return new WaitForSeconds(0.1f);
        }

        yield return null;
    }

    /// <summary>
    /// Opens the reward sequence with the stored chest response. Its close callback hides the chest
    /// button, consumes the chest, clears the response and resets both skeletons and the chest
    /// alpha so the next chest starts fresh.
    /// </summary>
    public void InitializeRewardsSequenceEvent() {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) => {
            menu.Setup(currentResponse, RewardSequenceScreen.Skintype.Treasure, () => {
                gauntletChestButton.gameObject.SetActive(false);
                GuildManager.Instance.ConsumeChest();
                currentResponse = null;
                chestSkeletonGraphic.Skeleton.SetToSetupPose();
                buttonSkeletonGraphic.startingAnimation = "Idle";
                buttonSkeletonGraphic.startingLoop = true;
                buttonSkeletonGraphic.Skeleton.SetToSetupPose();

                chestSkeletonGraphic.color = new Color(chestSkeletonGraphic.color.r, chestSkeletonGraphic.color.g, chestSkeletonGraphic.color.b, 1f);
            }, null);
        });
    }

    public void OnChatClicked() {
        //Close the Edit modifier window if it is open
        if (guildMemberModify.gameObject.activeSelf) {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }

        // Update finishes this keyboard by polling it each frame.
        chatKeyboard = TouchScreenKeyboard.Open(chatInput);
    }

    /// <summary>
    /// With enable set, it records the selected ID and sets up the panel, with rank actions for a
    /// guild member or only the profile action for a non-member, then positions and opens it. The
    /// player's own name comes from their decoded username, and other names are shown as passed in.
    /// Without enable, it only closes the panel.
    /// </summary>
    public void OnActivityLogClicked(Vector3 position, int memberID, string name, bool enable) {
        if (enable) {
            currentSelectedUserID = memberID;

            GuildMember gm = BlitzHelper.currentUser.guild.GetGuildMemberByID(memberID);
            if (gm != null) {
                guildMemberModify.InitializeGuildMember(gm,
                    OnProfileClicked,
                    OnDemote,
                    OnKick,
                    OnPromote);
            } else {
                guildMemberModify.InitializeNonMember(OnProfileClicked);
            }
            guildMemberModify.SetPosition(position);

            ZoopAnimation.StartZoop(guildMemberModify.gameObject, true);

            if (gmm_modifyNameText != null) {
                //Check if this ID is the user's ID
                if (memberID == BlitzHelper.currentUser.ID) {
                    gmm_modifyNameText.text = GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername());
                } else {
                    gmm_modifyNameText.text = name;
                }
            }
        } else {
            if (guildMemberModify.gameObject.activeSelf) {
                ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
            }
        }
    }

    public void OnProfileClicked() {
        ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);

        VillageManager.Instance.OpenPlayerProfile(currentSelectedUserID);
    }

    public void ScrolledChat() {
        //Close the Edit modifier window if it is open
        if (guildMemberModify.gameObject.activeSelf) {
            ZoopAnimation.StartZoop(guildMemberModify.gameObject, false);
        }
    }

    /// <summary>
    /// Disables the promote button during the request. The rank chosen in the selector must be
    /// strictly below the promoter's own rank in GuildRank order; otherwise a popup is shown and
    /// the button is enabled again.
    /// </summary>
    public void OnPromote() {
        Button button = guildMemberModify.promoteButton.GetComponentInChildren<Button>();
        if (button != null)
            button.interactable = false;
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember promotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && promotingMember != null) {
            GuildRank promotionRank = guildMemberModify.GetSelectedRank();

            if (promotionRank >= promotingMember.MemberRank) {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotPromoteHigherRank);
                if (button != null)
                    button.interactable = true;
                return;
            }

            guildMemberModify.CloseRankSelector();

            GuildManager.Instance.AdjustRank(member.PlayerID, (int)promotionRank, (ServerObjects.ServerObj_Response response) => {
                if (response.success) {
                    if (button != null)
                        button.interactable = true;
                    GuildRank previousRank = member.MemberRank;
                    member.MemberRank = promotionRank;
                    // Works out the rank after the new one, so the promote button stays visible
                    // only if a further promotion would still be below the promoter's rank.
                    promotionRank = Guild.GetNextHigherRank(member.MemberRank);
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive(promotionRank < promotingMember.MemberRank);
                    AnalyticsManager.Instance.GuildManagement(member.PlayerID, (int)previousRank, (int)member.MemberRank);

                    UpdateRankOnAllChatMessages(member.PlayerID);
                }
            });
        }
    }

    /// <summary>
    /// Unlike promotion, the check compares the target's current rank with the demoter's rank, not
    /// the rank chosen in the selector. A target at or above the demoter is refused.
    /// </summary>
    public void OnDemote() {
        Button button = guildMemberModify.demoteButton.GetComponentInChildren<Button>();
        if (button != null)
            button.interactable = false;
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
        GuildMember demotingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

        if (member != null && demotingMember != null) {
            GuildRank demotionRank = guildMemberModify.GetSelectedRank();
            // The person requesting the "demote" is not higher rank.
            if (member.MemberRank >= demotingMember.MemberRank) {
                PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemote, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotDemoteHigherRank);
                if (button != null)
                    button.interactable = true;
                return;
            }

            guildMemberModify.CloseRankSelector();

            GuildManager.Instance.AdjustRank(member.PlayerID, (int)demotionRank, (ServerObjects.ServerObj_Response response) => {
                if (response.success) {
                    if (button != null)
                        button.interactable = true;
                    GuildRank previousRank = member.MemberRank;
                    member.MemberRank = demotionRank;
                    // After a successful demotion, the demote button is hidden at Goblin and the
                    // promote button is hidden at GuildLeader.
                    guildMemberModify.demoteButton.SetActive(member.MemberRank != GuildRank.Goblin);
                    guildMemberModify.promoteButton.SetActive(member.MemberRank != GuildRank.GuildLeader);
                    AnalyticsManager.Instance.GuildManagement(member.PlayerID, (int)previousRank, (int)member.MemberRank);

                    UpdateRankOnAllChatMessages(member.PlayerID);
                }
            });
        }
    }

    /// <summary>
    /// Refuses targets at or above the kicker's rank; otherwise it asks for confirmation with the
    /// decoded username. Cancel enables the button again. A confirmed, successful kick hides the
    /// panel's action buttons, sets the lower rank on the member object and removes the member from
    /// the guild.
    /// </summary>
    public void OnKick() {
        {
            Button button = guildMemberModify.kickButton.GetComponentInChildren<Button>();
            if (button != null)
                button.interactable = false;
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(currentSelectedUserID);
            GuildMember kickingMember = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);

            if (member != null && kickingMember != null) {
                GuildRank demotionRank = Guild.GetNextLowerRank(member.MemberRank);
                // The person requesting the kick is not higher rank.
                if (member.MemberRank >= kickingMember.MemberRank) {
                    PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKick, ScriptLocalization.TXT_SCRIPTS_GuildMembers_CannotKickHigherRank);
                    if (button != null)
                        button.interactable = true;
                    return;
                }

                var popup = PopupManager.Instance().NewConfirmationPopup(
                    ScriptLocalization.TXT_UI_GuildMenu_KickMember.ToUpper(),
                    string.Format(ScriptLocalization.TXT_UI_GuildMenu_KickMemberConfirmation, GetSafeName(member.Username)),
                    ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(),
                    ScriptLocalization.TXT_UI_Generic_OKAY.ToUpper(),
                    delegate {
                        if (button != null)
                            button.interactable = true;
                    },
                    delegate {
                        GuildManager.Instance.KickMember(member.PlayerID, (ServerObjects.ServerObj_Response response) => {
                            if (response.success) {
                                if (button != null) {
                                    guildMemberModify.kickButton.SetActive(false);
                                }
                                guildMemberModify.promoteButton.SetActive(false);
                                guildMemberModify.demoteButton.SetActive(false);
                                GuildRank previousRank = member.MemberRank;
                                member.MemberRank = demotionRank;
                                BlitzHelper.currentUser.guild.RemoveGuildMemberByID(member.PlayerID);
                                // The kick is recorded as a change to rank 0.
                                AnalyticsManager.Instance.GuildManagement(member.PlayerID, (int)previousRank, 0);
                            }
                        });
                    },
                    ColorConstants.buttonRed,
                    ColorConstants.buttonYellow
                );
            }
        }
    }

    /// <summary>
    /// Assumes the member is still in the guild, because the lookup result is read without a null
    /// check. Every log entry by that user gets the new localized rank label.
    /// </summary>
    void UpdateRankOnAllChatMessages(int memberID) {
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(memberID);

        string rank = GetRankStringForRank(member.MemberRank);

        for (int i = 0; i < m_ChatObject.Count; i++) {
            if (m_ChatObject[i].UserID == memberID) {
                m_ChatObject[i].UpdateRank(rank);
            }
        }
    }

    public void SendChatMessage(string chatText) {
        GuildManager.Instance.SendChatMessage(chatText, (ServerObjects.ServerObj_Response resp) => {
            if (resp.success) {
                // Sets the timer one second short of the poll interval, so the next chat poll
                // fires about a second later and picks up the sent message.
                chatUpdateTimer = BlitzHelper.currentUser.guildChatUpdateTime - 1;
            }
        });
    }

    /// <summary>
    /// The fill is the progress between the donation floor and ceiling that surround currentPoints.
    /// For example, with a 250-point chest step and 600 points, the floor is 500 and the ceiling is
    /// 750, so the fill is 100/250 = 0.4 and the text reads "100/250".
    /// </summary>
    public void UpdatePointsBar(int titanLevel, int pointsToAdd, bool levelledUp = false, bool useAbsoluteValue = false) {
        //remove unecesary additive of currentPoints when levelling up. If refresh guild info, we need to analyze if this function gets pointsToAdd, which is already the totalexp of the titan.
        if (useAbsoluteValue) {
            currentPoints = pointsToAdd;
        } else {
            currentPoints += pointsToAdd;
        }

        float ceiling = GetDonationXPCeiling(currentPoints);
        float floor = GetDonationXPFloor(currentPoints);

        float total = (currentPoints - floor) / (ceiling - floor);
        progressBar.fillAmount = total;
        progressText.text = (currentPoints - floor).ToString() + "/" + (ceiling - floor).ToString();
    }

    public void SetMemberAndPointText(int memberCount, int memberMax, int points) {
        //Sample UI setting for Num Members text.
        var coloredActiveMembers = "<color=#04e0b9>" + memberCount + "</color>/" + memberMax;
        if (memberCountText != null) {
            memberCountText.text = coloredActiveMembers;
        }
    }

    //Vars that will impact the displayed logs
    public enum LogFilterState {
        ShowAll,
        OnlyChat,
        OnlyActivities
    }

    /// <summary>
    /// Starts as ShowAll, the enum's default value.
    /// </summary>
    private LogFilterState filterState;

    /// <summary>
    /// Returns nothing; it sets the object's active state from whether its type is in
    /// m_ChatFilterTypes and the current filter.
    /// </summary>
    private void SetObjectActiveForFilter(GuildChatObject obj) //Takes decides whether to show it or not
    {
        bool state = true;
        switch (filterState) {
            case LogFilterState.OnlyActivities:
                state = !m_ChatFilterTypes.Contains(obj.Type);
                break;
            case LogFilterState.OnlyChat:
                state = m_ChatFilterTypes.Contains(obj.Type);
                break;
            case LogFilterState.ShowAll:
                state = true;
                break;
        }

        obj.gameObject.SetActive(state);
    }

    public void FilterActivityLog(int state) //Is called to filter the log view and goes through all objects to decide which ones activities on/off
    {
        // Selecting the filter that is already active does nothing. An int outside the enum
        // matches no case in SetObjectActiveForFilter, so every object is shown.
        if ((int)filterState == state) return;
        filterState = (LogFilterState)state;

        for (int i = 0; i < m_ChatObject.Count; ++i) {
            SetObjectActiveForFilter(m_ChatObject[i]);
        }
    }

    /// <summary>
    /// Uses the same gradient rule as Update, applied straight away while dragging.
    /// </summary>
    public void OnScrollViewDragged(BaseEventData data) {
        if (activityLogScrollRect.verticalNormalizedPosition > 0.95f) {
            topGradient.SetActive(false);
        } else if (activityLogScrollRect.verticalNormalizedPosition < 0.05f) {
            bottomGradient.SetActive(false);
        } else {
            topGradient.SetActive(true);
            bottomGradient.SetActive(true);
        }
    }

    /// <summary>
    /// The titan XP image only fills between these two amounts; the level progress is mapped into
    /// that band.
    /// </summary>
    private float startPoint = 0.047f;
    private float endPoint = 0.957f;


    /// <summary>
    /// Leaves the bar unchanged at or above the top level. Above level 1, it subtracts the current
    /// level's requirement from the XP and divides by the gap to the next level. For example, with
    /// requirements of 1000 and 3000 and 2000 XP, it gets 1000/2000 = 0.5, which maps to 0.047 +
    /// 0.5 × 0.91 ≈ 0.502.
    /// </summary>
    public void SetTitanXPBar(int titanLevel, int currentXP) {
        int maxTitantLevel = GSStaticData<GSGuildTitanLevels>.data.Count;

        if (titanLevel < maxTitantLevel) {
            GSGuildTitanLevels currentTitanLevelData = GSGuildTitanLevels.ByLevel(titanLevel);
            GSGuildTitanLevels nextTitanLevelData = GSGuildTitanLevels.ByLevel(titanLevel + 1);

            if (currentTitanLevelData != null) {
                if (titanLevel != 1) {
                    currentXP -= currentTitanLevelData.exp_required;
                }

                Debug.Log("titan currentXP = " + currentXP);

                float percent = (float)(currentXP / ((float)nextTitanLevelData.exp_required - (float)currentTitanLevelData.exp_required));

                percent = percent * (endPoint - startPoint) + startPoint;

                Debug.Log("percent = " + percent);

                titanXPImage.fillAmount = percent;
            } else {
                Debug.Log("titanXP fillamount = startpoint ");
                titanXPImage.fillAmount = startPoint;
            }
        }
    }

    /// <summary>
    /// Looks up the titan's passive bonus for the level and writes the localized description of the
    /// first skill under that bonus's skill ID. If any lookup fails, it logs an error and leaves
    /// the text unchanged.
    /// </summary>
    public static void SetTitanBonusText(Text bonusText, int titanID, int level = 1) {
        //so now that we have a level we need to determine passive bonus.
        GSGuildTitanPassiveBonus passiveBonus = GSGuildTitanPassiveBonus.ByTitanIDLevel(titanID, level);
        if (passiveBonus == null) {
            Debug.LogError("Missing Passive Bonus for TitanID: " + titanID + " level:" + level);
            return;
        }

        List<GSSkill> skills = GSSkill.BySkillID(passiveBonus.skillID);
        if (skills == null) {
            Debug.LogError("Missing skillID: " + passiveBonus.skillID + " for TitanID: " + titanID + " level:" + level);
            return;
        }

        GSSkill skillToUse = null;

        if (skills.Count > 0) {
            skillToUse = skills[0];

            if (skillToUse != null) {
                bonusText.text = skillToUse.localizedDescription;
            } else {
                Debug.LogError("SkillToUse is null!!");
            }
        } else {
            Debug.LogError("no skill found for level " + level);
        }
    }

    /// <summary>
    /// Any rank without its own case, Goblin included, returns the Goblin label.
    /// </summary>
    public static string GetRankStringForRank(GuildRank memberRank) {
        switch (memberRank) {
            case GuildRank.GuildLeader:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_GuildLeader;
            case GuildRank.ViceLeader:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_ViceLeader;
            case GuildRank.Officer:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Officer;
            case GuildRank.KeyMaster:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_KeyMaster;
            case GuildRank.Reaper:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Reaper;
            case GuildRank.Scaleguard:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scaleguard;
            case GuildRank.Mercenary:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Mercenary;
            case GuildRank.Lancer:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Lancer;
            case GuildRank.Scholar:
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Scholar;
            default: //Goblin
                return ScriptLocalization.TXT_SCRIPTS_GuildMemberItem_Goblin;
        }
    }

    /// <summary>
    /// Shows the chest button and plays the spawn sequence with the Treasure skin.
    /// </summary>
    public void ActivateChestButton() {
        gauntletChestButton.gameObject.SetActive(true);
        gauntletChestSpawnAnimation.SetSpineSkin(0, RewardSequenceScreen.Skintype.Treasure.ToString());
        gauntletChestSpawnAnimation.Play();
    }

    public void PlayLevelUpExplosion() {
        StartCoroutine(DelayExplosion());
    }

    /// <summary>
    /// After 0.2 seconds, restarts both burst graphics with an animation suffix chosen by titan ID.
    /// An ID outside 295–299 leaves the suffix empty, which gives "Sphere_Burst_" and
    /// "Floor_Burst_".
    /// </summary>
    IEnumerator DelayExplosion() {
        yield return new WaitForSeconds(0.2f);
        Debug.Log("PlayLevelUpExplosion!!!");

        explosionGraphic.enabled = true;
        floorGraphic.enabled = true;

        string titanColor = string.Empty;

        if (currentTitanID == 295) {
            titanColor = "Green";
        } else if (currentTitanID == 296) {
            titanColor = "Green_Poison";
        } else if (currentTitanID == 297) {
            titanColor = "Yellow";
        } else if (currentTitanID == 298) {
            titanColor = "Purple";
        } else if (currentTitanID == 299) {
            titanColor = "Red";
        }

        explosionGraphic.startingAnimation = "Sphere_Burst_" + titanColor; //SphereBurst
        floorGraphic.startingAnimation = "Floor_Burst_" + titanColor;

        explosionGraphic.Initialize(true);
        floorGraphic.Initialize(true);
    }

    /// <summary>
    /// First finds the highest level whose exp_required is at or below currentXP and starts from
    /// that requirement. It then steps up by that level's points_per_chest while a full step still
    /// fits, and with getCeiling it adds one more step. For example, with a requirement of 0, steps
    /// of 250 and 600 XP, it steps 0, 250, 500, so the floor is 500 and the ceiling is 750. The
    /// step must be positive for the loop to end.
    /// </summary>
    private int GetDonationXPFloor(int currentXP, bool getCeiling = false) {

        //Need to find the correct titan level first that covers the currentXP that was passed in.
        int cumulativeXP = 0;
        int titanLevelToCheck = 0;

        //This loop iterates through all titan levels to find which level range we're dealing with.
        for (int i = 1; i <= GSStaticData<GSGuildTitanLevels>.data.Count; i++) {
            if (currentXP >= GSGuildTitanLevels.ByLevel(i).exp_required) {
                cumulativeXP = GSGuildTitanLevels.ByLevel(i).exp_required;
                titanLevelToCheck = i;
            } else {
                break;
            }
        }

        GSGuildTitanLevels guildTitanLevel = GSGuildTitanLevels.ByLevel(titanLevelToCheck);

        bool keepLooking = false;

        while (!keepLooking) {
            if (currentXP >= (cumulativeXP + guildTitanLevel.points_per_chest)) {
                cumulativeXP += guildTitanLevel.points_per_chest;
            } else {
                if (getCeiling) {
                    cumulativeXP += guildTitanLevel.points_per_chest;
                }
                keepLooking = true;
            }
        }

        return cumulativeXP;
    }

    /// <summary>
    /// Gives the chest boundary just above currentXP, which is the floor plus one step.
    /// </summary>
    private int GetDonationXPCeiling(int currentXP) {
        return GetDonationXPFloor(currentXP, true);
    }

    /// <summary>
    /// Hides the village's top bar.
    /// </summary>
    public void ChangeTopConfig() {
        if (VillageManager.Instance != null) {
            VillageManager.Instance.SetTopVisible(false);
        }
    }

    /// <summary>
    /// Opens the guild gifts menu once the guild item request replies, whatever the reply contains.
    /// </summary>
    public void OpenGuildItemMenu() {
        ServerManager.Instance.SendMSG_getGuildItem(resp => {
            VillageManager.Instance.OpenMenu<menu_GuildGifts>(VillageManager.MenuType.Menu_GuildGifts, (menu_GuildGifts menu) => {
                menu.Init();
            });
        });
    }

    /// <summary>
    /// Returns an empty string for null or empty input; otherwise it returns the decoded name.
    /// </summary>
    public static string GetSafeName(string rawName) {
        if (string.IsNullOrEmpty(rawName))
            return string.Empty;
        return GameUtil.DecodeNonAsciiString(rawName);
    }

    /// <summary>
    /// An entry whose id is a titan ID, with a world position, Euler rotation and, for camera
    /// entries, an orthographic size.
    /// </summary>
    [System.Serializable]
    public class PositionData {
        public int id;
        public Vector3 pos;
        public Vector3 rot;
        public float size;
    }
}
