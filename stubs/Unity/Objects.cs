// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// RectTransform, coroutines and yield instructions, and the attributes the scripts put on their classes and fields.
// The engine's state (object lists, frame loop, scenes) lives in Runtime.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] internal string objName = "";

		Object NameOwner() => this is Component c && c.go is not null ? c.go : this;
		public string name { get => NameOwner().objName; set => NameOwner().objName = value; }

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

		public static void Destroy(Object obj) { if (!IsNull(obj)) Runtime.destroyQueue.Add(obj); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Runtime.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.go;
			if (go is not null) go.transform.Root.go.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Runtime.FindAll<T>(includeInactive).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Runtime.FindAll<T>(false).ToArray();

		public static T Instantiate<T>(T original) where T : Object => (T)Runtime.Instantiate(original, null, false);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Runtime.Instantiate(original, parent, true);
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal Transform tf;
		[NonSerialized] internal bool active = true, dontDestroy, isAsset;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			objName = name;
			tf = new Transform { go = this };
			components.Add(tf);
			Runtime.objects.Add(this);
		}

		public Transform transform => tf;
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (tf.parentT is null ? !isAsset : tf.parentT.go.activeInHierarchy);
		internal bool IsLive => !destroyed && !tf.Root.go.isAsset;
		internal bool ActiveChain => active && (tf.parentT is null || tf.parentT.go.ActiveChain);

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Runtime.Refresh(this);
		}

		public static GameObject Find(string name) => Runtime.FindByName(name);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		internal Component AddComponent(Type t)
		{
			if (typeof(Transform).IsAssignableFrom(t)) { if (t == typeof(RectTransform)) EnsureRectTransform(); return tf; }
			foreach (RequireComponent req in t.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (r != null && GetComponent(r) is null) AddComponent(r);
			if (typeof(EventSystems.UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas)) EnsureRectTransform();
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			components.Add(c);
			if (c is MonoBehaviour b) { Runtime.behaviours.Add(b); Runtime.RefreshBehaviour(b); }
			return c;
		}

		internal void EnsureRectTransform()
		{
			if (tf is RectTransform) return;
			RectTransform rt = new RectTransform { go = this, lp = tf.lp, lr = tf.lr, ls = tf.ls, parentT = tf.parentT, children = tf.children };
			if (tf.parentT is not null) tf.parentT.children[tf.parentT.children.IndexOf(tf)] = rt;
			foreach (Transform ch in rt.children) ch.parentT = rt;
			components[0] = rt;
			tf.destroyed = true;
			tf = rt;
		}

		internal Component GetComponent(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => !((Component)(object)c).destroyed);
		public T[] GetComponents<T>() => components.OfType<T>().Where(c => !((Component)(object)c).destroyed).ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			Collect(this, includeInactive, found);
			return found.ToArray();
		}
		static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !(g.IsLive ? g.activeInHierarchy : g.ActiveChain)) return;
			foreach (Component c in g.components) if (c is T t && !c.destroyed) found.Add(t);
			foreach (Transform ch in g.tf.children.ToArray()) Collect(ch.go, includeInactive, found);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?.tf;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool enabledField = true;
		public bool enabled
		{
			get => enabledField;
			set { if (enabledField == value) return; enabledField = value; if (this is MonoBehaviour b) Runtime.RefreshBehaviour(b); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, enableDelivered;
		[NonSerialized] internal Action updateCall, lateUpdateCall, guiCall;
		[NonSerialized] internal bool callsResolved;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (go is null || !go.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = this, routine = routine };
			co.stack.Push(routine);
			Runtime.coroutines.Add(co);
			Runtime.Step(co);
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine co in Runtime.coroutines.ToArray()) if (co.owner == this && co.routine == routine) co.Stop();
		}
		public void StopAllCoroutines()
		{
			foreach (Coroutine co in Runtime.coroutines.ToArray()) if (co.owner == this) co.Stop();
		}
		public static void print(object message) => Debug.Log(message);
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 lp;
		internal Quaternion lr = Quaternion.identity;
		internal Vector3 ls = Vector3.one;
		[NonSerialized] internal Transform parentT;
		[NonSerialized] internal List<Transform> children = new List<Transform>();

		internal Transform Root => parentT is null ? this : parentT.Root;
		internal Vector3 lossyScale => parentT is null ? ls : Scale(parentT.lossyScale, ls);
		static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		// Unity's order (z, then x, then y), in degrees from 0 to 360.
		public Vector3 localEulerAngles => new Vector3(Degrees(MathF.Asin(Math.Clamp(2 * (lr.w * lr.x - lr.y * lr.z), -1f, 1f))),
			Degrees(MathF.Atan2(2 * (lr.x * lr.z + lr.w * lr.y), 1 - 2 * (lr.x * lr.x + lr.y * lr.y))),
			Degrees(MathF.Atan2(2 * (lr.x * lr.y + lr.w * lr.z), 1 - 2 * (lr.x * lr.x + lr.z * lr.z))));
		static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;
		public Vector3 localScale { get => ls; set => ls = value; }
		/// <summary>
		/// Unlike Unity, the world position here is only the parent's world position plus the local
		/// position. The parents' rotation and scale are ignored, so a child of a rotated or scaled
		/// parent ends up somewhere other than where Unity would put it.
		/// </summary>
		public Vector3 position
		{
			get => parentT is null ? lp : parentT.position + lp;
			set => lp = parentT is null ? value : value - parentT.position;
		}
		public Quaternion rotation
		{
			get => parentT is null ? lr : parentT.rotation * lr;
			set => lr = parentT is null ? value : Inverse(parentT.rotation) * value;
		}
		public Vector3 right => rotation * Vector3.right;
		public Vector3 up => rotation * Vector3.up;

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parentT)) return;
			Vector3 wp = position, wsc = lossyScale;
			Quaternion wr = rotation;
			parentT?.children.Remove(this);
			parentT = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				Vector3 ps = p is null ? Vector3.one : p.lossyScale;
				ls = new Vector3(ps.x == 0 ? wsc.x : wsc.x / ps.x, ps.y == 0 ? wsc.y : wsc.y / ps.y, ps.z == 0 ? wsc.z : wsc.z / ps.z);
			}
			Runtime.Refresh(go);
		}

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public Transform Find(string n)
		{
			Transform cur = this;
			foreach (string part in n.Split('/'))
			{
				cur = cur.children.FirstOrDefault(c => c.go.objName == part);
				if (cur is null) return null;
			}
			return cur;
		}

		List<Transform> Siblings => parentT?.children;
		public int GetSiblingIndex() => Siblings?.IndexOf(this) ?? Runtime.RootIndex(go);
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings;
			if (s is null) { Runtime.SetRootIndex(go, index); return; }
			s.Remove(this);
			s.Insert(Math.Clamp(index, 0, s.Count), this);
		}
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }

		Vector2 ParentSize => parentT is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : new Vector2(Screen.width, Screen.height);
		public Rect rect
		{
			get
			{
				Vector2 ps = ParentSize;
				float w = sizeDelta.x + ps.x * (anchorMax.x - anchorMin.x), h = sizeDelta.y + ps.y * (anchorMax.y - anchorMin.y);
				return new Rect(-pivot.x * w, -pivot.y * h, w, h);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 ps = ParentSize;
			if (axis == Axis.Horizontal) sizeDelta.x = size - ps.x * (anchorMax.x - anchorMin.x);
			else sizeDelta.y = size - ps.y * (anchorMax.y - anchorMin.y);
		}
		/// <summary>
		/// Unity maps the corners through the full transform. This stub only scales the rect by
		/// lossyScale and offsets it from position, ignoring rotation and keeping every corner at
		/// the position's z.
		/// </summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			Vector3 p = position, s = lossyScale;
			fourCornersArray[0] = p + new Vector3(r.x * s.x, r.y * s.y, 0);
			fourCornersArray[1] = p + new Vector3(r.x * s.x, (r.y + r.height) * s.y, 0);
			fourCornersArray[2] = p + new Vector3((r.x + r.width) * s.x, (r.y + r.height) * s.y, 0);
			fourCornersArray[3] = p + new Vector3((r.x + r.width) * s.x, r.y * s.y, 0);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float resumeAt;
		internal int waitFrame;
		internal bool done;
		internal void Stop() { done = true; stack.Clear(); Runtime.coroutines.Remove(this); }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// This is already true from construction here, whereas in Unity isDone turns true only
		/// once the operation has finished.
		/// </summary>
		public bool isDone { get; internal set; } = true;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType;
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}
}
