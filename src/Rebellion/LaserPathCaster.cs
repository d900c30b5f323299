/*
 * Builds a laser polyline by box-casting from a start point. The beam stops at obstacles, reflects
 * off colliders on the monster layer about the hit normal, and ends where its power, used as a
 * length budget, runs out. CastPath clears and refills PathPoints, which callers read afterwards.
 * The segment cast recurses once per bounce, each time subtracting the distance travelled. The
 * result arrays hold one element, so each test keeps at most one collider.
 */
namespace Rebellion
{
    using UnityEngine;
    using PointList = System.Collections.Generic.List<UnityEngine.Vector2>;
    using UnitList = System.Collections.Generic.List<UnitController>;
    using Utils;

#pragma warning disable 0649

    public class LaserPathCaster
    {
        /// <summary>
        /// The distance a hit point is pushed out along the surface normal. This keeps the next
        /// segment's start point off the surface.
        /// </summary>
        public const float RayBoxDepth = 0.15f;

        /// <summary>
        /// 起点发生重叠时激光前进的距离
        /// </summary>
        public float OverlapStepDistance = 0.75f;

        /// <summary>
        /// 保护层
        /// </summary>
        LayerMask _protectLayer;
        /// <summary>
        /// 障碍物层
        /// </summary>
        LayerMask _obstacleLayer;
        /// <summary>
        /// 怪物层
        /// </summary>
        LayerMask _monsterLayer;

        /// <summary>
        /// 过滤器
        /// </summary>
        ContactFilter2D _contactFilter;

        /// <summary>
        /// 起点重叠检测结果缓存
        /// </summary>
        Collider2D[] _overlapResults = new Collider2D[1];

        /// <summary>
        /// 投射检测结果缓存
        /// </summary>
        RaycastHit2D[] _castResults = new RaycastHit2D[1];

        /// <summary>
        /// 激光关键点列表
        /// </summary>
        PointList _pathPoints = new PointList();

        /// <summary>
        /// 关键点列表，用于外围显示
        /// </summary>
        public PointList PathPoints { get { return _pathPoints; } }

        /// <summary>
        /// 激光碰撞物体
        /// </summary>
        UnitList _hitUnits = new UnitList();

        /// <summary>
        /// A thin box, 0.01 along the beam and 0.15 across it, rotated to the beam's angle, so the
        /// cast has width instead of being a line.
        /// </summary>
        readonly Vector2 _boxSize = new Vector2(0.01f,0.15f);

        /// <summary>
        /// 构建激光
        /// </summary>
        /// <param name="obstacleMask"> 障碍物层</param>
        /// <param name="monsterMask">恶魔层</param>
        public LaserPathCaster(LayerMask obstacleMask, LayerMask monsterMask)
        {
            _obstacleLayer = obstacleMask;
            _monsterLayer = monsterMask;
            // Triggers are included, and only colliders on the obstacle or monster layers are
            // tested.
            _contactFilter.useLayerMask = true;
            _contactFilter.useTriggers = true;
            _contactFilter.SetLayerMask(_obstacleLayer | _monsterLayer);
        }

        /// <summary>
        /// 清除关键点信息
        /// </summary>
        public void ClearPath()
        {
            _pathPoints.Clear();
        }

        /// <summary>
        /// 加入关键点
        /// </summary>
        /// <param name="keyPoint">待加入的关键点</param>
        void AddPoint(Vector2 keyPoint)
        {
            _pathPoints.Add(keyPoint);
        }

        /// <summary>
        /// 按给定位置和方向生成激光
        /// </summary>
        /// <param name="pos">起点</param>
        /// <param name="direct">方向</param>
        /// <param name="power">能量值</param>
        /// <returns>当激光是被打断（撞墙）返回真，如果终止于终点则返回false</returns>
        public bool CastPath(Vector2 pos, Vector2 direct, float power)
        {
            //清除上一次关键点
            if (_pathPoints.Count > 0)
                ClearPath();
            //激光发射起点
            AddPoint(pos);
            // The first segment starts from the point just added; the direction is normalised so
            // power measures world distance.
            return CastSegment(_pathPoints.Count - 1, direct.normalized, power);
        }

        /// <summary>
        /// 更新激光轨迹
        /// </summary>
        /// <param name="index">关键点位置</param>
        /// <param name="direction">激光方向</param>
        /// <param name="power">能量值</param>
        /// <returns>当激光是被打断（撞墙）返回真，如果终止于终点则返回false</returns>
        bool CastSegment(int index, Vector2 direction, float power)
        {
            // Zero or negative remaining power, or a zero direction, ends the path at the current
            // point.
            if (power <= 0 || direction.sqrMagnitude == 0)
                return false;

            Vector2 keyPoint = _pathPoints[index];

            //监测起点是否发生重叠
            if (Physics2D.OverlapPoint(keyPoint, _contactFilter,_overlapResults) > 0)
            {
                AddPoint(keyPoint + direction * OverlapStepDistance);
                return false;
            }

            //激光进行投射射线检测
            float angle = GeometryUtils.SignedAngleBetween(Vector2.right, direction);
            // No result means nothing lies within power along the direction, so the beam ends at
            // full length. For example, start (0,0), direction (1,0) and power 5 end at (5,0).
            if (Physics2D.BoxCast(keyPoint, _boxSize, angle, direction,_contactFilter, _castResults, power) < 1)
            {
                AddPoint(keyPoint + direction * power);
                return false;
            }
            //击中某物
            RaycastHit2D hit = _castResults[0];
            //计算激光终点
            Vector2 hitPoint=hit.point+hit.normal*RayBoxDepth;
            //如果终点与起点重合
            if (hitPoint == keyPoint)
            {
                // If the pushed-out point lands exactly on the start point, no point is added and
                // the cast reports an interruption.
                return true;
            }

            
            //如果碰撞的是一堵墙
            if ((_monsterLayer & (1 << hit.collider.gameObject.layer)) == 0)
            {

                // A hit on anything outside the monster layer ends the beam at the contact point
                // itself, not the pushed-out point.
                AddPoint(hit.point);
                return true;
            }
            else
            {
                AddPoint(hitPoint);
                // Reflects and continues from the pushed-out point, with power reduced by the
                // distance to it. For example, power 10 and a hit 4 away leave 6 for the next
                // segment. Recursion ends on spent power, no hit, an overlap or a non-monster hit.
                return CastSegment(_pathPoints.Count - 1, Vector2.Reflect(direction, hit.normal), power - Mathf.Sqrt((hitPoint - keyPoint).sqrMagnitude));
            }
        }
    }





}
