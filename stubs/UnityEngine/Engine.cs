// Stands in for the Unity engine: the small static helpers and types the game's scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject
    {
    }

    public static class Resources
    {
        /// <summary>Reads Resources/path.json beside the running program into a new T.</summary>
        public static T Load<T>(string path)
        {
            // A missing file throws here, while Unity's Resources.Load returns null for an asset
            // it cannot find.
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return JsonSerializer.Deserialize<T>(File.ReadAllText(file), new JsonSerializerOptions { IncludeFields = true });
        }
    }

    /// <summary>Kept in a file beside the running program, so a save outlives the process.</summary>
    public static class PlayerPrefs
    {
        private static readonly string File = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

        private static readonly Dictionary<string, string> Values = System.IO.File.Exists(File)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(File))
            : new Dictionary<string, string>();

        public static string GetString(string key)
        {
            return Values.TryGetValue(key, out var value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every set is written to disk at once; Unity keeps changes in memory until
            // PlayerPrefs.Save or quitting.
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        private static void Save()
        {
            System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values));
        }
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        public static void InitState(int seed)
        {
            // System.Random gives other numbers than Unity's generator for the same seed.
            _random = new System.Random(seed);
        }

        /// <summary>Both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (_random.Next(0x1000001) / (float) 0x1000000);
        }

        /// <summary>The maximum is left out.</summary>
        public static int Range(int min, int max)
        {
            return _random.Next(min, max);
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }

        public static int CeilToInt(float f)
        {
            return (int) Math.Ceiling(f);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public struct Color
    {
    }

    public struct Vector2
    {
    }

    public struct Vector3
    {
    }
}
