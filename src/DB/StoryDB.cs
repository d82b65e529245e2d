/*
 * Holds battle and village story scripts loaded from the "StoryDB" asset into a static list. Each
 * lookup calls Init when that list is null, so Reset makes the next lookup load the data again.
 * Lookups match on battle, group and spawnOn, on story ID, or on a village storyType, and
 * ValidateKeys gates stories by the user's keys. While the intro tutorial runs, its queued stories
 * are checked before the loaded list.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace DB
{
	public class StoryDB
	{
		[Serializable]
		public class BattleStory
		{
			public int ID;
			public int battleID;
			public int group;
			public int spawnOn;
			public int showKey;
			public int hideKey;

			public DB.StoryDB.BattleStoryEntry[] storyEntry;

			public BattleStory( int ID, int battleID, int group, int spawnOn, int showKey, int hideKey, DB.StoryDB.BattleStoryEntry[] storyEntry )
			{
				this.ID = ID;
				this.battleID = battleID;
				this.group = group;
				this.storyEntry = storyEntry;
				this.spawnOn = spawnOn;
				this.showKey = showKey;
				this.hideKey = hideKey;
			}

			/// <summary>
			/// With no current user, every story passes. Otherwise showKey must be 0 or owned, and
			/// hideKey must not be owned.
			/// </summary>
			public bool ValidateKeys()
			{
				if( BlitzHelper.currentUser == null )
					return true;
				else
					return ( BlitzHelper.currentUser.keys.ContainsKey(showKey) || showKey == 0 ) && !BlitzHelper.currentUser.keys.ContainsKey( hideKey );
			}

		}



		[Serializable]
		public class BattleStoryEntry 
		{
			public enum PopupOrientation
			{
				BottomLeft,
				BottomRight,
				UpperLeft,
				UpperRight,
				Center,
				CenterPopup,
			}

			public PopupOrientation popupOrientation;
			public int group;
			public int avatarID;
			public int darkBGEnabled;
			public int order;
			public string txt;
			public string bgID;
			public string floatingImage;
			public string focusObject;
			/// <summary>
			/// Defaults to -1 when the data leaves the field out; focusScale defaults to 1.
			/// </summary>
			public int orientation = -1;
			public float focusScale = 1f;
		}

		/// <summary>
		/// spawnOn is compared with these values as ints: battleBefore is 0, battleAfter is 1 and
		/// villageWorldMap is 2.
		/// </summary>
		public enum storyType
		{
			battleBefore,
			battleAfter,
			villageWorldMap
		}

		static List<BattleStory> s_BattleStorys;

		public StoryDB()
		{}

		public static void Reset()
		{
			s_BattleStorys = null;
		}
		public static void InitFromEditor()
		{

		}
		public static void Init()
		{
			TextAsset data = DBFileHelper.TestLoadFromAB("StoryDB");
			ObjectSerializer<List<BattleStory>> serializer = new ObjectSerializer<List<BattleStory>>();
			s_BattleStorys = serializer.GetSerializedObjectFromTextAsset( data );
		}
		static void InitFromJSON()
		{

		}

		/// <summary>
		/// Selects stories with spawnOn 2, the value of villageWorldMap, and applies no key checks.
		/// </summary>
		public static List<BattleStory> GetAllCutscenes()
		{
			if(s_BattleStorys == null)
			{
				Init(); 
			}
			List<BattleStory> returnStoryList = new List<BattleStory>();
			foreach ( BattleStory story in s_BattleStorys)
			{
				if(story.spawnOn == 2)
				{
					returnStoryList.Add(story);
				}
			}
			return returnStoryList;
		}


		/// <summary>
		/// Filled only by ByID and not cleared by Reset.
		/// </summary>
		private static Dictionary<int, BattleStory> byID = new Dictionary<int, BattleStory>();

		public static BattleStory ByID(int storyId)
		{
			if (s_BattleStorys == null)
			{
				Init();
			}
			if (s_BattleStorys != null)
			{
				// Keep up-to-date
				if (byID == null || byID.Count < s_BattleStorys.Count) {
					foreach (BattleStory battleStory in s_BattleStorys)
					{
						if (!byID.ContainsKey(battleStory.ID))
						{
							byID.Add(battleStory.ID, battleStory);
						}
					}
				}

				if (byID.ContainsKey(storyId))
				{
					return byID[storyId];
				}

				Debug.LogError("Story with ID " + storyId + " was not found!");
			}

			return null;
		}

		/// <summary>
		/// Returns the first story whose spawnOn matches, whose keys pass and whose entries are not
		/// null. With no current user it always returns null.
		/// </summary>
		public static BattleStory CheckForVillageStory(storyType st)
		{
			if(s_BattleStorys == null)
			{
				Init();
			}

			foreach ( BattleStory story in s_BattleStorys)
			{
				if ( BlitzHelper.currentUser != null && story.spawnOn == (int)st && story.ValidateKeys() && story.storyEntry != null )
				{
					return story;
				}
			}

			return null;
		}

		/// <summary>
		/// Tutorial queue entries skip ValidateKeys, while entries from the loaded list must pass
		/// it. Both need non-null story entries.
		/// </summary>
		public static bool BattleWaveHasPreCutscene( int battleID, int group, int beforeAfter )
		{
			if( s_BattleStorys == null)
			{
				Init();
			}
			if( IntroTutorialManager.isTutorial )
			{
				foreach( BattleStory story in IntroTutorialManager.queuedBattleStories )
				{
					if( story.battleID == battleID && story.group == group && story.spawnOn == beforeAfter && story.storyEntry != null )
					{
						return true;
					}
				}
			}
			foreach ( BattleStory story in s_BattleStorys)
			{
				if ( story.battleID == battleID && story.group == group && story.spawnOn == beforeAfter && story.storyEntry != null && story.ValidateKeys() )
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Unlike BattleWaveHasPreCutscene, this checks neither keys nor storyEntry. A queued
		/// tutorial story is removed from the queue when it is found, so each one is handed out
		/// only once.
		/// </summary>
		public static BattleStory GetStoryEntry( int battleID, int group, int beforeAfter )
		{
			if (s_BattleStorys == null)
			{
				Init();
			}
			if (IntroTutorialManager.isTutorial)
			{
				BattleStory queuedStory = null;

				foreach (BattleStory story in IntroTutorialManager.queuedBattleStories)
				{
					if (story.battleID == battleID && story.group == group && story.spawnOn == beforeAfter)
					{
						queuedStory = story;
						break;
					}
				}

				if (queuedStory != null) {
					IntroTutorialManager.queuedBattleStories.Remove(queuedStory);
					return queuedStory;
				}
			}

			foreach (BattleStory story in s_BattleStorys)
			{
				if (story.battleID == battleID && story.group == group && story.spawnOn == beforeAfter)
				{
					return story;
				}
			}

			return null;
		}

		/// <summary>
		/// Matches on story ID and spawnOn only; the group argument is not compared.
		/// </summary>
		public static BattleStory GetEventStoryEntry(int storyID, int group, int beforeAfter)
		{
			if (s_BattleStorys == null)
			{
				Init();
			}

			foreach (BattleStory story in s_BattleStorys)
			{
				if (story.ID == storyID && story.spawnOn == beforeAfter)
				{
					return story;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns true only when a story popup is shown. onComplete runs on every path: at once
		/// when no battle matches the name, when the user already owns the win key, or when no
		/// story has that hideKey; otherwise it runs after the popup. This needs a non-null current
		/// user.
		/// </summary>
		public static bool DoTutorialStoryIfNotDone(string name, System.Action onComplete = null)
		{
			if (s_BattleStorys == null)
			{
				Init();
			}

			BattleDB.BattleDBItem battle = BattleDB.GetBattleByName(name);
			if (battle == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return false;
			}

			int winKey = battle.winKey;

			// win key is set on user, no tutorial needed
			if (BlitzHelper.currentUser.keys.ContainsKey(winKey))
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return false;
			}

			BattleStory tutorialStory = null;

			// look for story, hidden by the win key
			foreach (BattleStory story in s_BattleStorys)
			{
				if (story.hideKey == winKey)
				{
					tutorialStory = story;
					break;
				}
			}

			// no story, hop out now
			if (tutorialStory == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return false;
			}

			PopupManager.Instance().NewStoryPopup(tutorialStory, () => {
				if (onComplete != null) {
					onComplete();
				}
			}, true);

			return true;
		}
    }
}
