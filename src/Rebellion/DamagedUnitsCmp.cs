/*
 * Keeps the units a bullet has already struck, so piercing and chaining bullets hit each unit
 * once; AddUnit refuses duplicates, and the list empties when the owner is destroyed or pooled.
 */
namespace Rebellion {
    using System.Collections.Generic;

    public sealed class DamagedUnitsCmp : UnityEngine.MonoBehaviour, IDestroyListener {
        List<Unit2> units;

        void Awake() {
            units = new List<Unit2>();
        }

        public bool AddUnit(Unit2 unit) {
            if (units.Contains(unit)) {
                return false;
            }
            
            units.Add(unit);
            return true;
        }

        public bool HasUnit(Unit2 unit) {
            return units.Contains(unit);
        }
        public void Clear() {
            units.Clear();
        }
        public void OnDestroyed(Unit2 unit, bool pooled) {
            units.Clear();
        }
    }
}
