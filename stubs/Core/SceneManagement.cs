// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are builder callbacks registered with Host.RegisterScene.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;

        public string name { get { return m_Name ?? ""; } }
        public int buildIndex { get { return UnityEngine.Host.s_SceneOrder.IndexOf(m_Name); } }
        public bool isLoaded { get { return m_Name != null && m_Name == SceneManager.s_Active; } }
        public string path { get { return "Assets/Scenes/" + name + ".unity"; } }

        public bool IsValid() { return m_Name != null; }

        public static bool operator ==(Scene a, Scene b) { return a.m_Name == b.m_Name; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Name != b.m_Name; }
        public bool Equals(Scene o) { return m_Name == o.m_Name; }
        public override bool Equals(object o) { return o is Scene && Equals((Scene)o); }
        public override int GetHashCode() { return (m_Name ?? "").GetHashCode(); }
    }

    public static class SceneManager
    {
        internal static string s_Active = "";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return UnityEngine.Host.s_SceneOrder.Count; } }

        public static Scene GetActiveScene()
        {
            Scene s = new Scene();
            s.m_Name = s_Active;
            return s;
        }

        public static Scene GetSceneByName(string name)
        {
            Scene s = new Scene();
            s.m_Name = UnityEngine.Host.s_Scenes.ContainsKey(name) ? name : null;
            return s;
        }

        public static void LoadScene(string sceneName)
        {
            if (sceneName == null || !UnityEngine.Host.s_Scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            UnityEngine.Host.s_PendingScene = sceneName;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= UnityEngine.Host.s_SceneOrder.Count)
            {
                Debug.LogError("Cannot load scene: Invalid scene index " + sceneBuildIndex);
                return;
            }
            LoadScene(UnityEngine.Host.s_SceneOrder[sceneBuildIndex]);
        }

        internal static void RaiseUnloaded(Scene old)
        {
            if (sceneUnloaded != null && old.m_Name != "")
            {
                foreach (Delegate d in sceneUnloaded.GetInvocationList())
                {
                    Safe(() => ((UnityAction<Scene>)d)(old));
                }
            }
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoaded != null)
            {
                foreach (Delegate d in sceneLoaded.GetInvocationList())
                {
                    Safe(() => ((UnityAction<Scene, LoadSceneMode>)d)(scene, mode));
                }
            }
        }

        private static void Safe(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                UnityEngine.Host.LogException(e);
            }
        }

        internal static void ResetState()
        {
            s_Active = "";
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
