using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Consent to the game's data policy where the law asks for it (GDPR). The country is the device's
/// region (its culture's); the agreed policy version is kept in PlayerPrefs. The consent dialog is a
/// canvas with two buttons, "GDPRAgree" and "GDPRDecline"; either answer closes it and calls
/// onGDPRAgree("true" or "false") on the object named when it was shown, by name (SendMessage) as
/// a native dialog answers.
/// </summary>
public class CMPGDPRUtils : MonoBehaviour
{
	/// <summary>
	/// The version of the data policy the game shows; a player who agreed to an older one is asked again.
	/// </summary>
	public const int POLICY_VERSION = 1;
	public const string AGREED_POLICY_KEY = "GDPRAgreedPolicyVersion";
	public const string DIALOG_NAME = "GDPRDialog";

	/// <summary>
	/// The countries whose players are asked: the EU, the rest of the EEA and the UK.
	/// </summary>
	private static readonly HashSet<string> GDPR_COUNTRIES = new HashSet<string>
	{
		"AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE", "IT", "LV", "LT",
		"LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE", "IS", "LI", "NO", "GB",
	};

	private GameObject m_Dialog;

	public static CMPGDPRUtils Instance { get; private set; }

	/// <summary>
	/// Makes the instance, once; it lives across scene loads.
	/// </summary>
	public static void Initialize()
	{
		if (Instance != null)
		{
			return;
		}
		GameObject go = new GameObject("CMPGDPRUtils");
		DontDestroyOnLoad(go);
		Instance = go.AddComponent<CMPGDPRUtils>();
	}

	/// <summary>
	/// The device's country (two letters), or "" when its culture names none.
	/// </summary>
	public static string DeviceCountry()
	{
		try
		{
			return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
		}
		catch (System.ArgumentException)
		{
			return string.Empty;
		}
	}

	public bool checkIsGDPREnforcedCountry()
	{
		return GDPR_COUNTRIES.Contains(DeviceCountry());
	}

	public bool checkIfGDPRAgreedPolicyUpdates()
	{
		return PlayerPrefs.GetInt(AGREED_POLICY_KEY, 0) >= POLICY_VERSION;
	}

	/// <summary>
	/// Shows the dialog (again, if it is up); its answer goes to onGDPRAgree of the object named
	/// callbackObjectName.
	/// </summary>
	public void showGDPRDialog(string callbackObjectName)
	{
		CloseDialog();
		m_Dialog = new GameObject(DIALOG_NAME, typeof(Canvas));
		DontDestroyOnLoad(m_Dialog);
		AddButton("GDPRAgree", () => Answer(callbackObjectName, true));
		AddButton("GDPRDecline", () => Answer(callbackObjectName, false));
	}

	private void AddButton(string name, UnityEngine.Events.UnityAction onClick)
	{
		GameObject go = new GameObject(name, typeof(Button));
		go.transform.SetParent(m_Dialog.transform, false);
		go.GetComponent<Button>().onClick.AddListener(onClick);
	}

	private void Answer(string callbackObjectName, bool agreed)
	{
		if (agreed)
		{
			PlayerPrefs.SetInt(AGREED_POLICY_KEY, POLICY_VERSION);
			PlayerPrefs.Save();
		}
		CloseDialog();
		GameObject target = GameObject.Find(callbackObjectName);
		if (target == null)
		{
			// The object that asked is gone (its scene was left): the answer is only kept.
			Debug.LogWarning("CMPGDPRUtils: no object " + callbackObjectName + " to answer");
			return;
		}
		target.SendMessage("onGDPRAgree", agreed ? "true" : "false");
	}

	private void CloseDialog()
	{
		if (m_Dialog != null)
		{
			Destroy(m_Dialog);
			m_Dialog = null;
		}
	}

	private void OnDestroy()
	{
		CloseDialog();
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
