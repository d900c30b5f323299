/*
 * For each target that carries a StarSystemBulletCmp, spawns one moon bullet at each active moon
 * position of that source, placed in world space. All bullets spawn at once when Interval is zero
 * or less. Otherwise a coroutine on the source's controller spawns the first StarIndex bullets at
 * once, then groups of OneGroupNum every Interval seconds. Each bullet copies the source's team,
 * owner, rotation, attached item and shadow height and takes the configured damage. With
 * TargetAsParent, bullets are parented to the target and killed when the source bullet dies.
 */
using DG.Tweening;
using KVLib;
using Rebellion.Util;
using UnityEngine;
using Utils;
using System.Collections.Generic;
using Rebellion.Inconsistent;

namespace Rebellion.Abilities
{
    public sealed class StarBulletAbility : AbilityAction2
    {
        private int damage;
        private bool targetAsParent, randomDirection;
        private float interval;
        private int starIndex;
        /// <summary>
        /// Defaults to one bullet per timed group when OneGroupNum is not configured.
        /// </summary>
        private int oneGroupNum = 1;
        /// <summary>
        /// Holds the die component of each bullet this instance spawns, from any source and any
        /// Execute call. OnSourceDied acts on the whole list.
        /// </summary>
        private List<BulletDieCmp> spawnedBullets = new List<BulletDieCmp>();

        public StarBulletAbility(string name, KeyValue config, AbilityBase ability) : base(name, config, ability)
        {
            owner.TryGetInt(config["Damage"], ref damage);
            owner.TryGetBool(config["TargetAsParent"], ref targetAsParent);
            owner.TryGetFloat(config["Interval"], ref interval);
            owner.TryGetInt(config["StarIndex"], ref starIndex);
            owner.TryGetInt(config["OneGroupNum"], ref oneGroupNum);
            owner.TryGetBool(config["RandDirect"], ref randomDirection);
        }

        public override void Execute(Unit2 unit = null)
        {
            List<AbilityTarget> targets = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(targets, targetData, owner, context, unit);
            UnitSpawnRoot spawnRoot = Singleton<UnitSpawnRoot>.Instance;
            foreach (AbilityTarget target in targets)
            {
                StarSystemBulletCmp starSystemBulletCmp = target.TargetUnit.GetSceneComponent<StarSystemBulletCmp>();
                if (starSystemBulletCmp != null)
                {
                    BulletData moonBulletData = ConfigManager.Instance.GetBulletData(starSystemBulletCmp.MoonBulletId);
                    if (interval > 0f)
                    {
                        // The coroutine belongs to the source's controller, so Unity stops it if
                        // that object is destroyed or deactivated before every moon has spawned.
                        starSystemBulletCmp.Controller.StartCoroutine(SpawnInGroups(target, starSystemBulletCmp, moonBulletData));
                    }
                    else
                    {
                        for (int i = 0; i < starSystemBulletCmp.ActiveMoonCount; i++)
                        {
                            SpawnMoonBullet(target, starSystemBulletCmp, moonBulletData, i);
                        }
                    }

                    if (targetAsParent)
                    {
                        // Subscribed only in parent mode, so bullets spawned without
                        // TargetAsParent are never killed by this ability.
                        starSystemBulletCmp.GetComponent<BulletDieCmp>().Died += OnSourceDied;
                    }
                }
            }
            ListPool<AbilityTarget>.Release(targets);
        }

        /// <summary>
        /// Example: ActiveMoonCount 7, StarIndex 1, OneGroupNum 3 spawns moon 0 at once, then moons
        /// 1-3, waits, then moons 4-6, and waits once more before ending.
        /// </summary>
        private System.Collections.IEnumerator SpawnInGroups(AbilityTarget target, StarSystemBulletCmp source, BulletData bulletData)
        {
            int index = 0;
            for (; index < starIndex; index++)
            {
                SpawnMoonBullet(target, source, bulletData, index);
            }

            while (index < source.ActiveMoonCount)
            {
                for (int spawned = 0; spawned < oneGroupNum && index < source.ActiveMoonCount; spawned++)
                {
                    SpawnMoonBullet(target, source, bulletData, index);
                    index++;
                }
                yield return new WaitForSeconds(interval);
            }
        }

        private void SpawnMoonBullet(AbilityTarget target, StarSystemBulletCmp source, BulletData bulletData, int index)
        {
            var spawnRoot = Singleton<UnitSpawnRoot>.Instance;
            // MoonLocalPositions are in the source's local space; this converts the indexed one to
            // a world position for the spawn.
            Vector3 position = source.transform.localToWorldMatrix.MultiplyPoint3x4(source.MoonLocalPositions[index]);
            UnitController unit = spawnRoot.SpawnUnit(bulletData.Prefab, bulletData.Id, source.Controller.Data.Team, position);
            unit.Owner = source.Controller.Owner;
            if (targetAsParent)
            {
                unit.transform.parent = target.TargetUnit.GetController().transform;
            }
            unit.transform.rotation = source.transform.rotation;
            Vector3 vec;
            // The random direction is a unit vector in the XY plane. The default instead points
            // from the source outward to the spawned bullet, with its length equal to that offset.
            if (randomDirection)
            {
                var angle = Random.Range(0, Mathf.PI * 2);
                vec = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            }
            else
            {
                vec = unit.transform.position - source.transform.position;
            }

            BulletCmp bulletCmp = unit.GetComponent<BulletCmp>();
            bulletCmp.AttachedItem = source.AttachedItem;
            bulletCmp.Damage = damage;
            bulletCmp.StartMoveBullet(vec);
            bulletCmp.AdjustShadowPosition(source.ShadowHeight);
            spawnedBullets.Add(bulletCmp.GetComponent<BulletDieCmp>());
        }

        /// <summary>
        /// Walks the list from last to first, calling Die on each entry.
        /// </summary>
        private void OnSourceDied(Unit2 deadUnit)
        {
            for (int i = spawnedBullets.Count - 1; i > -1; --i)
            {
                spawnedBullets[i].Die(null, null, true);
            }
        }
    }
}
