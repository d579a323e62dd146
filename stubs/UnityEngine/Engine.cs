// A plain stand-in for the Unity engine, which can't run here: one scene of GameObjects, the
// scripts' messages found by name, Invoke and coroutines, input set by the host, and the frame
// loop (Engine.Step) that the host calls for each fixed step of time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Each component has its own name field here, left null, while in Unity a component's name
        /// is that of its GameObject.
        /// </summary>
        public string name;

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        // A new GameObject with copies of the original's components.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.layer = original.layer;
            copy.activeInHierarchy = original.activeInHierarchy;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component c in original.components)
            {
                // A shallow copy: fields that point at the original's components still point
                // there, whereas Unity points references within the copied object at the copy.
                Component clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour m)
                {
                    m.started = false;
                }
                copy.components.Add(clone);
            }
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).kept = true;
        }

        public static void Destroy(Object target)
        {
            // Removal is immediate and needs a GameObject. Unity destroys at the end of the frame
            // and also accepts a component, which here throws an invalid cast.
            Engine.objects.Remove((GameObject)target);
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        public int layer;
        internal bool kept;
        internal List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            // The transform is kept out of components, so GetComponent<Transform>() gives null
            // here, unlike Unity, where every GameObject has one.
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy { get; internal set; } = true;

        public void SetActive(bool value)
        {
            // Sends no OnEnable or OnDisable, unlike Unity.
            activeInHierarchy = value;
        }

        public T GetComponent<T>() where T : class
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        // Active objects only, as in Unity.
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        // Calls the named message, private ones included, on each script of this object.
        internal void Send(string message, params object[] args)
        {
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList())
            {
                Engine.Call(script, message, args);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    // Turns about z only.
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation;

        public Vector3 up
        {
            get
            {
                double a = rotation.angle * Math.PI / 180;
                return new Vector3((float)-Math.Sin(a), (float)Math.Cos(a), 0);
            }
        }

        public Vector3 forward { get { return new Vector3(0, 0, 1); } }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.Routine { owner = this, method = methodName, due = Time.time + time });
        }

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Routine r = new Engine.Routine { owner = this, body = routine };
            Engine.routines.Add(r);
            Engine.Advance(r);
        }

        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)Engine.Call(this, methodName));
        }

        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float time { get { return Engine.frame * fixedDeltaTime; } }
    }

    public enum KeyCode
    {
        None,
        LeftArrow,
        RightArrow
    }

    public struct Touch
    {
        public Vector2 position;
    }

    // What the player does, set by the host; a click lasts one step.
    public static class Input
    {
        public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Touch[] touches = new Touch[0];
        public static bool click;

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && click;
        }
    }

    public static class Screen
    {
        public static int width = 800;
    }

    // The host's side of the engine: the scene, its builders and the frame loop.
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public string method;
            public IEnumerator body;
            public object wait;
            public float due;
            public int frame;
        }

        public static List<GameObject> objects = new List<GameObject>();
        public static Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        public static string scene;
        public static int frame;
        internal static string sceneToLoad;
        internal static List<Routine> invokes = new List<Routine>();
        internal static List<Routine> routines = new List<Routine>();

        // Clears the scene, time and input, and builds the named scene.
        public static void Start(string sceneName)
        {
            objects.Clear();
            invokes.Clear();
            routines.Clear();
            frame = 0;
            Input.keys.Clear();
            Input.touches = new Touch[0];
            Input.click = false;
            Load(sceneName);
        }

        public static IEnumerable<T> FindAll<T>() where T : class
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>());
        }

        // One frame of Time.fixedDeltaTime.
        public static void Step()
        {
            List<MonoBehaviour> scripts = FindAll<MonoBehaviour>().ToList();
            foreach (MonoBehaviour s in scripts.Where(s => !s.started))
            {
                s.started = true;
                // Only Start is sent. Unity sends Awake and OnEnable before it, which this stub
                // never does.
                Call(s, "Start");
            }
            Run(scripts, "FixedUpdate");
            Physics2D.Step();
            Run(scripts, "Update");
            foreach (Routine r in invokes.ToList())
            {
                if (!Alive(r.owner))
                {
                    invokes.Remove(r);
                }
                else if (Reached(r.due))
                {
                    invokes.Remove(r);
                    Call(r.owner, r.method);
                }
            }
            foreach (Routine r in routines.ToList())
            {
                if (!Alive(r.owner))
                {
                    routines.Remove(r);
                }
                else if (Due(r))
                {
                    Advance(r);
                }
            }
            Input.click = false;
            if (sceneToLoad != null)
            {
                objects.RemoveAll(o => !o.kept);
                Load(sceneToLoad);
            }
            frame++;
        }

        static void Load(string sceneName)
        {
            sceneToLoad = null;
            scene = sceneName;
            sceneBuilders[sceneName]();
        }

        static void Run(List<MonoBehaviour> scripts, string message)
        {
            foreach (MonoBehaviour s in scripts.Where(s => s.started && Alive(s)))
            {
                Call(s, message);
            }
        }

        static bool Alive(MonoBehaviour s)
        {
            return s.gameObject.activeInHierarchy && objects.Contains(s.gameObject);
        }

        // Game time has come to due, allowing for float steps.
        static bool Reached(float due)
        {
            return Time.time >= due - 1e-4f;
        }

        static bool Due(Routine r)
        {
            if (r.wait is WaitForSeconds)
            {
                return Reached(r.due);
            }
            if (r.wait is WWW w)
            {
                return w.isDone;
            }
            return r.frame < frame;
        }

        internal static void Advance(Routine r)
        {
            try
            {
                if (!r.body.MoveNext())
                {
                    routines.Remove(r);
                    return;
                }
            }
            catch (Exception e)
            {
                routines.Remove(r);
                Console.WriteLine(e);
                return;
            }
            r.wait = r.body.Current;
            r.frame = frame;
            if (r.wait is WaitForSeconds s)
            {
                r.due = Time.time + s.seconds;
            }
        }

        // Finds the method by name, private ones included; an exception is printed, as the engine
        // logs it, and the frame goes on.
        internal static object Call(MonoBehaviour script, string method, params object[] args)
        {
            MethodInfo m = script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(script, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return null;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Takes effect at the end of the step.
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }
    }
}

namespace UnityEngine.UI
{
}
