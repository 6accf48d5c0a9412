// Stand-in for Behavior Designer's shared variables (BehaviorDesigner.Runtime): a box that holds one
// value, read and written by the tasks.
namespace BehaviorDesigner.Runtime
{
    public abstract class SharedVariable<T>
    {
        public T Value { get; set; }

        public override string ToString() { return Value == null ? "(null)" : Value.ToString(); }
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value) { return new SharedFloat { Value = value }; }
    }

    public class SharedVector3 : SharedVariable<UnityEngine.Vector3>
    {
    }
}
