/*
 * Finds the unit a searcher should target inside a circle around its model pivot, or around its
 * transform position when it has no ModelCmp. Each body collider in the circle is filtered by camp
 * relation, by the target's own SearchFilterCmp and by stealth. Unless ThroughWall is set, it is
 * then tested for line of sight with a ray to the target's center and, with open2line, a second
 * ray to its bottom edge. Among visible targets a higher ModeHolder mode wins first, then a
 * shorter distance. An optional preferred target can finally replace that choice.
 */
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 搜索目标算法
    /// </summary>
    public sealed class SearchTarget : UnitComponent
    {
        /// <summary>
        /// 是否穿墙
        /// </summary>
        public bool ThroughWall;

        /// <summary>
        /// 临时可搜索的目标层(不需要设置 封装代码动态修改)
        /// </summary>
        [HideInInspector]
        public LayerMask TargetLayer;

        /// <summary>
        /// 障碍物层
        /// </summary>
        public LayerMask ObstacleLayer;

        /// <summary>
        /// 选择目标半径
        /// </summary>
        public float Radius;

        /// <summary>
        /// 到目标中心的射线被遮挡时 再检查一条到目标底部的射线
        /// </summary>
        public bool open2line;

        /// <summary>
        /// Cached in Awake and may be null; it decides the search origin.
        /// </summary>
        private ModelCmp modelCmp;

        protected override void Awake()
        {
            base.Awake();
            modelCmp = GetComponent<ModelCmp>();
            // Overwrites any Inspector value, so bodies on the body layer are the only ones the
            // overlap query finds.
            TargetLayer = 1 << GameLayers.BodyLayer;
        }

        /// <summary>
        /// 搜索范围内最近的敌方单位
        /// </summary>
        /// <returns></returns>
        public Unit2 SearchNereastTarget(TargetFilter campRelationPack, Unit2 preferredTarget = null)
        {
            // 搜索原点
            Vector3 origin;
            if (modelCmp)
            {
                origin = modelCmp.PivotPosition;
            }
            else
            {
                origin = transform.position;
            }

            // At most 20 colliders fit in CCheckCount; any beyond that are not returned and never
            // considered.
            var count = Physics2D.OverlapCircleNonAlloc(origin, Radius, CCheckCount, (int)TargetLayer);

            if (count == 0) return null; // 找不到则返回null

            float minDistance = float.MaxValue;
            ActionMode maxMonsterRarityType = ActionMode.Low;
            // Holds the current best candidate. Its mode and distance are stored in
            // maxMonsterRarityType and minDistance.
            UnitController findTarget = null;
            for (int i = 0; i < count; i++)
            {
                var bodyController = CCheckCount[i].GetComponent<BodyController>();
                if (bodyController == null) continue;

                var targetModelCmp = bodyController.ModelCmp;
                var unitController = targetModelCmp.Controller;
                // The searcher's own unit is never a candidate.
                if (unitController == controller) continue;
                if (!campRelationPack.IsTargetType(controller.Data, unitController.Data)) continue;

                var searchFilterCmp = unitController.GetComponent<SearchFilterCmp>();
                // The target may reject this searcher through its own filter component.
                if (searchFilterCmp && !searchFilterCmp.Filter(controller.Data)) continue;

                if (unitController.Data.HasStatus(UnitState2.InStealth)) continue;

                bool canView = false;
                Vector3 centerPosition = targetModelCmp.Center;
                Vector2 directionToCenter = centerPosition - origin;
                float cachedMainHitDistance = float.MaxValue;

                if (ThroughWall)
                {
                    canView = true;
                    // In this case the stored value is the squared distance to the center.
                    cachedMainHitDistance = directionToCenter.sqrMagnitude;
                }
                else
                {
                    var targetBounds = targetModelCmp.BodyBounds;
                    // When the origin lies inside the target's body bounds, the target counts as
                    // visible without casting a ray.
                    if (targetBounds.Contains(origin))
                    {
                        canView = true;
                        cachedMainHitDistance = directionToCenter.sqrMagnitude;
                    }
                    else
                    {
                        var mainDistance = directionToCenter.magnitude;
                        var mainDirection = directionToCenter.normalized;
                        // The ray stops at the target's center and hits both bodies and obstacles.
                        // At most 5 hits fit in CLayserCount.
                        var size = Physics2D.RaycastNonAlloc(origin, mainDirection, CLayserCount, mainDistance, (int)TargetLayer | (int)ObstacleLayer);
                        for (int rayHitIndex = 0; rayHitIndex < size; rayHitIndex++)
                        {
                            var hitBoController = CLayserCount[rayHitIndex].collider.GetComponent<BodyController>();
                            // A hit with no BodyController is treated as a wall: the check ends
                            // with canView still false.
                            if (hitBoController == null) break;

                            var hitModelCmp = hitBoController.ModelCmp;
                            // Hits on the searcher's own body are skipped, so rays starting inside
                            // it still work.
                            if (hitModelCmp.gameObject.GetInstanceID() == gameObject.GetInstanceID()) continue;
                            // Units that are not of the target type do not block the line.
                            if (!campRelationPack.IsTargetType(controller.Data, hitModelCmp.Controller.Data)) continue;

                            // The first counted unit hit decides the result: visible only when it
                            // is the candidate itself.
                            canView = unitController == hitModelCmp.Controller;
                            if (!canView) break; // 遇到障碍物后不考虑下一个
                            // Here the stored value is the hit distance along the ray, not a
                            // squared value.
                            cachedMainHitDistance = CLayserCount[rayHitIndex].distance;
                            break; // 摸到第一个碰撞体不管目标阻挡的缝隙大小如何
                        }

                        var bounds = targetModelCmp.BodyBounds;
                        // The bottom point sits half the bounds height below the center.
                        Vector3 bottomPosition = centerPosition + new Vector3(0, -bounds.extents.y, 0);

                        // The bottom ray is only a second chance; it runs only when the center ray
                        // failed.
                        if (open2line && !canView)
                        {
                            Vector2 directionToBottom = bottomPosition - origin;
                            // The extra 0.1 lets the ray reach slightly past the bottom edge, so a
                            // collider ending right at that point can still be hit.
                            var bottomDistance = directionToBottom.magnitude + 0.1f; // 多加0.1的目标距离 这里是一个判定门槛
                            var bottomDirection = directionToBottom.normalized;
                            var count2 = Physics2D.RaycastNonAlloc(origin, bottomDirection, CLayserCount, bottomDistance, (int)TargetLayer | (int)ObstacleLayer);

                            for (int rayHitIndex = 0; rayHitIndex < count2; rayHitIndex++)
                            {
                                var hitBoController = CLayserCount[rayHitIndex].collider.GetComponent<BodyController>();
                                if (hitBoController == null) break;

                                var hitModelCmp = hitBoController.ModelCmp;
                                if (hitModelCmp.gameObject.GetInstanceID() == gameObject.GetInstanceID()) continue;
                                if (!campRelationPack.IsTargetType(controller.Data, hitModelCmp.Controller.Data)) continue;

                                canView = unitController == hitModelCmp.Controller;
                                if (!canView) break; // 遇到障碍物后不考虑下一个
                                cachedMainHitDistance = CLayserCount[rayHitIndex].distance;
                                break; // 摸到第一个碰撞体不管目标阻挡的缝隙大小如何
                            }
                        }
                    }
                }

                if (canView)
                {
                    // Mode outranks distance. If the current best is mode Low at distance 2 and a
                    // higher-mode target is seen at distance 9, the higher-mode target takes over
                    // and minDistance becomes 9. A target of equal mode then replaces it only if
                    // it is closer than 9.
                    var monsterRarityType = unitController.Data.GetOrAddComponent<ModeHolder>().Mode;
                    if (monsterRarityType > maxMonsterRarityType) // 模式优先判定
                    {
                        maxMonsterRarityType = monsterRarityType;
                        findTarget = unitController;

                        float analysisDistance = cachedMainHitDistance;
                        minDistance = analysisDistance;
                    }
                    else if (maxMonsterRarityType == monsterRarityType)
                    {
                        float analysisDistance = cachedMainHitDistance;
                        if (analysisDistance < minDistance)
                        {
                            minDistance = analysisDistance;
                            findTarget = unitController;
                        }
                    }
                }
            }

            // 调用完成及时清理
            System.Array.Clear(CCheckCount, 0, CCheckCount.Length);

            // The preferred target is measured from transform.position, not from the search
            // origin, and gets no camp, filter or line-of-sight check. It only needs to be within
            // Radius and not stealthed.
            if (preferredTarget != null)
            {
                if (findTarget != null)
                {
                    // 首选目标检查
                    if (findTarget.Data.GetOrAddComponent<ModeHolder>().Mode <=
                        preferredTarget.GetOrAddComponent<ModeHolder>().Mode)
                    {
                        var vec = (preferredTarget.GetController().transform.position - transform.position).sqrMagnitude;
                        if (vec < Radius * Radius && !preferredTarget.HasStatus(UnitState2.InStealth))
                        {
                            findTarget = preferredTarget.GetController();
                        }
                    }
                }
                else
                {
                    // 检查范围
                    var vec = (preferredTarget.GetController().transform.position - transform.position).sqrMagnitude;
                    // With no visible candidate, the preferred target is used whenever it is in
                    // range and not stealthed.
                    if (vec < Radius * Radius && !preferredTarget.HasStatus(UnitState2.InStealth))
                    {
                        findTarget = preferredTarget.GetController();
                    }
                }
            }

            // Unity's object truth test also treats a destroyed controller as missing.
            if (!findTarget) return null;
            return findTarget.Data;
        }

        /// <summary>
        /// Reused on every call to avoid allocating; their sizes cap how many colliders and ray
        /// hits are examined.
        /// </summary>
        private Collider2D[] CCheckCount = new Collider2D[20];
        private RaycastHit2D[] CLayserCount = new RaycastHit2D[5];
    }
}
