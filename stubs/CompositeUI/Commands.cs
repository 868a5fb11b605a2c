// Stand-in for the Composite UI Application Block (CAB): members the program calls only.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Practices.CompositeUI.Commands
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class Command
    {
        private static readonly MethodInfo invokeMethod =
            typeof(Command).GetMethod("OnInvoked", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly List<KeyValuePair<object, MethodInfo>> handlers = new List<KeyValuePair<object, MethodInfo>>();

        internal void AddHandler(object target, MethodInfo method)
        {
            lock (handlers)
                handlers.Add(new KeyValuePair<object, MethodInfo>(target, method));
        }

        public void Execute()
        {
            KeyValuePair<object, MethodInfo>[] snapshot;
            lock (handlers)
                snapshot = handlers.ToArray();
            foreach (KeyValuePair<object, MethodInfo> h in snapshot)
                Reflect.Call(h.Value, h.Key, new object[] { this, EventArgs.Empty });
        }

        // Hooks the named event of the invoker (e.g. a ToolStripItem's "Click") so raising it runs Execute.
        public void AddInvoker(object invoker, string eventName)
        {
            EventInfo ev = invoker.GetType().GetEvent(eventName);
            if (ev == null)
                throw new ArgumentException("No event " + eventName + " on " + invoker.GetType().Name, "eventName");
            ev.AddEventHandler(invoker, Delegate.CreateDelegate(ev.EventHandlerType, this, invokeMethod));
        }

        private void OnInvoked(object sender, EventArgs e)
        {
            Execute();
        }
    }
}
