// Stands in for Unity's scene loading: the host registers how each scene is built, and loading
// builds it, then runs Start once on each component that the build added.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> Builders = new Dictionary<int, Action>();
        private static List<MonoBehaviour> _building;

        public static void RegisterBuilder(int sceneBuildIndex, Action build)
        {
            Builders[sceneBuildIndex] = build;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            var added = _building = new List<MonoBehaviour>();
            Builders[sceneBuildIndex]();
            _building = null;
            foreach (var component in added) component.SendMessage("Start");
        }

        internal static void Added(MonoBehaviour component)
        {
            _building?.Add(component);
        }
    }
}
