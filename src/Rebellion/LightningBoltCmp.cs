/*
 * Fires a chain of lightning from the bullet's position: it picks a first unit within 5 units and
 * 30 degrees of its right direction, then hops to the nearest further unit, for up to three
 * targets, skipping any whose line is blocked by ObjectLayerMask. Each hit unit takes damage and
 * hit debuffs and gets an explosion effect, and each hop becomes a from/to pair in _points. With
 * no target the bolt runs straight to an obstacle or to 5 units. ShowLightning gives each pair to
 * one child BranchLightning, and Update animates as many branches as there are pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shockingly;
using Random = UnityEngine.Random;

namespace Rebellion
{
    [RequireComponent(typeof(BulletExplosionCmp))]
    public sealed class LightningBoltCmp : BulletCmp
    {
        public LayerMask TargetLayerMask;
        public LayerMask ObjectLayerMask;
        public Color Color;
        public float CastWidth = 2f;

        /// <summary>
        /// Room for three from/to pairs filled by AddUsed; three targets fill it exactly.
        /// </summary>
        private Vector3[] _points = new Vector3[6];
        private BranchLightning[] _branchLightnings;
        private const float MaxDistance = 5f;
        private const int MaxTargets = 3;
        /// <summary>
        /// Index of the last written point; -1 means no segments, and (_count + 1) / 2 is the
        /// segment count.
        /// </summary>
        private int _count = -1;
        private BulletExplosionCmp _bulletExplosionCmp;
        private bool _hasBulletExplosionCmp;
        /// <summary>
        /// Overlap queries return at most 12 colliders and drop the rest. The second buffer serves
        /// the hop searches so the first-target list is not overwritten.
        /// </summary>
        private readonly Collider2D[] _colliders = new Collider2D[12];
        private readonly Collider2D[] _colliders2 = new Collider2D[12];
        /// <summary>
        /// Units chosen during the current shine, in chain order; checked so no unit is picked
        /// twice.
        /// </summary>
        private readonly List<UnitController> _clearSelectors = new List<UnitController>();
        private BulletCollisionCmp bulletCollisionCmp;
        private DeathComponent dieCmp;

        protected override void Awake()
        {
            base.Awake();
            // Each child branch draws one segment; ShowLightning indexes them directly, so there
            // must be at least as many as segments shown, up to three.
            _branchLightnings = GetComponentsInChildren<BranchLightning>();
            foreach (var branchLightning in _branchLightnings)
            {
                branchLightning.MinWidth = 18f;
            }
            _bulletExplosionCmp = GetComponent<BulletExplosionCmp>();
            _hasBulletExplosionCmp = _bulletExplosionCmp != null;
            if (_hasBulletExplosionCmp)
            {
                _bulletExplosionCmp.EnableShakeCamera = false;
            }
            bulletCollisionCmp = GetComponent<BulletCollisionCmp>();
            dieCmp = GetComponent<DeathComponent>();
        }

        public override void StartLife()
        {
            base.StartLife();
            Shine();
        }

        /// <summary>
        /// Starts life without searching for targets or dealing damage, showing one segment that
        /// AddUsed builds from the current position and motherRightDir.
        /// </summary>
        public void StartLife2(Vector3 motherPosition, Vector3 motherRightDir)
        {
            base.StartLife();
            var fromPos = transform.position;
            ResetUsed();
            AddUsed(fromPos, motherRightDir);
            ShowLightning();
        }

        private void Shine()
        {
            var fromPos = transform.position;
            // Starting inside an obstacle aborts the shot: nothing is reset, damaged or shown.
            if (Physics2D.OverlapPoint(fromPos, ObjectLayerMask))
            {
                return;
            }
            // Saved so the global setting can be restored after the raycasts; true lets a ray
            // starting inside a collider still report it.
            var startInColliders = Physics2D.queriesStartInColliders;
            Physics2D.queriesStartInColliders = true;
            var shineDir = transform.right;
            ResetUsed();
            _clearSelectors.Clear();
            // First pass over the unit layer: if any unit of team Creep is in range, this list is
            // kept; otherwise the search falls back to TargetLayerMask.
            var hitCount = Physics2D.OverlapCircleNonAlloc(fromPos, MaxDistance, _colliders, 1 << GameLayers.UnitLayer);
            bool enableHitEnemies = false;
            if (hitCount > 0)
            {
                for (int i = 0; i < hitCount; i++)
                {
                    var nextObject = _colliders[i];
                    var nextUnit = nextObject.GetComponentInParent<UnitController>();
                    if (nextUnit != null && nextUnit.Data.Team == UnitKind.Creep)
                    {
                        enableHitEnemies = true;
                        break;
                    }
                }
            }
            if (hitCount <= 0 || !enableHitEnemies)
            {
                hitCount = Physics2D.OverlapCircleNonAlloc(fromPos, MaxDistance, _colliders, TargetLayerMask);
            }
            var aa = false;
            if (hitCount > 0)
            {
                // Partial reorder that moves creep-kind units forward: each swaps with the first
                // earlier collider that is not a creep unit. E.g. [A non-creep, B creep] becomes
                // [B, A].
                for (int i = 0; i < hitCount; i++)
                {
                    var nextObject = _colliders[i];
                    var unitController = nextObject.GetComponentInParent<UnitController>();
                    if (unitController != null)
                    {
                        for (int j = 0; j < i; j++)
                        {
                            var unitController2 = _colliders[j].GetComponentInParent<UnitController>();
                            if (unitController.Data.Kind == UnitKind2.Creep && (unitController2 == null || unitController2.Data.Kind != UnitKind2.Creep))
                            {
                                var temp = _colliders[j];
                                _colliders[j] = _colliders[i];
                                _colliders[i] = temp;
                                break;
                            }
                        }
                    }
                }

                // Takes the first candidate in that order that passes the bullet's filter, lies
                // within 30 degrees of the right direction and has a clear line, then stops
                // searching.
                for (int i = 0; i < hitCount; i++)
                {
                    var nextUnit = _colliders[i].GetComponentInParent<UnitController>();
                    if (nextUnit != null && bulletCollisionCmp.Filter(nextUnit.Data))
                    {
                        var nextObject = _colliders[i];
                        // Aim point is the collider's offset center, not its transform position.
                        var nextPosition = (Vector2)nextObject.transform.position + nextObject.offset;
                        var shineDir2 = nextPosition - (Vector2)fromPos;
                        var angle = Vector2.Angle(shineDir, shineDir2);
                        if (angle > 30f)
                        {
                            continue;
                        }

                        var distance = shineDir2.magnitude;
                        var hitInfo = Physics2D.Raycast(fromPos, shineDir2, distance, ObjectLayerMask);
                        if (hitInfo)
                        {
                            continue;
                        }

                        if (_clearSelectors.Exists(a => a == nextUnit))
                        {
                            continue;
                        }
                        _clearSelectors.Add(nextUnit);
                        aa = true;
                        // j starts at 1 because the first target counts, so MaxTargets 3 allows
                        // two hops.
                        for (var j = 1; j < MaxTargets; j++)
                        {
                            // Each hop searches around the last chosen target, not around the
                            // bullet.
                            fromPos = nextPosition;
                            hitCount = Physics2D.OverlapCircleNonAlloc(fromPos, MaxDistance, _colliders2, TargetLayerMask);
                            if (hitCount <= 0)
                            {
                                break;
                            }
                            var minIndex = -1;
                            var distance2 = float.MaxValue;
                            UnitController target2 = null;
                            for (int k = 0; k < hitCount; k++)
                            {
                                var nextObject1 = _colliders2[k];
                                var nextUnit1 = nextObject1.GetComponentInParent<UnitController>();
                                // Hop candidates get no angle check; the nearest unselected,
                                // filtered unit with a clear line wins.
                                if (nextUnit1 != null && bulletCollisionCmp.Filter(nextUnit1.Data) && !_clearSelectors.Exists(a => a == nextUnit1))
                                {
                                    var nextPosition1 = (Vector2)nextObject1.transform.position + nextObject1.offset;
                                    var shineDir3 = nextPosition1 - (Vector2)fromPos;
                                    var distance21 = shineDir3.magnitude;
                                    var nextHitInfo = Physics2D.Raycast(fromPos, shineDir3, distance21, ObjectLayerMask);
                                    if (!nextHitInfo && distance21 < distance2)
                                    {
                                        minIndex = k;
                                        distance2 = distance21;
                                        target2 = nextUnit1;
                                    }
                                }
                            }

                            // No valid unit in range ends the chain early.
                            if (minIndex == -1)
                            {
                                break;
                            }
                            {
                                var nextObject2 = _colliders2[minIndex];
                                nextPosition = (Vector2)nextObject2.transform.position + nextObject2.offset;
                            }
                            _clearSelectors.Add(target2);
                        }

                        // Only one first target is used; the whole chain grows from it.
                        break;
                    }
                }
            }
            else
            {
                Debug.LogError("hitCount == 0");
            }

            // No target: one straight segment to the first obstacle, with an explosion there, or
            // to full range; e.g. from (0,0) facing right (1,0) it ends at (5,0).
            if (!aa)
            {
                var hitInfo = Physics2D.Raycast(fromPos, shineDir, MaxDistance, ObjectLayerMask);
                if (hitInfo)
                {
                    var nextPosition = hitInfo.point;
                    AddUsed(fromPos, nextPosition);
                    if (_hasBulletExplosionCmp)
                    {
                        _bulletExplosionCmp.HitObject(nextPosition);
                    }
                }
                else
                {
                    var toPoint = fromPos + shineDir * MaxDistance;
                    AddUsed(fromPos, toPoint);
                }
            }
            else
            {
                // Segments run from the bullet through each chosen unit's body bounds center in
                // chain order; a unit without HurtBaseCmp is skipped and does not move the next
                // segment's start.
                fromPos = transform.position;
                for (var i = 0; i < _clearSelectors.Count; i++)
                {
                    var nextSelector = _clearSelectors[i];
                    var nextHurt = nextSelector.GetComponent<HurtBaseCmp>();
                    if (nextHurt)
                    {
                        var nextModelCmp = nextSelector.GetComponent<ModelCmp>();
                        // A unit without ModelCmp is skipped with an error, so it also takes no
                        // damage.
                        if (!nextModelCmp)
                        {
                            Debug.LogError($"hit no model cmp,{nextSelector.transform.name}");
                            continue;
                        }
                        var toPos = nextModelCmp.BodyBounds.center;
                        AddUsed(fromPos, toPos);
                        if (_hasBulletExplosionCmp)
                        {
                            _bulletExplosionCmp.HitObject(toPos);
                        }
                        var damageType = GetDamageType(nextSelector);
                        nextHurt.TakeDamage(controller.Owner, new DamageInfo(DamageStat.Value, addDamage, false, damageType, true));
                        fromPos = toPos;
                        BulletUnitCollisionCmp.HandleHitDebuff(nextSelector.Data, controller.Data);
                    }
                }
            }
            ShowLightning();
            // Restores the saved setting; the early return above happens before it was changed.
            Physics2D.queriesStartInColliders = startInColliders;
        }

        private void ResetUsed()
        {
            // The next AddUsed pre-increments, so writing restarts at index 0.
            _count = -1;
        }

        private void AddUsed(Vector2 from, Vector2 to)
        {
            // Pre-increment keeps _count on the last written point: from -1, a pair lands at 0 and
            // 1.
            _points[++_count] = from;
            _points[++_count] = to;
        }

        private void Update()
        {
            // Animates only the branches backing current segments; _count 5 gives 3, -1 gives 0.
            for (int i = 0; i < Mathf.FloorToInt((_count + 1) / 2f); i++)
            {
                _branchLightnings[i].UpdateBranch(Time.deltaTime);
                _branchLightnings[i].Draw();
            }
        }

        private void ShowLightning()
        {
            // Fewer than two points means no complete segment; branches keep their current active
            // state.
            if (_count < 1)
            {
                return;
            }
            var splitCount = Mathf.FloorToInt((_count + 1) / 2f);
            for (int i = 0; i < splitCount; i++)
            {
                var j = i * 2;
                _branchLightnings[i].gameObject.SetActive(true);
                // Each branch lasts 90% of the bullet's life.
                _branchLightnings[i].Initialize(_points[j], _points[j + 1], Color, LifeTime.Life * 0.9f);
            }
            // Unused branches are hidden so a shorter chain leaves no earlier segments on screen.
            for (int i = splitCount; i < _branchLightnings.Length; i++)
            {
                _branchLightnings[i].gameObject.SetActive(false);
            }
        }
    }
}
