namespace Geometry
{
    /// <summary>
    /// One action of an AI state. AiBrain creates it by name from the JSON and loads its
    /// parameters; the state activates it on entry, updates it on each tick while it is active,
    /// and deactivates it on exit.
    /// </summary>
    public abstract class AiAction
    {
        protected bool IsActive;
        protected bool IsFinished;

        /// <summary>
        /// Read by AiPlan on each tick: an active action is updated.
        /// </summary>
        public bool Active
        {
            get { return IsActive; }
        }

        /// <summary>
        /// Called by AiPlan on each tick; runs Update.
        /// </summary>
        public void Tick(AiAgent agent, float deltaTime)
        {
            Update(agent, deltaTime);
        }

        /// <summary>
        /// Runs Execute, unless an action overrides its own per-tick work.
        /// </summary>
        public virtual void Update(AiAgent agent, float deltaTime)
        {
            Execute(agent, deltaTime);
        }

        public virtual void Execute(AiAgent agent, float deltaTime)
        {
        }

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

        /// <summary>
        /// As for a transition's decision, resetting an action exits it.
        /// </summary>
        public virtual void Reset(AiAgent agent)
        {
            OnExit(agent);
        }

        /// <summary>
        /// The action's own keys of its JSON object; the base reads none.
        /// </summary>
        public virtual void LoadParameters(LitJson.JsonData data)
        {
        }
    }
}
