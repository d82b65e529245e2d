/*
 * Holds menus waiting to open in the village and opens them one at a time when nothing else is
 * showing. Each entry gets a priority from a caller override or from static data, and a lower
 * number opens sooner. Update picks the lowest once loading ends and no menu is open, and
 * remembers its type. MenuOpened uses that type to tell the expected menu from an unrelated one,
 * and an unrelated one discards the whole queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;

public class VillageMenuQueue
{

	public static readonly int LOW_PRIORITY = 1000;
	public static readonly int LOWEST_PRIORITY = 9999;

	/// <summary>
	/// Entries are compared only by priority; each subclass's Open decides what showing the menu
	/// means.
	/// </summary>
	public class MenuBase
	{
		public VillageManager.MenuType m_MenuType;

		public virtual void Open() { }

		protected int m_Priority = LOWEST_PRIORITY;

		public int GetPriority()
		{
			return m_Priority;
		}
	}

	public class Menu<T> : MenuBase where T : GameMenu
	{
		public System.Action<T> m_OnOpen;

		public Menu(VillageManager.MenuType type, int priority, System.Action<T> onOpen = null)
		{
			m_MenuType = type;
			m_OnOpen = onOpen;
			m_Priority = priority;
		}

		public override void Open()
		{
			VillageManager.Instance.OpenMenu<T>(m_MenuType, m_OnOpen);
		}
	}

	public class MenuFunction : MenuBase
	{
		public System.Action m_OpenFunction;

		public MenuFunction(VillageManager.MenuType type, int priority, System.Action openFunction)
		{
			m_MenuType = type;
			m_OpenFunction = openFunction;
			m_Priority = priority;
		}

		public override void Open()
		{
			m_OpenFunction();
		}
	}


	private VillageManager.MenuType m_OpeningMenuType;

	private List<MenuBase> m_MenuQueue = new List<MenuBase>();

	public VillageMenuQueue()
	{
	}

	// checks the input priority and also the priority data with the menu type IDs
	// returns TRUE if able to acquire a priority for the input MenuBase
	// returns FALSE if we're unable to acquire a priority
	public bool GetPriority(VillageManager.MenuType type, ref int priority)
	{
		// At most one queued entry per menu type; a second add of the same type is dropped.
		for(int i = 0; i < m_MenuQueue.Count; ++i)
		{
			if(m_MenuQueue[i].m_MenuType == type)
			{
				Debug.Log("VillageMenuQueue.GetPriority() Duplicate type " + type);
				return false;
			}
		}

		// A negative priority means no override: the static data entry for the type's name
		// supplies it, with LOW_PRIORITY (1000) if none exists. An override skips this lookup, so
		// it also bypasses the enabled check.
		if(priority < 0)
		{
			priority = LOW_PRIORITY;

			String str = type.ToString();
			if(GSStaticData<GSMenuQueuePriority>.IDExists(str))
			{
				GSMenuQueuePriority staticDataResult = GSStaticData<GSMenuQueuePriority>.ByID(str);

				if(!staticDataResult.enabled)
				{
					Debug.Log("VillageMenuQueue.GetPriority() Disabled type " + type);
					return false;
				}

				priority = staticDataResult.priority;
			}
		}
			
		return true;
	}

	public void Add<T>(VillageManager.MenuType type, System.Action<T> onOpen = null, int overridePriority = -1) where T : GameMenu
	{
		int priority = overridePriority;
		if(!GetPriority(type, ref priority))
		{
			return;
		}

		Debug.Log("VillageMenuQueue.Add() " + type + " with priority " + priority);
		m_MenuQueue.Add(new Menu<T>(type, priority, onOpen));
	}

	public void AddFunction(VillageManager.MenuType type, Action openFunction, int overridePriority = -1)
	{
		int priority = overridePriority;
		if(!GetPriority(type, ref priority))
		{
			return;
		}

		Debug.Log("VillageMenuQueue.AddFunction() " + type + " with priority " + priority);
		m_MenuQueue.Add(new MenuFunction(type, priority, openFunction));
	}

	public void MenuOpened(GameMenu menu)
	{
		if(menu.m_MenuType == m_OpeningMenuType)
		{
			Debug.Log("VillageMenuQueue.MenuOpened() Opened expected menu " + m_OpeningMenuType);
			m_OpeningMenuType = VillageManager.MenuType.Menu_None;
		}
		else if(menu.m_MenuType == VillageManager.MenuType.Menu_RewardSequence)
		{
			// A reward sequence opening on its own leaves the queue untouched.
			return;
		}
		else if(m_MenuQueue.Count > 0)
		{
			Debug.Log("VillageMenuQueue.MenuOpened() Opened unexpected menu " + menu.m_MenuType + " clearing queue...");
			m_MenuQueue.Clear();
		}
	}

	public void Update()
	{
		// During the tutorial the queue is emptied each frame unless a level-up is showing.
		if(!IntroTutorialManager.isShowingLevelUp && IntroTutorialManager.isTutorial && m_MenuQueue.Count > 0)
		{
			Debug.Log("VillageMenuQueue.Update() Clearing " + m_MenuQueue.Count + " queued menus for a tutorial");
			m_MenuQueue.Clear();
		}

		if(LoadingManager.Instance.IsLoading() || VillageManager.Instance.IsAnyMenuOpen())
		{
			return;
		}

		int highestPriority = int.MaxValue;
		int highestIndex = -1;

		for(int i = 0; i < m_MenuQueue.Count; ++i)
		{
			MenuBase menu = m_MenuQueue[i];
			int priority = menu.GetPriority();

			// Strict less-than keeps the earliest added entry among equal priorities.
			if(priority < highestPriority)
			{
				highestIndex = i;
				highestPriority = priority;
			}
		}

		if(highestIndex >= 0)
		{
			MenuBase menu = m_MenuQueue[highestIndex];

			Debug.Log("VillageMenuQueue.Update() Opening " + menu.m_MenuType);

			// Recorded before Open so that a MenuOpened call for this type is treated as expected
			// rather than clearing the queue.
			m_OpeningMenuType = menu.m_MenuType;
			menu.Open();
			m_MenuQueue.RemoveAt(highestIndex);
		}
	}
}
