// Subscribes a client of each library to the application and operation given on the command
// line, sends one CoordinatorData with the remaining arguments as its data items to that pair, and
// prints what arrives and the reply. The clients are not closed: under Mono closing a duplex proxy
// waits out its one-minute close timeout.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Client = Symenex.Coordinator.Client;
using Service = Symenex.Service.Coordinator;

namespace CoordinatorExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than two arguments it prints the usage and returns 2, which keeps a usage
            // error apart from the 1 that a failed send gives.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: CoordinatorExample.exe <application> <operation> [data ...]");
                return 2;
            }
            // Every argument after the application and operation becomes a data item, in order;
            // with exactly two arguments both clients send an empty list.
            List<string> items = args.Skip(2).ToList();
            // Each library has its own Application and Operation enums, so the same two names are
            // parsed once per library; Enum.Parse throws on a name its enum lacks, which ends the
            // program before that library's client runs.
            bool coordinatorClient = RunCoordinatorClient(
                (Client.CoordinatorService.Application)Enum.Parse(typeof(Client.CoordinatorService.Application), args[0]),
                (Client.CoordinatorService.Operation)Enum.Parse(typeof(Client.CoordinatorService.Operation), args[1]),
                items);
            // Both results are computed before they are combined, so the service library is still
            // tried when the first client was offline or its send failed.
            bool serviceClient = RunServiceClient(
                (Service.CoordinatorService.Application)Enum.Parse(typeof(Service.CoordinatorService.Application), args[0]),
                (Service.CoordinatorService.Operation)Enum.Parse(typeof(Service.CoordinatorService.Operation), args[1]),
                items);
            return coordinatorClient && serviceClient ? 0 : 1;
        }

        private static bool RunCoordinatorClient(Client.CoordinatorService.Application application, Client.CoordinatorService.Operation operation, List<string> items)
        {
            Client.CoordinatorClient client = new Client.CoordinatorClient();
            // Starts unset; Received sets it on a delivery so that the wait after sending can end
            // early.
            ManualResetEvent arrived = new ManualResetEvent(false);
            // The handler is attached before subscribing and sending, so the event this client
            // sends to its own pair is printed when it comes back.
            client.CoordinatorCommunicate += (sender, data) => Received("Symenex.Coordinator.Client", data.SourceId, data.Data, arrived);
            // A false Subscribe means no connection: nothing is sent and this run counts as
            // failed.
            if (client.Subscribe(application, operation) == false)
            {
                Console.WriteLine("Symenex.Coordinator.Client is offline");
                return false;
            }
            Client.CoordinatorService.CoordinatorData coordinatorData = new Client.CoordinatorService.CoordinatorData
            {
                SourceId = "CoordinatorExample",
                TargetApplication = application,
                TargetOperation = operation,
                Data = items
            };
            // coordinatorData goes by reference, so after the call it holds what the service
            // returned, and the reply line prints that.
            bool sent = client.SendCoordinatorEvent(ref coordinatorData);
            // Waits at most 5000 ms; the result is ignored, so a delivery that never comes leaves
            // only its own line unprinted.
            arrived.WaitOne(5000);
            Console.WriteLine("Symenex.Coordinator.Client reply ({0}): {1}", sent, string.Join(" ", coordinatorData.Data));
            return sent;
        }

        /// <summary>
        /// Same steps as RunCoordinatorClient, with the service library's types.
        /// </summary>
        private static bool RunServiceClient(Service.CoordinatorService.Application application, Service.CoordinatorService.Operation operation, List<string> items)
        {
            Service.CoordinatorClient client = new Service.CoordinatorClient();
            ManualResetEvent arrived = new ManualResetEvent(false);
            client.CoordinatorCommunicate += (sender, data) => Received("Symenex.Service.Coordinator", data.SourceId, data.Data, arrived);
            if (client.Subscribe(application, operation) == false)
            {
                Console.WriteLine("Symenex.Service.Coordinator is offline");
                return false;
            }
            Service.CoordinatorService.CoordinatorData coordinatorData = new Service.CoordinatorService.CoordinatorData
            {
                SourceId = "CoordinatorExample",
                TargetApplication = application,
                TargetOperation = operation,
                Data = items
            };
            bool sent = client.SendCoordinatorEvent(ref coordinatorData);
            arrived.WaitOne(5000);
            Console.WriteLine("Symenex.Service.Coordinator reply ({0}): {1}", sent, string.Join(" ", coordinatorData.Data));
            return sent;
        }

        /// <summary>
        /// Runs once per delivery; setting an event that is already set changes nothing.
        /// </summary>
        private static void Received(string library, string sourceId, List<string> data, ManualResetEvent arrived)
        {
            Console.WriteLine("{0} received from {1}: {2}", library, sourceId, string.Join(" ", data));
            arrived.Set();
        }
    }
}
