using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;

using Symenex.Service.Coordinator;
using Symenex.Service.Coordinator.CoordinatorService;
using Xunit;

namespace Symenex.Coordinator.Tests
{
    /// <summary>
    /// Putting these tests in the Coordinator collection gives them the same fixture and the same
    /// one-after-another order as the other library's tests.
    /// </summary>
    [Collection("Coordinator")]
    public class ServiceCoordinatorClientTests
    {
        private readonly CoordinatorStandIn _standIn;

        public ServiceCoordinatorClientTests(CoordinatorStandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void SubscribeStartsTheStoppedServiceThroughTheServiceController()
        {
            _standIn.Stop();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient client = Listener(inbox);

            // A service that does not reach Running in time leaves the client offline.
            string service = Path.Combine(Environment.GetEnvironmentVariable(ServiceController.ServicesFolderVariable), CoordinatorClient.COORDINATOR_SERVICE_NAME);
            // The fixture's command is kept so it can be written back.
            string command = File.ReadAllText(service);
            // sleep prints no line, so the stub controller never reports the service Running, and
            // Subscribe gives up with false.
            File.WriteAllText(service, "exec sleep 15\n");
            try
            {
                Assert.False(client.Subscribe(Application.EE, Operation.Add));
            }
            finally
            {
                File.WriteAllText(service, command);
            }

            Assert.True(client.Subscribe(Application.EE, Operation.Add));
            Send(client, Application.EE, Operation.Add);
            Assert.NotNull(CoordinatorStandIn.Next(inbox));
            _standIn.Stop();
        }

        [Fact]
        public void EveryCallFailsAtOnceWhenTheServiceIsNotInstalled()
        {
            _standIn.Start();
            CoordinatorClient.ServiceExists = false;
            try
            {
                CoordinatorClient client = new CoordinatorClient();
                int stateChanges = 0;
                client.CoordinatorServiceStateChanged += (sender, online) => stateChanges++;
                CoordinatorData data = Data(Application.EE, Operation.Add, "x");

                // Every call returns false, and no state change is raised.
                Assert.False(client.Subscribe(Application.EE, Operation.Add));
                Assert.False(client.SendCoordinatorEvent(ref data));
                Assert.False(client.Unsubscribe(Application.EE, Operation.Add));
                Assert.False(client.UnsubscribeAll());
                Assert.Equal(0, stateChanges);
            }
            finally
            {
                CoordinatorClient.ServiceExists = true;
            }
        }

        [Fact]
        public void SubscribeGoesOnlineOnceAndReceivesEventsOfItsPair()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            List<bool> states = new List<bool>();
            CoordinatorClient client = Listener(inbox);
            client.CoordinatorServiceStateChanged += (sender, online) => states.Add(online);

            Assert.True(client.Subscribe(Application.Tools, Operation.Add));
            Assert.True(client.Subscribe(Application.Tools, Operation.Get));
            // Two Subscribes give one true state change.
            Assert.Equal(new[] { true }, states);
            CoordinatorData data = Data(Application.Tools, Operation.Add, "a", "b");
            // Sent to the client's own pair, so the event comes back to it.
            Assert.True(client.SendCoordinatorEvent(ref data));
            CoordinatorData arrived = CoordinatorStandIn.Next(inbox);
            Assert.Equal("tests", arrived.SourceId);
            Assert.Equal(new[] { "a", "b" }, arrived.Data);
        }

        [Fact]
        public void SendCoordinatorEventRepliesAndReachesOnlyTheTargetPair()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> targetInbox = new BlockingCollection<CoordinatorData>();
            BlockingCollection<CoordinatorData> otherInbox = new BlockingCollection<CoordinatorData>();
            // The other two listeners each differ from the target pair in one part, and both feed
            // otherInbox.
            Subscribed(Listener(targetInbox), Application.Compare, Operation.Set);
            Subscribed(Listener(otherInbox), Application.Tools, Operation.Set);
            Subscribed(Listener(otherInbox), Application.Compare, Operation.Get);

            CoordinatorData sent = Data(Application.Compare, Operation.Set, "x");
            CoordinatorData data = sent;
            Assert.True(new CoordinatorClient().SendCoordinatorEvent(ref data));
            // The reply replaces data with another object that holds the same items.
            Assert.NotSame(sent, data);
            Assert.Equal(new[] { "x" }, data.Data);
            Assert.Equal(new[] { "x" }, CoordinatorStandIn.Next(targetInbox).Data);
            Assert.Null(CoordinatorStandIn.Next(otherInbox, 500));
        }

        [Fact]
        public void UnsubscribeAndUnsubscribeAllStopDeliveries()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient sender = new CoordinatorClient();
            CoordinatorClient listener = Listener(inbox);
            Subscribed(listener, Application.A02, Operation.Update);
            Subscribed(listener, Application.A02, Operation.Delete);

            // Sync after each unsubscribe, so the one-way call is handled before sender posts.
            Assert.True(listener.Unsubscribe(Application.A02, Operation.Update));
            Sync(listener);
            Send(sender, Application.A02, Operation.Update);
            Send(sender, Application.A02, Operation.Delete);
            // Update is no longer delivered; Delete is delivered once.
            Assert.Equal(Operation.Delete, CoordinatorStandIn.Next(inbox).TargetOperation);
            Assert.Null(CoordinatorStandIn.Next(inbox, 500));

            Assert.True(listener.UnsubscribeAll());
            Sync(listener);
            Send(sender, Application.A02, Operation.Delete);
            Assert.Null(CoordinatorStandIn.Next(inbox, 500));

            // A later fault replays no pair that was unsubscribed.
            CoordinatorStandIn.Fault(Proxy(listener).InnerChannel);
            // The send after the fault still succeeds, and nothing reaches the listener.
            Sync(listener);
            Send(sender, Application.A02, Operation.Delete);
            Assert.Null(CoordinatorStandIn.Next(inbox, 500));
        }

        [Fact]
        public void CloseCommunicationClosesTheProxyAndSubscribeConnectsAgain()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient listener = Listener(inbox);
            Subscribed(listener, Application.Metadata, Operation.Delete);
            CoordinatorServiceClient proxy = Proxy(listener);
            // The proxy read before the call ends Closed.
            listener.CloseCommunication();
            Assert.Equal(CommunicationState.Closed, proxy.State);

            Subscribed(listener, Application.Metadata, Operation.Delete);
            // Subscribing after the close makes a new proxy, and its pair receives again.
            Assert.NotSame(proxy, Proxy(listener));
            Send(new CoordinatorClient(), Application.Metadata, Operation.Delete);
            Assert.NotNull(CoordinatorStandIn.Next(inbox));
        }

        [Fact]
        public void AfterAFaultEverySubscriptionIsReplayedOnANewProxy()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient listener = Listener(inbox);
            Subscribed(listener, Application.IQ, Operation.Set);
            CoordinatorServiceClient faulted = Proxy(listener);

            CoordinatorStandIn.Fault(faulted.InnerChannel);

            // The proxy is replaced by the time Fault returns, and the client stays online.
            Assert.NotSame(faulted, Proxy(listener));
            Assert.True(listener.OnLine);
            // Lets the replayed one-way Subscribe be handled before the other client sends.
            Sync(listener);
            Send(new CoordinatorClient(), Application.IQ, Operation.Set);
            Assert.NotNull(CoordinatorStandIn.Next(inbox));
        }

        private static CoordinatorServiceClient Proxy(CoordinatorClient client)
        {
            // Reads this library's private _client field; if the field is renamed, GetField gives
            // null and the test fails.
            return (CoordinatorServiceClient)typeof(CoordinatorClient).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        }

        private static CoordinatorClient Listener(BlockingCollection<CoordinatorData> inbox)
        {
            CoordinatorClient client = new CoordinatorClient();
            // Deliveries can arrive on other threads, so they go into a thread-safe
            // BlockingCollection.
            client.CoordinatorCommunicate += (sender, data) => inbox.Add(data);
            return client;
        }

        private static CoordinatorData Data(Application application, Operation operation, params string[] items)
        {
            return new CoordinatorData { SourceId = "tests", TargetApplication = application, TargetOperation = operation, Data = items.ToList() };
        }

        private static void Send(CoordinatorClient sender, Application application, Operation operation)
        {
            CoordinatorData data = Data(application, operation, operation.ToString());
            // The single data item is the operation's name.
            Assert.True(sender.SendCoordinatorEvent(ref data));
        }

        /// <summary>
        /// Subscribe is one-way; a request-reply call on the same session returns only after the
        /// service has handled it.
        /// </summary>
        private static void Subscribed(CoordinatorClient client, Application application, Operation operation)
        {
            Assert.True(client.Subscribe(application, operation));
            Sync(client);
        }

        private static void Sync(CoordinatorClient client)
        {
            // No test here subscribes to None/None, so this send matters only for its reply.
            Send(client, Application.None, Operation.None);
        }
    }
}
