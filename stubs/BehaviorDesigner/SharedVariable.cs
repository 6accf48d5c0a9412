// Stand-in for Behavior Designer's shared variables (BehaviorDesigner.Runtime): a named box that holds
// one value, read and written by the tasks and by the behaviour tree by name.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        public abstract object GetValue();
        public abstract void SetValue(object value);
    }

    public abstract class SharedVariable<T> : SharedVariable
    {
        public T Value { get; set; }

        public override object GetValue() { return Value; }
        public override void SetValue(object value) { Value = value == null ? default(T) : (T)value; }

        public override string ToString() { return Value == null ? "(null)" : Value.ToString(); }
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) { return new SharedFloat { Value = value }; }
    }

    public class SharedVector3 : SharedVariable<Vector3>
    {
        public static implicit operator SharedVector3(Vector3 value) { return new SharedVector3 { Value = value }; }
    }
}
