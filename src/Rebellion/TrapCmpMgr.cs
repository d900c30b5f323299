/*
 * Keeps a registry of trap components placed on a Tilemap, keyed by the grid cell each one sits
 * on, and in play mode drives laser emitters through a repeating list of emission plans. AddTrap
 * hands each trap to AddSimpleTrap or AddLaserEmitter, which turn its local position into a cell
 * and record it in the traps dictionary, in sortedPoints (kept ascending by Compare) and in either
 * simplePoints or laserPoints; the Remove methods undo that. Every Interval seconds Update reads
 * laserPoints and traps to fire each in/out pair of the next plan. Cells are resolved through the
 * tilemap fetched in Awake, so traps can only be added after it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Algorithms;
using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(Tilemap))]
    [ExecuteInEditMode]
    public class TrapCmpMgr : MonoBehaviour
    {
        /// <summary>
        /// Cells holding laser emitters, in registration order; Update only fires pairs whose two
        /// cells are both listed here.
        /// </summary>
        List<Point2D> laserPoints = new List<Point2D>();
        /// <summary>
        /// Every occupied cell with no duplicates, kept ascending by Compare (row by row on Y, then
        /// X) through insertion.
        /// </summary>
        List<Point2D> sortedPoints = new List<Point2D>();

        public List<Point2D> LaserPoints
        {
            get
            {
                return laserPoints;
            }
        }

        public List<Point2D> SortedPoints
        {
            get
            {
                return sortedPoints;
            }
        }


        public List<Point2D> SimplePoints
        {
            get
            {
                return simplePoints;
            }
        }

        /// <summary>
        /// Maps a cell to the trap currently on it; a later trap on the same cell replaces the
        /// earlier entry.
        /// </summary>
        Dictionary<Point2D, TrapCmp> traps = new Dictionary<Point2D, TrapCmp>();
        List<Point2D> simplePoints = new List<Point2D>();

        /// <summary>
        /// Emission plans that Update cycles through in order, one per Interval; each plan fires
        /// all of its pairs in the same frame.
        /// </summary>
        [Header("激光发射流程")]
        public LaserEmitPlan[] Process;

        /// <summary>
        /// Cells of the emitter that fires (In) and of the emitter that receives (Out); both must
        /// hold registered laser emitters for the pair to fire.
        /// </summary>
        [Serializable]
        public struct LaserPair
        {
            [Label("In")]
            public Point2D In;
            [Label("Out")]
            public Point2D Out;
        }

        [Serializable]
        public struct LaserEmitPlan
        {
            public LaserPair[] Plan;
        }

        /// <summary>
        /// Seconds between two plans; since lastEmitTime starts at 0, the first plan fires once
        /// Time.time reaches this value.
        /// </summary>
        public float Interval = 3f;


        bool isActive;

        public bool IsActive
        {
            get
            {
                return isActive;
            }

            set
            {
                isActive = value;
            }
        }

        /// <summary>
        /// Index of the last plan fired; Update advances it before use, so starting from 0 with 3
        /// plans the order is Process[1], Process[2], Process[0], Process[1] and so on.
        /// </summary>
        int processIndex;
        float lastEmitTime;

        Tilemap tilemap;

        void Awake()
        {
            tilemap = GetComponent<Tilemap>();
        }

        /// <summary>
        /// 先比较Y再比较X：first大于second返回1，相等返回0，否则返回-1
        /// </summary>
        public static int Compare(Point2D first, Point2D second)
        {
            // Row-major order: with this, sortedPoints places (5,1) before (2,3) because 1 < 3,
            // whatever the X values.
            if (first.Y > second.Y)
            {
                return 1;
            }
            else if (first.Y == second.Y)
            {
                if (first.X > second.X)
                {
                    return 1;
                }
                else if (first.X == second.X)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns null both when no trap is registered at the cell and when the trap there is not
        /// of type T, since the as cast yields null.
        /// </summary>
        public T GetTrap<T>(Point2D position) where T : TrapCmp
        {
            TrapCmp trap;

            if (traps.TryGetValue(position, out trap))
            {
                return trap as T;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Empties all four collections together so the dictionary and the point lists stay
        /// consistent with each other.
        /// </summary>
        public void Clear()
        {
            laserPoints.Clear();
            sortedPoints.Clear();
            simplePoints.Clear();
            traps.Clear();
        }

        public void AddTrap(TrapCmp trap, bool force = false)
        {
            // Only the two known trap types are handled; any other TrapCmp subtype is ignored
            // without error.
            switch (trap)
            {
                case SimpleTrapCmp simpleTrap:
                {
                    AddSimpleTrap(simpleTrap);
                    break;
                }

                case LaserEmitterCmp laserEmitter:
                {
                    AddLaserEmitter(laserEmitter, force);
                    break;
                }
            }
        }

        public void AddLaserEmitter(LaserEmitterCmp emitter, bool force = false)
        {
            if (emitter == null)
            {
                return;
            }

            // ContainsValue scans every entry, so an emitter already registered is skipped
            // entirely, even if it has since moved to another cell.
            if (!traps.ContainsValue(emitter))
            {
                emitter.TrapManager = this;
                // Grid cell from the emitter's local position against the tilemap cached in Awake.
                int i32XOfCell = TilemapPositionUtil.GetGridX(tilemap, emitter.transform.localPosition);
                int i32YOfCell = TilemapPositionUtil.GetGridY(tilemap, emitter.transform.localPosition);
                Point2D cell = new Point2D(i32XOfCell, i32YOfCell);

                if (sortedPoints.IndexOf(cell) == -1)
                {
                    bool inserted = false;

                    // Linear insertion keeping the list ascending: inserting (2,0) into
                    // [(0,0),(3,0),(1,2)] compares greater than (0,0), then less than (3,0), so it
                    // lands at index 1; a cell greater than every entry falls through to Add.
                    for (int i = 0; i < sortedPoints.Count; i++)
                    {
                        if (Compare(cell, sortedPoints[i]) <= 0)
                        {
                            sortedPoints.Insert(i, cell);
                            inserted = true;
                            break;
                        }
                    }

                    if (!inserted)
                    {
                        sortedPoints.Add(cell);
                    }
                }

                if (laserPoints.IndexOf(cell) == -1)
                {
                    laserPoints.Add(cell);
                }

                // If another trap already owns this cell, its entry is overwritten with the
                // emitter.
                if (!traps.ContainsKey(cell))
                {
                    traps.Add(cell, emitter);
                }
                else
                {
                    traps[cell] = emitter;
                }
            }
        }

        public void AddSimpleTrap(SimpleTrapCmp trap)
        {
            if (trap == null)
            {
                return;
            }

            if (!traps.ContainsValue(trap))
            {
                trap.TrapManager = this;
                int i32XOfCell = TilemapPositionUtil.GetGridX(tilemap, trap.transform.localPosition);
                int i32YOfCell = TilemapPositionUtil.GetGridY(tilemap, trap.transform.localPosition);
                Point2D cell = new Point2D(i32XOfCell, i32YOfCell);

                if (sortedPoints.IndexOf(cell) == -1)
                {
                    bool inserted = false;

                    for (int i = 0; i < sortedPoints.Count; i++)
                    {
                        if (Compare(cell, sortedPoints[i]) <= 0)
                        {
                            sortedPoints.Insert(i, cell);
                            inserted = true;
                            break;
                        }
                    }

                    if (!inserted)
                    {
                        sortedPoints.Add(cell);
                    }
                }

                if (simplePoints.IndexOf(cell) == -1)
                {
                    simplePoints.Add(cell);
                }

                if (!traps.ContainsKey(cell))
                {
                    traps.Add(cell, trap);
                }
                else
                {
                    // A trap already on this cell is replaced by the simple trap, and the cell
                    // leaves laserPoints so Update stops pairing it.
                    laserPoints.Remove(cell);
                    traps[cell] = trap;
                }
            }
        }

        public void RemoveTrap(TrapCmp trap, bool force = false)
        {
            switch (trap)
            {
                case SimpleTrapCmp simpleTrap:
                {
                    RemoveSimpleTrap(simpleTrap);
                    break;
                }

                case LaserEmitterCmp laserEmitter:
                {
                    RemoveLaserEmitter(laserEmitter, force);
                    break;
                }
            }
        }

        public void RemoveSimpleTrap(SimpleTrapCmp trap)
        {
            if (trap == null)
            {
                return;
            }

            // ToArray snapshots the matches first, because removing from the dictionary while
            // enumerating it would throw; every cell mapped to this trap is cleared from the
            // lists.
            foreach (var entry in traps.Where(pair => pair.Value == trap).ToArray())
            {
                sortedPoints.Remove(entry.Key);
                simplePoints.Remove(entry.Key);
                traps.Remove(entry.Key);
            }

            trap.TrapManager = null;
        }

        public void RemoveLaserEmitter(LaserEmitterCmp emitter, bool force = false)
        {
            if (emitter == null)
            {
                return;
            }

            // Same snapshot-then-remove pass as for simple traps, clearing laserPoints instead of
            // simplePoints.
            foreach (var entry in traps.Where(pair => pair.Value == emitter).ToArray())
            {
                sortedPoints.Remove(entry.Key);
                laserPoints.Remove(entry.Key);
                traps.Remove(entry.Key);
            }

            emitter.TrapManager = null;
        }

        void Update()
        {
            // The component also runs in edit mode, where only registration happens; emissions are
            // limited to play mode.
            if (!Application.isPlaying)
            {
                return;
            }

            // A missing or empty Process disables emission; otherwise a plan fires once at least
            // Interval seconds have passed since the previous one.
            if (Process != null && Process.Length != 0 && Time.time >= lastEmitTime + Interval)
            {
                if (++processIndex >= Process.Length)
                {
                    processIndex = 0;
                }

                lastEmitTime = Time.time;
                LaserEmitPlan plan = Process[processIndex];

                for (int i = 0; i < plan.Plan.Length; i++)
                {
                    LaserPair pair = plan.Plan[i];

                    // Skips pairs where either cell is not in laserPoints, which keeps the
                    // dictionary lookups below from missing.
                    if (laserPoints.IndexOf(pair.In) != -1 && laserPoints.IndexOf(pair.Out) != -1)
                    {
                        LaserEmitterCmp source = traps[pair.In] as LaserEmitterCmp;
                        LaserEmitterCmp target = traps[pair.Out] as LaserEmitterCmp;
                        // Vector from the source's emission point to the target's: the source
                        // emits along it and the target accepts it reversed, pointing back toward
                        // the source.
                        Vector3 direction = target.EmissionPoint.position - source.EmissionPoint.position;
                        source.Emit(direction);
                        target.Accept(-direction);
                    }
                }
            }
        }
    }
}
