/*
 * Drives a list of ActionTimelines the way a timeline drives its events: each enabled timeline is
 * updated, then disabled ones are dropped in a backward pass. RemoveEvent only clears the flag, so
 * a removal requested during Update takes effect at the end of that call, while Clear removes
 * everything at once.
 */
using System.Collections.Generic;

namespace Rebellion.Battle
{
    public class UpdateLoop
    {
        public void Update()
        {
            //1.先派发事件
            for (int i = 0; i < eventQueue.Count; i++)
            {
                if (eventQueue[i].IsEnable)
                {
                    eventQueue[i].Update();
                }
            }
            //最后删除所有废弃事件
            for (int i = eventQueue.Count - 1; i >= 0; i--)
            {
                if (!eventQueue[i].IsEnable)
                    eventQueue.Remove(eventQueue[i]);
            }
        }

        /// <summary>
        /// 添加事件
        /// </summary>
        public void AddEvent(ActionTimeline newEvent)
        {
            // Timelines added during Update land within Count and are updated in the same pass.
            eventQueue.Add(newEvent);
        }

        /// <summary>
        /// 移除事件
        /// </summary>
        public void RemoveEvent(ActionTimeline eventTarget)
        {
            eventTarget.IsEnable = false;
        }

        /// <summary>
        /// 清除事件
        /// </summary>
        public void Clear()
        {
            for (int i = eventQueue.Count - 1; i >= 0; i--)
            {
                eventQueue.Remove(eventQueue[i]);
            }
        }

        private List<ActionTimeline> eventQueue = new List<ActionTimeline>();
    }
}
