using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

using static Symenex.Coordinator.Client.CoordinatorClientDelegates;
using Symenex.Coordinator.Client.CoordinatorService;

namespace Symenex.Coordinator.Client
{
    public partial class CoordinatorClient : ICoordinatorServiceCallback, IDisposable
    {
        /// <summary>
        /// The connection is opened lazily by the first Subscribe or SendCoordinatorEvent, so a new
        /// instance always starts offline.
        /// </summary>
        public CoordinatorClient()
        {
            OnLine = false;
        }

        /// <summary>
        /// Closes gracefully when possible and aborts otherwise, then drops the proxy so the next
        /// call builds a fresh one.
        /// </summary>
        public void CloseCommunication()
        {
            if(_client != null)
            {
                try
                {
                    if (
                        _client.State == CommunicationState.Opened ||
                        _client.State == CommunicationState.Opening)
                    {
                        _client.Close();
                    }
                    else if (_client.State == CommunicationState.Faulted)
                    {
                        _client.Abort();
                    }
                }
                catch (Exception)
                {
                    // Close can throw on a broken channel; Abort tears it down without waiting for
                    // the service.
                    _client.Abort();
                }
                // A faulted or closed proxy is not disposed, because Dispose on a communication
                // object tries Close, which throws on a faulted proxy and, under Mono, runs the
                // close again on a closed one. A proxy aborted above is closed, so it is skipped
                // too.
                if (_client.State != CommunicationState.Faulted && _client.State != CommunicationState.Closed)
                {
                    (_client as IDisposable)?.Dispose();
                }
                _client = null;
            }
        }   

        /// <summary>
        /// Callback entry point invoked by the service through the InstanceContext; it only
        /// forwards the data to CoordinatorCommunicate subscribers.
        /// </summary>
        public void PostCoordinatorEvent(ref CoordinatorData coordinatorData)
        {
            if(CoordinatorCommunicate != null)
            {
                CoordinatorCommunicate(this, coordinatorData);
            }
        }
    }

    public class CoordinatorClientDelegates
    {
        public delegate void StatusBoleanChangedEvent(object sender, bool e);
        public delegate void CoordinatorCommunicationEvent(object sender, CoordinatorData e);

    }
}
