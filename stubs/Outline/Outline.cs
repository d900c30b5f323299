// Stand-in for cakeslice.Outline (draws an outline around a renderer); nothing is drawn, it is only switched on and off.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
    }
}
