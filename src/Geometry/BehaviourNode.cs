/*
 * Defines a prioritised node with an active flag and enter and exit hooks; subclasses decide
 * through CanRun whether they apply.
 */
using UnityEngine;
using LitJson;

namespace Geometry
{
    public abstract class BehaviourNode
    {
        public int Priority;

        protected bool IsActive = false;

        public abstract bool CanRun(AiAgent agent, float deltaTime);

        public virtual void OnEnter(AiAgent agent)
        {

        }
        public virtual void OnExit(AiAgent agent)
        {

        }

        public virtual void SetActive(AiAgent agent, bool isActive)
        {
            this.IsActive = isActive;
        }

        public virtual void LoadFromJson(JsonData data)
        {
            JsonData priority;
            // A missing or null priority entry leaves Priority unchanged, so a constructor default
            // such as the -1 below survives loading.
            data.TryGetValue("priority", out priority);
            if (priority != null)
            {
                this.Priority = (int)priority;
            }
        }

    }

    public class AlwaysAvailableNode : BehaviourNode
    {

        public AlwaysAvailableNode() : base()
        {
            Priority = -1;
        }

        /// <summary>
        /// Always runnable, at a priority below the default 0.
        /// </summary>
        public override bool CanRun(AiAgent agent, float deltaTime)
        {
            return true;
        }
    }

}
