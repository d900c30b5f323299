using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// The running game's state as its components read it.
    /// </summary>
    public static class GameRoot
    {
        public static class GameState
        {
            /// <summary>
            /// The game pauses by setting the time scale to 0 (GameUI and the shop windows do).
            /// </summary>
            public static bool IsPaused
            {
                get { return Time.timeScale == 0f; }
            }
        }
    }
}
