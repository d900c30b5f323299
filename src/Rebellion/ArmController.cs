/*
 * Spawns a trail of recycled effect objects along a generated curve toward a target, ending the
 * trail early at the first point that falls on a blocked or outside map cell. Run fills Road with
 * curve points and schedules one Delay_Atom per point, and each of those promises resolves once
 * its object has appeared. A combined promise then reports where the trail stopped. Each spawned
 * object removes itself after its lifetime, and the arm removes itself once it has no children
 * left.
 */
using Promises;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.AssetBundles;
using Utils;
namespace Rebellion
{
    public class ArmController : MonoBehaviour, ICoroutineOwner
    {
        public float Sway = 4f;
        public float Unit = .68f;
        [ParameterHint] public string Atom;
        /// <summary>
        /// Holds one promise per scheduled point; Run clears it at the start of each call.
        /// </summary>
        readonly Queue<IPromise2> Promises = new Queue<IPromise2>();
        /// <summary>
        /// Curve points are written here by PathUtility.GenerateCurve; its length caps how many
        /// points a single Run can use.
        /// </summary>
        public Vector3[] Road = new Vector3[20];
        public ManController Owner;
        public int Damage;

        void Awake()
        {
        }

        void Update()
        {
        }

        public IPromise<Vector2?> Run(Vector3 targetPos, float duration, System.Action<Vector2> action)
        {

            Promises.Clear();
            Promise2<Vector2?> p = new Promise2<Vector2?>();

            // One point per Unit of distance, rounded up: a distance of 3.4 gives ceil(3.4 / 0.68)
            // = 5 points.
            int count = Mathf.CeilToInt(Vector3.Distance(transform.position, targetPos) / Unit);
            float dt = 0.02f;
            if (count > Road.Length) count = Road.Length;

            PathUtility.GenerateCurve(transform.position, targetPos, 4f, ref Road, count, true);

            CellGrid board = MapSystem.Instance2.Layout;
            float acc = 0;

            Vector2? endPoint = null;
            for (int i = 0; i < count; i++)
            {
                var pos = Road[i];
                // Point i appears after i × 0.02 s and lives for duration − i × 0.04 s. With
                // duration 1, the lifetimes are 1, 0.96, 0.92, and so on, so the trail appears
                // from the start and clears from the far end back.
                var wait = Delay_Atom(acc, duration - acc * 2f, pos);
                // The callback fires only on points 0, 4, 8, and so on, each when that point's
                // object appears.
                if (i % 4 == 0)
                    wait.Then(() => action((Vector2)pos));
                Promises.Enqueue(wait);
                acc += dt;

                // The point that hits a zero-state or Outside cell is already scheduled, so the
                // trail includes it before stopping.
                if ((byte)board.GetState((Vector2)pos) == 0 || board.GetState((Vector2)pos) == CellGrid.CellState.Outside)
                {
                    endPoint = (Vector2)pos;
                    break;
                }
            }

            // Resolves with null if no point met the stop condition.
            Promise.All(Promises.ToArray()).Done(() => p.Resolve(endPoint));
            return p;
        }

        /// <summary>
        /// Resolves its promise right after spawning, not after the object is removed.
        /// </summary>
        IPromise2 Delay_Atom(float delay, float duration, Vector3 pos)
        {
            Promise p = new Promise();

            StartCoroutine(CoroutineExtensions.YieldDelay(this, delay, () =>
            {
                GameObject spineObject = AssetBundleManager.GetRecycledGameObject(Atom, true);
                spineObject.transform.parent = transform;
                spineObject.transform.position = pos;

                StartCoroutine(CoroutineExtensions.YieldDelay(this, duration, () =>
                {
                    TrashMan.despawn(spineObject);
                    // Runs after this object's own despawn, so the arm is removed once its last
                    // spawned child is gone.
                    if (transform.childCount == 0)
                    {
                        TrashMan.despawn(gameObject);
                    }
                }));
                p.Resolve();
            }));

            return p;
        }
    }
}
