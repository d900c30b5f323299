/*
 * Spawns recycled crystal objects from a named asset along a path that starts at this object, with
 * a small camera shake for each one. Run lays a wavy line toward a fixed destination and spawns
 * only on open grid cells, one every 0.05 s. Run2 instead grows a trail one step every 0.25 s,
 * with each crystal steering toward a moving target. The direction and lastPosition fields are
 * shared by all the queued MoveCrystal coroutines, so each crystal continues from the one spawned
 * before it.
 */
using System.Collections;
using UnityEngine;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public class CrystalRoad : MonoBehaviour, ScriptHost
    {
        [ParameterHint]
        public string Crystal;
        TrashManRecycleBin recycleBin;
        public float Sway = 4;

        public float Unit = .68f;
        /// <summary>
        /// Fixed buffer for Run's path points, so Run places at most 20 crystals.
        /// </summary>
        Vector3[] points = new Vector3[20];

        public Vector3 Destination;

        void Awake()
        {
        }

        public void Run(Vector3 destination)
        {
            // One point per Unit of distance, rounded up. Example: 3.4 units away with Unit 0.68
            // gives 5 points. A zero distance gives 0, which the branch below turns into a single
            // point at the start.
            int count = Mathf.CeilToInt(Vector3.Distance(transform.position, destination) / Unit);
            if (count < 1)
            {
                points[0] = transform.position;
                count = 1;
            }
            else
            {
                if (count > points.Length)
                {
                    count = points.Length;
                }
                // Fills the first count entries of points with a wavy path from here to the
                // destination.
                PathUtility.GenerateWavyPath(transform.position, destination, 4f, ref points, count, true);
            }

            float interval = .05f;
            var dungeon = MapSystem.Instance2.Layout;

            float delay = 0;
            for (int i = 0; i < count; i++)
            {
                var pos = points[i];
                // Only points on Space cells get a crystal. The delay grows only when a crystal is
                // spawned, so skipped points leave no gap in the timing.
                if (dungeon.GetState((Vector2)pos) == CellGrid.CellState.Space)
                {
                    StartCoroutine(SpawnCrystal(delay, pos));
                    delay += interval;
                }
            }
        }

        IEnumerator SpawnCrystal(float delay, Vector3 pos)
        {
            yield return new WaitForSeconds(delay);
            CameraController.Instance.Shake(0.01f, .01f, 1.0f, 0.05f, CameraController.ShakeType.Displace);
            AssetBundleManager.GetRecycledGameObject(Crystal, true).transform.position = pos;
        }

        float step = 1;
        Vector2 direction;
        Vector3 lastPosition;
        public void Run2(Vector2 aim, Transform target, float backRange)
        {
            // Example: backRange 5 with step 1 queues 5 crystals at delays 0, 0.25, 0.5, 0.75 and
            // 1.0 s.
            int count = Mathf.CeilToInt(backRange / step);
            if (count < 1)
            {
                count = 1;
            }

            float interval = .25f;


            var dungeon = MapSystem.Instance2.Layout;

            // Starting heading, scaled by step, that the coroutines turn a little at a time.
            direction = aim.normalized * step;
            lastPosition = transform.position;

            float delay = 0;
            for (int i = 0; i < count; i++)
            {
                StartCoroutine(MoveCrystal(delay, target));
                delay += interval;
            }
        }

        IEnumerator MoveCrystal(float delay, Transform target)
        {
            yield return new WaitForSeconds(delay);
            CameraController.Instance.Shake(0.01f, .01f, 1.0f, 0.05f, CameraController.ShakeType.Displace);

            var crystal = AssetBundleManager.GetRecycledGameObject( Crystal, true );
            // The first crystal (delay 0) keeps the initial aim. Each later one turns the heading
            // toward the target's current position.
            if (Mathf.Abs(delay) > Mathf.Epsilon)
            {
                var aim = (Vector2)(target.position - lastPosition); aim = aim.normalized * step;
                // With step 1 both vectors have unit length, so a dot product of at least 0.866
                // means the target is within about 30 degrees and the heading snaps straight to
                // it.
                if (Vector2.Dot(aim, direction) >= 0.866f)
                {
                    direction = aim;
                }
                else if (Vector2.SignedAngle(direction, aim) < 0)
                {
                    // A target clockwise of the heading turns it 30 degrees clockwise.
                    direction = Quaternion.Euler(0, 0, -30) * direction;
                }
                else
                {
                    // A target counterclockwise of the heading turns it 30 degrees
                    // counterclockwise.
                    direction = Quaternion.Euler(0, 0, 30) * direction;
                }
            }
            var pos = lastPosition + new Vector3(direction.x * step, direction.y * step);
            crystal.transform.position = pos;
            // The next crystal in the sequence continues from here.
            lastPosition = pos;


        }

    }
}
