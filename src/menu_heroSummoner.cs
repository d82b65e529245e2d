/*
 * Runs the hero summoning screen. It lists the player's summon keys, lets the player drag a key
 * onto a target, sends the summon request to the server, and drives the portal animation and
 * result menu from the reply. OnEnable rebuilds the key list with UpdateKeys and resets the panels
 * with SetMenuState. After that, Update follows the dragged key and calls UseKey on a drop, which
 * leads to SendMessageToServer. The server callback sends units to DoUnitAdded and items to
 * DoSummon, and both end in SummonHero. mServerResponseTimer is the shared pending flag: while it
 * is positive, new drops are blocked. The tutorial flags change both which keys are listed and how
 * a drop is handled.
 */
using UnityEngine;
using UnityEngine.UI;
using Core;
using DarkTonic.MasterAudio;

public class menu_HeroSummoner : GameMenu, IGameMenu
{
	/// <summary>
	/// Raised at the end of SummonHero with the summoned character and the key id it was given;
	/// that id is empty when no id is passed in.
	/// </summary>
	public static event heroesSummoned onHeroesSummoned;
	public delegate void heroesSummoned(Character summonedChatacter, string summonKeyID);

	/// <summary>
	/// Returns false so closing does not ask for this menu to be destroyed; Initialize relies on
	/// mInstance surviving, since it creates the portal only while mInstance is null.
	/// </summary>
	public override bool DestroyOnClose()
	{
		return false;
	}

	public override void Initialize()
	{
		// The portal is created once from m_Prefab and handed to the result menu, so both work on
		// the same instance on later openings.
		if (mInstance == null)
		{
			mInstance = Instantiate<SummonPortalBehaviour>(m_Prefab);
			m_SummonResultMenu.m_SummonPortal = mInstance;
		}
		m_wasDraggingKey = false;
	}

	/// <summary>
	/// SetMenuState has no case for potentialSummons and an empty case for summon_ResultsOpen, so
	/// both states leave every sub-panel hidden.
	/// </summary>
	private enum MenuState
	{
		default_NoKeySelected = 0,
		default_KeySelected,
		summon_Waiting,
		summon_ResultsOpen,
		outOfKeysOpen,
		potentialSummons,
	}

	/// <summary>
	/// -1 means no request is pending. SendMessageToServer sets it to 1000 and Update subtracts
	/// frame time, so the pending state lasts until the response callback or SummonHero resets it,
	/// or until about 1000 seconds have passed.
	/// </summary>
	private float mServerResponseTimer = -1.0f;
	public UIAnimationSequence m_StarKeyAnimationSequence;
	public SpriteSwapper m_FloatingKeyImage;
	public ZoopAnimation m_LoadingSpinner;
	public SummonPortalBehaviour m_Prefab;
	private SummonPortalBehaviour mInstance = null;

	public Text m_DuplicateText;
	public Text m_CollectedText;

	public GameObject m_FloatKeySection;
	public GameObject m_SummonSection;
	public GameObject m_ButtonClose;

	public subMenu_SummonResult m_SummonResultMenu;
	public submenu_SummonOutOfKeys m_OutOfKeysMenu;
	public submenu_ShopPotentialSummons m_PotentialSummonsMenu;

	public RectTransform noSummonSection;

	public ScrollBox m_KeyList;

	/// <summary>
	/// GetStarPointsPercent divides the currency-4 amount by this value; for example, 250 points
	/// gives 0.25.
	/// </summary>
	private static readonly int s_starPointsNeeded = 1000;

	/// <summary>
	/// Handle to the looping shine sound started in OnEnable, so OnDisable can fade that exact
	/// playback out.
	/// </summary>
	PlaySoundResult mMagicSound = null;

	Vector3 droppedKeyPosition = Vector3.zero;
	/// <summary>
	/// While not dragging, Update re-parks the floating key off-screen whenever this timer has run
	/// out, then restarts it at 0.2 seconds.
	/// </summary>
	private float keyAnimationTimer = 0f;

	public	RectTransform	m_KeyTarget;
	/// <summary>
	/// Points at an item of the current key list; UpdateKeys destroys that list and rebinds this
	/// field to the new item whose group holds the same first item id.
	/// </summary>
	private expandListItem_SummonKey m_CurrentKeyItem = null;
	public bool isDoingTutorialKey = false;
	public bool isDoingTutorialDrag = false;
	public bool isTutorialSummonFaked = false;
	public bool isTutorialCentuar = false;
	int m_ItemQ = 0;
	bool m_wasDraggingKey = false;
	bool m_isDragging = false;

	public	Image			m_StarKeyFillBar			= null;

	[SerializeField]
	private submenu_SummonerProgressionTracker m_EventProgressionTrackerPrefab;
	[SerializeField]
	private RectTransform m_EventProgressionTrackerLocator;
	/// <summary>
	/// Created in the server callback when a progression event is reported, shown by ShowResults
	/// and hidden by ResultMenuClosed.
	/// </summary>
	private submenu_SummonerProgressionTracker m_EventProgressionTracker;

	#region events

	/// <summary>
	/// Undoes summon_Waiting by re-showing the summon section and close button. The key stays
	/// selected only if it still has quantity and is expanded; otherwise every key item is closed.
	/// </summary>
	public void ResultMenuClosed()
	{
		mInstance.HideModels();
		m_SummonSection.SetActive(true);
		m_ButtonClose.SetActive(true);
		m_StarKeyAnimationSequence.Play();
		if (m_EventProgressionTracker != null)
		{
			m_EventProgressionTracker.Hide();
		}
		if (m_CurrentKeyItem != null && m_CurrentKeyItem.GetItemQuantity() > 0 && m_CurrentKeyItem.IsOpen())
		{
			SetMenuState(MenuState.default_KeySelected);
		}
		else
		{
			SetMenuState(MenuState.default_NoKeySelected);
		}
	}

	/// <summary>
	/// During the centaur tutorial only the item with ID 213 reacts and any other key is ignored. A
	/// key with no quantity opens the out-of-keys panel; its second argument is true only for keys
	/// that are neither free nor star keys.
	/// </summary>
	public void KeyItemSelected(expandListItem_SummonKey anItem)
	{
		if (isTutorialCentuar==true)
		{
			if(anItem.GetItemWithQuantity().ID!=213){
				return;
			}
		}
		if (anItem.GetItemQuantity() <= 0)
		{
			SetMenuState(MenuState.outOfKeysOpen);
			m_OutOfKeysMenu.Setup(anItem.GetFirstItem(), !anItem.IsFreeKey() && !anItem.IsStarKey());
			return;
		}

		m_FloatingKeyImage.SetSprite(anItem.GetFirstItem().img, false);

		// Collapses the previously selected key so only one list item stays expanded.
		if (m_CurrentKeyItem != null && m_CurrentKeyItem != anItem)
		{
			m_CurrentKeyItem.SetState(ExpandableListItem.MenuState.closed, true);
		}
		m_CurrentKeyItem = anItem;

		// Update now moves the floating key with the pointer until the button is released.
		m_isDragging = true;

		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_grab_key");
	}

	public void UseKey(GSItem item)
	{
		// In a faked tutorial drag no server request is made; DoTutorialSummon runs instead.
		if (isDoingTutorialDrag == true && isTutorialSummonFaked == true)
		{
			DoTutorialSummon();
			return;
		}

		// The request goes out first, so the portal animation runs while the response is still
		// pending.
		SendMessageToServer(item);
		isTutorialCentuar = false;

		GSSummonKey key = GSSummonKey.ByItemID(item.ID);
		if (key != null)
		{
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_start");
			mInstance.StartSummonSequence(key);
		}
		else
		{
			Debug.LogError("no summon data found for itemID: " + item.ID);
		}
	}

	/// <summary>
	/// Goes through the menu registered with VillageManager rather than this instance, and selects
	/// the star key item.
	/// </summary>
	public void Button_StarKeySummons()
	{
		// View the "My Heroes" summoner page, with the starkey selected
		VillageManager.TryGetMenu<menu_HeroSummoner>().KeyInfoSelected(DB.ItemDB.GetItem(expandListItem_SummonKey.s_starKeyID));
	}
	#endregion

	#region summoner logic

	/// <summary>
	/// Summons the hero.
	/// </summary>
	/// <param name="unit">Unit.</param>
	/// <param name="heroPieceQuantity">Hero piece quantity.If =0, then not a hero piece, otherwise a full unit</param>
	public void SummonHero(Character unit, int heroPieceQuantity = 0, string summonKeyID = "")
	{
		// Clears the pending flag so Update accepts drops again once the result is dismissed.
		mServerResponseTimer = -1f;
		m_SummonResultMenu.Setup(unit, heroPieceQuantity > 0, heroPieceQuantity);
		// A positive piece count means the result is hero pieces for an owned hero rather than a
		// new hero.
		if (heroPieceQuantity > 0)
		{
			GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(unit);
			// BEWARE! This is a work-around kind of a hack
			// There can be a server/client syncing issue on the unit.rank, so this is an attempt to get around this.
			if (rankUpCosts == null)	
				rankUpCosts = GSCharacterRankUp.GetRankUpCosts(unit.id, unit.rarity, unit.rank - 1);

			//BEWARE!! This is also, a bit of a mickey mouse kind of thing!!
			// It's due to the fact that sometimes the server does not add the number of hero pieces the user has
			// In this case we've used heroPieceQuantity

			int pieceCount;
			// A missing token entry counts as 0. For example, 12 owned tokens against a rank-up
			// cost of 30 shows "12/30" followed by the upper-cased localized collected word.
			if(BlitzHelper.currentUser.items.ContainsKey(unit.tokenItemID))
			{
				pieceCount = BlitzHelper.currentUser.items[unit.tokenItemID];
			}
			else
			{
				pieceCount = 0;
			}

			m_CollectedText.text = pieceCount + "/" + rankUpCosts.tokenQuantity
				+ " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Heroes_Collected.ToUpper();

			m_SummonResultMenu.Setup(unit, true, heroPieceQuantity);

			// For pieces the duplicate and collected texts are handed to the portal; for a full
			// unit the result menu object is passed in that slot and the second is null.
			mInstance.SpawnHero(unit, m_DuplicateText.gameObject, m_CollectedText.gameObject, m_SummonResultMenu, heroPieceQuantity, this);
		}
		else
		{
			mInstance.SpawnHero(unit, m_SummonResultMenu.gameObject, null, m_SummonResultMenu, heroPieceQuantity, this);
		}

		if(onHeroesSummoned != null)
		{
			onHeroesSummoned(unit, summonKeyID);
		}
	}

	public void Button_SkipAnimation()
	{
		// Pressing skip during the tutorial does nothing; otherwise it only logs.
		if (IntroTutorialManager.isTutorial == true)
		{
			return;
		}
		Debug.LogWarning("SKIP ANIM PRESSED");
	}

    public void ForceCheckKeys()
    {
        UpdateKeys();
    }
    #endregion

    #region GameMenu implementation
    public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			// Also hides the left and bottom village bars while the summoner is open.
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
			VillageManager.Instance.SetLeftVisible(false);
			VillageManager.Instance.SetBottomVisible(false);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (VillageManager.Instance != null)
		{
			// Registering on the menu stack is matched by DeregisterMenuToStack in OnDisable.
			VillageManager.Instance.RegisterMenuToStack(this);

		}
		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE_SUMMONER);
		if (mInstance != null)
		{
			mInstance.Activate();
		}

		// A timer still positive here means a response never came back before the menu was hidden;
		// it is logged and then cleared so drops work again.
		if (WaitingForServerResponse() == true)
		{
			Debug.LogError("menu_HeroSummoner.OnEnable() Last hero summon failed");
		}
		mServerResponseTimer = -1f;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_focus");
		mMagicSound = Singleton<AudioManager>.Instance.PlaySound("ui_summoning_shine_loop");
		UpdateKeys();
		m_SummonSection.SetActive(true);
		m_ButtonClose.SetActive(true);
		SetMenuState(MenuState.default_NoKeySelected);
		// Hands KeysUpdated to the daily key timer so the key list can be rebuilt when it calls
		// back.
		ResetTimerManager.DailyKeyTimeCheck(KeysUpdated);
		IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SUMMONER_REVIEW);

	}

	protected override void OnDisable()
	{
		// Mirrors OnEnable: deactivates the portal, stops the shine loop and leaves the menu
		// stack.
		if (mInstance != null)
		{
			mInstance.Deactivate();
		}

		// Stop the magic busking loop sound because this menu is no longer visible
		if (mMagicSound != null)
		{
			mMagicSound.ActingVariation.FadeOutNow();
		}

		IntroTutorialManager.ConditionalTutorialsCheck();

		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.DeregisterMenuToStack(this);
		}
		base.OnDisable();
	}

	private void Update()
	{

		if (WaitingForServerResponse() == true)
		{
			mServerResponseTimer -= UnityEngine.Time.deltaTime;
		}

		if (m_isDragging == true)
		{
			RectTransform r = ((m_FloatingKeyImage.transform) as RectTransform);
			r.anchorMin = Vector2.zero;
			r.anchorMax = Vector2.zero;
			// Anchors are at the bottom-left, so dividing the mouse position by the canvas scale
			// turns screen pixels into canvas units under the pointer.
			r.anchoredPosition = Input.mousePosition / r.GetCanvasScale();
		}

		// Once the summon section is hidden, for example by summon_Waiting, a tutorial drag in
		// progress counts as finished.
		if (isDoingTutorialDrag == true && m_SummonSection.gameObject.activeInHierarchy == false)
		{
			isDoingTutorialDrag = false;
		}

		// Drops are accepted only during the tutorial key step, or when no request is pending and
		// the summon section is visible.
		if (Input.GetMouseButton(0) == true
			&& (isDoingTutorialKey == true
                || (WaitingForServerResponse() == false && m_SummonSection.activeInHierarchy == true)))
		{
			Rect targetRect = m_KeyTarget.ScreenRectForRectTransform();
			// Holding the key with its screen position inside m_KeyTarget starts the summon at
			// once, without waiting for release.
			if (targetRect.Contains(m_FloatingKeyImage.GetComponent<RectTransform>().ScreenRectForRectTransform().position) == true)
			{
				if (m_CurrentKeyItem != null || isDoingTutorialKey == true)
				{
					SetMenuState(MenuState.summon_Waiting);

					// The tutorial key step enters the waiting state without spending a key or
					// calling the server.
					if (isDoingTutorialKey == true)
					{
						isDoingTutorialKey = false;
						isDoingTutorialDrag = false;
					}
					else
					{
						UseKey(m_CurrentKeyItem.GetItemWithQuantity());
						m_isDragging = false;
					}
					return;
				}
			}

			keyAnimationTimer = 0f;
			droppedKeyPosition = m_FloatingKeyImage.GetComponent<RectTransform>().transform.position;
		}
		else if (keyAnimationTimer <= 0f && m_isDragging == false)
		{
			keyAnimationTimer = 0.2f;

			m_FloatingKeyImage.GetComponent<RectTransform>().anchoredPosition = new Vector2(1500f,1500f);
		}
		if (keyAnimationTimer > 0f)
		{
			keyAnimationTimer -= UnityEngine.Time.deltaTime;
		}
		// On release the test is reversed: letting go anywhere outside noSummonSection summons,
		// while letting go inside it only ends the drag.
		if (m_isDragging == true && Input.GetMouseButton(0) == false)
		{
            if (isDoingTutorialKey == true
                || (WaitingForServerResponse() == false && m_SummonSection.activeInHierarchy == true))
			{
				Rect targetRect = noSummonSection.ScreenRectForRectTransform();
				if (targetRect.Contains(m_FloatingKeyImage.GetComponent<RectTransform>().ScreenRectForRectTransform().position) == false)
				{
					SetMenuState(MenuState.summon_Waiting);

					if (isDoingTutorialKey == true)
					{
						isDoingTutorialKey = false;
						isDoingTutorialDrag = false;
					}
					else
					{
						UseKey(m_CurrentKeyItem.GetItemWithQuantity());
						m_isDragging = false;
						isDoingTutorialDrag = false;
					}
					return;
				}
			}


			m_wasDraggingKey = false;
			m_isDragging = false;
		}

	}

	void DoTutorialSummon()
	{
		// Sets the tutorial key flag, so the next drop in Update goes to summon_Waiting without
		// UseKey, and asks the server to add item 201.
		isDoingTutorialKey = true;
		SetMenuState(MenuState.default_KeySelected);

		ServerManager.Instance.SendMSG_addItem(201);
	}

	public void DoTutorialWaitForDrag(bool fakeSummon)
	{
		// When fakeSummon is true, the drop later routes UseKey to DoTutorialSummon instead of the
		// server.
		isDoingTutorialDrag = true;
		isTutorialSummonFaked = fakeSummon;
		SetMenuState(MenuState.default_NoKeySelected);
	}

	#endregion

	#region menu logic

	// this is the "world view" launched by the mass summon button
	public void KeyInfoSelected(GSItem anItem)
	{
		m_PotentialSummonsMenu.Setup(anItem);
	}

	private void SetMenuState(MenuState m)
	{
		// Every sub-panel is hidden first and the switch re-enables only the panels for the new
		// state. The summon section and close button are not part of this reset, so only
		// summon_Waiting changes them.
		m_FloatKeySection.SetActive(false);
		m_SummonResultMenu.gameObject.SetActive(false);
		m_CollectedText.gameObject.SetActive(false);
		m_DuplicateText.gameObject.SetActive(false);
		m_OutOfKeysMenu.gameObject.SetActive(false);
		m_PotentialSummonsMenu.gameObject.SetActive(false);

		switch (m)
		{
		case MenuState.default_NoKeySelected:

			m_FloatKeySection.SetActive(true);
			// With no key selected, every key item in the list is collapsed.
			for (int i = 0; i < m_KeyList.GetCount(); i++)
			{
				m_KeyList.GetItem(i).GetComponent<expandListItem_SummonKey>().SetState(ExpandableListItem.MenuState.closed, true);
			}
			break;

		case MenuState.default_KeySelected:
			m_FloatKeySection.SetActive(true);
			break;

		case MenuState.summon_Waiting:
			m_SummonSection.SetActive(false);
			m_ButtonClose.SetActive(false);
			break;

		case MenuState.summon_ResultsOpen:
			break;

		case MenuState.outOfKeysOpen:
			// The out-of-keys panel stays hidden during either tutorial step.
			if (isDoingTutorialDrag == false && isDoingTutorialKey == false)
			{
				m_OutOfKeysMenu.gameObject.SetActive(true);
			}
			break;
		}

	}
	// makes the inventory current
	private void UpdateKeys()
	{
		// Saves the selected key's first item id (0 when there is none) before Clear destroys the
		// list, so the selection can be restored afterwards.
		int id = 0;
		if (m_CurrentKeyItem != null)
		{
			if (m_CurrentKeyItem.GetFirstItem() == null)
			{
				id = 0;
			}
			else
				id = m_CurrentKeyItem.GetFirstItem().ID;
		}
		m_KeyList.Clear();

		UpdateStarPoints();

		if (ItemManager.summonItemCache.GroupedSummonItems != null)
		{
			var groups = new System.Collections.Generic.List<SummonItemsCache.GroupedSummonItem>();
			foreach (SummonItemsCache.GroupedSummonItem group in ItemManager.summonItemCache.GroupedSummonItems.Values)
			{
				// A hidden group is listed only when the player owns at least one of its items.
				if (group.hidden == 1)
				{
					if (group.items == null || System.Linq.Enumerable.Any(group.items, x => (x.Value > 0)) == false)
					{
						continue;
					}
				}
				groups.Add(group);			
			}

			groups.Sort((x,y) => {
				// Owning any item in a group subtracts 1000 from its sort order, so owned groups
				// come first. For example, an owned group with order 5 becomes -995 and sorts
				// ahead of an unowned group with order 2.
				int leftOrder = x.sortOrder + (x.userHasAnItem () ? -1000 : 0);
				int rightOrder = y.sortOrder + (y.userHasAnItem () ? -1000 : 0);
				return leftOrder.CompareTo(rightOrder);
			});

			// Until the intro tutorial is complete, the list is replaced by a single tutorial key.
			// The centaur key is used if owned, else the sap stumbler key if owned, else the key
			// matching isTutorialCentuar with quantity 0.
			if(IntroTutorialManager.isTutorial == true && IntroTutorialManager.IsIntroductoryTutorialComplete() == false)
			{
				if(BlitzHelper.currentUser.items.ContainsKey(IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID ) && 
					BlitzHelper.currentUser.items[IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID ]>0)
				{
					//ok
					groups = new System.Collections.Generic.List<SummonItemsCache.GroupedSummonItem>(
						new SummonItemsCache.GroupedSummonItem[]{new SummonItemsCache.GroupedSummonItem(new System.Collections.Generic.Dictionary<int, int>()
						{
							{IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID, 1}
						},0,1)});
				}
				else if(BlitzHelper.currentUser.items.ContainsKey(IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID ) && 
					BlitzHelper.currentUser.items[IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID ]>0)
				{
					//ok
					groups = new System.Collections.Generic.List<SummonItemsCache.GroupedSummonItem>(
						new SummonItemsCache.GroupedSummonItem[]{new SummonItemsCache.GroupedSummonItem(new System.Collections.Generic.Dictionary<int, int>()
						{
							{IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID, 1}
						},0,1)});
				}
				else if (isTutorialCentuar == true)
				{
					//not ok...
					groups = new System.Collections.Generic.List<SummonItemsCache.GroupedSummonItem>(
						new SummonItemsCache.GroupedSummonItem[]{new SummonItemsCache.GroupedSummonItem(new System.Collections.Generic.Dictionary<int, int>()
						{
							{IntroTutorialManager.TUTORIAL_CENTAUR_KEY_ID, 0}
						},0,1)});			
				}
				else
				{
					//not ok...
					if (isTutorialCentuar == false)
					{
						groups = new System.Collections.Generic.List<SummonItemsCache.GroupedSummonItem>(
							new SummonItemsCache.GroupedSummonItem[]{new SummonItemsCache.GroupedSummonItem(new System.Collections.Generic.Dictionary<int, int>()
							{
								{IntroTutorialManager.TUTORIAL_SAP_STUMBLER_KEY_ID, 0}
							},0,1)});
					}
				}
			}

			for (int i = 0; i < groups.Count; i++)
			{
				var newKeyItem = expandListItem_SummonKey.Instantiate(groups[i].items,
					(expandListItem_SummonKey resp) =>
					{
						KeyItemSelected(resp);
					});

				// Star keys are listed only when at least one is held, but they are still created
				// and can still become the current key below.
				if(newKeyItem.IsStarKey () == true)
				{
					if(newKeyItem.GetItemQuantity () >= 1)
					{
						m_KeyList.AddItem(newKeyItem.GetComponent<RectTransform>());
					}
				}
				else
				{
					m_KeyList.AddItem(newKeyItem.GetComponent<RectTransform>());
				}

				// If several groups contain the saved id, the last one in sorted order becomes the
				// current key.
				if (groups[i].items.ContainsKey(id))
				{
					m_CurrentKeyItem = newKeyItem;
				}
			}
		}
	}

	#region server stuff

	public override void CloseMenu()
	{
		// While the portal is summoning, close skips the sequence instead; the menu closes only
		// when no sequence is running.
		if (mInstance.IsSummoning() == true)
		{
			mInstance.SkipSequence();
		}
		else
		{
			base.CloseMenu();
		}
	}
	private void SendMessageToServer(GSItem key)
	{
		Debug.Log("SendMessageToServer Item key = " + key.localizedDisplayName);
		if (WaitingForServerResponse() == true)
		{
			Debug.LogError("menu_HeroSummoner.StartSummoning() Last hero summon failed");
		}
		// Marks a request as pending before sending, so Update blocks further drops until the
		// callback clears it.
		mServerResponseTimer = 1000f;
		var summonKeyID = GSSummonKey.ByItemID(key.ID).id;
		// Server takes: 'itemID', 'qty', 'source'
		// but in villageSummon only this is used:  'keyItemID', 'qty'
		ServerManager.Instance.SendMSG_villageSummon(summonKeyID, 1,
			(ServerObjects.ServerObj_Response respObj) =>
			{
				Debug.Log("ServerManager.Instance.SendMSG_villageSummon => "+ GSSummonKey.ByItemID(key.ID).id + " qty: 1 " );
				Character summonedCharacter = null;
				string lootItem = string.Empty;
				var trackingEvent = new TrackingEvent("gacha");
				int quantity = 1;
				trackingEvent.Payload["key_type"] = key.name;

				// Clears the pending state as soon as any response arrives, whatever it contains.
				mServerResponseTimer = -1f;

				DailyKeyUsed(key);

				if (respObj.allProgressionEventProgress != null)
				{
					foreach (string itemID in respObj.allProgressionEventProgress.Keys)
					{
						ProgressionEvent pe = GSSchedule.GetSchedulableByItem<ProgressionEvent>(itemID);
						if (pe != null)
						{
							// A tracker is created for each reported event that resolves to a
							// ProgressionEvent; the field keeps the last one created.
							m_EventProgressionTracker = Instantiate<submenu_SummonerProgressionTracker>(m_EventProgressionTrackerPrefab);
							m_EventProgressionTracker.transform.SetParent(m_EventProgressionTrackerLocator, false);
							m_EventProgressionTracker.transform.localPosition = Vector3.zero;
							m_EventProgressionTracker.Initialize(pe);
							m_EventProgressionTracker.HideImmediate();
						}
					}
				}

				// Units take precedence over items, and for items only the first entry of
				// itemsAdded is used.
				if(respObj.unitsAdded != null && respObj.unitsAdded.Count > 0)//check for UNIT
				{
					//YES it's a UNIT

					Debug.Log ("Response unitsAdded!" );
					DoUnitAdded(respObj, out summonedCharacter, trackingEvent, out lootItem, summonKeyID);
				}
				else if(respObj.itemsAdded != null && respObj.itemsAdded.Length > 0)//check for ITEM
				{
					//YES it's an ITEM

					Debug.Log ("Response itemsAdded!" );
					var item = respObj.itemsAdded[0];
					quantity = item.quantity;
					GSItem gsItem = DB.ItemDB.GetItem(item.itemID);
					DoSummon(trackingEvent, out lootItem, out summonedCharacter, quantity,  gsItem, summonKeyID);
				}
				else
				{
					//NO it's something else!
					Debug.LogError(Core.Str.Build("menu_HeroSummoner.SendMessageToServer() Server did not add items or units", respObj.rawJson));
					// With nothing added, the spin is skipped and the screen goes straight back to
					// key selection.
					mInstance.SkipSequence(skipSpin: true);
					ResultMenuClosed();
				}

				// Analytics, notifications, the readout and the key list are refreshed for every
				// response, including empty ones.
				trackingEvent.Payload["loot_item"] = lootItem;
				Singleton<AnalyticsManager>.Instance.AddEvent(trackingEvent);

				AlertManager.UpdateEventNotifications();
				VillageManager.Instance.UpdateReadout();
				// Update keys to show refunds.
				UpdateKeys();
			});
	}

	/// <summary>
	/// Looks up the hero by the first added unit's classID in currentUser.units, so it relies on
	/// the local user already holding that unit. If the unit is not there, an error is logged and
	/// nothing is summoned.
	/// </summary>
	private void DoUnitAdded(ServerObjects.ServerObj_Response respObj, out Character summonedCharacter, TrackingEvent trackingEvent, out string lootItem, string summonKeyID)
	{
		// We'll assume this is a hero
		// We will need to check if this is a hero though, as we should
		// potentially have more types of reward (Title, Background?)
		GSCharacter heroGSC = GSCharacter.ByClassID(System.Linq.Enumerable.First(respObj.unitsAdded.Values).classID);
		trackingEvent.Payload["loot_hero_unlock"] = heroGSC.id;
		lootItem = "hero";

		int classID = System.Linq.Enumerable.First(respObj.unitsAdded.Values).classID;
		summonedCharacter = System.Linq.Enumerable.FirstOrDefault(BlitzHelper.currentUser.units.Values, x => x.classID == classID);

		if (summonedCharacter != null)
		{
			//Summon hero at slot!
			if(isDoingTutorialDrag == true && isTutorialSummonFaked ==false)
			{
				isDoingTutorialDrag = false;
			}

			Character heroToSummon = summonedCharacter;
			string summonKey = summonKeyID;
			SummonHero(heroToSummon, 0, summonKey);
		}
		else
		{
			Debug.LogError("summonedCharacter is null!");
		}
	}

	/// <summary>
	/// Only UnitPiece items lead to a summon, via the hero whose token id matches the item. Any
	/// other category leaves lootItem empty and summonedCharacter null.
	/// </summary>
	private void DoSummon(TrackingEvent trackingEvent, out string lootItem, out Character summonedCharacter, int quantity, GSItem item, string summonKeyID)
	{
		if(item == null)
			Debug.LogError("DoSummon item is null!");

		if (item.category == Constants.ItemCategory.UnitPiece)
		{
			Debug.Log("item category = UnitPiece");
			trackingEvent.Payload["loot_hero_piece"] = item.name;
			trackingEvent.Payload["loot_hero_piece_quantity"] = quantity;
			lootItem = "hero piece";
			summonedCharacter = System.Linq.Enumerable.FirstOrDefault(BlitzHelper.currentUser.units.Values, x => x.id == GSCharacter.ByTokenID(item.ID).id);

			if (summonedCharacter != null)
			{
				SummonHero(summonedCharacter, quantity,summonKeyID);
			}
			else
			{
				Debug.LogError("summonedCharacter is null!");
			}
		}
		else
		{
			lootItem = string.Empty;
			summonedCharacter = null;
		}
	}

	private void DailyKeyUsed(GSItem key)
	{
		if (key.ID == ResetTimerManager.DAILY_SUMMON_KEY_ID)
		{
			// Seconds until the next aligned period start; for example, a next start at 86400 with
			// the current time at 80000 gives 6400.
			var secondsUntil = (int)(DBTimeHelper.NextUTCAlignedPeriodByProperty(DBTimeHelper.TIMED_KEY_PERIOD_PROPERTY) - DBTimeHelper.GetCurrentDBTimestamp());
			Singleton<NotificationManager>.Instance.QueueNotification("TimedKeyReadyGeneric", secondsUntil);
		}
	}

	private bool WaitingForServerResponse()
	{
		// Pending means the timer is strictly positive, so both -1 and a countdown that has
		// reached 0 count as idle.
		return mServerResponseTimer > 0f;
	}

	public void UpdateStarPoints()
	{
		Debug.Log("UpdateStarPoints()");
		//Update the progress bar
		m_StarKeyFillBar.fillAmount = Mathf.Clamp(this.GetStarPointsPercent(), 0.03f, 1f);
	}

	public float GetStarPointsPercent()
	{
		Debug.Log("GetStarPointsPercent()");

		float points = CurrencyManager.getCurrency(4);

		Debug.Log("points = " + points + " s_starPointsNeeded = " + s_starPointsNeeded);
		Debug.Log("points / s_starPointsNeeded = " +(points / s_starPointsNeeded).ToString());
		// Unclamped, so the result exceeds 1 when the points pass 1000.
		return (points / s_starPointsNeeded);
	}

	public void KeysUpdated()
	{
		ForceCheckKeys();
	}
    #endregion

    public void ShowResults(bool skip, bool heroPieces)
	{
		m_SummonResultMenu.Show();
		if (m_EventProgressionTracker != null)
		{
			// Skip takes priority over pieces; pieces alone use the duplicate delay, and otherwise
			// the normal delay is used.
			var duration = skip ? submenu_SummonerProgressionTracker.DelayDuration.skip : heroPieces ? submenu_SummonerProgressionTracker.DelayDuration.duplicate : submenu_SummonerProgressionTracker.DelayDuration.normal;
			m_EventProgressionTracker.Show(true, duration);
		}
	}

	#endregion
}
