/*
 * Subscribes OnPick to the required Pickable component's PickedUpEvent in Awake, which replaces
 * the base Awake without calling it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(Pickable))]
    public class NPCCmp : UnitComponent
    {
        [SerializeField] private List<string> talks;

        private int index;

        protected override void Awake()
        {
            GetComponent<Pickable>().PickedUpEvent += OnPick;
        }

        private void OnPick(UnitController unit)
        {
        }
    }
}
