/*
 * Fetches news items for the player's language once per session, stores them by id in static
 * state, and downloads their images into a shared sprite cache. CheckForNews fills s_News and then
 * starts LoadSprites on the singleton instance. Its coroutines record each image under its path.
 * UI code reads news, read state and sprites through the static getters, and AllSpritesLoaded
 * reports whether downloads are still pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NewsManager : Singleton<NewsManager>
{
	static Dictionary<string, ServerObjects.News> s_News;
	static bool s_DoOnce = false;
	static Dictionary<string, Sprite> s_Sprites = new Dictionary<string, Sprite>();
	static int s_PendingImageLoads = 0;

	static public void CheckForNews(System.Action onComplete = null)
	{
		if (s_DoOnce)
		{
			return;
		}
		// Set before the level check, so later calls return at once without invoking their
		// callback, even when the first call was stopped by the level gate.
		s_DoOnce = true;

		if (BlitzHelper.currentUser.GetLevel() < GSLevelUnlock.ByFeature("mail"))
		{
			if (onComplete != null)
			{
				onComplete();
			}
			return;
		}

		// An empty stored language falls back to the name of the system language enum value.
		string currentLanguage = PlayerPrefs.GetString("I2 Language", string.Empty);
		if (string.IsNullOrEmpty(currentLanguage))
		{
			currentLanguage = Application.systemLanguage.ToString();
		}

		// Created before the request, so GetNews returns an empty list instead of null while the
		// reply is pending or after a null reply.
		s_News = new Dictionary<string, ServerObjects.News>();

		ServerManager.Instance.SendMSG_GetNews(currentLanguage, (resp) =>
		{
			if (resp == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			if (resp.news != null)
			{
				for (int i = 0; i < resp.news.Length; i++)
				{
					// For duplicate ids the first item is kept and the rest are logged.
					if (s_News.ContainsKey(resp.news[i].id))
					{
						Debug.Log(string.Format("Attempting to add duplicate key to News dictionary: {0}", resp.news[i].id));
					}
                    else
                    {
                        s_News.Add(resp.news[i].id, resp.news[i]);
                    }
				}

				Instance.LoadSprites();
			}
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

    static public List<ServerObjects.News> GetNews()
    {
        if  (s_News == null)
        {
            return null;
        }
        List<ServerObjects.News> returnList = new List<ServerObjects.News>();
        returnList.AddRange(s_News.Values);
        return returnList;
    }

    static public ServerObjects.News GetNewsByID(string id)
    {
        if (s_News == null)
        {
            return null;
        }

        if (s_News.ContainsKey(id))
        {
            return s_News[id];
        }
        return null;
    }

    static public bool IsNewNewsFound()
    {
        // Existing news alerts are cleared first and one is raised per unread item, so the alerts
        // track the current unread set.
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.New, AlertManager.AlertCategory.News, true);
        bool isNewFound = false;

        if (s_News == null)
        {
            return isNewFound;
        }

        foreach (ServerObjects.News news in s_News.Values)
        {
            if (!news.isRead)
            {
                AlertManager.Notify(0, 1, AlertManager.AlertType.New, AlertManager.AlertCategory.News);
                isNewFound = true;
            }
        }

        return isNewFound;
    }

    static public void MarkNewsRead(string id)
    {
        if (s_News != null && s_News.ContainsKey(id))
        {
            //Check that the news we're marking read is unread and therefore should be sent to the server
            if (!s_News[id].isRead)
            {
                // The local read flag changes only after the server replies; items already read
                // send nothing.
                ServerManager.Instance.SendMSG_NewsRead(new string[] { id }, (resp) =>
                {
                    s_News[id].isRead = true;
                });
            }
        }
    }


	// Loads sprites for image urls, aka create sprite from Texture
	public void LoadSprites()
	{
		foreach (ServerObjects.News n in s_News.Values)
		{
			if(!string.IsNullOrEmpty(n.mainImage))
			{
				StartCoroutine(LoadSprite(n.mainImage));
			}

			if(!string.IsNullOrEmpty(n.moreInfoImage))
			{
				StartCoroutine(LoadSprite(n.moreInfoImage));
			}

			if(!string.IsNullOrEmpty(n.shopPackItemMain))
			{
				StartCoroutine(LoadSprite(n.shopPackItemMain));
			}
		}
	}

	IEnumerator LoadSprite(string path)
	{
		if (s_Sprites.ContainsKey(path))
		{
			yield break;
		}

		string prefix = GSProperties.ByIdAsString("news url prefix");

		if(string.IsNullOrEmpty(prefix))
		{
			Debug.LogWarning("[NewsManager] url prefix for news images is null or empty. Check static data." );
		}

		// A prefix relative to the game server is taken from its address in the endpoints.
		string fullUrl = new System.Uri(new System.Uri(Settings.serverAddress), prefix + path).AbsoluteUri;

		WWW webImg = new WWW(fullUrl);
		// A null placeholder is stored before waiting, so a second request for the same path, such
		// as an image shared by two items, stops at the check above.
		s_Sprites.Add(path, null);

		float firstTime = Time.time;
		s_PendingImageLoads ++;

		yield return webImg;

		float secondTime = Time.time;
		float loadTime = secondTime - firstTime;

		s_PendingImageLoads --;

		Debug.Log(string.Format("[NewsManager] Image loaded, remainging image loads = {0}, load time = {1} seconds",s_PendingImageLoads, loadTime));

		if (string.IsNullOrEmpty(webImg.error))
		{
			// The pivot Vector2.zero puts the sprite's origin at its bottom-left corner.
			Sprite s = Sprite.Create(webImg.texture, new Rect(0, 0, webImg.texture.width, webImg.texture.height), Vector2.zero);

			if (s != null)
			{
				// After a failed download the entry stays null, so GetSprite returns null for that
				// path and the image is never requested again.
				s_Sprites[path] = s;
			}
		}
		else
		{
			Debug.Log("[NewsManager] Error loading image from URL:" + webImg.error);
		}
	}

	static public bool AllSpritesLoaded()
	{
		// Also true when no download was ever started.
		if (s_PendingImageLoads > 0)
		{
			return false;
		}
		return true;
	}

	public Sprite GetSprite(string path)
	{
		Sprite result = null;
		s_Sprites.TryGetValue (path, out result);
		return result;
	}
}
