/*
 * Runs a deterministic fixed-step battle that can be recorded and replayed. When
 * GameState.IsPaused is false the battle is live: each soldier spawn is logged with its step, and
 * the log is saved as text when the battle finishes. When it is true the battle replays the loaded
 * record, and RunFrame re-issues those spawns on the same steps. Init2 must run before
 * StartBattle, because StartBattle uses the timer that Init2 creates. FinishFrame tears everything
 * down, and EndBattle calls it once all spawned soldiers are gone.
 */
using System;
using UnityEngine;

namespace Rebellion.Battle
{
    public class BattleLogic
    {
        private FixedStepTimer timer = null;
        public bool IsStopped = true;
        /// <summary>
        /// Lazily created singleton; the private constructor logs a duplicate and then replaces the
        /// stored instance.
        /// </summary>
        static private BattleLogic instance = null;
        static public BattleLogic Instance
        {
            get
            {
                if (instance == null)
                    instance = new BattleLogic();
                return instance;
            }
        }

        private BattleLogic()
        {
            if (instance != null)
            {
                Logger.LogError("duplicate BattleLogic");
            }
            instance = this;
        }

        public void Tick()
        {
            // Stops the timer from advancing until StartBattle clears the flag.
            if (IsStopped == true)
                return;
            timer.Update();
        }

        public void RunFrame()
        {

            // In replay mode, re-issue any recorded actions for this step before the units update,
            // so spawns happen on the same step as in the recording.
            if (GameState.IsPaused == true)
            {
                ReplayActions(GameState.StepCount);
            }

            // Snapshots bullet and soldier state before this step's updates, for the interpolated
            // rendering in UpdateUnits.
            StorePreviousStates();

            GameState.Scheduler.Update();

            for (int i = 0; i < GameState.Towers.Count; i++)
            {
                GameState.Towers[i].Update();
            }

            for (int i = 0; i < GameState.Bullets.Count; i++)
            {
                GameState.Bullets[i].Update();
            }

            for (int i = 0; i < GameState.Soldiers.Count; i++)
            {
                GameState.Soldiers[i].Update();
            }

            // The end check waits for the first spawn, so a battle whose soldier list starts empty
            // does not end at once.
            if (soldiersCreated == true)
            {
                if (GameState.Soldiers.Count == 0)
                {
                    EndBattle();
                }
            }
        }

        private void ReplayActions(int frame)
        {
            if (GameState.PendingActions.Count > 0)
            {
                // Scans every pending action on each step, and only CreateSoldiers is acted on;
                // two records for the same step spawn two soldiers.
                for (int i = 0; i < GameState.PendingActions.Count; i++)
                {
                    ActionRecord record = GameState.PendingActions[i];
                    if (frame == record.Frame)
                    {
                        if (record.Action.Equals("CreateSoldiers"))
                        {
                            CreateSoldiers();
                        }
                    }
                }
            }
        }

        private void StorePreviousStates()
        {
            for (int i = 0; i < GameState.Bullets.Count; i++)
            {
                GameState.Bullets[i].StorePreviousState();
            }

            for (int i = 0; i < GameState.Soldiers.Count; i++)
            {
                GameState.Soldiers[i].StorePreviousState();
            }
        }

        public void UpdateUnits(float interpolation)
        {

            for (int i = 0; i < GameState.Bullets.Count; i++)
            {
                GameState.Bullets[i].Render(interpolation);
            }

            for (int i = 0; i < GameState.Soldiers.Count; i++)
            {
                GameState.Soldiers[i].Render(interpolation);
            }
        }

        public void Init2()
        {
            Logger.Log("BattleLogic Init()");
            IsStopped = true;
            // Registers this object as the timer's listener.
            timer = new FixedStepTimer();
            timer.SetListener(this);
            IsStopped = true;
        }

        public void StartBattle()
        {
            // A fixed seed makes every battle draw the same random sequence, so replayed spawn
            // speeds match the recorded ones.
            GameState.Random = new LcgRandom(1000);
            IsStopped = false;
            timer.Initialize();
            // The record is loaded before StepCount is reset; the loaded frames are matched
            // against the count as it rises from zero.
            if (GameState.IsPaused == true)
            {
                LoadBattleRecord();
            }
            GameState.StepCount = 0;
            StandState.AccumulatedDistance = Fixed.Create(0);
            StandState.DistanceLog = "";
            CreateTowers();
        }

        bool soldiersCreated = false;
        public void EndBattle()
        {
            Logger.Log("end logic frame:" + GameState.StepCount);
            Logger.Log("fixTestCount: " + StandState.AccumulatedDistance);
            Logger.Log("testContent: " + StandState.DistanceLog);
            soldiersCreated = false;
            // Keeps the final step number in a static field that outlives this battle.
            EndFrame = GameState.StepCount;
            if (GameState.IsPaused == false)
            {
                ActionRecord record = new ActionRecord();
                record.Frame = GameState.StepCount;
                // This entry goes into PendingRemovals but is not written out, since
                // SaveBattleRecord keeps only CreateSoldiers entries.
                record.Action = "StopBattle";
                GameState.PendingRemovals.Add(record);
            }
            FinishFrame();
        }

        public void StartReplay()
        {

            GameState.IsPaused = true;
            GameState.StepCount = 0;
            StartBattle();
        }

        private void CreateTowers()
        {
            // Places five towers in a row at y 1.5, with x = -10 + 2.5 * i, giving -10, -7.5, -5,
            // -2.5 and 0.
            for (int i = 0; i < 5; i++)
            {
                Tower2 tower = GameState.Effects.Build();
                tower.DefaultPose = new Vector32(Fixed.Add(Fixed.Create(-10), Fixed.Multiply(Fixed.Create(2.5f), i)), Fixed.Create(1.5f), Fixed.Zero);
                tower.Render(0f);
            }
        }

        public void CreateSoldiers()
        {
            soldiersCreated = true;
            Soldier2 soldier = GameState.Spawner.Spawn();
            soldier.DefaultPose = new Vector32(Fixed.Create(-12), Fixed.Create(-2), Fixed.Create(0));
            soldier.Render(0f);
            // Speed is 3 plus Range(0, 3) from the seeded generator; the target lies 20 units to
            // the right, at (8, -2, 0).
            Fixed speed = Fixed.Add(Fixed.Create(3), Fixed.Create(GameState.Random.Range(0, 3)));
            Vector32 target = new Vector32(Fixed.Add(soldier.DefaultPose.X, 20), soldier.DefaultPose.Y, Fixed.Create(0));
            soldier.FireProjectile(soldier.DefaultPose, target, speed, null);


            // Only live battles record the spawn; in replay, ReplayActions calls this method and
            // it must not log the spawn again.
            if (GameState.IsPaused == false)
            {
                ActionRecord record = new ActionRecord();
                record.Frame = GameState.StepCount;
                record.Action = "CreateSoldiers";
                GameState.PendingRemovals.Add(record);
            }
        }

        public void SetBattleRecord(string record)
        {
            battleRecord = record;
        }

        private string battleRecord = string.Empty;
        private void LoadBattleRecord()
        {
            GameState.PendingActions.Clear();
            string recordText = battleRecord;

            Logger.Log("battleRecord:" + battleRecord);

            // The record looks like "120,CreateSoldiers$250,CreateSoldiers$". The trailing '$'
            // leaves an empty last entry, which the loop skips; an empty record yields no actions,
            // and a malformed frame makes int.Parse throw.
            string[] entries = recordText.Split('$');
            for (int i = 0; i < entries.Length - 1; i++)
            {
                string[] parts = entries[i].Split(',');
                ActionRecord record = new ActionRecord();
                record.Frame = int.Parse(parts[0]);
                record.Action = parts[1];
                GameState.PendingActions.Add(record);
            }


        }

        private void Stop()
        {
            IsStopped = true;
        }

        public void FinishFrame()
        {
            // Teardown runs only while the battle is active, so a second call after Stop does
            // nothing.
            if (IsStopped == false)
            {
                // Walks each list from the end, so the loop stays valid if Die removes the unit
                // from its list.
                for (int i = GameState.Towers.Count - 1; i >= 0; i--)
                {
                    GameState.Towers[i].Die();
                }

                for (int i = GameState.Bullets.Count - 1; i >= 0; i--)
                {
                    GameState.Bullets[i].Die();
                }

                for (int i = GameState.Soldiers.Count - 1; i >= 0; i--)
                {
                    GameState.Soldiers[i].Die();
                }

                if (GameState.IsPaused == false)
                {
                    SaveBattleRecord();
                }
                Stop();
                // The paused flag is cleared only after the save check above, so a replay never
                // overwrites the stored record.
                GameState.IsPaused = false;

                GameState.ResetAll();
            }
        }

        private void SaveBattleRecord()
        {
            if (GameState.IsPaused == false)
            {
                string recordText = "";
                for (int i = 0; i < GameState.PendingRemovals.Count; i++)
                {
                    ActionRecord record = GameState.PendingRemovals[i];
                    if (record.Action == "CreateSoldiers")
                    {
                        recordText += record.Frame + ",";
                        recordText += record.Action + "$";
                    }
                }
                // Stores the record under the key LoadBattleRecord's text is expected in, though
                // loading takes its text from SetBattleRecord.
                SaveData.SetString("battleRecord", recordText);
                GameState.PendingRemovals.Clear();
            }
        }

        public static int EndFrame = 0;
    }
}
