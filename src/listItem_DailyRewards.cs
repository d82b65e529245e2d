using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One day of the daily rewards calendar: the day's item and count, marked as today's, as
/// collected, and as a bonus day. Made from its prefab by Instantiate; the collected stamp lands
/// with DoAnim(doneIn).
/// </summary>
public class listItem_DailyRewards : MonoBehaviour
{
	public enum AnimType
	{
		doneIn,
	}

	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_DailyRewards";
	private static readonly float DONE_IN_SECONDS = 0.5f;

	[SerializeField]
	private SpriteSwapper m_Icon;
	[SerializeField]
	private Text m_CountText;
	[SerializeField]
	private Text m_DayText;
	[SerializeField]
	private GameObject m_TodayFrame;
	[SerializeField]
	private GameObject m_CollectedMark;
	[SerializeField]
	private GameObject m_BonusMark;

	private bool m_IsToday;
	private bool m_IsCollected;

	public static listItem_DailyRewards Instantiate(GSItem item, int count, int day, bool isToday, bool isCollected, bool isBonus)
	{
		listItem_DailyRewards listItem = Instantiate(Resources.Load<listItem_DailyRewards>(PREFAB_PATH));
		listItem.m_Icon.SetSprite(DB.ItemDB.LoadSpriteImageName(item.ID, false));
		listItem.m_CountText.text = "x" + count;
		listItem.m_DayText.text = LocUtil.Localize("TXT_UI_DailyRewards_Day", day);
		listItem.m_BonusMark.SetActive(isBonus);
		listItem.SetDisplayValues(isToday, isCollected);
		return listItem;
	}

	public bool IsToday
	{
		get { return m_IsToday; }
	}

	public bool IsCollected
	{
		get { return m_IsCollected; }
	}

	/// <summary>
	/// Today's day is framed; a collected day carries the collected mark.
	/// </summary>
	public void SetDisplayValues(bool isToday, bool isCollected)
	{
		m_IsToday = isToday;
		m_IsCollected = isCollected;
		m_TodayFrame.SetActive(isToday);
		m_CollectedMark.SetActive(isCollected);
	}

	/// <summary>
	/// doneIn: the collected mark comes in on today's day, which stays framed.
	/// </summary>
	public IEnumerator DoAnim(AnimType animType)
	{
		if (animType == AnimType.doneIn)
		{
			SetDisplayValues(m_IsToday, true);
			ZoopAnimation.StartZoop(m_CollectedMark, true);
			yield return new WaitForSeconds(DONE_IN_SECONDS);
		}
	}

	/// <summary>
	/// The day's reward has been taken: its collected mark comes in.
	/// </summary>
	public void OnCollectButtonClicked()
	{
		StartCoroutine(DoAnim(AnimType.doneIn));
	}
}
