// Stand-in of the Unity engine, not the engine: the scene's objects and components, Instantiate and
// the Find calls, coroutines, the frame loop (Engine.Step, the host's call) and level loading, as far
// as the race scripts and the example call them. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>An active copy named "name(Clone)", with copies of the components and children.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Copy(original, null);
            copy.name += "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(true);
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            copy.components = original.components.Select(c => c.CopyTo(copy)).ToList();
            copy.transform.SetParent(parent);
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copy.transform);
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.scene.Where(o => o.live).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool active = true;
        public string name;
        public string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        internal bool live => active && (transform.parent == null || transform.parent.gameObject.live);
        public void SetActive(bool value) { active = value; }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>A Transform subclass such as RectTransform takes the place of the object's Transform.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform && components.Count > 0)
                components[0] = component;
            else
                components.Add(component);
            return component;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) => scene.Where(o => o.live && o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual Component CopyTo(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>Children are not rotated with their parent: position is the parent's plus localPosition.</summary>
    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>Keeps localPosition.</summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        internal override Component CopyTo(GameObject owner)
        {
            var copy = (Transform)base.CopyTo(owner);
            copy.parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs this behaviour's IEnumerator method of that name at once, up to its first yield.</summary>
        public void StartCoroutine(string methodName)
        {
            var routine = new Engine.Routine { owner = this, name = methodName, body = (IEnumerator)Engine.Call(this, methodName) };
            Engine.routines.Add(routine);
            Engine.Resume(routine);
        }

        /// <summary>Ends every coroutine of this behaviour started under that name, the running one too.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (var routine in Engine.routines.Where(r => r.owner == this && r.name == methodName))
                routine.stopped = true;
        }
    }

    /// <summary>The host's side of the engine: it steps the frames.</summary>
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator body;
            public double due;
            public bool stopped;
        }

        internal static List<Routine> routines = new List<Routine>();
        static double clock; // scaled seconds

        /// <summary>
        /// One frame of that many unscaled seconds: Start on each active MonoBehaviour not yet started,
        /// in the order they were created, then Update on the started ones, then the coroutines due.
        /// </summary>
        public static void Step(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            clock += Time.deltaTime;
            for (int i = 0; i < GameObject.scene.Count; i++)
                foreach (var behaviour in Behaviours(GameObject.scene[i]).Where(b => !b.started))
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (var o in GameObject.scene.ToArray())
                foreach (var behaviour in Behaviours(o).Where(b => b.started))
                    Call(behaviour, "Update");
            foreach (var routine in routines.ToArray())
                if (!routine.stopped && routine.due <= clock + 1e-4)
                    Resume(routine);
            routines.RemoveAll(r => r.stopped);
        }

        static MonoBehaviour[] Behaviours(GameObject o) => o.live ? o.components.OfType<MonoBehaviour>().ToArray() : new MonoBehaviour[0];

        internal static object Call(MonoBehaviour behaviour, string method)
        {
            return behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal static void Resume(Routine routine)
        {
            if (!routine.body.MoveNext())
                routine.stopped = true;
            else
                routine.due = clock + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0f);
        }
    }

    public static class Application
    {
        public static int loadedLevel;

        /// <summary>Ends the current scene's objects and coroutines; the host builds level index.</summary>
        public static void LoadLevel(int index)
        {
            GameObject.scene.Clear();
            Engine.routines.Clear();
            loadedLevel = index;
        }
    }
}
