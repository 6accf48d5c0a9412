// Stand-in for Behavior Designer's behaviour tree component (BehaviorDesigner.Runtime): the tree asset
// is not rebuilt; the component keeps its shared variables by name and passes the events sent to it
// to the handlers registered for that name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class Behavior : MonoBehaviour
    {
        private readonly Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();
        private readonly Dictionary<string, List<Delegate>> eventHandlers = new Dictionary<string, List<Delegate>>();

        public SharedVariable GetVariable(string name)
        {
            SharedVariable variable;
            return name != null && variables.TryGetValue(name, out variable) ? variable : null;
        }

        public void SetVariable(string name, SharedVariable item)
        {
            item.Name = name;
            variables[name] = item;
        }

        // Only a variable the tree already has can take a value: its type is not known otherwise.
        public void SetVariableValue(string name, object value)
        {
            var variable = GetVariable(name);
            if (variable == null)
            {
                Debug.LogWarning("Behavior: no variable named " + name);
                return;
            }
            variable.SetValue(value);
        }

        public void RegisterEvent<T>(string name, Action<T> handler)
        {
            List<Delegate> handlers;
            if (!eventHandlers.TryGetValue(name, out handlers))
            {
                handlers = new List<Delegate>();
                eventHandlers[name] = handlers;
            }
            handlers.Add(handler);
        }

        public void UnregisterEvent<T>(string name, Action<T> handler)
        {
            List<Delegate> handlers;
            if (eventHandlers.TryGetValue(name, out handlers))
                handlers.Remove(handler);
        }

        // Handlers registered with the same argument type receive the event; others are skipped.
        public void SendEvent<T>(string name, T arg1)
        {
            List<Delegate> handlers;
            if (!eventHandlers.TryGetValue(name, out handlers))
                return;
            foreach (var handler in handlers.ToArray())
            {
                var typed = handler as Action<T>;
                if (typed != null)
                    typed(arg1);
            }
        }
    }

    public class BehaviorTree : Behavior
    {
    }
}
