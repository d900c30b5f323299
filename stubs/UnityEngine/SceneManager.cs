// Stand-in for UnityEngine.SceneManagement: scenes are set-up delegates the host registers (Engine.RegisterScene); LoadScene runs one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        internal int handle => m_Handle;
        public string name => Engine.SceneName(m_Handle);
        public int buildIndex => Engine.SceneBuildIndex(m_Handle);
        public bool isLoaded => Engine.SceneIsLoaded(m_Handle);
        public bool IsValid() => m_Handle != 0;
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveGameObjects())
                if (go.m_SceneHandle == m_Handle && go.transform.parent == null) list.Add(go);
            return list.ToArray();
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public bool Equals(Scene other) => other.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);
        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);
        internal static void RaiseActiveChanged(Scene from, Scene to) => activeSceneChanged?.Invoke(from, to);

        public static int sceneCount => Engine.LoadedSceneCount;
        public static int sceneCountInBuildSettings => Engine.RegisteredSceneCount;
        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneHandle);

        /// <summary>Loads the registered scene at the start of the next frame (as the engine does).</summary>
        public static void LoadScene(string sceneName) => Engine.RequestSceneLoad(sceneName, -1, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.RequestSceneLoad(sceneName, -1, mode);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestSceneLoad(null, sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Engine.RequestSceneLoad(null, sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestSceneLoad(sceneName, -1, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.RequestSceneLoad(sceneName, -1, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.RequestSceneLoad(null, sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Engine.RequestSceneLoad(null, sceneBuildIndex, mode);
    }
}
