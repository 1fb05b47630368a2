// Stand-in only: the host's part of the engine stand-in, and the stand-in's own frame loop. Unity's player
// runs the frames itself; here the host (the player program or a test) registers what scenes and prefabs
// hold and calls RunFrame, which calls the MonoBehaviour messages and steps coroutines as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public static class Host {
		// Set by Application.Quit() and Application.OpenURL().
		public static bool QuitRequested { get; internal set; }
		public static string LastOpenedURL { get; internal set; }

		// When scene `name` loads, build() runs; the GameObjects it creates are the scene's objects.
		public static void RegisterScene(string name, Action build) { Engine.sceneBuilders[name] = build; }

		// Resources.Load(path) returns the template make() builds (once); objects built in make() are assets.
		public static void RegisterPrefab(string path, Func<GameObject> make) { Engine.prefabMakers[path] = make; }

		public static void RunFrame() { Engine.RunFrame(); }

		public static void RunFrames(int n) {
			for (int i = 0; i < n; i++) Engine.RunFrame();
		}

		// Runs frames until cond() holds (true) or maxFrames have run (false).
		public static bool RunUntil(Func<bool> cond, int maxFrames) {
			for (int i = 0; i < maxFrames; i++) {
				if (cond()) return true;
				Engine.RunFrame();
			}
			return cond();
		}

		// Runs a at the start of the next frame.
		public static void Later(Action a) { Engine.later.Add(a); }

		// RunFrame waits up to 100 ms for tracked unfinished tasks before running the frame.
		internal static void TrackTask(Task t) { Engine.tasks.Add(t); }

		// Destroys every object (OnDisable/OnDestroy are called) and forgets scenes, registrations, pending
		// calls and input; time goes back to 0.
		public static void Reset() {
			foreach (GameObject go in Engine.objects.ToArray()) if (go.transform.m_parent == null) Engine.DestroyNow(go);
			Engine.objects.Clear();
			Engine.scenes.Clear();
			Engine.active = Engine.building = null;
			Engine.assetDepth = Engine.deferDepth = 0;
			Engine.deferred.Clear();
			Engine.pendingDestroy.Clear();
			Engine.pendingLoads.Clear();
			Engine.sceneBuilders.Clear();
			Engine.prefabMakers.Clear();
			Engine.prefabs.Clear();
			Engine.placeholders.Clear();
			Engine.later.Clear();
			Engine.tasks.Clear();
			Input.Reset();
			Time.m_time = 0;
			Engine.frame = 0;
			QuitRequested = false;
			LastOpenedURL = null;
		}
	}

	internal static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();	// live objects, roots in order
		internal static List<SceneData> scenes = new List<SceneData>();
		internal static SceneData active, building;
		internal static SceneData ddol = new SceneData("DontDestroyOnLoad") { loaded = true };
		internal static int assetDepth, deferDepth, frame;
		internal static List<MonoBehaviour> deferred = new List<MonoBehaviour>();
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<Load> pendingLoads = new List<Load>();
		internal static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		internal static Dictionary<string, Func<GameObject>> prefabMakers = new Dictionary<string, Func<GameObject>>();
		internal static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		internal static Dictionary<string, Object> placeholders = new Dictionary<string, Object>();
		internal static List<Action> later = new List<Action>();
		internal static List<Task> tasks = new List<Task>();
		static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

		// One frame: pending Later actions, input, Start, Update, coroutines, LateUpdate, destroys, scene loads.
		internal static void RunFrame() {
			tasks.RemoveAll(t => t.IsCompleted);
			if (tasks.Count > 0) Task.WaitAll(tasks.ToArray(), 100);
			frame++;
			Action[] now = later.ToArray();
			later.Clear();
			foreach (Action a in now) {
				try { a(); } catch (Exception e) { Debug.Log(e); }
			}
			Input.NextFrame();
			foreach (MonoBehaviour mb in Behaviours()) {
				if (!mb.m_on || mb.m_started || mb.m_destroyed) continue;
				mb.m_started = true;
				Call(mb, "OnApplicationPause", false);
				Call(mb, "Start");
			}
			foreach (MonoBehaviour mb in Behaviours()) if (mb.m_on && mb.m_started && !mb.m_destroyed) Call(mb, "Update");
			foreach (MonoBehaviour mb in Behaviours()) {
				foreach (Coroutine c in mb.m_coroutines.ToArray()) if (!c.m_done && c.m_frame < frame && Ready(c)) Step(c);
			}
			foreach (MonoBehaviour mb in Behaviours()) if (mb.m_on && mb.m_started && !mb.m_destroyed) Call(mb, "LateUpdate");
			FlushDestroys();
			Load[] loads = pendingLoads.ToArray();
			pendingLoads.Clear();
			foreach (Load l in loads) LoadScene(l);
			Time.m_time += 1.0 / 30.0;
		}

		static void FlushDestroys() {
			while (pendingDestroy.Count > 0) {
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
		}

		// The live objects in loaded scenes (a snapshot), in order.
		internal static List<GameObject> LoadedObjects() {
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in objects) {
				SceneData s = go.transform.root.gameObject.m_scene;
				if (!go.m_destroyed && (s == null || s.loaded)) list.Add(go);
			}
			return list;
		}

		// The MonoBehaviours on active objects in loaded scenes (a snapshot).
		static List<MonoBehaviour> Behaviours() {
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in LoadedObjects()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) if (c is MonoBehaviour) list.Add((MonoBehaviour)c);
			}
			return list;
		}

		// Brings a component's lifecycle in line with its state: Awake the first time its object is active,
		// OnEnable/OnDisable as it turns on or off; an inactive object's coroutines stop.
		internal static void Refresh(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_destroyed || mb.m_gameObject == null || !mb.m_gameObject.m_live) return;
			if (deferDepth > 0) { deferred.Add(mb); return; }
			GameObject go = mb.m_gameObject;
			if (go.activeInHierarchy && !mb.m_awoken) {
				mb.m_awoken = true;
				Call(mb, "Awake");
				if (mb.m_destroyed) return;
			}
			bool act = go.activeInHierarchy, on = act && mb.m_enabled;
			if (on && !mb.m_on) {
				mb.m_on = true;
				Call(mb, "OnEnable");
			} else if (!on && mb.m_on) {
				mb.m_on = false;
				Call(mb, "OnDisable");
			}
			if (!act) mb.StopCoroutines();
		}

		internal static void RefreshTree(GameObject go) {
			foreach (Component c in go.m_components.ToArray()) Refresh(c);
			foreach (Transform child in go.transform.m_children.ToArray()) RefreshTree(child.gameObject);
		}

		static void EndDefer() {
			if (--deferDepth > 0) return;
			while (deferred.Count > 0) {
				MonoBehaviour mb = deferred[0];
				deferred.RemoveAt(0);
				Refresh(mb);
			}
		}

		// Calls a message method by name (any access level, declared on the type or a base), if it has one.
		internal static void Call(MonoBehaviour mb, string name, params object[] args) {
			Type type = mb.GetType();
			string key = type.AssemblyQualifiedName + ":" + name;
			MethodInfo m;
			if (!s_methods.TryGetValue(key, out m)) {
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (mi.Name == name && mi.GetParameters().Length == args.Length) { m = mi; break; }
					}
				}
				s_methods[key] = m;
			}
			if (m == null) return;
			try { m.Invoke(mb, args); } catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
		}

		// Runs a coroutine until it yields something to wait on, or ends.
		internal static void Step(Coroutine c) {
			c.m_frame = frame;
			while (true) {
				IEnumerator top = c.m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); } catch (Exception e) { Debug.Log(e); Finish(c); return; }
				if (c.m_done) return;
				if (!more) {
					c.m_stack.Pop();
					if (c.m_stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.m_stack.Push((IEnumerator)y); continue; }
				c.m_wait = y;
				if (y is WaitForSeconds) c.m_until = Time.m_time + ((WaitForSeconds)y).m_seconds;
				return;
			}
		}

		static void Finish(Coroutine c) {
			c.m_done = true;
			c.m_owner.m_coroutines.Remove(c);
		}

		static bool Ready(Coroutine c) {
			object w = c.m_wait;
			if (w is WaitForSeconds) return Time.m_time >= c.m_until - 1e-6;
			if (w is AsyncOperation) return ((AsyncOperation)w).m_done;
			if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			return true;
		}

		// Destroys now: OnDisable and OnDestroy (for what was awake), children too.
		internal static void DestroyNow(Object obj) {
			if (obj.m_destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				Teardown(go);
				Transform t = go.transform;
				if (t.m_parent != null) t.m_parent.m_children.Remove(t);
			} else if (obj is Component) {
				Component c = (Component)obj;
				Down(c);
				c.m_gameObject.m_components.Remove(c);
				c.m_destroyed = true;
			} else {
				obj.m_destroyed = true;
			}
		}

		static void Teardown(GameObject go) {
			if (go.m_live) {
				foreach (Component c in go.m_components.ToArray()) Down(c);
			}
			foreach (Transform child in go.transform.m_children.ToArray()) Teardown(child.gameObject);
			foreach (Component c in go.m_components) c.m_destroyed = true;
			go.m_destroyed = true;
			objects.Remove(go);
		}

		static void Down(Component c) {
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || mb.m_destroyed || !mb.m_gameObject.m_live) return;
			mb.StopCoroutines();
			if (mb.m_on) {
				mb.m_on = false;
				Call(mb, "OnDisable");
			}
			if (mb.m_awoken) Call(mb, "OnDestroy");
		}

		internal static SceneData FindScene(string name) {
			foreach (SceneData s in scenes) if (s.name == name) return s;
			return null;
		}

		internal struct Load {
			internal string name;
			internal bool single;
			internal AsyncOperation op;
		}

		// Builds the scene from what the host registered, then Awake/OnEnable for its objects; the operation is
		// done and coroutines waiting on it go on at once (before the new objects' Start, as in Unity).
		static void LoadScene(Load load) {
			string name = load.name;
			AsyncOperation op = load.op;
			if (load.single) {
				foreach (SceneData s in scenes.ToArray()) SceneManager.Unload(s);
				FlushDestroys();
				active = null;
			}
			SceneData data = new SceneData(name) { loaded = true };
			scenes.Add(data);
			if (active == null) active = data;
			Action build;
			if (sceneBuilders.TryGetValue(name, out build)) {
				SceneData before = building;
				building = data;
				deferDepth++;
				try { build(); } catch (Exception e) { Debug.Log(e); }
				building = before;
				EndDefer();
			}
			op.m_done = true;
			foreach (MonoBehaviour mb in Behaviours()) {
				foreach (Coroutine c in mb.m_coroutines.ToArray()) if (!c.m_done && c.m_wait == op) Step(c);
			}
		}

		internal static GameObject Prefab(string path) {
			GameObject go;
			if (prefabs.TryGetValue(path, out go)) return go;
			Func<GameObject> make;
			if (!prefabMakers.TryGetValue(path, out make)) return null;
			assetDepth++;
			try { go = make(); } finally { assetDepth--; }
			prefabs[path] = go;
			return go;
		}

		// Instantiate: a GameObject's whole tree with copies of its components, references into the tree
		// pointing at the copies; an asset (not a GameObject) gets a shallow copy.
		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation) {
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject;
			if (src == null) {
				Object copy = (Object)s_clone.Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> from = new List<Component>();
			GameObject root = CopyTree(src, null, map, from);
			root.name = src.name + "(Clone)";
			foreach (Component c in from) CopyFields(c, (Component)map[c], map);
			if (place) {
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			RefreshTree(root);
			return root;
		}

		static MethodInfo s_clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> from) {
			GameObject dst = new GameObject(src.name);
			Transform st = src.transform, dt = dst.transform;
			if (st is RectTransform) {
				dt = (Transform)dst.AddComponent(typeof(RectTransform));
				RectTransform sr = (RectTransform)st, dr = (RectTransform)dt;
				dr.m_anchorMin = sr.m_anchorMin; dr.m_anchorMax = sr.m_anchorMax; dr.m_pivot = sr.m_pivot; dr.m_sizeDelta = sr.m_sizeDelta;
			}
			dt.m_localPosition = st.m_localPosition;
			dt.m_localRotation = st.m_localRotation;
			dt.m_localScale = st.m_localScale;
			dst.m_active = src.m_active;
			map[src] = dst;
			map[st] = dt;
			if (parent != null) {
				dt.m_parent = parent;
				parent.m_children.Add(dt);
			}
			for (int i = 1; i < src.m_components.Count; i++) {
				Component c = src.m_components[i];
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = dst;
				dst.m_components.Add(n);
				map[c] = n;
				from.Add(c);
			}
			foreach (Transform child in st.m_children) CopyTree(child.gameObject, dt, map, from);
			return dst;
		}

		// Every instance field declared below Component (the engine's own bookkeeping in Object, Component and
		// MonoBehaviour is not copied).
		static void CopyFields(object src, object dst, Dictionary<object, object> map) {
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType) {
				if (t == typeof(MonoBehaviour) || t == typeof(Component) || t == typeof(Object)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
		}

		// Objects in the copied tree become their copies; arrays, lists, dictionaries and serializable classes
		// (and the engine's own, like UnityEvent) are copied with their elements; delegates on copied objects
		// are pointed at the copies; anything else is shared.
		static object CopyValue(object v, Dictionary<object, object> map) {
			if (v == null) return null;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			object done;
			if (map.TryGetValue(v, out done)) return done;
			if (v is Object) return v;
			Delegate d = v as Delegate;
			if (d != null) {
				Delegate result = null;
				foreach (Delegate one in d.GetInvocationList()) {
					object target;
					if (one.Target != null && map.TryGetValue(one.Target, out target)) result = Delegate.Combine(result, Delegate.CreateDelegate(one.GetType(), target, one.Method));
					else result = Delegate.Combine(result, one);
				}
				return result;
			}
			Array a = v as Array;
			if (a != null) {
				if (a.Rank != 1) return a.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			Type g = t.IsGenericType ? t.GetGenericTypeDefinition() : null;
			if (g == typeof(List<>) || g == typeof(Dictionary<,>)) {
				object n = Activator.CreateInstance(t);
				map[v] = n;
				if (v is IList) foreach (object e in (IList)v) ((IList)n).Add(CopyValue(e, map));
				else foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)n).Add(CopyValue(e.Key, map), CopyValue(e.Value, map));
				return n;
			}
			if (t.Assembly == typeof(Object).Assembly || (t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System")))) {
				object n = RuntimeHelpers.GetUninitializedObject(t);
				map[v] = n;
				CopyFields(v, n, map);
				return n;
			}
			return v;
		}
	}
}
