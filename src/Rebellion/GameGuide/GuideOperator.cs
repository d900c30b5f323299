/*
 * Base class of every guide step. The constructor keeps the KeyValue key as the title returned by
 * GetKey, subclasses implement Execute, and Complete reports the step as done through
 * GameGuide.Instance.DequeueOperator.
 */
using KVLib;

namespace Rebellion.GameGuide
{
    public abstract class GuideOperator
    {
        private string _title;

        public abstract void Execute();

        public GuideOperator(KeyValue kv)
        {
            _title = kv.Key;
        }

        protected virtual void Complete()
        {
           GameGuide.Instance.DequeueOperator();
        }

        public string GetKey()
        {
            return _title;
        }

        public virtual void Cleanup()
        {
        }
    }
}
