/*
 * Behavior tree shared variable wrapping a ConquerObjectType, implicitly convertible from a value.
 */
using System;
using JalraRia.ConquerObject;

[Serializable]
public class SharedConquerObjectType : BehaviorDesigner.Runtime.SharedVariable<ConquerObjectType>
{
    public static implicit operator SharedConquerObjectType(ConquerObjectType value) { return new SharedConquerObjectType { Value = value }; }
}
