// A small replacement of the Fs framework, written from the game's calls alone: singletons,
// views, intents, messages and saves.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Fs.Message;
using UnityEngine;

namespace Fs.Core
{
    /// <summary>The one T, made on a new GameObject on first use.</summary>
    public class USingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null) new GameObject(typeof(T).Name).AddComponent<T>();
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = this as T;
        }
    }
}

namespace Fs.Framework.UI
{
    public class FsView : MonoBehaviour
    {
        public void SetVisibility(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }
}

namespace Fs.Framework.Core
{
    /// <summary>Keyed values handed between views; a key never set reads as "" or 0.</summary>
    public static class IntentManager
    {
        private static readonly Dictionary<string, object> Intents = new Dictionary<string, object>();

        public static void SetString(string key, string value)
        {
            Intents[key] = value;
        }

        public static string GetString(string key)
        {
            return Intents.TryGetValue(key, out var value) ? (string) value : "";
        }

        public static void SetInt(string key, int value)
        {
            Intents[key] = value;
        }

        public static int GetInt(string key)
        {
            return Intents.TryGetValue(key, out var value) ? (int) value : 0;
        }

        public static void ClearIntents()
        {
            Intents.Clear();
        }
    }
}

namespace Fs.Message
{
    /// <summary>Hands each published T to the handlers subscribed under its name.</summary>
    public class MessageAggregator<T>
    {
        public static readonly MessageAggregator<T> Instance = new MessageAggregator<T>();
        private readonly Dictionary<string, Action<T>> _handlers = new Dictionary<string, Action<T>>();

        public void Subscribe(string name, Action<T> handler)
        {
            _handlers[name] = _handlers.GetValueOrDefault(name) + handler;
        }

        public void Publish(string name, T data)
        {
            _handlers.GetValueOrDefault(name)?.Invoke(data);
        }

        public void ClearSubscribes()
        {
            _handlers.Clear();
        }
    }
}

namespace Fs.Extension
{
    public static class MessageExtension
    {
        public static void Publish<T>(this object sender, string name, T data)
        {
            MessageAggregator<T>.Instance.Publish(name, data);
        }
    }
}

namespace Fs.Utilities
{
    /// <summary>JSON of public fields kept in PlayerPrefs.</summary>
    public static class SaveUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static void SaveJsonToPrefs<T>(string key, T value)
        {
            PlayerPrefs.SetString(key, JsonSerializer.Serialize(value, Options));
        }

        public static T LoadJsonFromPrefs<T>(string key) where T : class
        {
            var json = PlayerPrefs.GetString(key);
            return json.Length == 0 ? null : JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
