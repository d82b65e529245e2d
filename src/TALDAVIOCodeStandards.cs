/*
 * Sample layout of naming and commenting conventions: constants, static and member fields, nested
 * types, constructors, accessors and Unity-style message methods, most of them empty. s_Singleton
 * holds the first instance whose Awake runs and is cleared in OnDestroy; Get returns it.
 */
using UnityEngine;

/// <summary>
/// Example of comment for a class
/// </summary>
public class TALDAVIOCodeStandards
{

	/// <summary>
	/// Example of comment for an array
	/// </summary>
	public static readonly string[] PUBLIC_CONSTANT = { "this", "is", "a", "constant", "string", "array" };
	private static readonly int[] PRIVATE_CONSTANT = new int[0];
	
	public static TALDAVIOCodeStandards s_Singleton = null;
	public bool m_PublicSerializedMemberVariable;
	[System.NonSerialized]public bool m_PublicMemberVariable;
	
	private string m_PrivateSerializedMemberVariable = string.Empty;
	private Vector3 m_PrivateMemberVariable = Vector3.one;
	
	/// <summary>
	/// Example comment for static value
	/// </summary>
	public static int s_PublicStaticVariable = 0;
	private static float s_PrivateStaticVariable = 0.0f;
	
	public class PublicNestedClass
	{	
	}

	private class PrivateNestedClass
	{	
	}
	
	public struct CodeStandardsData
	{
		private int member1;
		int member2;
		private int member3;
	}
	
	public TALDAVIOCodeStandards()
	{
	}
	
	private TALDAVIOCodeStandards(int parameter)
	{
	}
	
	public static TALDAVIOCodeStandards Get()
	{
		return s_Singleton;
	}
	
	public static void PublicStaticFunction()
	{
	}

	private static void PrivateStaticFunction()
	{
	}
	
	public Vector3 GetSomething()
	{
		return m_PrivateMemberVariable;
	}

	/// <summary>
	/// Scales the stored vector by the sine of a fixed angle in radians, a constant factor between
	/// -1 and 1.
	/// </summary>
	public Vector3 CalculateSomething()
	{
		float a = Mathf.Sin(9999999.0f);
		return m_PrivateMemberVariable * a;
	}
	
	public void SetSomething(Vector3 value)
	{
		m_PrivateMemberVariable = value;
	}
	
	/// <summary>
	/// Example comment for a method
	/// </summary>
	public void PublicFunction()
	{
		// Starting from (1,1,1), the loop subtracts (1,1,1) while x stays positive, so one pass
		// leaves (0,0,0).
		SetSomething(Vector3.one);
		
		while (GetSomething().x > 0.0f)
		{
			var a = GetSomething();
			SetSomething(a - Vector3.one);
		}
		
		// PRIVATE_CONSTANT is empty, so this loop body never runs.
		foreach (var value in PRIVATE_CONSTANT)
		{
			int copy = value;
		}
		
		string[] strcopy = new string[PUBLIC_CONSTANT.Length];
		
		// Copies the six PUBLIC_CONSTANT strings one by one into strcopy.
		for (int i = 0; i < PUBLIC_CONSTANT.Length; ++i)
		{
			strcopy[i] = PUBLIC_CONSTANT[i];
		}
	}
		
	public void FunctionNameEvent()
	{
	}

	public void ButtonFunctionName()
	{
	}

	private void Awake()
	{
		// Only the first instance to run Awake becomes s_Singleton; later ones leave it unchanged.
		if (s_Singleton == null)
		{
			s_Singleton = this;
		}
	}
	
	private void OnEnable()
	{
	}
	
	private void Start()
	{
	}
	
	private void OnDestroy()
	{
		s_Singleton = null;
	}

	private void Update()
	{
	}
	
	private void PrivateFunction()
	{		
	}
}
