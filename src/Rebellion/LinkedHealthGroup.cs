using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// The three healers of a healer room: a heal is sold once per room, so when one of them has
    /// sold its heal, all three count as sold.
    /// </summary>
    public class LinkedHealthGroup
    {
        public GameObject First;
        public GameObject Second;
        public GameObject Third;

        /// <summary>
        /// Runs after a healer's own pick-up handler, when the hero talks to any of the three.
        /// </summary>
        public void ShareInvulnerability(UnitController unit)
        {
            var healers = new[] { First.GetComponent<HealthNPC>(), Second.GetComponent<HealthNPC>(), Third.GetComponent<HealthNPC>() };
            bool sold = false;
            foreach (var healer in healers)
                sold |= healer.IsPurchased;
            if (!sold)
                return;
            foreach (var healer in healers)
                healer.IsPurchased = true;
        }
    }
}
