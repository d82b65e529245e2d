// The standard-input commands: a player's taps, and what a button wired in the scene would call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Commands
{
	/// <summary>Runs one command line; false ends the run.</summary>
	public static bool Run(string line)
	{
		if (line.Length == 0 || line.StartsWith("#")) return true;
		string[] parts = line.Split(' ', 2);
		string rest = parts.Length > 1 ? parts[1].Trim() : "";
		Console.WriteLine("> " + line);
		try
		{
			switch (parts[0])
			{
				case "quit": return false;
				case "frames": PlayerLoop.RunFrames(int.Parse(rest)); break;
				case "click": Click(rest); break;
				case "type":
					string[] nameText = rest.Split(' ', 2);
					Type(nameText[0], nameText.Length > 1 ? nameText[1] : "");
					break;
				case "call": object result = Call(rest); if (result != null) Console.WriteLine("host: " + result); break;
				case "tap": Input.Tap(); break;
				case "drag":
					string[] fromTo = rest.Split(' ', 2);
					Drag(fromTo[0], fromTo.Length > 1 ? fromTo[1] : "");
					break;
				case "pause": case "resume": Pause(parts[0] == "pause"); break;
				case "keyboard": if (!TouchScreenKeyboard.Submit(rest)) Console.WriteLine("host: no keyboard open"); break;
				case "pick":
					string[] nameOption = rest.Split(' ', 2);
					Pick(nameOption[0], nameOption.Length > 1 ? nameOption[1] : "");
					break;
				default: Console.WriteLine("host: unknown command " + parts[0]); break;
			}
		}
		catch (Exception e)
		{
			Console.WriteLine("host: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
		}
		return true;
	}

	public static void Click(string name)
	{
		GameObject go = Find(name);
		if (go == null) { Console.WriteLine("host: no active object " + name); return; }
		// GetComponents: a blank placeholder object would add the component GetComponent asks for.
		Toggle toggle = go.GetComponents<Toggle>().FirstOrDefault();
		Button button = go.GetComponents<Button>().FirstOrDefault();
		if (toggle == null && button == null && Tap(go)) return;
		Selectable control = (Selectable)toggle ?? button;
		if (control == null) { Console.WriteLine("host: " + name + " has no Button"); return; }
		if (!control.enabled || !control.interactable) { Console.WriteLine("host: " + name + " is not interactable"); return; }
		if (toggle != null) toggle.isOn = !toggle.isOn;
		else button.onClick.Invoke();
	}

	// The active object of that name, or of that path from the root or from any active object; "#n" after it: the
	// n-th of them (from 0, in the hierarchy's order, as a list's rows stand).
	static GameObject Find(string name)
	{
		int hash = name.LastIndexOf('#'), index = 0;
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out index)) name = name.Substring(0, hash);
		string[] parts = name.Split('/');
		return (index == 0 ? GameObject.Find(name) : null) ?? (parts.Length == 1 && index == 0 ? null : UnityEngine.Object.FindObjectsOfType<Transform>()
			.Where(t => t.parent == null).SelectMany(Walk).Where(t => t.name == parts[0]).SelectMany(t => Under(t, parts, 1))
			.Where(t => t.gameObject.activeInHierarchy).ElementAtOrDefault(index)?.gameObject);
	}

	// t and every object under it, each before its children, the children in their order.
	static IEnumerable<Transform> Walk(Transform t)
	{
		return new[] { t }.Concat(t.Cast<Transform>().SelectMany(Walk));
	}

	// Every object under t along the path's parts from i on.
	static IEnumerable<Transform> Under(Transform t, string[] parts, int i)
	{
		return i == parts.Length ? new[] { t } : t.Cast<Transform>().Where(c => c.name == parts[i]).SelectMany(c => Under(c, parts, i + 1));
	}

	// An object that takes the pointer itself (a list row): the tap's down, up and click, to its enabled components, as the
	// event system sends them; false if none takes it.
	static bool Tap(GameObject go)
	{
		MonoBehaviour[] handlers = go.GetComponents<MonoBehaviour>().Where(h => h.enabled && (h is IPointerUpHandler || h is IPointerClickHandler)).ToArray();
		foreach (MonoBehaviour h in handlers)
		{
			PointerEventData tap = new PointerEventData(EventSystem.current);
			// A tap presses, then releases.
			if (h is IPointerDownHandler down) down.OnPointerDown(tap);
			if (h is IPointerUpHandler up) up.OnPointerUp(tap);
			if (h is IPointerClickHandler click) click.OnPointerClick(tap);
		}
		return handlers.Length > 0;
	}

	// A drag: the pointer, pressed on the object, starts its drag and is let go over the centre of the other (a UI object).
	static void Drag(string name, string over)
	{
		GameObject go = Find(name), target = Find(over);
		RectTransform rect = target != null ? target.transform as RectTransform : null;
		if (go == null || rect == null) { Console.WriteLine("host: no active objects " + name + ", " + over); return; }
		Canvas canvas = rect.GetComponentInParent<Canvas>();
		Camera camera = canvas == null || canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.rootCanvas.worldCamera;
		Vector3[] corners = new Vector3[4];
		rect.GetWorldCorners(corners);
		Input.Drag(RectTransformUtility.WorldToScreenPoint(camera, (corners[0] + corners[2]) / 2f));
		// The drag goes to the nearest of the object and its holders that takes it, as the event system sends it.
		go.GetComponentsInParent<IBeginDragHandler>().FirstOrDefault()?.OnBeginDrag(new PointerEventData(EventSystem.current));
	}

	// The app goes to the background (paused) or comes back: each active object hears it.
	static void Pause(bool paused)
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct().ToArray())
		{
			go.SendMessage("OnApplicationFocus", !paused, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
		}
	}

	public static void Type(string name, string text)
	{
		GameObject go = Find(name);
		InputField field = go != null ? go.GetComponent<InputField>() : null;
		if (field == null) { Console.WriteLine("host: no InputField " + name); return; }
		field.text = text;
		field.onEndEdit.Invoke(text);
	}

	/// <summary>pick: chooses the Dropdown's option of that text, or else the first whose text holds it.</summary>
	public static void Pick(string name, string option)
	{
		GameObject go = Find(name);
		Dropdown dropdown = go != null ? go.GetComponents<Dropdown>().FirstOrDefault() : null;
		if (dropdown == null) { Console.WriteLine("host: no Dropdown " + name); return; }
		if (!dropdown.enabled || !dropdown.interactable) { Console.WriteLine("host: " + name + " is not interactable"); return; }
		int index = dropdown.options.FindIndex(o => o.text == option);
		if (index < 0) index = dropdown.options.FindIndex(o => o.text != null && o.text.Contains(option));
		if (index < 0) { Console.WriteLine("host: " + name + " has no option " + option); return; }
		dropdown.value = index;
	}

	/// <summary>call Type.Method [args]: a public method, static or on the first active component of that type; its
	/// last argument takes the rest of the line.</summary>
	public static object Call(string rest)
	{
		string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		int dot = words[0].LastIndexOf('.');
		string typeName = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
		string[] args = words.Skip(1).ToArray();
		System.Type type = FindType(typeName) ?? throw new ArgumentException("no type " + typeName);
		MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance).Where(m => m.Name == methodName).ToArray();
		MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length)
			?? methods.Where(m => m.GetParameters().Length > 0 && m.GetParameters().Length < args.Length).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault()
			?? throw new ArgumentException("no method " + methodName + " with " + args.Length + " arguments");
		int count = method.GetParameters().Length;
		if (count < args.Length) args = args.Take(count - 1).Append(string.Join(" ", args.Skip(count - 1))).ToArray();
		object target = null;
		if (!method.IsStatic)
		{
			target = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException("no active " + typeName);
		}
		ParameterInfo[] ps = method.GetParameters();
		object[] values = new object[args.Length];
		for (int i = 0; i < args.Length; i++) values[i] = Parse(args[i], ps[i].ParameterType);
		return method.Invoke(target, values);
	}

	static object Parse(string text, System.Type type)
	{
		if (type == typeof(string)) return text;
		if (text == "null" && !type.IsValueType) return null;
		if (type.IsEnum) return Enum.Parse(type, text, true);
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static System.Type FindType(string name)
	{
		Assembly.Load("Game");
		foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			System.Type t = assembly.GetType(name) ?? assembly.GetType(name.Replace('.', '+'));
			if (t != null) return t;
		}
		return null;
	}
}
