/*
 * Loads story avatars from the "StoryAvatarDB" asset into a static list and fills each avatar's
 * localized display name during Init. Lookups search the list in order by ID. They call Init when
 * the list is null, so Reset makes the next lookup load the data again.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DB
{
	public class StoryAvatarDB
	{

		[Serializable]
		public class StoryAvatarObj
		{
			public int ID;
			public string resourceName;
			public string displayName;
			public string localizedDisplayName;
			public float offset;
		}

		public StoryAvatarDB()
		{
		}

		public static void Reset()
		{
			s_StoryAvatars = null;
		}

		public static void InitFromEditor()
		{
		}

		public static void Init()
		{
			TextAsset data = DBFileHelper.TestLoadFromAB("StoryAvatarDB");
			ObjectSerializer<List<StoryAvatarObj>> serializer = new ObjectSerializer<List<StoryAvatarObj>>();
			s_StoryAvatars = serializer.GetSerializedObjectFromTextAsset(data);
			foreach ( StoryAvatarObj avatar in s_StoryAvatars )
			{
				avatar.localizedDisplayName = LocUtil.Localize( avatar.displayName );
			}
		}

		static void InitFromJSON()
		{
		}

		/// <summary>
		/// If IDs repeat, the first match wins; an unknown ID returns null.
		/// </summary>
		public static StoryAvatarObj GetStoryAvatar( int ID )
		{
			if( s_StoryAvatars == null )
			{
				Init();
			}
			foreach( StoryAvatarObj avatar in s_StoryAvatars )
			{
				if( avatar.ID == ID )
				{
					return avatar;
				}
			}
			return null;
		}

		static List<StoryAvatarObj> s_StoryAvatars = null;
	}
}
