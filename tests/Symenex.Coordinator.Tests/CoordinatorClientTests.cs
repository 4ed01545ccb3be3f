using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

using Symenex.Coordinator.Client;
using Symenex.Coordinator.Client.CoordinatorService;
using Xunit;

namespace Symenex.Coordinator.Tests
{
    // Under Mono, closing a duplex proxy waits out its one-minute close timeout, so only the test
    // of CloseCommunication and Dispose closes its clients; the others end with the stand-in.
    [Collection("Coordinator")]
    public class CoordinatorClientTests
    {
        private readonly CoordinatorStandIn _standIn;

        public CoordinatorClientTests(CoordinatorStandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void EveryCallFailsWhileNoServiceIsReachable()
        {
            _standIn.Stop();
            CoordinatorClient client = new CoordinatorClient();
            int stateChanges = 0;
            client.CoordinatorServiceStateChanged += (sender, online) => stateChanges++;
            CoordinatorData data = Data(Application.EE, Operation.Add, "x");

            // Each call reports failure with false instead of throwing, and since the client never
            // connects, no state change is raised.
            Assert.False(client.Subscribe(Application.EE, Operation.Add));
            Assert.False(client.SendCoordinatorEvent(ref data));
            Assert.False(client.Unsubscribe(Application.EE, Operation.Add));
            Assert.False(client.UnsubscribeAll());
            Assert.Equal(0, stateChanges);
        }

        [Fact]
        public void SubscribeGoesOnlineOnceAndReceivesEventsOfItsPair()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            List<bool> states = new List<bool>();
            CoordinatorClient client = Listener(inbox);
            client.CoordinatorServiceStateChanged += (sender, online) => states.Add(online);

            // Only the first Subscribe brings the client online; the second uses the same
            // connection, so exactly one true is recorded.
            Assert.True(client.Subscribe(Application.EE, Operation.Add));
            Assert.True(client.Subscribe(Application.EE, Operation.Get));
            Assert.Equal(new[] { true }, states);
            CoordinatorData data = Data(Application.EE, Operation.Add, "a", "b");
            // The client subscribed to EE/Add itself, so its own event comes back to it.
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
            // Of the other two listeners, one differs from the target pair only in application and
            // the other only in operation; both feed otherInbox, which must stay empty.
            Subscribed(Listener(targetInbox), Application.Compare, Operation.Set);
            Subscribed(Listener(otherInbox), Application.Tools, Operation.Set);
            Subscribed(Listener(otherInbox), Application.Compare, Operation.Get);

            CoordinatorData sent = Data(Application.Compare, Operation.Set, "x");
            CoordinatorData data = sent;
            // This sending client never subscribed, so sending needs no subscription.
            Assert.True(new CoordinatorClient().SendCoordinatorEvent(ref data));
            // After the call, data is a different object built from the reply, with the same items
            // that were sent.
            Assert.NotSame(sent, data);
            Assert.Equal(new[] { "x" }, data.Data);
            Assert.Equal(new[] { "x" }, CoordinatorStandIn.Next(targetInbox).Data);
            // Waits only 500 ms and expects null.
            Assert.Null(CoordinatorStandIn.Next(otherInbox, 500));
        }

        [Fact]
        public void UnsubscribeAndUnsubscribeAllStopDeliveries()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient sender = new CoordinatorClient();
            CoordinatorClient listener = Listener(inbox);
            Subscribed(listener, Application.A01, Operation.Update);
            Subscribed(listener, Application.A01, Operation.Delete);

            // Removes only the Update pair; Sync ensures the service handled it before sender
            // posts.
            Assert.True(listener.Unsubscribe(Application.A01, Operation.Update));
            Sync(listener);
            Send(sender, Application.A01, Operation.Update);
            Send(sender, Application.A01, Operation.Delete);
            // Only Delete comes through, and nothing follows it.
            Assert.Equal(Operation.Delete, CoordinatorStandIn.Next(inbox).TargetOperation);
            Assert.Null(CoordinatorStandIn.Next(inbox, 500));

            // Drops the remaining Delete pair as well.
            Assert.True(listener.UnsubscribeAll());
            Sync(listener);
            Send(sender, Application.A01, Operation.Delete);
            Assert.Null(CoordinatorStandIn.Next(inbox, 500));

            // A later fault replays no pair that was unsubscribed.
            CoordinatorStandIn.Fault(Proxy(listener).InnerChannel);
            // The send after the fault must still succeed, while the listener, which holds no
            // pairs, gets nothing.
            Sync(listener);
            Send(sender, Application.A01, Operation.Delete);
            Assert.Null(CoordinatorStandIn.Next(inbox, 500));
        }

        [Fact]
        public void AfterAFaultEverySubscriptionIsReplayedOnANewProxy()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient listener = Listener(inbox);
            Subscribed(listener, Application.IQ, Operation.Get);
            // Kept so it can be compared with the proxy that the client holds after the fault.
            CoordinatorServiceClient faulted = Proxy(listener);

            CoordinatorStandIn.Fault(faulted.InnerChannel);

            // The client has swapped in a new proxy by the time Fault returns, with no call made
            // in between, and it stays online.
            Assert.NotSame(faulted, Proxy(listener));
            Assert.True(listener.OnLine);
            // Lets the one-way Subscribe replayed on the new proxy be handled before the other
            // client sends.
            Sync(listener);
            Send(new CoordinatorClient(), Application.IQ, Operation.Get);
            Assert.NotNull(CoordinatorStandIn.Next(inbox));
        }

        [Fact]
        public void CloseCommunicationAndDisposeCloseTheProxyAndSubscribeConnectsAgain()
        {
            _standIn.Start();
            BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
            CoordinatorClient listener = Listener(inbox);
            Subscribed(listener, Application.Metadata, Operation.Update);
            CoordinatorServiceClient proxy = Proxy(listener);
            // The proxy read before the call ends Closed.
            listener.CloseCommunication();
            Assert.Equal(CommunicationState.Closed, proxy.State);

            // Subscribing after the close connects again; the new proxy is read so that Dispose
            // can be checked on it.
            Subscribed(listener, Application.Metadata, Operation.Update);
            proxy = Proxy(listener);
            listener.Dispose();
            Assert.Equal(CommunicationState.Closed, proxy.State);

            // The client still works after Dispose: a third Subscribe connects, and its pair
            // receives.
            Subscribed(listener, Application.Metadata, Operation.Update);
            Send(new CoordinatorClient(), Application.Metadata, Operation.Update);
            Assert.NotNull(CoordinatorStandIn.Next(inbox));

            // With nothing to replay, a faulted proxy stays in place until both calls abort it.
            CoordinatorClient sender = new CoordinatorClient();
            // A client with no subscriptions gets its proxy through Sync's send.
            Sync(sender);
            proxy = Proxy(sender);
            CoordinatorStandIn.Fault(proxy.InnerChannel);
            sender.CloseCommunication();
            Assert.Equal(CommunicationState.Closed, proxy.State);
            // Sync connects again after the close, which gives a fresh proxy to fault for the
            // Dispose case.
            Sync(sender);
            proxy = Proxy(sender);
            CoordinatorStandIn.Fault(proxy.InnerChannel);
            sender.Dispose();
            Assert.Equal(CommunicationState.Closed, proxy.State);
        }

        [Fact]
        public void ResolveBindingTakesTheEndpointsNamedBindingConfiguration()
        {
            _standIn.Start();
            // The client assembly's own config file, next to its DLL; its text is kept so it can
            // be written back.
            string path = new System.Uri(typeof(CoordinatorClient).Assembly.CodeBase).LocalPath + ".config";
            string shipped = File.ReadAllText(path);
            // Two netTcp bindings, with Secured listed first, and an endpoint that names Plain:
            // the Binding.Name check shows that the endpoint's named configuration is used, not
            // the first binding listed.
            File.WriteAllText(path,
                "<configuration><system.serviceModel><bindings><netTcpBinding>" +
                "<binding name=\"Secured\"><security mode=\"Transport\" /></binding>" +
                "<binding name=\"Plain\"><security mode=\"None\" /></binding>" +
                "</netTcpBinding></bindings><client>" +
                "<endpoint address=\"net.tcp://localhost:8710/SymenexCoordinatorService/\" binding=\"netTcpBinding\" bindingConfiguration=\"Plain\" contract=\"CoordinatorService.ICoordinatorService\" />" +
                "</client></system.serviceModel></configuration>");
            try
            {
                BlockingCollection<CoordinatorData> inbox = new BlockingCollection<CoordinatorData>();
                CoordinatorClient listener = Listener(inbox);
                Assert.True(listener.Subscribe(Application.A05, Operation.Add));
                Assert.Equal("Plain", Proxy(listener).Endpoint.Binding.Name);
                Send(listener, Application.A05, Operation.Add);
                Assert.NotNull(CoordinatorStandIn.Next(inbox));
            }
            finally
            {
                // Restores the shipped config even when an assertion failed, so that later tests
                // read it.
                File.WriteAllText(path, shipped);
            }
        }

        private static CoordinatorServiceClient Proxy(CoordinatorClient client)
        {
            // If the field is renamed, GetField gives null and the test fails with a
            // NullReferenceException.
            return (CoordinatorServiceClient)typeof(CoordinatorClient).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        }

        private static CoordinatorClient Listener(BlockingCollection<CoordinatorData> inbox)
        {
            CoordinatorClient client = new CoordinatorClient();
            // Callbacks can arrive on other threads, so deliveries go into a thread-safe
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
            // The single data item is the operation's name, for example "Delete".
            CoordinatorData data = Data(application, operation, operation.ToString());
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
            // No test here subscribes to None/None, so this send reaches no inbox; only its reply
            // matters.
            Send(client, Application.None, Operation.None);
        }
    }
}
