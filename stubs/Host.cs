// A plain stand-in for the Unity engine: the engine's side that a host program drives. It builds
// scenes with the builders the host registers, runs frames (a scene load asked for in the frame
// before, Start, FixedUpdate, Update, coroutines, then destruction), and delivers the contacts
// that the host declares, since there is no physics simulation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
        private static readonly List<(GameObject a, GameObject b)> collisions = new List<(GameObject, GameObject)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int building;
        internal static string pendingScene;

        public static string SceneName { get; private set; }
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        // An object outside the scene: Find* don't see it and it gets no messages; Instantiate
        // makes live copies of it.
        public static GameObject Prefab(string name, params Type[] components)
        {
            building++;
            var go = new GameObject(name, components) { prefab = true };
            building--;
            return go;
        }

        // Destroys every object not kept by DontDestroyOnLoad, then builds the named scene and
        // wakes what the builder made.
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (GameObject go in objects.Where(o => o.transform.parent is null && !o.kept).ToList()) DestroyNow(go);
            SceneName = name;
            building++;
            scenes[name]();
            building--;
            foreach (GameObject go in objects.Where(o => o.transform.parent is null).ToList()) Wake(go);
        }

        // Runs one frame of 0.02 s unscaled time with the given keys down and held.
        public static void Frame(KeyCode[] down = null, KeyCode[] held = null, float mouseX = 0f)
        {
            Input.down = down ?? Array.Empty<KeyCode>();
            Input.held = held ?? Array.Empty<KeyCode>();
            Input.mouseX = mouseX;
            Time.Advance();
            if (pendingScene != null) LoadScene(pendingScene);
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started))
            {
                if (!Runs(b)) continue;
                b.started = true;
                Send(b, "Start");
            }
            if (Time.timeScale > 0f)
            {
                // FixedUpdate runs exactly once per frame here, and only while timeScale is above
                // zero, whereas Unity runs it on its own fixed step, which can be zero or several
                // times in one frame.
                Call("FixedUpdate");
                foreach (var (a, b) in collisions.ToList())
                {
                    SendAll(a, "OnCollisionStay", new Collision(b));
                    SendAll(b, "OnCollisionStay", new Collision(a));
                }
            }
            Call("Update");
            // Whatever a coroutine yields is ignored here: it always resumes on the next frame,
            // whereas Unity waits out a yielded WaitForSeconds or nested coroutine.
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.startFrame == Time.frameCount) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy || !c.routine.MoveNext()) coroutines.Remove(c);
            }
            foreach (var entry in doomed.ToList())
            {
                if (entry.time > Time.time) continue;
                doomed.Remove(entry);
                if (entry.obj is GameObject go) DestroyNow(go);
                else if (entry.obj is Component component && component != null) DestroyComponent(component);
            }
            Input.down = Input.held = Array.Empty<KeyCode>();
            Input.mouseX = 0f;
        }

        // The objects touch: a trigger contact when either has a trigger collider, a collision
        // when both have a solid one.
        public static void Touch(GameObject a, GameObject b) => Contact(a, b, true);

        public static void Leave(GameObject a, GameObject b) => Contact(a, b, false);

        // Clears the whole engine state, kept objects included.
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent is null).ToList()) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            collisions.Clear();
            pendingScene = null;
            QuitRequested = false;
            Time.Reset();
        }

        private static void Contact(GameObject a, GameObject b, bool enter)
        {
            Collider[] ac = a.components.OfType<Collider>().Where(c => c.enabled).ToArray();
            Collider[] bc = b.components.OfType<Collider>().Where(c => c.enabled).ToArray();
            var pairs = ac.SelectMany(x => bc.Select(y => (x, y))).ToList();
            // No Rigidbody is needed for any contact message here, whereas Unity sends trigger and
            // collision messages only when at least one of the two objects has a Rigidbody.
            var (x, y) = pairs.FirstOrDefault(p => p.x.isTrigger || p.y.isTrigger);
            if (x != null)
            {
                string message = enter ? "OnTriggerEnter" : "OnTriggerExit";
                SendAll(a, message, y);
                SendAll(b, message, x);
            }
            if (pairs.Any(p => !p.x.isTrigger && !p.y.isTrigger))
            {
                if (enter) collisions.Add((a, b));
                else collisions.RemoveAll(c => c == (a, b) || c == (b, a));
                string message = enter ? "OnCollisionEnter" : "OnCollisionExit";
                SendAll(a, message, new Collision(b));
                SendAll(b, message, new Collision(a));
            }
        }

        internal static IEnumerable<GameObject> Live() => objects.Where(go => !go.destroyed && !go.IsPrefab && go.activeInHierarchy).ToList();

        private static IEnumerable<MonoBehaviour> Behaviours() =>
            Live().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.awoken).ToList();

        private static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static void Call(string message)
        {
            foreach (MonoBehaviour b in Behaviours().Where(b => b.started))
            {
                if (Runs(b)) Send(b, message);
            }
        }

        // Awake for every component of an active object and its active children, once each.
        internal static void Wake(GameObject go)
        {
            if (building > 0 || go.IsPrefab || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken || b.destroyed) continue;
                b.awoken = true;
                // Only Awake is sent here; Unity also sends OnEnable after Awake, which no code
                // here ever sends.
                Send(b, "Awake");
            }
            foreach (Transform child in go.transform) Wake(child.gameObject);
        }

        private static void SendAll(GameObject go, string message, object argument)
        {
            if (go.destroyed || !go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().Where(b => b.awoken && !b.destroyed).ToList()) Send(b, message, argument);
        }

        // Message methods are private: the most derived declaration wins.
        private static void Send(MonoBehaviour target, string message, object argument = null)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                messages[(type, message)] = method;
            }
            if (method == null) return;
            // An exception from a message method is rethrown to the caller of Frame with its
            // original stack, which ends the frame there, whereas Unity logs it and goes on with
            // the other scripts.
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null) return;
            doomed.Add((obj, Time.time + delay));
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform) DestroyNow(child.gameObject);
            foreach (Component component in go.components.ToList()) DestroyComponent(component);
            go.destroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            objects.Remove(go);
            collisions.RemoveAll(c => c.a == go || c.b == go);
        }

        private static void DestroyComponent(Component component)
        {
            component.destroyed = true;
            if (component is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
        }

        // Copies the object, its children and its components' field values; references into the
        // copied hierarchy point at the copies, and each event gets a fresh instance.
        internal static GameObject Clone(GameObject original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<Object, Object>();
            building++;
            GameObject copy = CloneTree(original, map);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                for (Type t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        // Every instance field not marked NonSerialized is copied, private ones
                        // included, whereas Unity's Instantiate copies only serialized fields;
                        // only Object arrays have their elements remapped, and lists are not.
                        if (!field.IsDefined(typeof(NonSerializedAttribute), false)) field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                    }
                }
            }
            building--;
            Wake(copy);
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            Type[] transformType = original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            var copy = new GameObject(original.name, transformType) { tag = original.tag, layer = original.layer };
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (Transform child in original.transform) CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object mapped)) return mapped;
            if (value is Events.UnityEvent) return Activator.CreateInstance(value.GetType());
            if (value is Object[] array)
            {
                var copy = (Object[])array.Clone();
                for (int i = 0; i < copy.Length; i++) copy[i] = (Object)Remap(copy[i], map);
                return copy;
            }
            return value;
        }
    }
}
