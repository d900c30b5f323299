/*
 * On Start, inits the linked controller with a new unit of this kind and team unless it already
 * has data.
 */
namespace Rebellion
{
    using UnityEngine;


    public sealed class BulletDockCmp : MonoBehaviour
    {
        public UnitKind2 Type;
        public UnitKind Team;
        public UnitController Dock;


        void Start()
        {
            if (Dock.Data == null)
                Dock.Init(new Unit2(0, Type, Team));
        }
    }
}
