// Part of the stand-in for the Symenex coordinator Windows service (see Program.cs).
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace CoordinatorService
{
    /// <summary>
    /// The routing core of the coordinator stand-in, shared by both contracts: it records which
    /// session subscribed to which (application, operation) pair and hands data to those sessions
    /// through their callbacks.
    /// </summary>
    public class Router<TCallback, TApplication, TOperation>
    {
        private class Subscription
        {
            public InstanceContext Session;
            public TCallback Callback;
            public TApplication Application;
            public TOperation Operation;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private readonly TApplication _allApplications;

        public Router(TApplication allApplications)
        {
            _allApplications = allApplications;
        }

        public void Subscribe(TApplication application, TOperation operation)
        {
            InstanceContext session = OperationContext.Current.InstanceContext;
            lock (_subscriptions)
            {
                if (_subscriptions.Exists(s => s.Session == session) == false)
                {
                    session.Closed += (sender, e) => RemoveSession(session);
                    session.Faulted += (sender, e) => RemoveSession(session);
                }
                if (_subscriptions.Exists(s => s.Session == session && Matches(s, application, operation)) == false)
                {
                    _subscriptions.Add(new Subscription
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
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Session == session && Matches(s, application, operation));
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
        public void Route(TApplication application, TOperation operation, Action<TCallback> post)
        {
            List<Subscription> targets;
            lock (_subscriptions)
            {
                targets = _subscriptions.FindAll(s =>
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

        private void RemoveSession(InstanceContext session)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Session == session);
            }
        }
    }
}
