/*
 * Base for unit components that caches the sibling UnitController in Awake; subclasses overriding
 * Awake must call the base to keep controller set.
 */
namespace Rebellion
{
    using UnityEngine;

    public abstract class UnitComponent : MonoBehaviour
    {
        protected UnitController controller;

        public UnitController Controller
        {
            get
            {
                return controller;
            }
        }

        protected virtual void Awake()
        {
            controller = GetComponent<UnitController>();
        }
    }
}
