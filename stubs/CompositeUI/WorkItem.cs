// Stand-in for the Composite UI Application Block (CAB): members the program calls only.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;

namespace Microsoft.Practices.CompositeUI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public ServiceAttribute() { }

        public ServiceAttribute(Type registerAs)
        {
            RegisterAs = registerAs;
        }

        public Type RegisterAs { get; private set; }
    }

    public class Controller
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }
    }

    public class WorkItem
    {
        private readonly ItemCollection items;
        private readonly WorkItemCollection workItems;
        private readonly ServiceCollection services;
        private readonly WorkspaceCollection workspaces;
        // Used only on the root; the whole tree shares them.
        private readonly NamedCollection<EventTopic> eventTopics = new NamedCollection<EventTopic>();
        private readonly NamedCollection<Command> commands = new NamedCollection<Command>();
        private readonly UIExtensionSiteCollection uiExtensionSites = new UIExtensionSiteCollection();
        internal bool built;

        public WorkItem()
        {
            items = new ItemCollection(this);
            workItems = new WorkItemCollection(this);
            services = new ServiceCollection(this);
            workspaces = new WorkspaceCollection(this);
        }

        public WorkItem Parent { get; internal set; }
        public ItemCollection Items { get { return items; } }
        public WorkItemCollection WorkItems { get { return workItems; } }
        public ServiceCollection Services { get { return services; } }
        public WorkspaceCollection Workspaces { get { return workspaces; } }
        public NamedCollection<EventTopic> EventTopics { get { return Root.eventTopics; } }
        public NamedCollection<Command> Commands { get { return Root.commands; } }
        public UIExtensionSiteCollection UIExtensionSites { get { return Root.uiExtensionSites; } }

        private WorkItem Root
        {
            get
            {
                WorkItem w = this;
                while (w.Parent != null)
                    w = w.Parent;
                return w;
            }
        }

        public void Run()
        {
            if (!built)
            {
                built = true;
                BuildUp(this);
            }
            OnRunStarted();
        }

        protected virtual void OnRunStarted()
        {
        }

        // Wires an object into this work item: dependencies, new parts, events, commands, workspaces.
        internal void BuildUp(object item)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = item.GetType(); t != null && !IsFrameworkType(t); t = t.BaseType)
            {
                foreach (PropertyInfo p in t.GetProperties(flags))
                {
                    if (p.IsDefined(typeof(ServiceDependencyAttribute), false))
                    {
                        // When no work item up the chain holds the service, the property is set to
                        // null; CAB throws for a missing service unless the dependency is marked
                        // not required.
                        object value = p.PropertyType.IsAssignableFrom(GetType())
                            ? this : services.Get(p.PropertyType);
                        p.SetValue(item, value, null);
                    }
                    if (p.IsDefined(typeof(CreateNewAttribute), false))
                        p.SetValue(item, items.AddNew(p.PropertyType), null);
                }
                foreach (EventInfo ev in t.GetEvents(flags))
                {
                    foreach (EventPublicationAttribute a in ev.GetCustomAttributes(typeof(EventPublicationAttribute), false))
                    {
                        PublicationRelay relay = new PublicationRelay(a.Topic, this, a.Scope);
                        Delegate d = Delegate.CreateDelegate(ev.EventHandlerType, relay, PublicationRelay.HandleMethod);
                        ev.GetAddMethod(true).Invoke(item, new object[] { d });
                    }
                }
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    foreach (EventSubscriptionAttribute a in m.GetCustomAttributes(typeof(EventSubscriptionAttribute), false))
                        EventTopics[a.Topic].AddSubscription(item, m, this, a.Thread);
                    foreach (CommandHandlerAttribute a in m.GetCustomAttributes(typeof(CommandHandlerAttribute), false))
                        Commands[a.Name].AddHandler(item, m);
                }
            }
            Control control = item as Control;
            if (control != null)
                AddWorkspaces(control);
        }

        private void AddWorkspaces(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                IWorkspace ws = c as IWorkspace;
                if (ws != null)
                    workspaces.Add(c.Name, ws);
                AddWorkspaces(c);
            }
        }

        private static bool IsFrameworkType(Type t)
        {
            Assembly a = t.Assembly;
            return a == typeof(object).Assembly || a == typeof(Component).Assembly || a == typeof(Control).Assembly;
        }
    }

    public class ItemCollection
    {
        private readonly WorkItem owner;
        private readonly List<object> list = new List<object>();

        internal ItemCollection(WorkItem owner)
        {
            this.owner = owner;
        }

        public T AddNew<T>() where T : new()
        {
            return (T)AddNew(typeof(T));
        }

        public T Add<T>(T item)
        {
            owner.BuildUp(item);
            lock (list)
                list.Add(item);
            return item;
        }

        internal object AddNew(Type type)
        {
            return Add(Activator.CreateInstance(type, true));
        }
    }

    public class WorkItemCollection
    {
        private readonly WorkItem owner;

        internal WorkItemCollection(WorkItem owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The child is linked to its parent but not kept in this collection, so it cannot be found
        /// or enumerated from the parent later, as CAB's WorkItems collection allows.
        /// </summary>
        public T AddNew<T>() where T : WorkItem, new()
        {
            T child = new T();
            child.Parent = owner;
            child.built = true;
            child.BuildUp(child);
            return child;
        }
    }

    public class ServiceCollection
    {
        private readonly WorkItem owner;
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        internal ServiceCollection(WorkItem owner)
        {
            this.owner = owner;
        }

        public T AddNew<T>() where T : new()
        {
            T service = new T();
            owner.BuildUp(service);
            lock (services)
                services[typeof(T)] = service;
            return service;
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        internal object Get(Type type)
        {
            for (WorkItem w = owner; w != null; w = w.Parent)
            {
                object service;
                lock (w.Services.services)
                    if (w.Services.services.TryGetValue(type, out service))
                        return service;
            }
            return null;
        }
    }

    public class WorkspaceCollection
    {
        private readonly WorkItem owner;
        private readonly Dictionary<string, IWorkspace> workspaces = new Dictionary<string, IWorkspace>();

        internal WorkspaceCollection(WorkItem owner)
        {
            this.owner = owner;
        }

        internal void Add(string name, IWorkspace workspace)
        {
            workspaces[name] = workspace;
        }

        // Own workspace, else the nearest ancestor's; null when none has that name.
        public IWorkspace this[string name]
        {
            get
            {
                IWorkspace ws;
                if (workspaces.TryGetValue(name, out ws))
                    return ws;
                return owner.Parent != null ? owner.Parent.Workspaces[name] : null;
            }
        }
    }

    // One entry per name, created on first use (event topics and commands).
    public class NamedCollection<T> where T : new()
    {
        private readonly Dictionary<string, T> entries = new Dictionary<string, T>();

        public T this[string name]
        {
            get
            {
                lock (entries)
                {
                    T entry;
                    if (!entries.TryGetValue(name, out entry))
                        entries[name] = entry = new T();
                    return entry;
                }
            }
        }
    }

    internal static class Reflect
    {
        // Invokes the method and rethrows what it threw, keeping its stack.
        internal static void Call(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
