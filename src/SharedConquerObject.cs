/*
 * Behavior tree shared variable wrapping a ConquerObject, implicitly convertible from an instance.
 */
using System;
using JalraRia.ConquerObject;

[Serializable]
public class SharedConquerObject : BehaviorDesigner.Runtime.SharedVariable<ConquerObject>
{
    public static implicit operator SharedConquerObject(ConquerObject value) { return new SharedConquerObject { Value = value }; }
}
