// The battle library's example (`dotnet run --project example -- battle`): a battle of towers and soldiers run through
// BattleLogic's public calls to its end, its record saved by the battle, then replayed from that record to the same end.
using System;
using Rebellion.Battle;
using UnityEngine;

public static class BattleExample
{
    /// <summary>The steps at which the player sends a soldier in the recorded battle.</summary>
    static readonly int[] s_SoldierSteps = { 0, 8, 20 };

    public static int Run()
    {
        BattleLogic battle = BattleLogic.Instance;
        battle.Init2();
        battle.StartBattle();
        (int frame, string distance) recorded = RunToEnd(battle, true);
        Console.WriteLine($"battle: ended at logic step {recorded.frame}, towers' summed distance {recorded.distance}");

        string record = SaveData.GetString("battleRecord");
        Console.WriteLine("record saved by the battle: " + record);
        battle.SetBattleRecord(record);
        battle.StartReplay();
        (int frame, string distance) replayed = RunToEnd(battle, false);
        Console.WriteLine($"replay: ended at logic step {replayed.frame}, towers' summed distance {replayed.distance}");

        bool same = recorded == replayed;
        Console.WriteLine(same ? "the replay reached the same end" : "the replay ended elsewhere");
        return same ? 0 : 1;
    }

    /// <summary>Ticks the battle each frame until it stops; while recording, sends soldiers at their steps.</summary>
    static (int, string) RunToEnd(BattleLogic battle, bool recording)
    {
        int sent = 0;
        for (int frame = 0; frame < 3000 && !battle.IsStopped; frame++)
        {
            while (recording && sent < s_SoldierSteps.Length && GameState.StepCount >= s_SoldierSteps[sent])
            {
                battle.CreateSoldiers();
                Console.WriteLine($"  step {GameState.StepCount,3}: a soldier sent");
                sent++;
            }
            Engine.Step();
            battle.Tick();
        }
        return (BattleLogic.EndFrame, StandState.AccumulatedDistance.ToString());
    }
}
