// Part of the stand-in for the Symenex coordinator Windows service (see Program.cs).
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CoordinatorService
{
    /// <summary>
    /// The routing core of the coordinator stand-in, the base of the services of both contracts:
    /// it records which session subscribed to which (application, operation) pair and hands data
    /// to those sessions through their callbacks. Its state is shared by all sessions of a
    /// contract.
    /// </summary>
    public abstract class Router<TCallback, TApplication, TOperation>
    {
        private class Subscription
        {
            public InstanceContext Session;
            public TCallback Callback;
            public TApplication Application;
            public TOperation Operation;
        }

        private static readonly List<Subscription> Subscriptions = new List<Subscription>();
        private readonly TApplication _allApplications;

        protected Router(TApplication allApplications)
        {
            _allApplications = allApplications;
        }

        public void Subscribe(TApplication application, TOperation operation)
        {
            InstanceContext session = OperationContext.Current.InstanceContext;
            lock (Subscriptions)
            {
                if (Subscriptions.Exists(s => s.Session == session) == false)
                {
                    session.Closed += (sender, e) => RemoveSession(session);
                    session.Faulted += (sender, e) => RemoveSession(session);
                }
                if (Subscriptions.Exists(s => s.Session == session && Matches(s, application, operation)) == false)
                {
                    Subscriptions.Add(new Subscription
                    {
                        Session = session,
                        Callback = OperationContext.Current.GetCallbackChannel<TCallback>(),
                        Application = application,
                        Operation = operation
                    });
                }
            }
        }

        public void Unsubscribe(TApplication application, TOperation operation)
        {
            InstanceContext session = OperationContext.Current.InstanceContext;
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => s.Session == session && Matches(s, application, operation));
            }
        }

        public void UnsubscribeAll()
        {
            RemoveSession(OperationContext.Current.InstanceContext);
        }

        /// <summary>
        /// Posts to every session subscribed to the operation and to the application, or to all
        /// applications. A session whose callback fails loses its subscriptions.
        /// </summary>
        protected void Route(TApplication application, TOperation operation, Action<TCallback> post)
        {
            List<Subscription> targets;
            lock (Subscriptions)
            {
                targets = Subscriptions.FindAll(s =>
                    Matches(s, application, operation) || Matches(s, _allApplications, operation));
            }
            foreach (Subscription target in targets)
            {
                try
                {
                    post(target.Callback);
                }
                catch (Exception)
                {
                    RemoveSession(target.Session);
                }
            }
        }

        private static bool Matches(Subscription subscription, TApplication application, TOperation operation)
        {
            return EqualityComparer<TApplication>.Default.Equals(subscription.Application, application) &&
                EqualityComparer<TOperation>.Default.Equals(subscription.Operation, operation);
        }

        private static void RemoveSession(InstanceContext session)
        {
            lock (Subscriptions)
            {
                Subscriptions.RemoveAll(s => s.Session == session);
            }
        }
    }
}
