/*
 * Holds a ModelCmp reference for other code to reach.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class BodyController : MonoBehaviour
    {
        public ModelCmp ModelCmp;
    }
}
