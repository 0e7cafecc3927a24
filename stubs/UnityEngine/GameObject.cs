// Stands in for the Unity engine: game objects, their components and transforms, as the game's
// scripts and the host's part use them.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private Transform parent;
        private readonly List<Transform> children = new List<Transform>();

        public Transform Find(string name)
        {
            return children.Find(child => child.gameObject.name == name);
        }

        public void SetParent(Transform newParent)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            newParent.children.Add(this);
        }
    }

    public class GameObject
    {
        // The objects of the active scene; SceneManager.LoadScene drops them.
        internal static readonly List<GameObject> live = new List<GameObject>();
        private const BindingFlags AnyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private readonly List<Component> components = new List<Component>();

        public string name { get; }
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            live.Add(this);
        }

        public static GameObject Find(string name)
        {
            return live.Find(obj => obj.name == name);
        }

        // The engine runs Start before the next frame; here it runs at once.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            // Awake and OnEnable are never called here, unlike Unity, which runs both inside
            // AddComponent before it returns.
            Call(component, "Start", null);
            return component;
        }

        public void SendMessage(string methodName, object value)
        {
            // A message that no component handles is ignored silently here, unlike Unity, whose
            // default SendMessage logs an error.
            foreach (Component component in components.ToArray())
            {
                Call(component, methodName, new[] { value });
            }
        }

        private static void Call(Component component, string methodName, object[] args)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, AnyMethod);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
