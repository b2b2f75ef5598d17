// The player's finger on the console. When the top-most screen changes it prints its name and its buttons (the screen's public
// BtnAction_* methods). Typed lines, read on a thread of their own, are carried out one at a time between frames:
// "Method [argument]" on the top-most screen and "Object Method [argument]" on the active object of that name, as SendMessage
// does; "[Object] field = text" types into that InputField; "tap Object" and "drag Object Other" touch the world through the
// engine stand-in's Finger at the objects' screen points, over a few frames, so that the game's own touch code handles them;
// "pause" and "resume" send the app to the background and back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class PlayerConsole
{
	const int DRAG_FRAMES = 8;	// a drag moves the finger from one point to the other over this many frames
	const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
	MenuManager _menu;
	Panel _shownScreen;
	IEnumerator<bool> _touch;	// a tap or drag under way: one step after each frame

	/// <summary>Reads the console's lines on a thread of their own: the frames go on while nobody types.</summary>
	public void ReadConsole()
	{
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				_lines.Enqueue(line);
		});
		reader.IsBackground = true;
		reader.Start();
	}

	/// <summary>A line as if typed on the console.</summary>
	public void Type(string pLine)
	{
		_lines.Enqueue(pLine);
	}

	/// <summary>No typed line waits and no touch is under way.</summary>
	public bool IsIdle { get { return _lines.IsEmpty && _touch == null; } }

	/// <summary>After each frame: prints a new top-most screen, then moves the finger of a touch under way or carries out the next line.</summary>
	public void AfterFrame()
	{
		if (_menu == null)
			_menu = UnityEngine.Object.FindObjectOfType<MenuManager>();
		Panel top = _menu != null ? _menu.TopMostScreen : null;
		if (top != _shownScreen)
		{
			_shownScreen = top;
			if (top != null)
				Show(top);
		}
		if (_touch != null)
		{
			if (!_touch.MoveNext())
				_touch = null;
			return;
		}
		string line;
		if (_lines.TryDequeue(out line) && line.Trim().Length > 0)
		{
			try { Do(line.Trim(), top); }
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
			{
				Console.WriteLine("host: " + e.Message);
			}
		}
	}

	static void Show(Panel pScreen)
	{
		Console.WriteLine("screen " + pScreen.name + " (" + pScreen.GetType().Name + ")");
		IEnumerable<string> buttons = pScreen.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
			.Where(m => m.Name.StartsWith("BtnAction_") && m.GetParameters().Length <= 1)
			.Select(m => m.GetParameters().Length == 0 ? m.Name : m.Name + " <" + m.GetParameters()[0].ParameterType.Name + ">")
			.Concat(pScreen.GetComponentsInChildren<Button>().SelectMany(b => Enumerable.Range(0, b.onClick.GetPersistentEventCount()).Select(i => b.onClick.GetPersistentMethodName(i))))
			.DistinctBy(b => b.Split(' ')[0]);	// with the methods that the screen's buttons call (a close button's PopScreen)
		Console.WriteLine("  buttons: " + (buttons.Any() ? string.Join(", ", buttons) : "none"));
		IEnumerable<string> fields = pScreen.GetType().GetFields(Members).Where(f => f.FieldType == typeof(InputField)).Select(f => f.Name);
		if (fields.Any())
			Console.WriteLine("  fields: " + string.Join(", ", fields));
	}

	void Do(string pLine, Panel pTop)
	{
		int eq = pLine.IndexOf('=');
		string[] left = eq > 0 ? Words(pLine.Substring(0, eq), 3) : null;
		if (left != null && left.Length <= 2)
		{
			TypeInto(left.Length == 1 ? (pTop != null ? pTop.gameObject : null) : Find(left[0]), left[left.Length - 1], pLine.Substring(eq + 1).Trim());
			return;
		}
		string[] words = Words(pLine, 3);
		if (words.Length == 1 && (words[0] == "pause" || words[0] == "resume"))
		{
			EngineLoop.Pause(words[0] == "pause");	// the player leaves the app, and comes back
			return;
		}
		if ((words[0] == "tap" && words.Length == 2) || (words[0] == "drag" && words.Length == 3))
		{
			_touch = Touch(words[1], words[words.Length - 1]);
			if (!_touch.MoveNext())
				_touch = null;
			return;
		}
		Button button = words.Length <= 2 && pTop != null ? WiredButton(pTop, words[0], words.ElementAtOrDefault(1)) : null;
		if (button != null)
		{
			if (button.IsInteractable())
				button.OnPointerClick(null);
			else
				Console.WriteLine("host: " + button.name + " is not interactable");
			return;
		}
		if (pTop != null && FindMethod(pTop.gameObject, words[0]) != null)
		{
			Send(pTop.gameObject, words[0], Words(pLine, 2).ElementAtOrDefault(1));
			return;
		}
		GameObject target = Find(words[0]);
		if (target != null && words.Length > 1)
			Send(target, words[1], words.ElementAtOrDefault(2));
		else if (target != null)
			Console.WriteLine("host: which method of " + words[0] + "?");
	}

	static string[] Words(string pText, int pCount)
	{
		return pText.Trim().Split((char[])null, pCount, StringSplitOptions.RemoveEmptyEntries);
	}

	// The active object of that name; "Name#N" is the N-th of the active objects of that name (reel entries, grid tiles).
	static GameObject Find(string pName)
	{
		int hash = pName.LastIndexOf('#'), n;
		GameObject go = hash > 0 && int.TryParse(pName.Substring(hash + 1), out n)
			? UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == pName.Substring(0, hash)).ElementAtOrDefault(n - 1)
			: GameObject.Find(pName);
		if (go == null)
			Console.WriteLine("host: no button or active object " + pName);
		return go;
	}

	// The screen's active button whose inspector call is that method (with that argument): pressing it lets all that listens to it
	// (a tutorial step) hear it.
	static Button WiredButton(Panel pTop, string pMethod, string pArgument)
	{
		return pTop.GetComponentsInChildren<Button>().FirstOrDefault(b => b.onClick.m_Persistent.Any(c => c.method == pMethod
			&& (c.argument == null ? pArgument == null : Convert.ToString(c.argument, CultureInfo.InvariantCulture) == pArgument)));
	}

	// A method that SendMessage would call: of one of the object's scripts, with at most one parameter.
	static MethodInfo FindMethod(GameObject pTarget, string pName)
	{
		return pTarget.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetMethods(Members))
			.FirstOrDefault(m => m.Name == pName && m.GetParameters().Length <= 1);
	}

	// The argument's text as the method's parameter: a number, true/false, an enum name, text, or an object by its name.
	static void Send(GameObject pTarget, string pMethod, string pArgument)
	{
		MethodInfo method = FindMethod(pTarget, pMethod);
		if (method == null)
		{
			Console.WriteLine("host: " + pTarget.name + " has no " + pMethod);
			return;
		}
		object value = null;
		Type type = method.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
		if (type != null && pArgument != null)
		{
			if (type.IsEnum)
				value = Enum.Parse(type, pArgument, true);
			else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
			{
				GameObject go = Find(pArgument);
				value = go == null || type == typeof(GameObject) ? (object)go : go.GetComponent(type);
			}
			else
				value = Convert.ChangeType(pArgument, type, CultureInfo.InvariantCulture);
		}
		pTarget.SendMessage(pMethod, value, SendMessageOptions.RequireReceiver);
	}

	static void TypeInto(GameObject pHolder, string pField, string pText)
	{
		if (pHolder == null)
			return;
		foreach (MonoBehaviour script in pHolder.GetComponents<MonoBehaviour>())
		{
			FieldInfo field = script.GetType().GetField(pField, Members);
			InputField input = field != null ? field.GetValue(script) as InputField : null;
			if (input != null)
			{
				input.text = pText;
				return;
			}
		}
		Console.WriteLine("host: " + pHolder.name + " has no input field " + pField);
	}

	// The finger goes down on the first object's point, moves to the other's over a few frames (none for a tap) and is lifted.
	IEnumerator<bool> Touch(string pFrom, string pTo)
	{
		GameObject from = Find(pFrom), to = pTo == pFrom ? from : Find(pTo);
		bool viewer = _shownScreen is CastleViewerInterface;
		Vector3? start = from != null ? ScreenPoint(from, viewer) : null, end = to != null ? ScreenPoint(to, viewer) : null;
		if (start == null || end == null)
			yield break;
		Finger.Press(start.Value);
		yield return true;
		for (int i = 1; i <= DRAG_FRAMES && end.Value != start.Value; i++)
		{
			Finger.MoveTo(Vector3.Lerp(start.Value, end.Value, (float)i / DRAG_FRAMES));
			yield return true;
		}
		Finger.Release();
		yield return true;
	}

	// The object's point on the screen through the camera that sees it: the first camera (the scene's own, as the battle's, but
	// CameraManager's on the castle viewer's screens, which show the castle through its game camera; then the main one, then by
	// depth) whose ray through that point hits the object's collider, else the first that has the point in front of it and on the screen.
	static Vector3? ScreenPoint(GameObject pObject, bool pViewer)
	{
		Collider collider = pObject.GetComponentInChildren<Collider>();
		Transform at = collider != null ? collider.transform : pObject.transform;
		Vector3 point = collider is BoxCollider ? at.TransformPoint(((BoxCollider)collider).center) : at.position;
		Camera main = Camera.main;
		Vector3? seen = null;
		foreach (Camera cam in UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled)
			.OrderBy(c => (c.transform.parent != null && c.transform.parent.GetComponent<Utilities.CameraManager>() != null) != pViewer).ThenByDescending(c => c == main).ThenByDescending(c => c.depth))
		{
			Vector3 screen = cam.WorldToScreenPoint(point);
			if (screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > Screen.width || screen.y > Screen.height)
				continue;
			RaycastHit hit;
			if (collider != null && Physics.Raycast(cam.ScreenPointToRay(screen), out hit) && hit.collider.transform.IsChildOf(pObject.transform))
				return screen;
			if (seen == null)
				seen = screen;
		}
		if (seen == null)
			Console.WriteLine("host: no camera sees " + pObject.name);
		return seen;
	}
}
