/*
 * Each LateUpdate turns the object to face along Direct, which defaults to back.
 */
using UnityEngine;

namespace Rebellion
{
    public class DirectFacingBillboard : MonoBehaviour
    {
        private void LateUpdate()
        {
            transform.LookAt(transform.position + Direct);
        }

        public Vector3 Direct = Vector3.back;
    }
}
