// Subscribes a coordinator client to the application and operation given on the command line,
// sends one CoordinatorData with the remaining arguments as its data items to that pair, and
// prints what arrives and the reply.
using System;
using System.Linq;
using System.Threading;

using Symenex.Coordinator.Client;
using Symenex.Coordinator.Client.CoordinatorService;

namespace CoordinatorExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: CoordinatorExample.exe <application> <operation> [data ...]");
                return 2;
            }
            Application application = (Application)Enum.Parse(typeof(Application), args[0]);
            Operation operation = (Operation)Enum.Parse(typeof(Operation), args[1]);

            // The client is not closed: under Mono closing a duplex proxy waits out its one-minute
            // close timeout.
            CoordinatorClient client = new CoordinatorClient();
            ManualResetEvent arrived = new ManualResetEvent(false);
            client.CoordinatorCommunicate += (sender, data) =>
            {
                Console.WriteLine("Symenex.Coordinator.Client received from {0}: {1}", data.SourceId, string.Join(" ", data.Data));
                arrived.Set();
            };
            if (client.Subscribe(application, operation) == false)
            {
                Console.WriteLine("Symenex.Coordinator.Client is offline");
                return 1;
            }
            CoordinatorData coordinatorData = new CoordinatorData
            {
                SourceId = "CoordinatorExample",
                TargetApplication = application,
                TargetOperation = operation,
                Data = args.Skip(2).ToList()
            };
            bool sent = client.SendCoordinatorEvent(ref coordinatorData);
            arrived.WaitOne(5000);
            Console.WriteLine("Symenex.Coordinator.Client reply ({0}): {1}", sent, string.Join(" ", coordinatorData.Data));
            return 0;
        }
    }
}
