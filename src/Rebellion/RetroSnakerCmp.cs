/*
 贪吃蛇组件
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// The head is this transform and sits at bodyPoints[0]; each bodyNodes[i-1] shows
    /// bodyPoints[i], so bodyNodes always has one entry fewer than bodyPoints. Init builds the
    /// body, Startup lets FixedUpdate step one cell per MoveInterval, and a deadly collision or
    /// Clear stops it.
    /// </summary>
    public class RetroSnakerCmp : MonoBehaviour
    {
        [Header("移动参数")] [Range(0.016666668f, 10f)] public float MoveInterval = 1f; //移动间隔
        public MoveStyle MStyle;

        [Header("Ai参数")] [Range(0.016666668f, 10f)] public float FindPathInterval = 2f; //寻路间隔
        public Transform Target;

        [Header("外观参数")] [Range(1, 10)] public int InitBodyNodeNum = 1; //初始身体节点数
        [ParameterHint] public string DeathEffect;
        public Direction InitDirection = Direction.Right;


        private Algorithms.PathFinder pathFinder = Algorithms.PathFinder2.Create();
        private Queue<Algorithms.Point2D> pathQueue = new Queue<Algorithms.Point2D>(); //路径
        private List<Algorithms.Point2D> bodyPoints = new List<Algorithms.Point2D>(); //整条身体
        private List<Transform> bodyNodes = new List<Transform>(); //整条身体Trans
        private Stack<Transform> nodePool = new Stack<Transform>(); //对象池

        public Unit2 Owner;
        private Transform bodyTemplate;
        /// <summary>
        /// Number of segments still to add; each move step consumes at most one.
        /// </summary>
        private int pendingGrowth;
        private bool isRunning;
        private float lastMoveTime;
        private float lastFindPathTime;

        private void Awake()
        {
            bodyTemplate = transform.Find("BodyNode");
            // Clones made from the template therefore start inactive until SpawnBodyNode enables
            // them.
            bodyTemplate.gameObject.SetActive(false); //要求body都是隐藏状态
        }

        [System.Serializable]
        public enum Direction : int
        {
            Up,
            Down,
            Left,
            Right
        }

        [System.Serializable]
        public enum MoveStyle : int
        {
            Smooth,
            Sharp
        }

        /// <summary>
        /// Rebuilds the snake from scratch: it clears any previous body, snaps the head onto the
        /// world position of its grid cell, lays InitBodyNodeNum segments in a straight line from
        /// it, and marks those segment cells Fill on the map.
        /// </summary>
        public void Init()
        {
            Clear();

            //蛇头位置 
            Algorithms.Point2D head;
            // The offset is the step from the head to each following segment. For Right it is
            // (-1,0), so a head at (5,5) with two segments gives cells (5,5), (4,5), (3,5).
            switch (InitDirection)
            {
                case Direction.Up:
                    head = new Algorithms.Point2D(0, -1);
                    break;
                case Direction.Down:
                    head = new Algorithms.Point2D(0, 1);
                    break;
                case Direction.Left:
                    head = new Algorithms.Point2D(1, 0);
                    break;
                default:
                    head = new Algorithms.Point2D(-1, 0);
                    break;
            }

            var bfComp = MapSystem.Instance2.Layout;
            var P = bfComp.ToCell(transform.position);
            transform.position = bfComp.ToWorld(P);
            bodyPoints.Add(P);

            for (int i = 0; i < InitBodyNodeNum; i++)
            {
                bodyPoints.Add(new Algorithms.Point2D(P.X + head.X * (i + 1), P.Y + head.Y * (i + 1)));
                var body = SpawnBodyNode();
                body.position = bfComp.ToWorld(bodyPoints[i + 1]);
                bodyNodes.Add(body);
            }

            // Only the segment cells are marked, not the head cell at index 0.
            var path = new Algorithms.Point2D[bodyPoints.Count - 1];
            bodyPoints.CopyTo(1, path, 0, path.Length);
            MapSystem.Instance2.ResetMapGridInfo(path, CellGrid.CellState.Fill);
        }

        public void Startup()
        {
            // Both timers are pushed one interval ahead, and FixedUpdate then waits a further
            // interval. With MoveInterval 1 and Startup at time 10, the first step comes at time
            // 12 or later.
            lastMoveTime = Time.time + MoveInterval;

            lastFindPathTime = Time.time + FindPathInterval;
            isRunning = true;
        }

        public void Clear()
        {
            isRunning = false;
            pathQueue.Clear();
            // Tweens are tagged with this instance ID, so this kills this snake's movement tweens.
            DG.Tweening.DOTween.Kill(GetInstanceID(), false);
            for (int i = 0; i < bodyNodes.Count; i++)
            {
                RecycleBodyNode(bodyNodes[i]);
            }

            // Returns the segment cells to Space so the map stops counting this body as occupied;
            // this is skipped when there is no body yet.
            if (bodyPoints.Count > 0)
            {
                var path = new Algorithms.Point2D[bodyPoints.Count - 1];
                bodyPoints.CopyTo(1, path, 0, path.Length);
                MapSystem.Instance2.ResetMapGridInfo(path, CellGrid.CellState.Space);
            }

            bodyPoints.Clear();
            bodyNodes.Clear();
        }

        private void FixedUpdate()
        {
            if (!isRunning) return;

            if (Time.time - lastMoveTime >= MoveInterval)
            {
                lastMoveTime = Time.time;
                var bfComp = MapSystem.Instance2.Layout;
                //每隔一段时间进行一次寻路算法 更新路线
                if (Time.time - lastFindPathTime >= FindPathInterval)
                {
                    lastFindPathTime = Time.time;
                    // With no Target the queue is not refreshed, so the snake uses up whatever
                    // path remains and then goes straight.
                    if (Target != null)
                    {
                        //移动路线
                        UpdatePath(bodyPoints[0], bfComp.ToCell(Target.position));
                    }
                }

                //取出下一个节点的位置继续移动
                Algorithms.Point2D next;
                if (pathQueue.Count > 0)
                {
                    next = pathQueue.Dequeue();
                }
                else
                {
                    //没路可走 那就沿着直线前进
                    var head = bodyPoints[0];
                    var neck = bodyPoints[1];

                    // With no queued step the head continues away from the neck: head (6,5) and
                    // neck (5,5) give next (7,5). This needs at least two body points, which the
                    // inspector range of InitBodyNodeNum keeps.
                    next = new Algorithms.Point2D(head.X + head.X - neck.X, head.Y + head.Y - neck.Y);
                }


                //先设置trans的位置
                var path = new Algorithms.Point2D[bodyPoints.Count - 1];
                bodyPoints.CopyTo(1, path, 0, path.Length);
                // The old segment cells are cleared before the shift and the new ones filled after
                // it. The cell the tail leaves becomes Space, and the cell the head leaves becomes
                // Fill.
                MapSystem.Instance2.ResetMapGridInfo(path, CellGrid.CellState.Space);

                //老尾部
                var old_tail_pos = bodyPoints[bodyPoints.Count - 1];
                bodyPoints.RemoveAt(bodyPoints.Count - 1);
                // The shift works on the cell list alone: dropping the tail and inserting the new
                // head moves every segment one cell forward.
                bodyPoints.Insert(0, next);

                path = new Algorithms.Point2D[bodyPoints.Count - 1];
                bodyPoints.CopyTo(1, path, 0, path.Length);
                MapSystem.Instance2.ResetMapGridInfo(path, CellGrid.CellState.Fill);

                switch (MStyle)
                {
                    case MoveStyle.Smooth:
                        var P = bodyPoints[0];
                        var PV = bfComp.ToWorld(P);
                        // Each tween lasts one MoveInterval with linear easing, so it ends about
                        // when the next step begins and the motion looks continuous.
                        transform.DOMove(PV, MoveInterval).SetEase(Ease.Linear).SetId(GetInstanceID());
                        for (int i = 1; i < bodyPoints.Count; i++)
                        {
                            P = bodyPoints[i];
                            PV = bfComp.ToWorld(P);
                            bodyNodes[i - 1].DOMove(PV, MoveInterval).SetEase(Ease.Linear).SetId(GetInstanceID());
                        }

                        break;

                    case MoveStyle.Sharp:
                        var Q = bodyPoints[0];
                        var QV = bfComp.ToWorld(Q);
                        transform.position = QV;
                        for (int i = 1; i < bodyPoints.Count; i++)
                        {
                            Q = bodyPoints[i];
                            QV = bfComp.ToWorld(Q);
                            bodyNodes[i - 1].position = QV;
                        }

                        break;
                }

                //处理身体
                if (pendingGrowth > 0)
                {
                    pendingGrowth--;
                    var newBody = SpawnBodyNode();
                    // The new segment takes the cell the tail just left, and its node appears at
                    // the current last node's position, which may still be mid-tween. With
                    // pendingGrowth 2, one segment is added now and one on the next step.
                    newBody.position = bodyNodes[bodyNodes.Count - 1].position;
                    bodyNodes.Add(newBody);
                    bodyPoints.Add(old_tail_pos);
                }
            }
        }

        public void Grow()
        {
            // Growth is deferred: FixedUpdate adds the segment on a later move step.
            pendingGrowth += 1;
        }

        private Transform SpawnBodyNode()
        {
            Transform newBody;
            if (nodePool.Count == 0)
            {
                newBody = Instantiate(bodyTemplate);
            }
            else
            {
                newBody = nodePool.Pop();
            }

            // Nodes are parented beside the snake rather than under it, so moving the head
            // transform does not drag the body along.
            newBody.SetParent(transform.parent);
            newBody.gameObject.SetActive(true);
            return newBody;
        }

        private void RecycleBodyNode(Transform node)
        {
            nodePool.Push(node);
            node.SetParent(transform);
            node.gameObject.SetActive(false);
        }

        /// <summary>
        /// 计算蛇头到目标位置的路线 点不包括起点
        /// </summary>
        private void UpdatePath(Algorithms.Point2D start, Algorithms.Point2D target)
        {
            pathQueue.Clear();

            //先去除路线上相重叠的节点！！！ 重要
            var bfComp = MapSystem.Instance2.Layout;

            Algorithms.PathFinder2.Setup(ref pathFinder, bfComp.Cells, start);
            var nodelist = pathFinder.FindPath(start, target, false);

            if (nodelist != null)
            {
                // Index 0 is skipped because it is the start cell, which the head already
                // occupies.
                for (var index = 1; index < nodelist.Length; index++)
                {
                    var node = nodelist[index];
                    pathQueue.Enqueue(new Algorithms.Point2D(node.GCost, node.HCost));
                }
            }
            else
            {
                // With no path the queue stays empty, so FixedUpdate falls back to moving
                // straight.
                Debug.Log("not found path!");
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(Tags.UnitTag)) //碰到活人
            {
                var hurt = other.GetComponent<HurtBaseCmp>();
                if (hurt)
                {
                    var holder = hurt.Controller.Data.Kind;
                    // Damage scales with the number of body nodes. A snake with 4 nodes deals 4 to
                    // a Hero and 1200 to a Creep or BossOrgan, and each such hit shakes the camera
                    // and kills the snake.
                    if (holder == UnitKind2.Hero) //受到等于尾巴长度的伤害
                    {
                        hurt.TakeDamage(Owner, new DamageInfo(bodyNodes.Count, 0, false, DamageKind.Normal, true));

                        CameraController.Instance.Shake(2, 0.0f, 3, 0.2f, CameraController.ShakeType.Rotation);
                        Die();
                    }
                    else if (holder == UnitKind2.Creep) //受到尾巴长度 x300 的伤害
                    {
                        hurt.TakeDamage(Owner,
                            new DamageInfo(bodyNodes.Count * 300, 0, false, DamageKind.Normal, true));
                        CameraController.Instance.Shake(2, 0.0f, 3, 0.2f, CameraController.ShakeType.Rotation);
                        Die();
                    }
                    else if (holder == UnitKind2.BossOrgan) //受到尾巴长度 x300 的伤害
                    {
                        hurt.TakeDamage(Owner,
                            new DamageInfo(bodyNodes.Count * 300, 0, false, DamageKind.Normal, true));
                        CameraController.Instance.Shake(2, 0.0f, 3, 0.2f, CameraController.ShakeType.Rotation);
                        Die();
                    }
                }
            }

            // Touching anything with the object tag kills the snake and skips the food check
            // below.
            if (other.CompareTag(Tags.ObjectTag))
            {
                //死亡
                Die();
                return;
            }

            var food = other.GetComponent<SnakeFood>();
            // Food adds one pending segment and is removed through its own Death.
            if (food) //吃到食物
            {
                Grow();
                food.Death();
            }
        }

        /// <summary>
        /// 在该位置死亡 分解
        /// </summary>
        private void Die()
        {
            // Stepping stops and this snake's tweens are cancelled first, so the body stays where
            // it is while the death sequence runs.
            isRunning = false;
            DG.Tweening.DOTween.Kill(GetInstanceID(), false);

            if (!string.IsNullOrEmpty(DeathEffect))
            {
                AssetBundles.AssetBundleManager.GetRecycledGameObject(DeathEffect, true).transform.position = transform.position;
            }

            // Body nodes are hidden one by one from the neck to the tail, 0.05 seconds apart, each
            // with its own effect when DeathEffect is set. With 10 nodes the sequence takes about
            // 0.5 seconds before OnDeathSequenceComplete runs.
            StartCoroutine(PlayDeathSequence(0.05f, bodyNodes.Count, index =>
            {
                if (!string.IsNullOrEmpty(DeathEffect))
                {
                    AssetBundles.AssetBundleManager.GetRecycledGameObject(DeathEffect, true).transform.position =
                        bodyNodes[index].position;
                }

                bodyNodes[index].gameObject.SetActive(false);
            }, OnDeathSequenceComplete));
        }

        private IEnumerator PlayDeathSequence(float interval, float nodeCount, System.Action<int> onNodeExploded, System.Action onComplete)
        {
            for (int i = 0; i < nodeCount; i++)
            {
                onNodeExploded(i);

                yield return new WaitForSeconds(interval);
            }

            onComplete?.Invoke();
        }

        public event System.Action<RetroSnakerCmp> Died;

        private void OnDeathSequenceComplete()
        {
            // Clear recycles the hidden nodes into the pool and frees their map cells before
            // listeners hear of the death.
            Clear();
            Died?.Invoke(this);
            // Subscribers are dropped after this one notification, so none of them is called again
            // by a later death of this object.
            Died = null;
            TrashMan.despawn(gameObject);
        }
    }
}
