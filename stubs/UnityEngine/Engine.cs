// Stand-in for the engine's player loop: the scene's objects, message dispatch (found by name,
// public or private), the lifecycle of behaviours, coroutines, cloning and destruction.
// Driven by StandIn.Host; nothing here is Unity's own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<Component> allComponents = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        internal static bool inFixedUpdate;
        internal static event Action EndOfFrame;

        internal static void Reset()
        {
            foreach (var go in objects) { go.m_Destroyed = true; foreach (var c in go.components) c.m_Destroyed = true; }
            objects.Clear(); roots.Clear(); allComponents.Clear(); coroutines.Clear(); pendingDestroys.Clear();
            inFixedUpdate = false;
        }

        internal static void Register(GameObject go, Transform t)
        {
            objects.Add(go);
            roots.Add(t);
            allComponents.Add(t);
        }

        // ---- messages ----
        // A message method takes the message's arguments, or none.
        internal static MethodInfo FindMethod(Type type, string name, int argCount = 0)
        {
            if (methodCache.TryGetValue((type, name + "/" + argCount), out var m)) return m;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && (x.GetParameters().Length == argCount || x.GetParameters().Length == 0));
                if (m != null) break;
            }
            methodCache[(type, name + "/" + argCount)] = m;
            return m;
        }

        internal static object Send(object target, string name, params object[] args) => Invoke(target, name, false, args);

        internal static object Invoke(object target, string name, bool rethrow, params object[] args)
        {
            var m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return null;
            object[] callArgs = m.GetParameters().Length == 0 ? null : args;
            try
            {
                var result = m.Invoke(target, callArgs);
                if (result is IEnumerator e && target is MonoBehaviour mb && (name == "Start" || name.StartsWith("On")))
                    StartCoroutine(mb, e);
                return result;
            }
            catch (TargetInvocationException ex)
            {
                if (rethrow) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        static readonly Dictionary<Type, bool> editModeCache = new Dictionary<Type, bool>();
        internal static bool Allowed(Component c)
        {
            if (StandIn.Host.Playing) return true;
            var t = c.GetType();
            if (!editModeCache.TryGetValue(t, out bool ok))
                editModeCache[t] = ok = t.IsDefined(typeof(ExecuteInEditMode), true) || t.IsDefined(typeof(ExecuteAlways), true);
            return ok;
        }

        static bool Live(Behaviour b) => !b.m_Destroyed && b.m_GameObject != null && b.m_GameObject.inScene && b.m_GameObject.activeInHierarchy;

        static void AwakeAndEnable(Behaviour b)
        {
            if (b.m_Destroyed || !Allowed(b)) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.m_Enabled && !b.onEnableCalled && Live(b)) { b.onEnableCalled = true; Send(b, "OnEnable"); }
        }

        static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (var c in go.transform.children.ToArray())
                foreach (var g in Hierarchy(c.gameObject)) yield return g;
        }

        internal static void Activate(GameObject go)
        {
            if (!go.inScene) return;
            foreach (var g in Hierarchy(go).ToArray())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var b in g.components.OfType<Behaviour>().ToArray()) AwakeAndEnable(b);
            }
        }

        internal static void Deactivate(GameObject go)
        {
            if (!go.inScene) return;
            foreach (var g in Hierarchy(go).ToArray())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var b in g.components.OfType<Behaviour>().ToArray()) Disable(b);
                coroutines.RemoveAll(c => c.owner.m_GameObject == g);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!Live(b)) return;
            if (b.m_Enabled) AwakeAndEnable(b);
            else Disable(b);
        }

        internal static void Reparented(GameObject go, bool wasActive, bool wasInScene)
        {
            bool now = go.inScene && go.activeInHierarchy, before = wasInScene && wasActive;
            if (now == before) return;
            if (now) Activate(go);
            else
            {
                foreach (var g in Hierarchy(go).ToArray())
                    foreach (var b in g.components.OfType<Behaviour>().ToArray()) Disable(b);
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in rc.types)
                    if (req != null && go.GetComponent(req) == null) AddComponent(go, req);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transform is RectTransform)) ReplaceTransform(go, new RectTransform());
                return go.transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.components.Add(c);
            allComponents.Add(c);
            if (c is Behaviour b && go.inScene && go.activeInHierarchy) AwakeAndEnable(b);
            return c;
        }

        internal static void ReplaceTransform(GameObject go, Transform n)
        {
            var old = go.transform;
            n.m_GameObject = go;
            n.m_LocalPosition = old.m_LocalPosition; n.m_LocalRotation = old.m_LocalRotation; n.m_LocalScale = old.m_LocalScale;
            n.m_Parent = old.m_Parent;
            var siblings = old.m_Parent != null ? old.m_Parent.children : roots;
            int i = siblings.IndexOf(old);
            if (i >= 0) siblings[i] = n;
            foreach (var c in old.children) { c.m_Parent = n; n.children.Add(c); }
            go.components[go.components.IndexOf(old)] = n;
            allComponents[allComponents.IndexOf(old)] = n;
            go.m_Transform = n;
            old.m_Destroyed = true;
        }

        // ---- finding ----
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive) =>
            objects.Where(g => !g.m_Destroyed && g.inScene && (g.hideFlags & HideFlags.HideInHierarchy) == 0 && (includeInactive || g.activeInHierarchy));

        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return SceneObjects(includeInactive).Cast<T>();
            return SceneObjects(includeInactive).SelectMany(g => g.components).Where(c => !c.m_Destroyed).OfType<T>().ToList();
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroys.Add((obj, Time.time + Mathf.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (var c in go.components.ToArray()) DestroyComponent(c);
                    if (go.transform.m_Parent != null) go.transform.m_Parent.children.Remove(go.transform);
                    roots.Remove(go.transform);
                    objects.Remove(go);
                    go.m_Destroyed = true;
                    break;
                case Transform t:
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.m_GameObject.components.Remove(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.onEnableCalled) Disable(b);
                if (b.awoken) Send(b, "OnDestroy");
                coroutines.RemoveAll(x => x.owner == b);
            }
            allComponents.Remove(c);
            c.m_Destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Live(owner))
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.frame = Time.frameCount;
            while (true)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction) { co.stack.Push(nested); continue; }
                // A custom wait is asked once now (a finished one goes on at once), then each frame.
                if (y is CustomYieldInstruction c && !c.keepWaiting) continue;
                co.wait = y;
                co.waitUntil = y is WaitForSeconds w ? Time.time + w.m_Seconds : 0f;
                return;
            }
        }

        /// <summary>
        /// Any yield not matched here resumes in the next frame's coroutine pass after Update. That
        /// matches Unity for null, but Unity resumes WaitForFixedUpdate after the physics step and
        /// WaitForEndOfFrame after rendering.
        /// </summary>
        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.time + 1e-5f >= co.waitUntil,
            CustomYieldInstruction c => !c.keepWaiting,
            Coroutine c => c.done,
            _ => true
        };

        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!Live(co.owner)) { co.done = true; coroutines.Remove(co); continue; }
                if (co.frame == Time.frameCount || !Ready(co)) continue; // one that yielded this frame waits for the next
                Step(co);
                if (co.done) coroutines.Remove(co);
            }
        }

        // ---- the frame ----
        static List<Behaviour> Running() =>
            allComponents.OfType<Behaviour>().Where(b => b.awoken && b.m_Enabled && Live(b) && Allowed(b)).ToList();

        static void Pass(string message)
        {
            foreach (var b in Running())
            {
                if (!b.started || !b.m_Enabled || !Live(b)) continue;
                Send(b, message);
            }
        }

        internal static void Frame(float dt)
        {
            Input.BeginFrame();
            Time.Advance(dt);
            foreach (var b in Running())
            {
                if (b.started || !b.m_Enabled || !Live(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
            if (StandIn.Host.Playing)
            {
                while (Time.fixedAccumulator + 1e-6f >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
                {
                    Time.fixedAccumulator -= Time.fixedDeltaTime;
                    inFixedUpdate = true;
                    try
                    {
                        Pass("FixedUpdate");
                        Physics.Step(Time.fixedDeltaTime);
                    }
                    finally { inFixedUpdate = false; }
                }
                MouseEvents();
            }
            Pass("Update");
            RunCoroutines();
            if (StandIn.Host.Playing) Animator.FramePass(Time.deltaTime);
            Pass("LateUpdate");
            EndFrame();
        }

        static GameObject mouseDownTarget;
        /// <summary>
        /// Only OnMouseDown and OnMouseUp are sent, for the left button, from a 3D raycast through
        /// Camera.main. Unity also sends OnMouseEnter, OnMouseOver, OnMouseExit, OnMouseDrag and
        /// OnMouseUpAsButton, and reacts to 2D colliders as well.
        /// </summary>
        static void MouseEvents()
        {
            if (Input.GetMouseButtonDown(0))
            {
                var cam = Camera.main;
                mouseDownTarget = null;
                if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, float.PositiveInfinity))
                    mouseDownTarget = hit.collider.gameObject;
                if (mouseDownTarget != null) SendAll(mouseDownTarget, "OnMouseDown");
            }
            if (Input.GetMouseButtonUp(0) && mouseDownTarget != null)
            {
                var t = mouseDownTarget;
                mouseDownTarget = null;
                if (t) SendAll(t, "OnMouseUp");
            }
        }

        internal static void SendAll(GameObject go, string message, params object[] args)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (b.m_Enabled && Live(b) && Allowed(b)) Send(b, message, args);
        }

        static void EndFrame()
        {
            float now = Time.time;
            var due = pendingDestroys.Where(p => p.time <= now + 1e-5f).ToList();
            pendingDestroys.RemoveAll(p => p.time <= now + 1e-5f);
            foreach (var (obj, _) in due) if (!obj.m_Destroyed) DestroyNow(obj);
            EndOfFrame?.Invoke();
            StandIn.Host.AfterFrame();
        }

        // ---- cloning ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original is null || original.m_Destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // An Object outside a scene, such as a ScriptableObject, is copied shallowly, so
                // its arrays, lists and class instances stay shared with the original. Unity's
                // Instantiate instead makes a serialized copy, so that data is independent there.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<GameObject>();
            var root = CloneHierarchy(srcGo, map, made);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map, src.GetType());
            root.name = srcGo.name + "(Clone)";
            var rt = root.transform; var st = srcGo.transform;
            if (parent != null) { roots.Remove(rt); rt.m_Parent = parent; parent.children.Add(rt); }
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            else if (parent == null || worldStays) { rt.position = st.position; rt.rotation = st.rotation; }
            foreach (var g in made) g.isAsset = false;
            if (root.inScene && root.activeInHierarchy) Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map, List<GameObject> made)
        {
            var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            made.Add(go);
            var st = src.transform;
            if (st is RectTransform srt)
                ReplaceTransform(go, new RectTransform { sizeDelta = srt.sizeDelta, pivot = srt.pivot });
            var t = go.transform;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            map[src] = go; map[st] = t;
            foreach (var c in src.components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                go.components.Add(n);
                allComponents.Add(n);
                map[c] = n;
            }
            foreach (var child in st.children)
            {
                var cg = CloneHierarchy(child.gameObject, map, made);
                roots.Remove(cg.transform);
                cg.transform.m_Parent = t;
                t.children.Add(cg.transform);
            }
            return go;
        }

        static readonly Assembly stubAssembly = typeof(Engine).Assembly;

        static void CopyFields(object src, object dst, Dictionary<object, object> map, Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (t.Assembly != stubAssembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map));
                }
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                // A null stays null here, whereas Unity's serializer fills a null array, List or
                // [Serializable] class field with a new empty one.
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map), i);
                    return na;
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum) return v;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CloneValue(item, map));
                return list;
            }
            if (type.IsValueType)
            {
                if (type.Assembly == stubAssembly) return v;
                object boxed = v;
                CopyFields(v, boxed, map, type);
                return boxed;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                var n = RuntimeHelpers.GetUninitializedObject(type);
                var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null) ctor.Invoke(n, null);
                CopyFields(v, n, map, type);
                return n;
            }
            // Any other value, such as a Dictionary or an instance of a class without
            // [Serializable], is shared by reference with the original. Unity does not serialize
            // such fields, so its clone keeps its own initial value.
            return v;
        }
    }
}
