/*
 * Shows a news popup. Setup marks the news seen, then fills the title, text blocks and background
 * from it, each only when that value is set, so unset parts keep their previous content.
 * OnEnterVillage queues the latest news, outside the intro tutorial, only while it is unseen, and
 * the seen mark from Setup stops it being queued again.
 */
using UnityEngine;
using Core;
using I2.Loc;
using UnityEngine.UI;

public class menu_News : GameMenu, IGameMenu
{
	public Text title;
	public Text leftText;
	public Text rightText;
	public Text bottomText;
	public GameObject window;
    public SpriteSwapper background;

    private GSNews news;

	public void Setup(News news)
	{
		window.SetActive(true);
        this.news = news;

        // The mark comes before any text is set, so the news counts as seen even when its fields
        // are empty.
        news.MarkSeen();

        if(news.title != null)
            LocUtil.LocalizeAndAssignText(title, Localize.TermModification.ToUpper, news.title);

        if (news.desc != null)
            LocUtil.LocalizeAndAssignText(leftText, news.desc);

        if (news.rightText != null)
            LocUtil.LocalizeAndAssignText(rightText, news.rightText);

        if (news.bottomText != null)
            LocUtil.LocalizeAndAssignText(bottomText, news.bottomText);

        if(news.mainBackgroundImage != null)
        {
            background.SetSprite(news.mainBackgroundImage, false);
            background.gameObject.SetActive(true);
        }
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, true, true, true, false, false,
				ReadoutEvent.ReadoutCategory.defaulted);
		}
	}

	public override void OnEnterVillage()
	{
		if (IntroTutorialManager.isTutorial)
			return;

        if (News.latestNews != null && !News.latestNews.seen)
        {
            VillageManager.MenuQueue.Add<menu_News>(VillageManager.MenuType.Menu_EventNews, (aMenu) => { aMenu.Setup(News.latestNews); });
        }
	}
}
