using UnityEngine;

namespace Rebellion.Battle
{
    /// <summary>
    /// Turns frame time into whole logic steps of GameState.StepSize: each step runs a frame of the
    /// battle, and what is left over interpolates the units' poses.
    /// </summary>
    public class FixedStepTimer
    {
        private BattleLogic listener;
        private float accumulated;

        public void SetListener(BattleLogic logic)
        {
            listener = logic;
        }

        public void Initialize()
        {
            accumulated = 0f;
        }

        public void Update()
        {
            float step = GameState.StepSize.ToFloat();
            accumulated += Time.deltaTime;
            while (accumulated >= step && !listener.IsStopped)
            {
                listener.RunFrame();
                GameState.StepCount++;
                accumulated -= step;
            }
            listener.UpdateUnits(accumulated / step);
        }
    }
}
