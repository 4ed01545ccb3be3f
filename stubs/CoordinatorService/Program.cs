// Stand-in for the Symenex coordinator Windows service, which is not part of this project. It
// hosts both clients' service contracts over netTcpBinding on localhost, at the addresses in its
// App.config, prints one line once it listens and runs until it is stopped.
using System;
using System.ServiceModel;
using System.Threading;

namespace CoordinatorService
{
    public static class Program
    {
        public static void Main()
        {
            ServiceHost clientHost = new ServiceHost(typeof(ClientCoordinator));
            ServiceHost serviceHost = new ServiceHost(typeof(ServiceCoordinator));
            clientHost.Open();
            serviceHost.Open();
            Console.WriteLine("Coordinator stand-in listening on {0} and {1}",
                clientHost.Description.Endpoints[0].Address, serviceHost.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
