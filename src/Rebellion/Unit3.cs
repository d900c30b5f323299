/*
 * A unit's id and data plus settable team, role and rank, with a virtual Initialize that
 * subclasses extend to read more fields from the same data.
 */
using DG.Tweening;
using Spine;
using UnityEngine;

namespace Rebellion
{
    public class Unit3
    {
        protected int unitId;
        protected UnitKind2 team;
        protected UnitKind role;
        protected ActionMode rank = ActionMode.Normal;
        protected UnitData data;

        public int UnitId => unitId;

        public UnitKind2 Team
        {
            get => team;
            set => team = value;
        }

        public UnitKind Role
        {
            get => role;
            set => role = value;
        }

        public ActionMode Rank
        {
            get => rank;
            set => rank = value;
        }

        public UnitData Data => data;

        public Unit3(UnitData unitData)
        {
            // Calling the virtual Initialize here runs any subclass override before that
            // subclass's constructor body.
            Initialize(unitData);
        }

        protected virtual void Initialize(UnitData unitData)
        {
            data = unitData;
            unitId = unitData.Id;
        }

        /// <summary>
        /// This leaves data null, so Refresh must not be called until data is set.
        /// </summary>
        public Unit3()
        {
        }

        /// <summary>
        /// This reruns Initialize with the stored data, resetting every field an override derives
        /// from it.
        /// </summary>
        public void Refresh()
        {
            Initialize(this.data);
        }
    }
}
