using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// The component that GameManager puts beside itself for work handed back to the main thread.
    /// </summary>
    public class Loom : MonoBehaviour
    {
    }
}
