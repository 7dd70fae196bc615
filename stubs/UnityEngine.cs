// Stand-in for the Unity engine, which these machines don't have: a plain object model of UnityEngine,
// UnityEngine.UI, UnityEngine.SceneManagement and TMPro with a frame loop, holding only what src/ and the start call.
// No rendering, physics, assets or input system.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // Clones the hierarchy with its components; the references inside it, serialized fields and button listeners,
        // point at the clone.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clones = new Dictionary<Object, Object>();
            var clone = Clone(original, parent, clones);
            foreach (var component in clones.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is Object reference && clones.TryGetValue(reference, out var cloned)) field.SetValue(component, cloned);
                        if (value is UI.Button.ButtonClickedEvent onClick) field.SetValue(component, onClick.Clone(clones));
                    }
                }
            }
            return clone;
        }

        static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> clones)
        {
            var clone = new GameObject(original.name, parent);
            clone.SetActive(original.activeSelf);
            clones[original] = clone;
            clones[original.transform] = clone.transform;
            foreach (var component in original.components)
            {
                // MemberwiseClone leaves list and array fields shared between the original and the
                // clone, while Unity's Instantiate copies serialized lists.
                clones[component] = (Object)component.MemberwiseClone();
                clone.components.Add((Component)clones[component]);
            }
            foreach (var child in original.transform.children)
            {
                Clone(child.gameObject, clone.transform, clones);
            }
            return clone;
        }

        /// <summary>
        /// Only a GameObject is destroyed, and at once: it leaves GameObject.all but stays in its
        /// parent's children and does not compare equal to null. Unity also destroys components,
        /// does so at the end of the frame, and then compares the object equal to null.
        /// </summary>
        public static void Destroy(Object obj) => GameObject.all.Remove(obj as GameObject);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, Transform parent = null)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            transform.SetParent(parent);
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // Runs to the first yield now, then on after each frame's Updates.
        public void StartCoroutine(IEnumerator routine)
        {
            // Whatever the routine yields waits only one frame, unlike Unity, which waits on a
            // yielded YieldInstruction or nested coroutine; no Coroutine is returned.
            if (routine.MoveNext()) PlayerLoop.coroutines.Add((this, routine));
        }
    }

    public class ScriptableObject : Object { }
    public class Sprite : Object { }
    public class SerializeField : Attribute { }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    // The frame loop: each active script's Start once before its first Update, then every Update, the coroutines and
    // every LateUpdate, in Unity's order. A scene load asked for during the frame happens at its end.
    public static class PlayerLoop
    {
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var scripts = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (var script in scripts.Where(s => !s.started))
            {
                script.started = true;
                // Awake and OnEnable are never sent, unlike Unity, which calls them before Start.
                Send(script, "Start");
            }
            scripts.ForEach(s => Send(s, "Update"));
            foreach (var coroutine in coroutines.ToList())
            {
                var running = false;
                if (coroutine.owner.gameObject.activeInHierarchy) Invoke(() => running = coroutine.routine.MoveNext());
                if (!running) coroutines.Remove(coroutine);
            }
            scripts.ForEach(s => Send(s, "LateUpdate"));
            if (SceneManagement.SceneManager.loading)
            {
                GameObject.all.Clear();
                coroutines.Clear();
                SceneManagement.SceneManager.loading = false;
                SceneManagement.SceneManager.load();
            }
        }

        // A script's exception is logged and the game goes on, as in Unity.
        public static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.Log(e.InnerException ?? e);
            }
        }

        static void Send(MonoBehaviour script, string message)
        {
            var method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null) Invoke(() => method.Invoke(script, null));
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Builds the one scene there is; the start sets it.
        public static Action load;
        internal static bool loading;

        /// <summary>
        /// The build index is ignored and the one load action runs whatever index is given, while
        /// Unity loads the scene at that index.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex) => loading = true;
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            readonly List<Action> calls = new List<Action>();

            public void AddListener(Action call) => calls.Add(call);
            public void Invoke() => calls.ForEach(call => call());

            internal ButtonClickedEvent Clone(Dictionary<Object, Object> clones)
            {
                var clone = new ButtonClickedEvent();
                foreach (var call in calls)
                {
                    clone.calls.Add(call.Target is Object target && clones.TryGetValue(target, out var cloned)
                        ? (Action)Delegate.CreateDelegate(typeof(Action), cloned, call.Method) : call);
                }
                return clone;
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
