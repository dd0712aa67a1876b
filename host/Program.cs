// The host: plays the Unity player. It registers the scene builders (what the scene files hold), loads MainMenu,
// runs frames and takes a user's input as typed lines (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	public static int Main(string[] args)
	{
		Run(Console.In);
		return 0;
	}

	// Frames run after each typed action, so that what it started can settle.
	public const int SettleFrames = 5;

	public static void Run(TextReader input)
	{
		Start();
		string line;
		while (!Runtime.QuitRequested && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("//")) continue;
			try { if (!Do(line)) break; }
			catch (Exception e) { Console.WriteLine("! " + e.Message); }
		}
	}

	public static void Start()
	{
		Scenes.RegisterAll();
		Runtime.LoadSceneNow("MainMenu");
		Runtime.RunFrames(SettleFrames);
	}

	// Carries out one typed line; false when the program should end.
	public static bool Do(string line)
	{
		List<string> words = Split(line);
		string verb = words[0].ToLowerInvariant();
		switch (verb)
		{
			case "quit": return false;
			case "show": Show(); return true;
			case "wait": Runtime.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture)); return true;
			case "click": Click(Find(words[1]), 0); break;
			case "rightclick": Click(Find(words[1]), 1); break;
			case "middleclick": Click(Find(words[1]), 2); break;
			case "drag": Drag(Find(words[1]), Find(words[2])); break;
			case "type": Type(Find(words[1]), string.Join(" ", words.Skip(2))); break;
			case "choose": Choose(Find(words[1]), string.Join(" ", words.Skip(2))); break;
			case "key": Runtime.PressKeys(words.Skip(1).Select(ParseKey).ToArray()); break;
			case "hold": Runtime.HoldKey(ParseKey(words[1])); break;
			case "release": Runtime.ReleaseKey(ParseKey(words[1])); break;
			case "scroll": Runtime.Scroll(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
			default: Console.WriteLine("! unknown action: " + verb); return true;
		}
		Runtime.RunFrames(SettleFrames);
		return true;
	}

	static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

	// Words split on spaces; "double quotes" keep spaces together.
	static List<string> Split(string line)
	{
		List<string> words = new List<string>();
		int i = 0;
		while (i < line.Length)
		{
			if (line[i] == ' ') { i++; continue; }
			if (line[i] == '"')
			{
				int end = line.IndexOf('"', i + 1);
				if (end < 0) end = line.Length;
				words.Add(line.Substring(i + 1, end - i - 1));
				i = end + 1;
			}
			else
			{
				int end = line.IndexOf(' ', i);
				if (end < 0) end = line.Length;
				words.Add(line.Substring(i, end - i));
				i = end;
			}
		}
		return words;
	}

	public static string PathOf(GameObject go)
	{
		string path = go.name;
		for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.gameObject.name + "/" + path;
		return path;
	}

	// An object named by its name or the end of its path; "#k" picks the k-th of those (from 1) as `show` lists them. Active ones first.
	public static GameObject Find(string name)
	{
		int pick = 1;
		int hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int k)) { pick = k; name = name.Substring(0, hash); }
		List<GameObject> found = TreeOrder()
			.Where(g => PathOf(g) == name || PathOf(g).EndsWith("/" + name))
			.OrderBy(g => g.activeInHierarchy ? 0 : 1).ToList();
		if (found.Count == 0)
			// An entry made at run time is named after its prefab: it may be named by the text it shows instead.
			found = TreeOrder().Where(g => g.activeInHierarchy && g.GetComponent<TMP_Text>() is TMP_Text t && t.text == name)
				.Select(Clickable).ToList();
		if (found.Count < pick) throw new Exception("no object " + name + (pick > 1 ? "#" + pick : ""));
		return found[pick - 1];
	}

	// All objects in the order `show` prints them: each root, then its children in order.
	static IEnumerable<GameObject> TreeOrder()
	{
		foreach (GameObject root in Runtime.AllObjects().Where(g => g.transform.parent == null))
			foreach (GameObject go in Subtree(root)) yield return go;
	}

	static IEnumerable<GameObject> Subtree(GameObject go)
	{
		yield return go;
		foreach (Transform child in go.transform)
			foreach (GameObject inner in Subtree(child.gameObject)) yield return inner;
	}

	// The nearest object at or above go that takes input.
	static GameObject Clickable(GameObject go)
	{
		for (Transform t = go.transform; t != null; t = t.parent)
			if (t.GetComponent<Button>() != null || t.GetComponent<Toggle>() != null || t.GetComponent<TMP_Dropdown>() != null || t.GetComponent<TMP_InputField>() != null)
				return t.gameObject;
		return go;
	}

	static void Click(GameObject go, int button)
	{
		if (!go.activeInHierarchy) throw new Exception(go.name + " is not active");
		Button b = go.GetComponent<Button>();
		Toggle t = go.GetComponent<Toggle>();
		if (button == 0 && b != null)
		{
			if (!b.interactable) throw new Exception(go.name + " is not interactable");
			b.onClick.Invoke();
			return;
		}
		if (button == 0 && t != null)
		{
			if (!t.interactable) throw new Exception(go.name + " is not interactable");
			t.isOn = !t.isOn;
			return;
		}
		// A world object: the mouse goes over it and presses the button.
		Runtime.MousePosition = Runtime.ScreenPointOf(go.transform.position);
		Runtime.SendMessage(go, "OnMouseEnter");
		Runtime.ClickMouse(button);
		if (button == 0) Runtime.SendMessage(go, "OnMouseDown");
		Runtime.RunFrame();
		if (button == 0) Runtime.SendMessage(go, "OnMouseUp");
		Runtime.SendMessage(go, "OnMouseExit");
	}

	static void Drag(GameObject go, GameObject target)
	{
		Runtime.MousePosition = Runtime.ScreenPointOf(go.transform.position);
		Runtime.SendMessage(go, "OnMouseEnter");
		Runtime.PressMouse(0);
		Runtime.SendMessage(go, "OnMouseDown");
		Runtime.RunFrame();
		Runtime.SendMessage(go, "OnMouseExit");
		Runtime.MousePosition = Runtime.ScreenPointOf(target.transform.position);
		Runtime.SendMessage(target, "OnMouseEnter");
		Runtime.RunFrame();
		Runtime.ReleaseMouse(0);
		Runtime.RunFrame();
		Runtime.SendMessage(go, "OnMouseUp");
		Runtime.SendMessage(target, "OnMouseExit");
	}

	static void Type(GameObject go, string text)
	{
		TMP_InputField field = go.GetComponent<TMP_InputField>();
		if (field == null) throw new Exception(go.name + " is not an input field");
		text = text.Replace("\\n", "\n").Replace("\\t", "\t");
		field.text = text;
		field.onEndEdit.Invoke(field.text);
	}

	static void Choose(GameObject go, string option)
	{
		TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
		if (dropdown == null) throw new Exception(go.name + " is not a dropdown");
		int index = dropdown.options.FindIndex(o => string.Equals(o.text, option, StringComparison.OrdinalIgnoreCase));
		if (index < 0 && !int.TryParse(option, out index)) throw new Exception("no option " + option);
		dropdown.value = index;
	}

	// The screen: each active object with what it shows, in tree order.
	public static void Show()
	{
		foreach (GameObject go in Runtime.AllObjects().Where(g => g.transform.parent == null)) ShowTree(go, 0);
	}

	static void ShowTree(GameObject go, int depth)
	{
		if (!go.activeInHierarchy) return;
		List<string> parts = new List<string>();
		foreach (Component c in Runtime.ComponentsOf(go))
		{
			switch (c)
			{
				case TMP_Text t when t.text.Length > 0: parts.Add("\"" + t.text.Replace("\n", "\\n") + "\""); break;
				case TMP_InputField f: parts.Add("input \"" + f.text.Replace("\n", "\\n") + "\""); break;
				case TMP_Dropdown d: parts.Add("dropdown [" + string.Join(", ", d.options.Select((o, i) => (i == d.value ? "*" : "") + o.text)) + "]"); break;
				case Toggle tg: parts.Add("toggle " + (tg.isOn ? "on" : "off")); break;
				case Button bt: parts.Add(bt.interactable ? "button" : "button (disabled)"); break;
				case AudioSource a when a.isPlaying && a.clip != null: parts.Add("audio " + a.clip.name + " playing"); break;
			}
		}
		Console.WriteLine(new string(' ', depth * 2) + go.name + (parts.Count > 0 ? ": " + string.Join(" ", parts) : ""));
		foreach (Transform child in go.transform) ShowTree(child.gameObject, depth + 1);
	}
}
