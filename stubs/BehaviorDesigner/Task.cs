// Stand-in for Behavior Designer's tasks (BehaviorDesigner.Runtime.Tasks): the base Task with the calls
// a tree makes on it to override, its Action and Conditional kinds, its status and the attributes that
// describe tasks in the tree editor (markers only here).
using System;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Failure,
        Success,
        Running,
    }

    public abstract class Task
    {
        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
        public virtual void OnReset() { }
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskCategoryAttribute : Attribute
    {
        public TaskCategoryAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TaskDescriptionAttribute : Attribute
    {
        public TaskDescriptionAttribute(string description) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }
}
