// Stand-in for the Unity engine's player loop and scene loading (UnityEngine). The host and the tests drive it here;
// the game's scripts never call this class.
//
// Host control (UnityEngine.Runtime):
//   RegisterScene(name, build)  builder that creates a scene's objects; SceneManager.LoadScene(name) calls it at the
//                               end of a frame after destroying the objects not marked DontDestroyOnLoad.
//   LoadSceneNow(name)          load a scene at once (the host's start). CurrentScene is the last loaded name.
//   Build(action)               run code that creates objects the way a scene load does: Awake/OnEnable wait until it
//                               returns, so the builder can wire fields first.
//   NewPrefab(name)             a GameObject that is an asset, as a prefab is: never awoken, updated or found, kept
//                               across scene loads. Objects parented under it belong to it. Instantiate it.
//   RunFrame(), RunFrames(n), RunFor(seconds)
//                               one frame = pending Start()s, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines,
//                               queued Destroy()s, a pending scene load. Time advances FrameStep (1/30 s) per frame.
//   QuitRequested               true after Application.Quit().
//   PressKeys(keys..), HoldKey(k), ReleaseKey(k)          keyboard for the next frame / held until released.
//   ClickMouse(button), PressMouse(button), ReleaseMouse(button), Scroll(delta), MousePosition
//   ScreenPointOf(world)        the mouse position over a world point: Camera.ScreenPointToRay looks straight down -y
//                               at the x/z table (screen x = world x, screen y = world z), as the deck editor needs.
//   AllObjects()                live GameObjects (active or not), in creation order. ComponentsOf(go) their components.
//   SendMessage(go, method[, arg])  call a message such as OnMouseDown on every script of go; true if one had it.
//   FillSerializedFields(c)     give each still-null serialized field of an engine type a new child object.
//   Exceptions                  exceptions thrown by scripts inside messages, coroutines (also written to the log).
//   SetRandomSeed(seed), Reset()
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public static class Runtime
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static string pendingScene;
		internal static int deferDepth;
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly HashSet<Assembly> initialized = new HashSet<Assembly>();
		static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

		public static float FrameStep = 1f / 30f;
		public static int FrameCount { get; private set; }
		public static string CurrentScene { get; private set; }
		public static bool QuitRequested { get; internal set; }
		public static List<Exception> Exceptions { get; } = new List<Exception>();

		// ---- scenes ----
		public static void RegisterScene(string name, Action build) => scenes[name] = build;

		public static void LoadSceneNow(string name)
		{
			pendingScene = null;
			// Unlike Unity, where RuntimeInitializeOnLoadMethod methods run by default after the
			// first scene has loaded, these run before the scene builder creates and awakens its
			// objects, whatever load type the attribute names. Each assembly is scanned only once,
			// and methods that take parameters are skipped.
			foreach (GameObject g in objects.ToArray())
				if (g.tf.parentT is null && !g.dontDestroy && !g.isAsset && !g.destroyed) DestroyNow(g);
			CurrentScene = name;
			RunInitializers();
			if (!scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Build(build);
			SceneManagement.SceneManager.RaiseSceneLoaded(name);
		}

		public static void Build(Action build)
		{
			deferDepth++;
			try { build(); }
			finally
			{
				deferDepth--;
				if (deferDepth == 0) foreach (GameObject g in objects.ToArray()) if (g.tf.parentT is null) Refresh(g);
			}
		}

		public static GameObject NewPrefab(string name) => new GameObject(name) { isAsset = true };

		static void RunInitializers()
		{
			List<Assembly> asms = AppDomain.CurrentDomain.GetAssemblies().ToList();
			foreach (Action b in scenes.Values) asms.Add(b.Method.DeclaringType?.Assembly);
			Assembly entry = Assembly.GetEntryAssembly();
			if (entry != null)
				foreach (AssemblyName an in entry.GetReferencedAssemblies())
					try { asms.Add(Assembly.Load(an)); } catch (Exception) { }
			string me = typeof(Runtime).Assembly.GetName().Name;
			foreach (Assembly a in asms.Where(a => a != null).Distinct())
			{
				if (a == typeof(Runtime).Assembly || !a.GetReferencedAssemblies().Any(r => r.Name == me) || !initialized.Add(a)) continue;
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0)
							Guard(() => m.Invoke(null, null));
			}
		}

		// ---- frames ----
		public static void RunFrame()
		{
			FrameCount++;
			// Time moves by the fixed FrameStep on every frame rather than by measured real time
			// as in Unity, so 30 frames always advance Time.time by one second.
			Time.deltaTime = FrameStep;
			Time.time += FrameStep;
			RunStarts();
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.enableDelivered && !b.destroyed) { Resolve(b); if (b.updateCall != null) Guard(b.updateCall); }
			TickCoroutines(false);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.enableDelivered && !b.destroyed) { Resolve(b); if (b.lateUpdateCall != null) Guard(b.lateUpdateCall); }
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && b.enableDelivered && !b.destroyed && b.guiCall != null) Guard(b.guiCall);
			TickCoroutines(true);
			ProcessDestroys();
			if (pendingScene != null) LoadSceneNow(pendingScene);
			Input.EndFrame();
		}
		public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) RunFrame(); }
		public static void RunFor(float seconds)
		{
			float end = Time.time + seconds - FrameStep / 2;
			do RunFrame(); while (Time.time < end && !QuitRequested);
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour b in behaviours.ToArray())
				{
					if (b.destroyed || b.started || !b.enableDelivered) continue;
					b.started = any = true;
					if (Call(b, "Start") is IEnumerator e && b.enableDelivered) b.StartCoroutine(e);
				}
			}
		}

		static void Resolve(MonoBehaviour b)
		{
			if (b.callsResolved) return;
			b.callsResolved = true;
			MethodInfo u = FindMessage(b.GetType(), "Update", 0), l = FindMessage(b.GetType(), "LateUpdate", 0), g = FindMessage(b.GetType(), "OnGUI", 0);
			if (g != null && g.ReturnType == typeof(void)) b.guiCall = (Action)Delegate.CreateDelegate(typeof(Action), b, g);
			if (u != null && u.ReturnType == typeof(void)) b.updateCall = (Action)Delegate.CreateDelegate(typeof(Action), b, u);
			if (l != null && l.ReturnType == typeof(void)) b.lateUpdateCall = (Action)Delegate.CreateDelegate(typeof(Action), b, l);
		}

		// ---- messages ----
		internal static MethodInfo FindMessage(Type t, string name, int argCount)
		{
			if (messageCache.TryGetValue((t, name + argCount), out MethodInfo m)) return m;
			for (Type ty = t; ty != null && ty != typeof(MonoBehaviour) && m == null; ty = ty.BaseType)
				m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethod);
			return messageCache[(t, name + argCount)] = m;
		}

		internal static object Call(MonoBehaviour b, string message, object arg = null, bool withArg = false)
		{
			MethodInfo m = FindMessage(b.GetType(), message, withArg ? 1 : 0) ?? (withArg ? FindMessage(b.GetType(), message, 0) : null);
			if (m == null) return null;
			object result = null;
			Guard(() => result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null));
			return result;
		}

		internal static void Guard(Action a)
		{
			try { a(); }
			catch (Exception e) { LogException(e); }
		}

		internal static void LogException(Exception e)
		{
			while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Exceptions.Add(e);
			Console.Out.WriteLine($"{e.GetType().Name}: {e.Message}");
			Console.Error.WriteLine(e.ToString());
		}

		public static bool SendMessage(GameObject go, string method, object arg = null)
		{
			bool found = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour b && !b.destroyed && FindMessage(b.GetType(), method, arg == null ? 0 : 1) is MethodInfo m)
				{
					found = true;
					Guard(() => m.Invoke(b, arg == null ? null : new[] { arg }));
				}
			return found;
		}

		// ---- activation: Awake, OnEnable, OnDisable ----
		internal static void Refresh(GameObject g)
		{
			if (g is null || g.destroyed) return;
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour b) RefreshBehaviour(b);
			if (!g.activeInHierarchy)
				foreach (Coroutine co in coroutines.ToArray()) if (co.owner.go == g) co.Stop();
			foreach (Transform ch in g.tf.children.ToArray()) Refresh(ch.go);
		}

		internal static void RefreshBehaviour(MonoBehaviour b)
		{
			if (b.destroyed || b.go is null || deferDepth > 0) return;
			bool run = b.go.IsLive && b.go.activeInHierarchy;
			if (run && !b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
				run = !b.destroyed && b.go.IsLive && b.go.activeInHierarchy;
			}
			bool want = run && b.awoken && b.enabledField;
			if (want && !b.enableDelivered) { b.enableDelivered = true; Call(b, "OnEnable"); }
			else if (!want && b.enableDelivered) { b.enableDelivered = false; Call(b, "OnDisable"); }
		}

		// ---- coroutines ----
		internal static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); return; }
				IEnumerator top = co.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { LogException(e); co.Stop(); return; }
				if (co.done) return;
				if (!moved) { co.stack.Pop(); continue; }
				object cur = top.Current;
				if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
				co.wait = cur;
				co.waitFrame = FrameCount;
				if (cur is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static void TickCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.Stop(); continue; }
				bool ready = co.wait switch
				{
					WaitForEndOfFrame => endOfFrame,
					_ when endOfFrame || FrameCount <= co.waitFrame => false,
					WaitForSeconds => Time.time >= co.resumeAt - 1e-5f,
					Coroutine other => other.done,
					AsyncOperation op => op.isDone,
					_ => true,
				};
				if (ready) Step(co);
			}
		}

		// ---- destroying ----
		static void ProcessDestroys()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] list = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is GameObject g)
			{
				List<GameObject> tree = new List<GameObject>();
				Walk(g, tree);
				foreach (GameObject x in tree)
					foreach (Component c in x.components.ToArray())
						if (c is MonoBehaviour b && b.enableDelivered) { b.enableDelivered = false; Call(b, "OnDisable"); }
				foreach (GameObject x in tree)
					foreach (Component c in x.components.ToArray())
						if (c is MonoBehaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
				g.tf.parentT?.children.Remove(g.tf);
				g.tf.parentT = null;
				foreach (GameObject x in tree)
				{
					foreach (Component c in x.components) Kill(c);
					x.destroyed = true;
					objects.Remove(x);
				}
			}
			else if (o is Component c)
			{
				// Destroying a Transform is ignored here without a word; Unity refuses it too, but
				// logs an error.
				if (c is Transform) return;
				if (c is MonoBehaviour b)
				{
					if (b.enableDelivered) { b.enableDelivered = false; Call(b, "OnDisable"); }
					if (b.awoken) Call(b, "OnDestroy");
				}
				c.go?.components.Remove(c);
				Kill(c);
			}
			else o.destroyed = true;
		}

		static void Kill(Component c)
		{
			c.destroyed = true;
			if (c is MonoBehaviour b)
			{
				behaviours.Remove(b);
				foreach (Coroutine co in coroutines.ToArray()) if (co.owner == b) co.Stop();
			}
		}

		static void Walk(GameObject g, List<GameObject> into)
		{
			into.Add(g);
			foreach (Transform ch in g.tf.children) Walk(ch.go, into);
		}

		// ---- finding ----
		internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.IsLive || (!includeInactive && !g.activeInHierarchy)) continue;
				if (g is T tg) yield return tg;
				foreach (Component c in g.components) if (c is T t && !c.destroyed) yield return t;
			}
		}

		internal static GameObject FindByName(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject g in objects.ToArray())
			{
				if (!g.activeInHierarchy || g.objName != parts[0] || (name.StartsWith("/") && g.tf.parentT is not null)) continue;
				if (parts.Length == 1) return g;
				Transform t = g.tf.Find(string.Join("/", parts.Skip(1)));
				if (t is not null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

		internal static int RootIndex(GameObject g) => objects.Where(o => o.tf.parentT is null && o.IsLive).ToList().IndexOf(g);
		internal static void SetRootIndex(GameObject g, int index)
		{
			List<GameObject> roots = objects.Where(o => o.tf.parentT is null && o.IsLive && o != g).ToList();
			objects.Remove(g);
			if (index >= roots.Count) objects.Add(g);
			else objects.Insert(objects.IndexOf(roots[Math.Max(index, 0)]), g);
		}

		public static IEnumerable<GameObject> AllObjects() => objects.Where(g => g.IsLive).ToList();
		public static IReadOnlyList<Component> ComponentsOf(GameObject go) => go.components.ToList();

		// ---- Instantiate ----
		internal static Object Instantiate(Object original, Transform parent, bool withParent)
		{
			if (original is GameObject og) return CloneTree(og, parent, withParent, null);
			if (original is Component oc)
			{
				Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
				CloneTree(oc.go, parent, withParent, map);
				return map[oc];
			}
			// Anything that is neither a GameObject nor a Component gets a shallow memberwise
			// copy, so its reference fields, such as lists, stay shared with the original; Unity
			// copies their serialized data instead.
			Object copy = (Object)original.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			copy.objName = original.objName + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject original, Transform parent, bool withParent, Dictionary<Object, Object> map)
		{
			map ??= new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			deferDepth++;
			GameObject root;
			try
			{
				root = CloneObject(original, map);
				root.objName = original.objName + "(Clone)";
				foreach (KeyValuePair<Object, Object> kv in map.ToList())
					if (kv.Key is Component c) CopyFields(c, kv.Value, map);
				if (withParent) { root.tf.parentT = parent; parent?.children.Add(root.tf); }
				else { root.tf.lp = original.tf.position; root.tf.lr = original.tf.rotation; }
			}
			finally { deferDepth--; }
			if (deferDepth == 0) Refresh(root);
			return root;
		}

		static GameObject CloneObject(GameObject o, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(o.objName) { active = o.active };
			if (o.tf is RectTransform) g.EnsureRectTransform();
			map[o] = g;
			map[o.tf] = g.tf;
			foreach (Component c in o.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.go = g;
				g.components.Add(nc);
				if (nc is MonoBehaviour b) behaviours.Add(b);
				map[c] = nc;
			}
			foreach (Transform ch in o.tf.children)
			{
				GameObject cg = CloneObject(ch.go, map);
				cg.tf.parentT = g.tf;
				g.tf.children.Add(cg.tf);
			}
			return g;
		}

		static bool IsSerialized(FieldInfo f) => f.IsPublic || f.IsDefined(typeof(SerializeField), true);

		/// <summary>
		/// Unity's Instantiate copies only serialized fields. This copies every instance field not
		/// marked NonSerialized, including private fields and delegates, so a clone keeps private
		/// state that Unity would reset to its initial value.
		/// </summary>
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), IsSerialized(f), map));
				}
		}

		static object CopyValue(object v, object fresh, bool serialized, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object m) ? m : o;
				case string: return v;
				case Delegate d: return Remap(d, map);
				case UnityEventBase e: return e.CloneWith(d => Remap(d, map));
			}
			Type t = v.GetType();
			if (t.IsValueType) return v;
			if (v is Array arr)
			{
				Array copy = (Array)arr.Clone();
				if (!t.GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), null, serialized, map), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) copy.Add(CopyValue(x, null, serialized, map));
				return copy;
			}
			// A reference field that the new component left null keeps pointing at the original's
			// object instead of getting a copy. A [Serializable] class in a serialized field is
			// cloned only one level deep, so lists inside it stay shared. Unity's Instantiate
			// copies both of these in full.
			if (fresh == null) return v;
			if (serialized && t.IsDefined(typeof(SerializableAttribute), false))
				return t.GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
			return fresh;
		}

		static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
		{
			Delegate[] parts = d.GetInvocationList();
			for (int i = 0; i < parts.Length; i++)
				if (parts[i].Target is Object o && map.TryGetValue(o, out Object m))
					parts[i] = Delegate.CreateDelegate(parts[i].GetType(), m, parts[i].Method);
			return Delegate.Combine(parts);
		}

		// ---- serialized fields a scene file would fill ----
		public static void FillSerializedFields(Component c)
		{
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral || !IsSerialized(f)) continue;
					if (f.GetValue(c) is Object cur && cur) continue;
					Type ft = f.FieldType;
					if (ft.Assembly != typeof(Object).Assembly || !(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))) continue;
					Type make = ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) ? Concrete(ft) : ft;
					if (make == null) continue;
					GameObject child = new GameObject(f.Name);
					child.EnsureRectTransform();
					child.tf.SetParent(c.transform, false);
					object value = make == typeof(GameObject) ? child : child.AddComponent(make);
					f.SetValue(c, value);
				}
		}

		static Type Concrete(Type t)
		{
			if (t == typeof(TMPro.TMP_Text)) return typeof(TMPro.TextMeshProUGUI);
			if (t == typeof(UI.Selectable)) return typeof(UI.Button);
			if (t == typeof(UI.Graphic) || t == typeof(UI.MaskableGraphic)) return typeof(UI.Image);
			if (t == typeof(Collider)) return typeof(BoxCollider);
			if (t == typeof(Renderer)) return typeof(MeshRenderer);
			return null;
		}

		// ---- input ----
		public static void PressKeys(params KeyCode[] keys) { foreach (KeyCode k in keys) { Input.down.Add(k); Input.held.Add(k); Input.releaseAfterFrame.Add(k); } }
		public static void HoldKey(KeyCode k) { if (Input.held.Add(k)) Input.down.Add(k); }
		public static void ReleaseKey(KeyCode k) => Input.held.Remove(k);
		public static void ClickMouse(int button) { PressMouse(button); Input.mouseReleaseAfterFrame.Add(button); }
		public static void PressMouse(int button) { if (Input.mouseHeld.Add(button)) Input.mouseDown.Add(button); }
		public static void ReleaseMouse(int button) { if (Input.mouseHeld.Remove(button)) Input.mouseUp.Add(button); }
		public static void Scroll(float delta) => Input.mouseScrollDelta = new Vector2(0, delta);
		public static Vector3 MousePosition { get => Input.mousePosition; set => Input.mousePosition = value; }
		public static Vector3 ScreenPointOf(Vector3 world) => new Vector3(world.x, world.z, 0);

		public static void SetRandomSeed(int seed) => Random.rng = new System.Random(seed);

		// ---- reset (tests) ----
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.tf.parentT is null) DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			scenes.Clear();
			pendingScene = null;
			CurrentScene = null;
			deferDepth = 0;
			FrameCount = 0;
			QuitRequested = false;
			Exceptions.Clear();
			Time.time = Time.deltaTime = 0;
			Input.Clear();
			PlayerPrefs.Unload();
			Application.ResetPaths();
			GUIUtility.copied = "";
		}
	}
}
