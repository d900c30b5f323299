/*
 * Controls a millipede boss body segment with no abilities of its own. On Start it finds a
 * ChainFollow among its children, exposes it, and sets the damage it deals.
 */
using DG.Tweening;
using Promises;
using UnityEngine;
using Utils;
namespace Rebellion
{
    public class MillipedeBossBody2Controller : AvoidAttackBossOrganController
    {
        public override int AbilityCount()
        {
            return 0;
        }

        ChainFollow chainFollow;
        public ChainFollow ChainFollower { get { return chainFollow; } }
        MillipedeBossController bossController;
        /// <summary>
        /// A value that is not a MillipedeBossController is stored as null by the as cast.
        /// </summary>
        public override BossController Boss { get { return bossController; } set { bossController = value as MillipedeBossController; } }

        protected override void Start()
        {
            base.Start();

            chainFollow = GetComponentInChildren<ChainFollow>();

            DamageSource = new DamageInfo(3, 0, false, DamageKind.Normal, true);
        }
    }
}
