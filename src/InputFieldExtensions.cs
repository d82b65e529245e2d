/*
 * Reads an InputField's touch-screen keyboard through reflection on its non-public m_Keyboard
 * field, looked up once statically; returns null for a null field or when that field isn't found.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;					// Needed for GetTouchScreenKeyboard extension

public static class InputFieldExtensions
{
	static FieldInfo s_TouchScreenKeyboard;


	static InputFieldExtensions()
	{
		s_TouchScreenKeyboard = typeof(InputField).GetField("m_Keyboard", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
	}

	public static TouchScreenKeyboard GetTouchScreenKeyboard(this InputField self)
	{
		if (self == null)
		{
			return null;
		}
		
		if (s_TouchScreenKeyboard != null)
		{
			return s_TouchScreenKeyboard.GetValue(self) as TouchScreenKeyboard;
		}
		
		return null;
	}
}
