using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settings tab of the player's own profile (menu_PlayerProfile): the language (one LanguageItem
/// for each language of the language sources; a tap switches the game to it and every localized text
/// follows), the music and the sound effects (AudioManager's levels), the graphics quality (applied
/// as StartSceneManager applies it at the start) and logging out (StartSceneManager.RestartGame).
/// ToggleOptions shows the settings or the profile's own page.
/// </summary>
public class menu_Options02 : MonoBehaviour
{
	private static readonly string HIGH_QUALITY_TARGET_FRAMERATE = "high quality target framerate";
	private static readonly string LOW_QUALITY_TARGET_FRAMERATE = "low quality target framerate";
	private static readonly string HIGH_QUALITY_ANTI_ALIASING = "high quality anti aliasing";
	private static readonly string LOW_QUALITY_ANTI_ALIASING = "low quality anti aliasing";
	private const int HIGH_QUALITY_LEVEL = 1;
	private const int LOW_QUALITY_LEVEL = 0;
	public const string QUALITY_PREF_KEY = "QualityLevel";

	[Header("Tabs")]
	[SerializeField] private GameObject m_OptionsPage;
	[SerializeField] private GameObject m_ProfilePage;
	[SerializeField] private Button m_OptionsTabButton;
	[SerializeField] private Button m_ProfileTabButton;

	[Header("Language")]
	[SerializeField] private GameObject m_LanguageItemPrefab;
	[SerializeField] private RectTransform m_LanguageParent;

	[Header("Sound")]
	[SerializeField] private Toggle m_MusicToggle;
	[SerializeField] private Toggle m_SFXToggle;

	[Header("Quality")]
	[SerializeField] private Toggle m_HighQualityToggle;

	[Header("Account")]
	[SerializeField] private Button m_LogoutButton;

	private readonly List<LanguageItem> m_LanguageItems = new List<LanguageItem>();

	private void Awake()
	{
		m_OptionsTabButton.onClick.AddListener(() => ToggleOptions(true));
		m_ProfileTabButton.onClick.AddListener(() => ToggleOptions(false));
		m_LogoutButton.onClick.AddListener(OnLogoutButtonClicked);
	}

	private void Start()
	{
		SetupLanguages();

		// The toggles show the saved choices first; only then do their changes count as the
		// player's.
		m_MusicToggle.isOn = Singleton<AudioManager>.Instance.IsMusicEnabled();
		m_SFXToggle.isOn = Singleton<AudioManager>.Instance.IsSFXEnabled();
		m_HighQualityToggle.isOn = QualitySettings.GetQualityLevel() == HIGH_QUALITY_LEVEL;
		m_MusicToggle.onValueChanged.AddListener(OnMusicToggled);
		m_SFXToggle.onValueChanged.AddListener(OnSFXToggled);
		m_HighQualityToggle.onValueChanged.AddListener(OnQualityToggled);
	}

	/// <summary>
	/// True shows the settings, false the profile's own page.
	/// </summary>
	public void ToggleOptions(bool showOptions)
	{
		m_OptionsPage.SetActive(showOptions);
		m_ProfilePage.SetActive(!showOptions);
	}

	/// <summary>
	/// One item a language, in the order of VillageManager.languages (LanguageItem's id indexes it),
	/// named after its language.
	/// </summary>
	private void SetupLanguages()
	{
		string[] languages = VillageManager.Instance.languages;
		for (int i = 0; i < languages.Length; i++)
		{
			GameObject itemObject = Instantiate(m_LanguageItemPrefab);
			itemObject.transform.SetParent(m_LanguageParent, false);
			itemObject.name = "Language_" + languages[i];

			LanguageItem item = itemObject.GetComponent<LanguageItem>();
			item.Initialize(i);
			item.languageText.text = languages[i];
			itemObject.GetComponent<Button>().onClick.AddListener(() => OnLanguageItemClicked(item));
			m_LanguageItems.Add(item);
		}
	}

	/// <summary>
	/// The game speaks the language at once: I2 re-localizes every text, and Settings.language (the
	/// upper-case code, as the start sets it) names it to the fixed texts and the server.
	/// </summary>
	private void OnLanguageItemClicked(LanguageItem item)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_GENERIC);
		item.Click();
		LocalizationManager.CurrentLanguage = VillageManager.Instance.languages[item.ID];
		Settings.language = LocalizationManager.CurrentLanguageCode.ToUpperInvariant();
	}

	private void OnMusicToggled(bool on)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		Singleton<AudioManager>.Instance.SetMusicEnabled(on);
	}

	private void OnSFXToggled(bool on)
	{
		Singleton<AudioManager>.Instance.SetSFXEnabled(on);
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
	}

	/// <summary>
	/// The level, frame rate and anti-aliasing as StartSceneManager sets them from the device; the
	/// choice stands in place of the device's (GSQuality.s_ForcedQuality), and is kept for the next
	/// runs (PlayerPrefs, read back by StartSceneManager.ApplyQualitySettings).
	/// </summary>
	private void OnQualityToggled(bool high)
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		int level = high ? HIGH_QUALITY_LEVEL : LOW_QUALITY_LEVEL;
		GSQuality.s_ForcedQuality = level;
		PlayerPrefs.SetInt(QUALITY_PREF_KEY, level);
		PlayerPrefs.Save();
		QualitySettings.SetQualityLevel(level);
		Application.targetFrameRate = GSProperties.ByIdAsInt(high ? HIGH_QUALITY_TARGET_FRAMERATE : LOW_QUALITY_TARGET_FRAMERATE);
		QualitySettings.antiAliasing = GSProperties.ByIdAsInt(high ? HIGH_QUALITY_ANTI_ALIASING : LOW_QUALITY_ANTI_ALIASING);
	}

	private void OnLogoutButtonClicked()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		StartSceneManager.RestartGame();
	}
}
