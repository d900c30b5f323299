/*
 * A trap unit that also runs in the editor: it registers with a TrapCmpMgr on its parent,
 * unregisters on destroy, and finds its EmissionPoint. Unit setup and the enable and disable
 * handling of SimpleUnitCmp run only in play mode.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rebellion
{
    [ExecuteInEditMode]
    public class TrapCmp : SimpleUnitCmp
    {
        [HideInInspector]
        public Transform EmissionPoint;

        /// <summary>
        /// Set only through TrapManager; Start passes this trap to the parent's manager but does
        /// not assign the field itself.
        /// </summary>
        protected TrapCmpMgr Manager;

        public TrapCmpMgr TrapManager
        {
            get { return Manager; }
            set { Manager = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            InitEmissionPoint();
        }

        private void OnDestroy()
        {
            if (Manager)
            {
                Manager.RemoveTrap(this, true);
            }
        }

        protected override void Start()
        {
            // Registration happens in edit mode too, before the play-mode check.
            if (transform.parent)
            {
                var trapMgr = transform.parent.GetComponent<TrapCmpMgr>();
                if (trapMgr)
                {
                    trapMgr.AddTrap(this, true);
                }
            }

            if (!Application.isPlaying)
            {
                return;
            }
            base.Start();
        }

        private void OnValidate()
        {
            // When the inspector changes and the point is missing, it is found again.
            if (!EmissionPoint)
            {
                InitEmissionPoint();
            }
        }

        public void InitEmissionPoint()
        {
            // Looks for the child path Model/GunRotateCenter and falls back to the trap's own
            // transform when it is absent.
            EmissionPoint = transform.Find("Model/GunRotateCenter");
            if (!EmissionPoint)
            {
                EmissionPoint = transform;
            }
        }
        
        protected override void OnEnable()
        {
            // With ExecuteInEditMode, Unity calls these outside play mode too, so both return
            // early there to avoid building units or clearing the setup flag in the editor.
            if(!Application.isPlaying){
                return;
            }
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if(!Application.isPlaying){
                return;
            }
            base.OnDisable();
        }

    }
}
