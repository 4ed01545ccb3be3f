/*
 * Holds the state that the CoordinatorClient parts share: the current proxy, the OnLine flag, both
 * public events, the dispose guard and the subscription history.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

using static Symenex.Coordinator.Client.CoordinatorClientDelegates;
using Symenex.Coordinator.Client.CoordinatorService;

namespace Symenex.Coordinator.Client
{
    public partial class CoordinatorClient : ICoordinatorServiceCallback
    {
        public event StatusBoleanChangedEvent CoordinatorServiceStateChanged;

        public event CoordinatorCommunicationEvent CoordinatorCommunicate;
        public bool OnLine { get; set; }

        private CoordinatorServiceClient _client;
        private bool _disposed = false;

        #region private dictionary
        /// <summary>
        /// Maps each application to its subscribed operations; each operation is its own key and
        /// value, so the inner dictionary acts as a set.
        /// </summary>
        private Dictionary<Application, Dictionary<Operation, Operation>> _dictionarySubscribeHistory 
            = new Dictionary<Application, Dictionary<Operation, Operation>>();
        #endregion
    }
}
