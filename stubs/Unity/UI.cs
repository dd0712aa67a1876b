// Stand-in for Unity's UI (UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI) and for TextMeshPro (TMPro):
// events that really call their listeners, controls whose values fire their events, and the rest as plain data.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
		public void RemoveAllListeners() => listeners.Clear();
		internal UnityEventBase CloneWith(Func<Delegate, Delegate> remap)
		{
			UnityEventBase e = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			e.listeners = listeners.Select(remap).ToList();
			return e;
		}
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => listeners.Add(call);
		public void RemoveListener(UnityAction call) => listeners.Remove(call);
		public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => listeners.Add(call);
		public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public class PointerEventData
	{
		public Vector2 position;
		public PointerEventData() { position = Input.mousePosition; }
	}
}

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor, selectedColor;
	}

	public class Selectable : UIBehaviour
	{
		internal static Selectable selected;
		public bool interactable = true;
		public ColorBlock colors = new ColorBlock { normalColor = Color.white, selectedColor = Color.white };
		/// <summary>
		/// Selecting only records this control in a static field; Unity instead routes selection
		/// through the EventSystem.
		/// </summary>
		public virtual void Select() => selected = this;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		internal bool on = true;
		public bool isOn
		{
			get => on;
			set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
		}
	}

	public abstract class Graphic : UIBehaviour
	{
		internal Color col = Color.white;
		internal Material mat;
		public virtual Color color { get => col; set => col = value; }
		// As in Unity, a graphic without a material of its own draws with a default one.
		public virtual Material material { get => mat ??= new Material { objName = "Default UI Material" }; set => mat = value; }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0, 0, 1, 1);
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public float verticalNormalizedPosition = 1;
	}

	public abstract class LayoutGroup : UIBehaviour { }

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
	}
}

namespace TMPro
{
	public class TMP_TextInfo
	{
		public int lineCount;
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		internal string txt = "";
		public float fontSize = 36;
		public float fontSizeMax = 72;
		[NonSerialized] public TMP_TextInfo textInfo = new TMP_TextInfo();

		public virtual string text { get => txt; set => txt = value ?? ""; }
		public float alpha { get => col.a; set => col.a = value; }
		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;
		/// <summary>
		/// Line count here is only the number of newline-separated parts, with no word wrapping,
		/// unlike TextMeshPro, which counts wrapped lines; empty text gives 0.
		/// </summary>
		public void ForceMeshUpdate() => textInfo.lineCount = txt.Length == 0 ? 0 : txt.Split('\n').Length;
		public Vector2 GetPreferredValues()
		{
			string[] lines = txt.Split('\n');
			return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
		}
	}

	public class TextMeshProUGUI : TMP_Text { }
	public class TextMeshPro : TMP_Text { }

	public class TMP_InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		public float pointSize = 14;
		internal string txt = "";
		public string text
		{
			get => txt;
			set { value ??= ""; if (txt == value) return; txt = value; onValueChanged.Invoke(value); }
		}
		public void SetTextWithoutNotify(string input) => txt = input ?? "";
	}

	public class TMP_Dropdown : Selectable
	{
		public class OptionData
		{
			public string text;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}
		public class DropdownEvent : UnityEvent<int> { }

		public List<OptionData> options = new List<OptionData>();
		public DropdownEvent onValueChanged = new DropdownEvent();
		internal int val;
		public int value
		{
			get => val;
			set
			{
				int v = Math.Clamp(value, 0, Math.Max(options.Count - 1, 0));
				if (v == val) return;
				val = v;
				onValueChanged.Invoke(v);
			}
		}
		public void SetValueWithoutNotify(int input) => val = Math.Clamp(input, 0, Math.Max(options.Count - 1, 0));
		public void AddOptions(List<string> optionList) => options.AddRange(optionList.Select(s => new OptionData(s)));
		public void ClearOptions() { options.Clear(); val = 0; }
	}
}
