/*
 * On start, puts the battle in replay mode at step zero and initialises the logic; the Tick
 * returns at once, because the battle is still stopped.
 */
using UnityEngine;

namespace Rebellion.Battle
{
    public class BattleLogicMonoBehaviour : MonoBehaviour
    {
        BattleLogic battleLogic = BattleLogic.Instance;
        void Start()
        {
            GameState.StepCount = 0;
            GameState.IsPaused = true;
            battleLogic.Init2();
            battleLogic.Tick();
        }

        // Update is called once per frame
        void Update()
        {
        }

    }
}
