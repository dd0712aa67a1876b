// The host's scene files, shared pieces: small helpers the scene builders use to make what a scene file or a prefab
// holds (UI objects, labelled buttons, texts, prefabs). Call them inside a builder (Runtime.Build / a scene load), so
// that Awake waits until the fields are wired.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
	// A new object under parent (a root when parent is null), with a RectTransform as UI objects have.
	public static GameObject UIObject(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<RectTransform>();
		if (parent != null) go.transform.SetParent(parent, false);
		return go;
	}

	// A new UI object under parent carrying a component of type T.
	public static T UIObject<T>(string name, Transform parent) where T : Component
	{
		return UIObject(name, parent).AddComponent<T>();
	}

	// A text object showing text.
	public static TMP_Text Text(string name, Transform parent, string text)
	{
		TMP_Text t = UIObject<TextMeshProUGUI>(name, parent);
		t.text = text;
		return t;
	}

	// A child "Label" text on a button (or any UI object): what the button shows.
	public static TMP_Text Label(Component on, string text)
	{
		return Text("Label", on.transform, text);
	}

	// A button showing label; onClick (may be null) is the handler the Inspector would wire.
	public static Button MakeButton(string name, Transform parent, string label, UnityAction onClick)
	{
		Button b = UIObject<Button>(name, parent);
		Label(b, label);
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	// A UI prefab (an asset: never awoken or found, kept across scenes) whose root carries a component of type T.
	public static T UIPrefab<T>(string name) where T : Component
	{
		GameObject go = Runtime.NewPrefab(name);
		go.AddComponent<RectTransform>();
		return go.AddComponent<T>();
	}
}
