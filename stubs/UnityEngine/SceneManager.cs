// Stand-in for UnityEngine.SceneManagement: scenes are set-up delegates the host registers (Engine.RegisterScene); LoadScene runs one.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public string name => Engine.SceneName(m_Handle);
        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public bool Equals(Scene other) => other.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneHandle);

        /// <summary>Loads the registered scene at the start of the next frame (as the engine does).</summary>
        public static void LoadScene(string sceneName) => Engine.RequestSceneLoad(sceneName, -1);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestSceneLoad(null, sceneBuildIndex);
    }
}
