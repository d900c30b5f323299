using System.Collections.Generic;

namespace Rebellion.Battle
{
    /// <summary>
    /// One step of the battle record: at which step an action ran.
    /// </summary>
    public class ActionRecord
    {
        public int Frame;
        public string Action;
    }

    /// <summary>
    /// The state of the running battle, shared by its units, states and factories.
    /// </summary>
    public static class GameState
    {
        public static List<Tower2> Towers = new List<Tower2>();
        public static List<Soldier2> Soldiers = new List<Soldier2>();
        public static List<Projectile> Bullets = new List<Projectile>();
        public static UpdateLoop Scheduler = new UpdateLoop();
        public static LcgRandom Random = new LcgRandom(1000);
        public static TowerFactory Effects = new TowerFactory();
        public static SoldierFactory Spawner = new SoldierFactory();
        public static ProjectileSpawner Level = new ProjectileSpawner();
        /// <summary>
        /// True while a recorded battle is replayed instead of recorded.
        /// </summary>
        public static bool IsPaused;
        public static int StepCount;
        /// <summary>
        /// The seconds of one logic step.
        /// </summary>
        public static Fixed StepSize = Fixed.Create(0.05f);
        public static List<ActionRecord> PendingActions = new List<ActionRecord>();
        public static List<ActionRecord> PendingRemovals = new List<ActionRecord>();

        public static void ResetAll()
        {
            Towers.Clear();
            Soldiers.Clear();
            Bullets.Clear();
            Scheduler.Clear();
            StepCount = 0;
        }
    }
}
