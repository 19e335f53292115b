// Stand-in for the Unity engine's scene and object model (UnityEngine.Object, GameObject, Component,
// Transform, MonoBehaviour) and its frame loop. Unity itself can't run here; this plays its part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static void Destroy(Object obj)
        {
            // Removes the object at once, and only a GameObject: passing a component throws
            // InvalidCastException. Unity destroys components too and delays the actual
            // destruction until the end of the frame.
            EngineLoop.objects.Remove((GameObject)obj);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Transform : Component
    {
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time)
        {
            EngineLoop.invokes.Add((Time.time + time, EngineLoop.invokeCount++, this, methodName));
        }

        public void CancelInvoke(string methodName)
        {
            EngineLoop.invokes.RemoveAll(i => i.behaviour == this && i.method == methodName);
        }

        // Calls a method of this behaviour by name, private ones too, as Unity's messages do.
        internal bool Call(string methodName, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return false;
            method.Invoke(this, args.Take(method.GetParameters().Length).ToArray());
            return true;
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            EngineLoop.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name) => EngineLoop.objects.FirstOrDefault(o => o.activeSelf && o.name == name);

        /// <summary>
        /// Unity's SendMessage with a receiver required logs an error when no behaviour has the
        /// method. This stub throws MissingMethodException instead, and Program relies on that to
        /// report bad commands.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                received |= behaviour.Call(methodName, value);
            if (!received)
                throw new MissingMethodException("SendMessage " + methodName + " has no receiver!");
        }
    }

    /// <summary>
    /// The engine's own part: the scene's objects, the pending Invokes and one frame at a time.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(float time, long order, MonoBehaviour behaviour, string method)> invokes = new List<(float, long, MonoBehaviour, string)>();
        internal static long invokeCount;

        public static void Clear()
        {
            objects.Clear();
            invokes.Clear();
            Time.time = 0;
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            List<MonoBehaviour> behaviours = objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => objects.Contains(b.gameObject)))
                behaviour.Call("Update");

            while (true)
            {
                var due = invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ThenBy(i => i.order).FirstOrDefault();
                if (due.behaviour == null)
                    break;
                invokes.Remove(due);
                if (objects.Contains(due.behaviour.gameObject))
                    due.behaviour.Call(due.method);
            }

            foreach (GameObject o in objects.Where(o => o.activeSelf).ToList())
                o.GetComponent<Animator>()?.Advance(deltaTime);
        }
    }
}
