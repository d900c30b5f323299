/*
 * Time gate that lets its branch run once each time an accumulated timer reaches a duration, then
 * picks the next duration. The duration comes from "lasttime", which is either a single number or
 * a two-element array giving a random range.
 */
using Geometry;
using LitJson;
using UnityEngine;

namespace Rebellion
{
    public class LastTimeDecision : BehaviourNode
    {
        private float[] lastTimes;
        private float currTime;
        private float timer;

        public override bool CanRun(AiAgent info, float deltaTime)
        {
            //持续时间
            timer += deltaTime;
            // Once the timer reaches currTime it resets to zero, dropping any overshoot, and the
            // next wait is rolled. For example, lasttime [2, 4] with deltaTime 0.5 and a rolled 3
            // returns true on the sixth call.
            if (timer >= currTime)
            {
                timer = 0f;
                if (lastTimes.Length == 1)
                {
                    currTime = lastTimes[0];
                }
                else
                {
                    currTime = Random.Range(lastTimes[0], lastTimes[1]);
                }
                return true;
            }
            return false;
        }

        public override void OnExit(AiAgent info)
        {
            // Leaving the node restarts the count but keeps the current duration.
            timer = 0f;
        }

        public override void LoadFromJson(JsonData data)
        {
            base.LoadFromJson(data);
            JsonData jsonData;
            if (data.TryGetValue("lasttime", out jsonData))
            {
                if (jsonData.IsArray)
                {
                    // Only the first two array entries are read, as the min and max for
                    // Random.Range.
                    lastTimes = new float[] { jsonData[0].ToFloat(), jsonData[1].ToFloat() };
                    currTime = Random.Range(lastTimes[0], lastTimes[1]);
                }
                else
                {
                    lastTimes = new float[] { jsonData.ToFloat() };
                    currTime = lastTimes[0];
                }
            }
        }
    }
}
