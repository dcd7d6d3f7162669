// Stands in for the Unity engine: GameObject and MonoBehaviour with Unity's message calls
// (Awake, OnEnable, Start), found by name as Unity finds them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public GameObject gameObject { get; internal set; }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        internal void SendMessage(string name)
        {
            GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class GameObject
    {
        public string name;
        private readonly List<MonoBehaviour> _components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : MonoBehaviour
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            _components.Add(component);
            SceneManagement.SceneManager.Added(component);
            component.SendMessage("Awake");
            if (activeSelf) component.SendMessage("OnEnable");
            return component;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            // Deactivation sends no OnDisable here, unlike Unity, which calls OnDisable on each
            // enabled component.
            if (!value) return;
            foreach (var component in _components.ToArray()) component.SendMessage("OnEnable");
        }
    }
}
