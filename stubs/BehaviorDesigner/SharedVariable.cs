// Stand-in for the Behavior Designer runtime core: shared variables (values that tasks of a tree read and write by name).
using System;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        /// <summary>Bound to a variable of the tree rather than holding a value of its own.</summary>
        public bool IsShared { get; set; }

        /// <summary>A shared variable that names no variable of the tree.</summary>
        public bool IsNone
        {
            get { return IsShared && string.IsNullOrEmpty(Name); }
        }

        public abstract object GetValue();

        public abstract void SetValue(object value);
    }

    [Serializable]
    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public override object GetValue()
        {
            return mValue;
        }

        public override void SetValue(object value)
        {
            mValue = value == null ? default(T) : (T)value;
        }

        public override string ToString()
        {
            return mValue == null ? "(null)" : mValue.ToString();
        }
    }

    /// <summary>A variable of any kind: type names the kind, value holds it.</summary>
    [Serializable]
    public class GenericVariable
    {
        public string type = "SharedString";
        public SharedVariable value;
    }

    [Serializable]
    public class SharedGenericVariable : SharedVariable<GenericVariable>
    {
        public SharedGenericVariable()
        {
            mValue = new GenericVariable();
        }
    }
}
