// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are builder callbacks registered with Host.RegisterScene.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0
    }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;

        public string name { get { return m_Name ?? ""; } }

        /// <summary>
        /// Scenes compare by name here, unlike Unity, where equality goes by the scene handle, so
        /// two loads of one scene are different scenes.
        /// </summary>
        public bool Equals(Scene o) { return m_Name == o.m_Name; }
        public override bool Equals(object o) { return o is Scene && Equals((Scene)o); }
        public override int GetHashCode() { return (m_Name ?? "").GetHashCode(); }
    }

    public static class SceneManager
    {
        internal static string s_Active = "";

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene()
        {
            Scene s = new Scene();
            s.m_Name = s_Active;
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
