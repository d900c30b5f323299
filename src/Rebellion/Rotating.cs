/*
 * Spins the object about its Z axis at RotationSpeed degrees per second, independent of frame
 * rate.
 */
using UnityEngine;

namespace Rebellion
{
    public class Rotating : MonoBehaviour
    {
        public float RotationSpeed = 400;
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            transform.Rotate(0, 0, RotationSpeed * Time.deltaTime);
        }
    }
}
