/*
 * Defines the two handler signatures for CoordinatorClient's events: one passes CoordinatorData
 * posted by the service, the other the new online status.
 */
using Symenex.Service.Coordinator.CoordinatorService;

namespace Symenex.Service.Coordinator
{
    public class CoordinatorClientDelegates
    {
        public CoordinatorClientDelegates()
        {
        }
        public delegate void CoordinatorCommunicationEvent(object sender, CoordinatorData e);
        public delegate void StatusBoleanChangedEvent(object sender, bool e);
    }
}
