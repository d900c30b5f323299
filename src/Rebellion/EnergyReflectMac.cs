/*
 * A component whose Awake and 2D collision handler are both empty.
 */
using UnityEngine;
namespace Rebellion
{
    public class EnergyReflectMac : MonoBehaviour
    {
        void Awake() { }
        void OnCollisionEnter2D(Collision2D collision) { }
    }
}
