/*
 * Lazily created singleton that exposes three parameterless events for phase start, end and reset;
 * its instance is created on first access without a lock.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    public class GameEvents
    {
        private static GameEvents instance;
        public static GameEvents Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameEvents();
                }
                return instance;
            }
        }
        public event Action OnPhaseStart;
        public event Action OnPhaseEnd;
        public event Action OnPhaseReset;
    }
}
