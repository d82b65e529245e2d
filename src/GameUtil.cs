using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using www = UnityEngine.Networking.UnityWebRequest;
using System;
using System.Globalization;
using System.Linq;
using Spine.Unity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UI;

public static class GameUtil
{
	/// <summary>
	/// A new instance is built on each get, so callers can modify it without affecting others.
	/// </summary>
	public static NumberFormatInfo SPACE_SEPARATED_NUMBER_FORMAT
	{
		get {
			return new NumberFormatInfo { NumberGroupSeparator = " " };
		}
	}

	public static readonly float LOADING_SPINNER_THRESHOLD_DURATION = 0.25f;
	/// <summary>
	/// Returns the longest of all child particle lengths, startDelay plus duration plus
	/// startLifetime, and current Spine track-0 durations scaled by timeScale. A Spine component
	/// with no track-0 animation throws.
	/// </summary>
	public static float CalculateEffectLifetime( GameObject gameObject )
	{
		if(gameObject == null)
		{
			return 0;
		}
		float lifetime = 0;
		ParticleSystem[] psList = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in psList)
		{
			lifetime = Mathf.Max(lifetime,ps.startDelay+ps.duration + ps.startLifetime);
		}

		SkeletonGraphic[] skSysList = gameObject.GetComponentsInChildren<SkeletonGraphic>();
		foreach(SkeletonGraphic ss in skSysList)
		{
			Spine.TrackEntry track = ss.AnimationState.GetCurrent(0);
			lifetime = Mathf.Max(lifetime,(track.Animation.Duration / ss.timeScale));
		}

		SkeletonAnimation[] skAnimList = gameObject.GetComponentsInChildren<SkeletonAnimation>();
		foreach(SkeletonAnimation sa in skAnimList)
		{
			Spine.TrackEntry track = sa.state.GetCurrent(0);
			lifetime = Mathf.Max(lifetime,(track.Animation.Duration / sa.timeScale));
		}
				
		return lifetime;
	}
    
    /// <summary>
    /// Formats the number specified by number, with digit groups separated by spaces.
    /// </summary>
    /// <returns>The number.</returns>
    /// <param name="number">Number. the number to be formatted</param>
    public static string FormatNumber( long number )
	{
		// "N0" groups digits with spaces and no decimals, e.g. 1234567 becomes "1 234 567".
		return number.ToString( "N0", SPACE_SEPARATED_NUMBER_FORMAT );
	}

	/// <summary>
	/// Variant of FormatNumber override with int.
	/// </summary>
	/// <returns>The number.</returns>
	/// <param name="number">Number. the number to be formatted</param>
	public static string FormatNumber( int number )
	{
		return number.ToString( "N0", SPACE_SEPARATED_NUMBER_FORMAT ); 
	}

	/// <summary>
	/// Variant of FormatNumber override with float. The decimals are not taken into account in the current implementation.
	/// </summary>
	/// <returns>The number.</returns>
	/// <param name="number">Number.the number to be formatted</param>
	public static string FormatNumber( float number )
	{
		// Floors before formatting, so -1.5 shows as "-2" and 2.9 as "2".
		return FormatNumber( Mathf.FloorToInt( number ) );
	}
	/// <summary>
	/// Provides an approximation of a cubic bezier.
	/// Input t is between 0-1 as with a regular Cubic Bezier, but p1(x and y) and p2(x and y) are the values you want to enter as the description of the bezier curve to emulate.
	/// This is desirable because it only requires you to be able to enter some kind of values of where the control points are, and not program in hard set curves.
	/// E.G you wanted to read values from the motion path of a texture, you can pass those points straight to this method, and any method expecting a 0-1 cubic bezier curve (like iTween or hTween) will use it.
	/// </summary>
	/// <param name="t"></param>
	/// <param name="p1x"></param>
	/// <param name="p1y"></param>
	/// <param name="p2x"></param>
	/// <param name="p2y"></param>
	/// <returns></returns>
	public static float CubicBezier (float t, float p1x, float p1y, float p2x, float p2y){
		// Only the y values shape the output; x is ignored. For example t=0.5, p1y=0, p2y=1 gives
		// 3*.25*.5*1 + .125 = 0.5.
		var o = 1-t;
		return 3*o*o*t * p1y + 3*o*t*t * p2y + t*t*t;
	}

	/// <summary>
	/// Reads the string's characters as Windows-1252 bytes and decodes them as UTF-8, undoing text
	/// that was mis-decoded as 1252; EncodeNonAsciiString does the reverse.
	/// </summary>
	public static string DecodeNonAsciiString( string str )
	{
		System.Text.Encoding enc1252 = System.Text.Encoding.GetEncoding(1252);

		return System.Text.Encoding.UTF8.GetString(enc1252.GetBytes(str));
	}

	public static string EncodeNonAsciiString( string str )
	{
		System.Text.Encoding enc1252 = System.Text.Encoding.GetEncoding (1252);
		return enc1252.GetString(System.Text.Encoding.UTF8.GetBytes(str));
	}

	/// <summary>
	/// Check if a datetime is between a start and end datetime - [start, end]
	/// </summary>
	/// <returns><c>true</c>, if date within was ised, <c>false</c> otherwise.</returns>
	/// <param name="dateTime">Date time.</param>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	public static bool isDateWithin( DateTime dateTime, DateTime start, DateTime end)
	{
		// Both ends are inclusive.
		return (dateTime.CompareTo(start) >= 0 && !(dateTime.CompareTo(end) > 0));
	}

	/// <summary>
	/// Looks up for the current Android SDK.
	/// </summary>
	/// <returns>Current Android SDK</returns>
	public static int GetAndroidSDKLevel()
	{
		IntPtr version_class = AndroidJNI.FindClass("android.os.Build$VERSION");
		IntPtr fieldID = AndroidJNI.GetStaticFieldID(version_class, "SDK_INT", "I");

		int androidApiLevel = AndroidJNI.GetStaticIntField(version_class, fieldID);

		return androidApiLevel;
	}

	/// <summary>
	/// Generates an Arena-Style name using the Name Components tables
	/// </summary>
	/// <returns></returns>
	static public string GenerateName()
	{
		string nameID = string.Empty;
		int totalCharCount = 0;

		GSNameComponents prefixData = GSNameComponents.BySegment(NameSegment.prefix);
		GSNameComponents bodyData = GSNameComponents.BySegment(NameSegment.body);
		GSNameComponents body2Data = GSNameComponents.BySegment(NameSegment.body);
		GSNameComponents suffixData = GSNameComponents.BySegment(NameSegment.suffix);

		// Range(0,100) on ints gives 0–99, so the roll is 0.00–0.99. A part is added only when the
		// roll exceeds its chance property, so a higher property means the part appears less
		// often.
		float chanceForEachPart = UnityEngine.Random.Range(0, 100) / 100f;
		if (chanceForEachPart > GSProperties.ByIdAsFloat("PrefixChance"))
		{
			nameID = nameID + prefixData.id;
			totalCharCount = totalCharCount + prefixData.charCount;
		}

		chanceForEachPart = UnityEngine.Random.Range(0, 100) / 100f;
		// Later parts are skipped if they would push the name past 16 characters; the prefix is
		// never limited.
		if (chanceForEachPart > GSProperties.ByIdAsFloat("BodyChance") && totalCharCount + bodyData.charCount <= 16)
		{
			nameID = nameID + bodyData.id;
			totalCharCount = totalCharCount + bodyData.charCount;
		}

		chanceForEachPart = UnityEngine.Random.Range(0, 100) / 100f;
		if (chanceForEachPart > GSProperties.ByIdAsFloat("Body2Chance") && totalCharCount + body2Data.charCount <= 16)
		{
			nameID = nameID + body2Data.id;
			totalCharCount = totalCharCount + body2Data.charCount;
		}

		chanceForEachPart = UnityEngine.Random.Range(0, 100) / 100f;
		if (chanceForEachPart > GSProperties.ByIdAsFloat("SuffixChance") && totalCharCount + suffixData.charCount <= 16)
		{
			nameID = nameID + suffixData.id;
			totalCharCount = totalCharCount + suffixData.charCount;
		}

		// Retries recursively until the name validates, with no limit on the number of attempts.
		return menu_AccountName.validate(nameID) ? nameID : GenerateName();
	}



}
