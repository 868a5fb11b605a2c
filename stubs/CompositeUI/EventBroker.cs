// Stand-in for the Composite UI Application Block (CAB): members the program calls only.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum PublicationScope { Global, WorkItem, Descendants }

    /// <summary>
    /// CAB also has a Background option that runs a subscriber on a worker thread; it is absent
    /// here.
    /// </summary>
    public enum ThreadOption { Publisher, UserInterface }

    [AttributeUsage(AttributeTargets.Event)]
    public class EventPublicationAttribute : Attribute
    {
        public EventPublicationAttribute(string topic) : this(topic, PublicationScope.Global) { }

        public EventPublicationAttribute(string topic, PublicationScope scope)
        {
            Topic = topic;
            Scope = scope;
        }

        public string Topic { get; private set; }
        public PublicationScope Scope { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; private set; }
        public ThreadOption Thread { get; set; }
    }

    public class EventTopic
    {
        private class Subscription
        {
            public object Subscriber;
            public MethodInfo Method;
            public WorkItem WorkItem;
            public SynchronizationContext Context;
            public int ThreadId;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        internal void AddSubscription(object subscriber, MethodInfo method, WorkItem workItem, ThreadOption thread)
        {
            Subscription s = new Subscription();
            s.Subscriber = subscriber;
            s.Method = method;
            s.WorkItem = workItem;
            if (thread == ThreadOption.UserInterface)
            {
                s.Context = SynchronizationContext.Current;
                s.ThreadId = Thread.CurrentThread.ManagedThreadId;
            }
            lock (subscriptions)
                subscriptions.Add(s);
        }

        /// <summary>
        /// A subscriber's exception is rethrown at once and the rest of the snapshot is skipped;
        /// CAB calls every subscriber first and then throws one EventTopicException listing all
        /// failures.
        /// </summary>
        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            Subscription[] snapshot;
            lock (subscriptions)
                snapshot = subscriptions.ToArray();
            foreach (Subscription s in snapshot)
            {
                if (!InScope(s.WorkItem, workItem, scope))
                    continue;
                object[] args = new object[] { sender, e };
                if (s.Context != null && s.ThreadId != Thread.CurrentThread.ManagedThreadId)
                {
                    Exception error = null;
                    s.Context.Send(delegate
                    {
                        try { Reflect.Call(s.Method, s.Subscriber, args); }
                        catch (Exception ex) { error = ex; }
                    }, null);
                    if (error != null)
                        ExceptionDispatchInfo.Capture(error).Throw();
                }
                else
                    Reflect.Call(s.Method, s.Subscriber, args);
            }
        }

        private static bool InScope(WorkItem subscriber, WorkItem publisher, PublicationScope scope)
        {
            if (scope == PublicationScope.Global)
                return true;
            if (scope == PublicationScope.WorkItem)
                return subscriber == publisher;
            for (WorkItem w = subscriber; w != null; w = w.Parent)
                if (w == publisher)
                    return true;
            return false;
        }
    }

    // Sits on a published event and forwards each raise to the topic.
    internal class PublicationRelay
    {
        internal static readonly MethodInfo HandleMethod = typeof(PublicationRelay).GetMethod("Handle");

        private readonly string topic;
        private readonly WorkItem workItem;
        private readonly PublicationScope scope;

        internal PublicationRelay(string topic, WorkItem workItem, PublicationScope scope)
        {
            this.topic = topic;
            this.workItem = workItem;
            this.scope = scope;
        }

        public void Handle(object sender, EventArgs e)
        {
            workItem.EventTopics[topic].Fire(sender, e, workItem, scope);
        }
    }
}
