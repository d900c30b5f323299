// Stand-in for the engine's player loop: the one class the host drives (scenes, frames, lifecycle calls, coroutines, Invoke, Destroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop. A host registers scenes (RegisterScene), loads one (SceneManager.LoadScene),
    /// then calls Step / RunFrames. Each frame: pending scene loads, Time advance, Start of new scripts,
    /// FixedUpdate steps (+ 2D physics, OnFixedUpdate hook, WaitForFixedUpdate coroutines), Update (+ OnUpdate hook),
    /// Invoke calls and coroutines, LateUpdate (+ OnLateUpdate hook), WaitForEndOfFrame coroutines,
    /// and last the objects given to Destroy. Reset clears everything (for tests).
    /// </summary>
    public static class Engine
    {
        /// <summary>Unscaled seconds that one frame lasts (fixed, so runs repeat). Default 1/60.</summary>
        public static float FrameTime = 1f / 60f;
        /// <summary>Set by Application.Quit; the host's loop should stop.</summary>
        public static bool QuitRequested;

        /// <summary>Per-frame hooks for other stand-ins (e.g. tweens): after all Update calls, after all LateUpdate calls,
        /// and after each fixed step's FixedUpdate calls.</summary>
        public static event Action OnUpdate;
        public static event Action OnLateUpdate;
        public static event Action OnFixedUpdate;
        /// <summary>Raised by Reset, so other stand-ins drop their state too.</summary>
        public static event Action OnReset;

        internal enum WaitKind { NextFrame, Seconds, FixedUpdate, EndOfFrame, Custom, Coroutine, Async }

        sealed class SceneDef { public string Name; public int BuildIndex; public Action Setup; }
        sealed class LoadedScene { public string Name; public int BuildIndex; public bool Loaded; }
        sealed class InvokeEntry { public MonoBehaviour Target; public string Method; public double Time; public float Repeat; public int Frame; public bool Cancelled; }
        sealed class DestroyEntry { public Object Target; public double Time; }

        const int DontDestroyHandle = -1;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<DestroyEntry> s_DestroyQueue = new List<DestroyEntry>();
        static readonly List<Component> s_Deferred = new List<Component>();
        static readonly List<SceneDef> s_SceneDefs = new List<SceneDef>();
        static readonly Dictionary<int, LoadedScene> s_Scenes = new Dictionary<int, LoadedScene>();
        static readonly List<SceneDef> s_PendingLoads = new List<SceneDef>();
        static readonly Dictionary<(Type, string), MethodInfo> s_MessageCache = new Dictionary<(Type, string), MethodInfo>();
        static int s_DeferDepth;
        static int s_ActiveScene;
        static int s_NextSceneHandle;
        static bool s_InFrame;

        static Engine() { ResetState(); }

        // =====================================================================
        // Host API
        // =====================================================================

        /// <summary>Registers a scene: setup creates its GameObjects and adds their components. The build index is the
        /// registration order. Awake/OnEnable of what setup creates run after setup returns (fields set in setup are seen).</summary>
        public static void RegisterScene(string name, Action setup)
        {
            foreach (SceneDef d in s_SceneDefs)
                if (d.Name == name) { d.Setup = setup; return; }
            s_SceneDefs.Add(new SceneDef { Name = name, BuildIndex = s_SceneDefs.Count, Setup = setup });
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (s_InFrame) throw new InvalidOperationException("Engine.Step called from inside a frame.");
            s_InFrame = true;
            try
            {
                ProcessSceneLoads();
                Time.s_FrameCount++;
                float dt = FrameTime;
                Time.s_UnscaledDeltaTime = dt;
                Time.s_UnscaledTime += dt;
                Time.s_DeltaTime = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
                Time.s_Time += Time.s_DeltaTime;

                RunStarts();
                float fixedStep = Time.fixedDeltaTime;
                while (fixedStep > 0f && Time.s_FixedTime + fixedStep <= Time.s_Time + 1e-7)
                {
                    Time.s_FixedTime += fixedStep;
                    Time.s_InFixedStep = true;
                    try
                    {
                        CallOnBehaviours("FixedUpdate");
                        Physics2D.Simulate(fixedStep);
                        Raise(OnFixedUpdate);
                        ResumeCoroutines(WaitKind.FixedUpdate);
                    }
                    finally { Time.s_InFixedStep = false; }
                }
                CallOnBehaviours("Update");
                Raise(OnUpdate);
                RunInvokes();
                ResumeCoroutines(WaitKind.NextFrame);
                CallOnBehaviours("LateUpdate");
                Raise(OnLateUpdate);
                // As in Unity, objects destroyed this frame are gone before the frame ends (WaitForEndOfFrame runs after).
                ProcessDestroyQueue();
                ResumeCoroutines(WaitKind.EndOfFrame);
                Sweep();
            }
            finally { s_InFrame = false; }
        }

        /// <summary>Runs n frames (stops early once Application.Quit was called).</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Step();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame) or maxFrames ran; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        /// <summary>Creates a prefab asset: a GameObject outside the scene whose scripts get no calls until it is instantiated.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        /// <summary>Makes an asset (a prefab from CreatePrefab, a TextAsset ...) loadable by Resources.Load under path.</summary>
        public static void RegisterAsset(string path, Object asset) => Resources.Register(path, asset);

        /// <summary>Clears all engine state: objects (without calls), scenes, coroutines, invokes, time, random seed, log switch, PlayerPrefs cache,
        /// contacts. The layer names stay, as the project's layer table does (GameLayers reads them once).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            foreach (Coroutine co in s_Coroutines) co.m_Done = true;
            ResetState();
            OnReset?.Invoke();
        }

        static void ResetState()
        {
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingStart.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_Deferred.Clear();
            s_SceneDefs.Clear();
            s_Scenes.Clear();
            s_PendingLoads.Clear();
            s_DeferDepth = 0;
            s_InFrame = false;
            s_NextSceneHandle = 1;
            s_Scenes[s_NextSceneHandle] = new LoadedScene { Name = "", BuildIndex = -1, Loaded = true };
            s_ActiveScene = s_NextSceneHandle;
            s_Scenes[DontDestroyHandle] = new LoadedScene { Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
            QuitRequested = false;
            FrameTime = 1f / 60f;
            Debug.unityLogger.logEnabled = true;
            Time.ResetAll();
            // The random generator starts from the same fixed seed after every Reset, so runs
            // repeat, unlike Unity, which seeds it differently on each launch.
            Random.InitState(0x5EED);
            PlayerPrefs.Forget();
            Resources.ResetAll();
            Physics2D.ResetAll();
        }

        static void Raise(Action hook)
        {
            if (hook == null) return;
            foreach (Action a in hook.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // =====================================================================
        // Objects and components
        // =====================================================================

        internal static void RegisterGameObject(GameObject go)
        {
            if (go.m_IsAsset) return;
            go.m_SceneHandle = s_ActiveScene;
            s_GameObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed) yield return go;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.m_Transform.m_Children.ToArray())
                foreach (GameObject go in Subtree(child.m_GameObject))
                    yield return go;
        }

        internal static void SetAssetState(GameObject root, bool asset)
        {
            foreach (GameObject go in Subtree(root))
            {
                if (go.m_IsAsset == asset) continue;
                go.m_IsAsset = asset;
                if (asset) s_GameObjects.Remove(go);
                else RegisterGameObject(go);
            }
        }

        internal static void SetSceneHandle(GameObject root, int handle)
        {
            foreach (GameObject go in Subtree(root)) go.m_SceneHandle = handle;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Transform.m_Parent != null || go.m_Destroyed || go.m_SceneHandle != t.m_GameObject.m_SceneHandle) continue;
                if (go.m_Transform == t) return i;
                i++;
            }
            return 0;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) ReplaceWithRectTransform(go);
                return go.m_Transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (s_DeferDepth > 0) s_Deferred.Add(c);
            else Refresh(c);
            return c;
        }

        static void ReplaceWithRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            var rt = new RectTransform
            {
                m_GameObject = go,
                m_Parent = old.m_Parent,
                m_LocalPosition = old.m_LocalPosition,
                m_LocalRotation = old.m_LocalRotation,
                m_LocalScale = old.m_LocalScale
            };
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children) child.m_Parent = rt;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            go.m_Components[0] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
        }

        /// <summary>Brings a script's Awake / OnEnable / OnDisable state in line with its object's state.</summary>
        static void Refresh(Component c)
        {
            if (c.m_Destroyed || !(c is MonoBehaviour mb)) return;
            if (s_DeferDepth > 0 && !mb.m_Awoken) return;
            GameObject go = mb.m_GameObject;
            if (go.IsLive && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                CallMessage(mb, "Awake");
                if (mb.m_Destroyed) return;
            }
            bool shouldEnable = mb.m_Awoken && mb.m_Enabled && go.IsLive;
            if (shouldEnable && !mb.m_EnableCalled)
            {
                mb.m_EnableCalled = true;
                if (!mb.m_Started && !mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    s_PendingStart.Add(mb);
                }
                CallMessage(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                CallMessage(mb, "OnDisable");
            }
        }

        internal static void HierarchyActivationChanged(GameObject root)
        {
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.m_Components.ToArray()) Refresh(c);
                if (!go.IsLive)
                {
                    foreach (Component c in go.m_Components)
                        if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
                }
            }
            Physics2D.DropDisabled();
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            Refresh(b);
            if (b is Collider2D) Physics2D.DropDisabled();
        }

        static void BeginDefer() { s_DeferDepth++; }
        static void EndDefer()
        {
            if (--s_DeferDepth > 0) return;
            Component[] list = s_Deferred.ToArray();
            s_Deferred.Clear();
            foreach (Component c in list) Refresh(c);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? "" : path.Substring(slash + 1);
                foreach (GameObject go in LiveGameObjects())
                {
                    if (go.m_Transform.m_Parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    Transform found = rest.Length == 0 ? go.m_Transform : go.m_Transform.Find(rest);
                    if (found != null && found.m_GameObject.activeInHierarchy) return found.m_GameObject;
                }
                return null;
            }
            foreach (GameObject go in LiveGameObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null) return;
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
            SetSceneHandle(go, DontDestroyHandle);
        }

        // =====================================================================
        // Instantiate
        // =====================================================================

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsDead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent, worldPositionStays, position, rotation);
            if (original is Component comp)
            {
                int index = comp.m_GameObject.m_Components.IndexOf(comp);
                GameObject clone = CloneGameObject(comp.m_GameObject, parent, worldPositionStays, position, rotation);
                return clone.m_Components[index];
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), false);
                copy.name = so.name + "(Clone)";
                CallMessage(copy, "Awake");
                CallMessage(copy, "OnEnable");
                return copy;
            }
            Object shallow = original.ShallowCopy();
            shallow.name = original.name + "(Clone)";
            return shallow;
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            BeginDefer();
            try
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                GameObject root = CloneStructure(original, map);
                root.name = original.name + "(Clone)";
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component src && !(src is Transform))
                        CopyFields(src, (Component)pair.Value, map, true);
                Transform rt = root.m_Transform;
                if (position.HasValue)
                {
                    if (parent != null) rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent != null) rt.SetParent(parent, worldPositionStays);
                return root;
            }
            finally { EndDefer(); }
        }

        static GameObject CloneStructure(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false)
            {
                layer = src.layer,
                tag = src.tag,
                isStatic = src.isStatic
            };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            if (src.m_Transform is RectTransform srt)
            {
                ReplaceWithRectTransform(go);
                var drt = (RectTransform)go.m_Transform;
                drt.m_AnchorMin = srt.m_AnchorMin;
                drt.m_AnchorMax = srt.m_AnchorMax;
                drt.m_Pivot = srt.m_Pivot;
                drt.m_SizeDelta = srt.m_SizeDelta;
            }
            Transform t = go.m_Transform;
            t.m_LocalPosition = src.m_Transform.m_LocalPosition;
            t.m_LocalRotation = src.m_Transform.m_LocalRotation;
            t.m_LocalScale = src.m_Transform.m_LocalScale;
            map[src.m_Transform] = t;
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component c = src.m_Components[i];
                if (c.m_Destroyed) continue;
                Component nc;
                try { nc = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); continue; }
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
                s_Deferred.Add(nc);
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                GameObject cc = CloneStructure(child.m_GameObject, map);
                cc.m_Transform.m_Parent = t;
                t.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

        /// <summary>Copies what the engine would serialize: for the game's scripts the public and [SerializeField] fields,
        /// for the stand-ins' own components all their fields. References into the cloned hierarchy point at the clones.</summary>
        static void CopyFields(Object src, Object dst, Dictionary<object, object> map, bool isComponent)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            for (Type cur = src.GetType(); cur != null && cur != typeof(MonoBehaviour) && cur != typeof(Behaviour) && cur != typeof(Component)
                 && cur != typeof(ScriptableObject) && cur != typeof(Object); cur = cur.BaseType)
            {
                bool stub = cur.Assembly == s_StubAssembly;
                foreach (FieldInfo f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!stub && !IsSerializedField(f)) continue;
                    if (f.IsInitOnly && !stub) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
                }
            }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == s_StubAssembly) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null value stays null in the clone, even for a field of a serializable class type,
            // unlike Unity, whose serializer does not keep null there and gives the clone a new
            // instance of the field's type.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object clone) ? clone : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || value is Type || depth > 10) return value;
            if (!t.IsValueType && map.TryGetValue(value, out object done)) return done;
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[value] = copy;
                if (arr.Rank == 1 && !t.GetElementType().IsPrimitive)
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[value] = list;
                foreach (object item in (IList)value) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            bool stub = t.Assembly == s_StubAssembly;
            if (stub && t.IsValueType) return value;
            if (stub && value is IDictionary dict && !t.IsValueType)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in dict) copy[CloneValue(e.Key, map, depth + 1)] = CloneValue(e.Value, map, depth + 1);
                return copy;
            }
            if (!stub && (t.Assembly == typeof(object).Assembly || !t.IsDefined(typeof(SerializableAttribute), false))) return value;
            // a serializable class or struct of the game (its serialized fields), or a stand-in's own
            // helper object such as an event or a curve (all its fields): copied by value
            object target;
            if (t.IsValueType) target = value;
            else
            {
                // The copy keeps the value's runtime type, so a subclass object in a field
                // declared as its base class is copied whole; Unity's serializer, without
                // SerializeReference, keeps such a field as its declared type and loses the
                // subclass's extra data.
                try { target = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { target = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
                map[value] = target;
            }
            for (Type cur = t; cur != null && cur != typeof(object) && cur != typeof(ValueType); cur = cur.BaseType)
                foreach (FieldInfo f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (cur.Assembly == s_StubAssembly ? !f.IsLiteral : IsSerializedField(f)) f.SetValue(target, CloneValue(f.GetValue(value), map, depth + 1));
            return target;
        }

        // =====================================================================
        // Destroy
        // =====================================================================

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (Object.IsDead(obj)) return;
            s_DestroyQueue.Add(new DestroyEntry { Target = obj, Time = Time.s_Time + Math.Max(0f, t) });
        }

        static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = s_DestroyQueue.FindAll(e => e.Time <= Time.s_Time + 1e-7);
                if (due.Count == 0) return;
                s_DestroyQueue.RemoveAll(e => due.Contains(e));
                foreach (DestroyEntry e in due) DestroyNow(e.Target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsDead(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) EndScript(mb);
                    c.m_Destroyed = true;
                    c.m_GameObject.m_Components.Remove(c);
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.m_Destroyed = true;
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
            Physics2D.DropDisabled();
        }

        static void DestroyGameObject(GameObject root)
        {
            var all = new List<GameObject>(Subtree(root));
            foreach (GameObject go in all)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_EnableCalled && !mb.m_Destroyed)
                    {
                        mb.m_EnableCalled = false;
                        CallMessage(mb, "OnDisable");
                    }
            foreach (GameObject go in all)
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) EndScript(mb);
            foreach (GameObject go in all)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
                s_GameObjects.Remove(go);
            }
            Transform p = root.m_Transform.m_Parent;
            if (p != null) p.m_Children.Remove(root.m_Transform);
        }

        static void EndScript(MonoBehaviour mb)
        {
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                CallMessage(mb, "OnDisable");
            }
            StopCoroutines(mb, co => true);
            CancelInvoke(mb, null);
            if (mb.m_Awoken) CallMessage(mb, "OnDestroy");
            mb.m_Destroyed = true;
        }

        static void Sweep()
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_PendingStart.RemoveAll(b => b.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
            s_Invokes.RemoveAll(i => i.Cancelled);
        }

        // =====================================================================
        // Messages
        // =====================================================================

        static MethodInfo FindMessage(Type type, string name)
        {
            var key = (type, name);
            if (s_MessageCache.TryGetValue(key, out MethodInfo m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            s_MessageCache[key] = m;
            return m;
        }

        /// <summary>Calls a parameterless engine message (Awake, Start ...) if the object's class has one; exceptions are logged.</summary>
        internal static object CallMessage(object target, string name)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        /// <summary>Calls a method by name with at most one argument (SendMessage, Invoke, StartCoroutine(string)).</summary>
        internal static object CallMethod(object target, string name, object arg, out bool found)
        {
            found = false;
            MethodInfo zero = null, one = null;
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && zero == null) zero = m;
                    else if (ps.Length == 1 && one == null && (arg == null || ps[0].ParameterType.IsInstanceOfType(arg))) one = m;
                }
                if (zero != null || one != null) break;
            }
            MethodInfo chosen = arg != null ? (one ?? zero) : (zero ?? one);
            if (chosen == null) return null;
            found = true;
            object[] args = chosen.GetParameters().Length == 0 ? null
                : new[] { arg ?? (chosen.GetParameters()[0].ParameterType.IsValueType ? Activator.CreateInstance(chosen.GetParameters()[0].ParameterType) : null) };
            try { return chosen.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                CallMethod(c, methodName, value, out bool found);
                received |= found;
            }
            return received;
        }

        internal static void BroadcastToAll(string methodName)
        {
            foreach (GameObject go in LiveGameObjects())
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Awoken) CallMessage(mb, methodName);
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in s_PendingStart.ToArray())
                {
                    if (mb.m_Destroyed) { s_PendingStart.Remove(mb); continue; }
                    if (!mb.isActiveAndEnabled) continue;
                    s_PendingStart.Remove(mb);
                    mb.m_Started = true;
                    any = true;
                    object result = CallMessage(mb, "Start");
                    if (result is IEnumerator routine && !mb.m_Destroyed && mb.isActiveAndEnabled) StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        static void CallOnBehaviours(string message)
        {
            // Scripts are called in the order they were awoken; a DefaultExecutionOrder attribute
            // or project execution order has no effect here, unlike Unity.
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                CallMessage(mb, message);
            }
        }

        // =====================================================================
        // Invoke
        // =====================================================================

        internal static void AddInvoke(MonoBehaviour target, string methodName, float time, float repeatRate)
        {
            s_Invokes.Add(new InvokeEntry { Target = target, Method = methodName, Time = Time.s_Time + Math.Max(0f, time), Repeat = repeatRate, Frame = Time.s_FrameCount });
        }

        internal static void CancelInvoke(MonoBehaviour target, string methodName)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (ReferenceEquals(e.Target, target) && (methodName == null || e.Method == methodName)) e.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour target, string methodName)
        {
            foreach (InvokeEntry e in s_Invokes)
                if (!e.Cancelled && ReferenceEquals(e.Target, target) && (methodName == null || e.Method == methodName)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.Cancelled) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (Time.s_FrameCount <= e.Frame || Time.s_Time + 1e-7 < e.Time) continue;
                if (e.Repeat > 0f) e.Time += e.Repeat;
                else e.Cancelled = true;
                CallMethod(e.Target, e.Method, null, out bool found);
                if (!found)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
                    e.Cancelled = true;
                }
            }
            s_Invokes.RemoveAll(i => i.Cancelled);
        }

        // =====================================================================
        // Coroutines
        // =====================================================================

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (owner.m_GameObject == null || !owner.m_GameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine co in s_Coroutines)
                if (!co.m_Done && ReferenceEquals(co.m_Owner, owner) && match(co)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
        }

        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                co.m_WaitFrame = Time.s_FrameCount;
                co.m_WaitObject = null;
                switch (y)
                {
                    case null:
                        co.m_Wait = WaitKind.NextFrame;
                        return;
                    case WaitForSeconds w:
                        co.m_Wait = WaitKind.Seconds;
                        co.m_WaitUntil = (float)(Time.time + w.m_Seconds);
                        return;
                    case WaitForFixedUpdate _:
                        co.m_Wait = WaitKind.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = WaitKind.EndOfFrame;
                        return;
                    case Coroutine other:
                        co.m_Wait = WaitKind.Coroutine;
                        co.m_WaitObject = other;
                        return;
                    case AsyncOperation op:
                        co.m_Wait = WaitKind.Async;
                        co.m_WaitObject = op;
                        return;
                    case CustomYieldInstruction custom:
                        co.m_Wait = custom.keepWaiting ? WaitKind.Custom : WaitKind.NextFrame;
                        co.m_WaitObject = custom;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        co.m_Wait = WaitKind.NextFrame;
                        return;
                }
            }
        }

        static bool IsReady(Coroutine co, WaitKind phase)
        {
            switch (co.m_Wait)
            {
                case WaitKind.FixedUpdate: return phase == WaitKind.FixedUpdate;
                case WaitKind.EndOfFrame: return phase == WaitKind.EndOfFrame;
            }
            if (phase != WaitKind.NextFrame) return false;
            switch (co.m_Wait)
            {
                case WaitKind.NextFrame: return Time.s_FrameCount > co.m_WaitFrame;
                case WaitKind.Seconds: return Time.s_FrameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntil;
                case WaitKind.Custom: return Time.s_FrameCount > co.m_WaitFrame && !((CustomYieldInstruction)co.m_WaitObject).keepWaiting;
                case WaitKind.Coroutine: return ((Coroutine)co.m_WaitObject).m_Done;
                case WaitKind.Async: return ((AsyncOperation)co.m_WaitObject).isDone;
            }
            return false;
        }

        static void ResumeCoroutines(WaitKind phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.IsLive) { Finish(co); continue; }
                if (IsReady(co, phase)) Advance(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        // =====================================================================
        // Scenes
        // =====================================================================

        internal static void RequestSceneLoad(string name, int buildIndex)
        {
            SceneDef def = null;
            foreach (SceneDef d in s_SceneDefs)
                if (name != null ? d.Name == name : d.BuildIndex == buildIndex) { def = d; break; }
            if (def == null)
            {
                Debug.LogError(name != null
                    ? "Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded."
                    : "Cannot load scene: Invalid scene index " + buildIndex);
                return;
            }
            s_PendingLoads.Add(def);
        }

        static void ProcessSceneLoads()
        {
            for (int guard = 0; guard < 16 && s_PendingLoads.Count > 0; guard++)
            {
                SceneDef def = s_PendingLoads[0];
                s_PendingLoads.RemoveAt(0);
                LoadNow(def);
            }
        }

        /// <summary>Destroys every root object not kept by DontDestroyOnLoad, then runs the scene's set-up.</summary>
        static void LoadNow(SceneDef def)
        {
            foreach (GameObject go in LiveGameObjects())
                if (go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad && go.m_SceneHandle != DontDestroyHandle)
                    DestroyNow(go);
            s_DestroyQueue.RemoveAll(e => Object.IsDead(e.Target));
            foreach (var pair in s_Scenes)
                if (pair.Key != DontDestroyHandle) pair.Value.Loaded = false;
            int handle = ++s_NextSceneHandle;
            s_Scenes[handle] = new LoadedScene { Name = def.Name, BuildIndex = def.BuildIndex, Loaded = true };
            s_ActiveScene = handle;
            BeginDefer();
            try { def.Setup?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EndDefer(); }
        }

        internal static string SceneName(int handle) => s_Scenes.TryGetValue(handle, out LoadedScene s) ? s.Name : null;
        internal static int ActiveSceneHandle => s_ActiveScene;
    }
}
