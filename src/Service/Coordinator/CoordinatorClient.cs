using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.Configuration;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using System.Threading;

using Symenex.Service.Coordinator.CoordinatorService;

namespace Symenex.Service.Coordinator
{
	public class CoordinatorClient : ICoordinatorServiceCallback
    {
        /// <summary>
        /// How long to wait for the service to start
        /// </summary>
        public const int SERVICE_START_TIMEOUT = 10000;

        /// <summary>
        /// Text name of the Symenex Coordinator Windows service
        /// </summary>
        public const string COORDINATOR_SERVICE_NAME = "Symenex Coordinator";

		/// <summary>
		/// Socket events for online/offline status transations
		/// </summary>
		public event CoordinatorClientDelegates.StatusBoleanChangedEvent CoordinatorServiceStateChanged;

		/// <summary>
		/// Raised when the coordinator service posts data to this client.
		/// </summary>
		public event CoordinatorClientDelegates.CoordinatorCommunicationEvent CoordinatorCommunicate;

		private CoordinatorServiceClient _client;

		/// <summary>
		/// True while communication with the coordinator service is established.
		/// </summary>
		public bool OnLine { get; set; }

        /// <summary>
        /// When the CoordinatorClient starts this boolean property is set to
        /// indicate whether the Symenex Coordinator service is available/installed.
        /// </summary>
        public static bool ServiceExists { get; set; }

        /// <summary>
        /// Returns true only when a usable, opened client ends up in the ref argument. When the
        /// service is not installed it returns false at once and never touches the service
        /// controller.
        /// </summary>
        private bool OpenConnection(ref CoordinatorServiceClient client)
        {
            if (!ServiceExists) return false;
            bool open = true;
            // The first attempt reuses an existing live channel or opens a new one. The service is
            // started only when this attempt leaves the client null.
            GetClientObject(ref client);
            if (client == null)
            {
                try
                {
                    // ServiceController throws InvalidOperationException when the service cannot
                    // be queried or started, and WaitForStatus throws its TimeoutException when the
                    // service does not reach Running in time. Both cases are reported as offline.
                    using (ServiceController sc = new ServiceController(COORDINATOR_SERVICE_NAME))
                    {
                        // Only a Stopped service is started. A service in StartPending or another
                        // transitional state is not waited on, so the retry below may still fail.
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            sc.Start();
                            // Blocks the caller for up to SERVICE_START_TIMEOUT (10000 ms, so 10
                            // seconds) while the service comes up.
                            sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(SERVICE_START_TIMEOUT));
                        }
                    }
                    GetClientObject(ref client);
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    return false;
                }
                if (client == null)
                {
                    open = false;
                }
            }
            return open;
        }

        /// <summary>
        /// Leaves the client unchanged while its channel is still usable. Otherwise it rebuilds the
        /// channel from the assembly's .config file, or from built-in named-pipe defaults when that
        /// file is absent. Any exception sets the client to null, so callers only need to test for
        /// null.
        /// </summary>
        private void GetClientObject(ref CoordinatorServiceClient client)
        {
            try
            {
                if (client != null)
                {
                    // Waits for Closing to finish, because a closing channel cannot be reused.
                    // Once it settles to Closed, it is replaced below.
                    if (client.State == CommunicationState.Closing)
                    {
                        while (client.State == CommunicationState.Closing) Thread.Sleep(50);
                    }
                    if (client.State == CommunicationState.Faulted)
                    {
                        client = null;
                    }
                    else if (client.State == CommunicationState.Closed)
                    {
                        client = null;
                    }
                }
                
                // if a configuration file exists then get the binding from it
                if (client == null)
                {
                    // The config file sits beside this library's own assembly, not the host
                    // executable, so each client DLL reads its own file.
                    string path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath + ".config";
                    if (File.Exists(path))
                    {
                        EndpointAddress endpointAddress;
						// Returns null when the config has no client endpoint or no configured
						// binding whose type matches that endpoint. In that case the client stays
						// null, with no fallback to the defaults.
						Binding binding = ResolveBinding(path, out endpointAddress);
                        if (binding != null)
                        {
							client = new CoordinatorServiceClient(new InstanceContext(this), binding, endpointAddress);
                            // Only the first endpointBehaviors entry in the config is applied. Any
                            // behavior of the same type is removed first, because the behavior
                            // collection holds at most one instance per type.
                            IEnumerable<IEndpointBehavior> endPointBehavior = GetEndpointBehaviors(GetBehaviorsSection(GetServiceModel(path)));
                            foreach (IEndpointBehavior behavior in endPointBehavior)
                            {
                                if (client.Endpoint.Behaviors.Contains(behavior.GetType())) client.Endpoint.Behaviors.Remove(behavior.GetType());
                                client.Endpoint.Behaviors.Add(behavior);
                            }
                        }
                        else
                        {
                            client = null;
                        }
                    }
                        // otherwise we will assume the default setting for the NetNamedPipeClient. This aids in development.
                    else
                    {
                        // These defaults are used only when no config file exists. The quotas
                        // allow messages of up to 20000000 bytes, with arrays limited to 2000000
                        // elements, and the send and receive timeouts are five minutes.
                        NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                        {
                            TransactionFlow = true,
                            SendTimeout = new TimeSpan(0, 5, 0),
                            ReceiveTimeout = new TimeSpan(0, 5, 0),
                            MaxReceivedMessageSize = 20000000,
                            MaxBufferSize = 20000000,
                            MaxBufferPoolSize = 20000000,
                            ReaderQuotas = { MaxStringContentLength = 20000000, MaxBytesPerRead = 20000000, MaxArrayLength = 2000000 }
                        };
                        EndpointAddress endpointAddress = new EndpointAddress("net.pipe://localhost/SymenexCoordinator/");
						client = new CoordinatorServiceClient(new InstanceContext(this), binding, endpointAddress);
                    }

                    // opens new connection will throw EndpointNotFoundException if it does not find a destination then endpoint
                    if (client != null)
                    {
                        // Open throws EndpointNotFoundException when the pipe has no listener, and
                        // the catch below turns that into a null client.
                        client.Open();
                        // The handlers are attached after Open, so a failure during Open does not
                        // start a resubscribe.
                        client.InnerChannel.Faulted += Channel_Faulted;
                        client.InnerChannel.Closed += Channel_Closed;
                    }
                }
            }
            catch (Exception)
            {
                client = null;
            }
        }

		/// <param name="path">
		/// A <see cref="string"/>
		/// </param>
		/// <returns>
		/// A <see cref="ServiceModelSectionGroup"/>
		/// </returns>
		private ServiceModelSectionGroup GetServiceModel(string path)
        {
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap() { ExeConfigFilename = path }, ConfigurationUserLevel.None);
            return ServiceModelSectionGroup.GetSectionGroup(config);
        }

		/// <param name="serviceModel">
		/// A <see cref="ServiceModelSectionGroup"/>
		/// </param>
		/// <returns>
		/// A <see cref="BindingsSection"/>
		/// </returns>
		private BindingsSection GetBindingsSection(ServiceModelSectionGroup serviceModel)
        {
            return serviceModel.Bindings;
        }

		/// <param name="serviceModel">
		/// A <see cref="ServiceModelSectionGroup"/>
		/// </param>
		/// <returns>
		/// A <see cref="ClientSection"/>
		/// </returns>
		private ClientSection GetClientSection(ServiceModelSectionGroup serviceModel)
        {
            return serviceModel.Client;
        }

        /// <summary>
        /// Resolving the binding using the current configurations.
        /// </summary>
		/// <param name="path">
		/// A <see cref="string"/>
		/// </param>
		/// <param name="endpointAddress">
		/// A <see cref="EndpointAddress"/>
		/// </param>
		/// <returns>
		/// A <see cref="Binding"/>
		/// </returns>
        private Binding ResolveBinding(string path, out EndpointAddress endpointAddress)
        {
            // The config file is parsed here and parsed again for behaviors. Each call opens the
            // mapped file on its own.
            ServiceModelSectionGroup serviceModel = GetServiceModel(path);
            BindingsSection bindingSection = GetBindingsSection(serviceModel);
            string endpointBinding = string.Empty;
            string endpointBindingConfiguration = string.Empty;
            ClientSection clientSection = GetClientSection(serviceModel);
            Uri endPoint = GetEndpointAddressUri(clientSection, out endpointBinding, out endpointBindingConfiguration);
            // When the config has no endpoints, GetEndpointAddressUri returns an empty relative
            // Uri, and this check routes that case to the null result.
            if (!string.IsNullOrEmpty(endPoint.OriginalString))
            {
                foreach (BindingCollectionElement bindingCollection in bindingSection.BindingCollections)
                {
                    if (bindingCollection.ConfiguredBindings.Count > 0)
                    {
                        if (string.Compare(bindingCollection.BindingName, endpointBinding, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The first configured binding of the matching type is the default. It
                            // is replaced only when the endpoint names a bindingConfiguration that
                            // differs from it. If no name matches, the first one is still used.
                            IBindingConfigurationElement configElement = bindingCollection.ConfiguredBindings[0];
                            if (!string.IsNullOrEmpty(endpointBindingConfiguration))
                            {
                                if (string.Compare(configElement.Name, endpointBindingConfiguration, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    foreach (IBindingConfigurationElement bindingConfigurationElement in bindingCollection.ConfiguredBindings)
                                    {
                                        if (string.Compare(bindingConfigurationElement.Name, endpointBindingConfiguration, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            configElement = bindingConfigurationElement;
                                            break;
                                        }
                                    }
                                }
                            }
                            // The binding type from the config section is instantiated and then
                            // filled with the settings from the config element.
                            var binding = (Binding)Activator.CreateInstance(bindingCollection.BindingType);
                            binding.Name = configElement.Name;
                            configElement.ApplyConfiguration(binding);
							endpointAddress = new EndpointAddress(endPoint, new AddressHeader[] {});
                            return binding;
                        }
                    }
                }
            }
			endpointAddress = null;
            return null;
        }

		/// <param name="clientSection">
		/// A <see cref="ClientSection"/>
		/// </param>
		/// <param name="endPointBinding">
		/// A <see cref="string"/>
		/// </param>
		/// <param name="endPointBindingConfiguration">
		/// A <see cref="string"/>
		/// </param>
		/// <returns>
		/// A <see cref="Uri"/>
		/// </returns>
        private Uri GetEndpointAddressUri(ClientSection clientSection, out string endPointBinding, out string endPointBindingConfiguration)
        {
            // Only the first client endpoint is read. Any further endpoints in the config are
            // ignored.
            if (clientSection.Endpoints.Count > 0)
            {
                endPointBinding = clientSection.Endpoints[0].Binding;
                endPointBindingConfiguration = clientSection.Endpoints[0].BindingConfiguration;
                return clientSection.Endpoints[0].Address;
            }
            endPointBinding = string.Empty;
            endPointBindingConfiguration = string.Empty;
            // This returns an empty relative Uri rather than null, which ResolveBinding checks
            // through OriginalString.
            return new Uri(string.Empty, UriKind.Relative);
        }

		/// <param name="serviceModel">
		/// A <see cref="ServiceModelSectionGroup"/>
		/// </param>
		/// <returns>
		/// A <see cref="BehaviorsSection"/>
		/// </returns>
        private BehaviorsSection GetBehaviorsSection(ServiceModelSectionGroup serviceModel)
        {
            return serviceModel.Behaviors;
        }

		/// <param name="section">
		/// A <see cref="BehaviorsSection"/>
		/// </param>
		/// <returns>
		/// A <see cref="IEnumerable<IEndpointBehavior>"/>
		/// </returns>
        private IEnumerable<IEndpointBehavior> GetEndpointBehaviors(BehaviorsSection section)
        {
            var behaviors = new List<IEndpointBehavior>();
            if (section.EndpointBehaviors.Count > 0)
            {
                EndpointBehaviorElement behavior = section.EndpointBehaviors[0];
                foreach (BehaviorExtensionElement behaviorExtension in behavior)
                {
                    // CreateBehavior is not public on BehaviorExtensionElement, so it is called
                    // through reflection. Each element must produce an IEndpointBehavior, or the
                    // cast throws.
                    object extension = behaviorExtension.GetType().InvokeMember("CreateBehavior", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, behaviorExtension, null);
                    behaviors.Add((IEndpointBehavior)extension);
                }
            }
            return behaviors;
        }

		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="System.EventArgs"/>
		/// </param>
        private void Channel_Closed(object sender, EventArgs e)
        {
            ((IClientChannel)sender).Faulted -= Channel_Faulted;
            ((IClientChannel)sender).Closed -= Channel_Closed;
        }

		/// <param name="sender">
		/// A <see cref="System.Object"/>
		/// </param>
		/// <param name="e">
		/// A <see cref="System.EventArgs"/>
		/// </param>
        private void Channel_Faulted(object sender, EventArgs e)
        {
            ((IClientChannel)sender).Faulted -= Channel_Faulted;
            ((IClientChannel)sender).Closed -= Channel_Closed;

            // OnLine is cleared without raising CoordinatorServiceStateChanged. The Subscribe
            // calls below raise that event when they change the state.
            OnLine = false;

            // Attempt to reestablish communications with the coordinator service
            foreach (var kvp in _dictionarySubscribeHistory)
            {
                foreach (var kvpOperation in kvp.Value)
                {
                    Subscribe(kvp.Key, kvpOperation.Value);
                }
            }
        }

        /// <summary>
        /// Holds the subscriptions that succeeded, keyed by application and then by operation, with
        /// the operation also stored as the value. It is replayed after a fault and trimmed only by
        /// a successful Unsubscribe or UnsubscribeAll.
        /// </summary>
        private Dictionary<Application, Dictionary<Operation, Operation>> _dictionarySubscribeHistory = new Dictionary<Application, Dictionary<Operation, Operation>>();

        public CoordinatorClient() 
		{ 
			OnLine = false;
		}

		static CoordinatorClient()
		{
            // This check runs once per process. A service installed after startup is not seen, and
            // OpenConnection keeps returning false.
            ServiceExists = DoesServiceExist(COORDINATOR_SERVICE_NAME);
        }
        
        /// <summary>
        /// Checks to see if a service exists on the local machine
        /// </summary>
        /// <param name="serviceName">
        /// string name to check against for service existence
        /// </param>
        /// <returns>
        /// returns true if service exists, false if the 
        /// service is not on the machine
        /// </returns>
        private static bool DoesServiceExist(string serviceName)
        {
            // get a list of all services for the machine
            ServiceController[] services = ServiceController.GetServices();

            // use a linq expression to compare the service names to the one we give in the args
            ServiceController service = services.FirstOrDefault(s => s.ServiceName == serviceName);

            // if service is null, the service doesn't exist on this machine
            return (service != null);
        }

		/// <param name="application">
		/// A <see cref="Application"/>
		/// </param>
		/// <param name="operation">
		/// A <see cref="Operation"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool Subscribe(Application application, Operation operation)
        {
            // attempt to open connection
            bool online = OpenConnection(ref _client);
            // check the open connection attempt above and if a subscription exists proceed
            if (online)
            {
                // make suscription
                try
                {
                    // Subscribe is one-way, so an exception here reflects a channel failure rather
                    // than a service rejection.
                    _client.Subscribe(application, operation);
                }
                catch (Exception)
                {
                    online = false;
                }
            }

            if (OnLine != online)
            {
                OnLine = online;
                if (CoordinatorServiceStateChanged != null) CoordinatorServiceStateChanged(this, online);
            }

            if (online)
            {
                // A subscription is recorded only after it succeeds. Repeating the same pair adds
                // no duplicate entry.
                if (!_dictionarySubscribeHistory.ContainsKey(application)) _dictionarySubscribeHistory.Add(application, new Dictionary<Operation, Operation>());
                if (!_dictionarySubscribeHistory[application].ContainsKey(operation)) _dictionarySubscribeHistory[application].Add(operation, operation);
            }

            return online;
        }

		/// <param name="application">
		/// A <see cref="Application"/>
		/// </param>
		/// <param name="operation">
		/// A <see cref="Operation"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool Unsubscribe(Application application, Operation operation)
        {
            // This never reconnects. When OnLine is false it returns false and leaves the history
            // unchanged, so the pair is still replayed after the next fault.
            bool online = OnLine;
            // attempt making contact with the coordinator
            // if connection has been established
            if (online)
            {
                try
                {
                    _client.Unsubscribe(application, operation);
                }
                catch (Exception)
                {
                    online = false;
                }
            }

            if (OnLine != online)
            {
                OnLine = online;
                if (CoordinatorServiceStateChanged != null) CoordinatorServiceStateChanged(this, online);
            }

            if (online && _dictionarySubscribeHistory.ContainsKey(application) && _dictionarySubscribeHistory[application].ContainsKey(operation))
            {
                _dictionarySubscribeHistory[application].Remove(operation);
            }

            return online;
        }

		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool UnsubscribeAll()
        {
            // This never reconnects. It clears the subscription history only when the call
            // succeeds.
            bool online = OnLine;
            if (online)
            {
                try
                {
                    _client.UnsubscribeAll();
                }
                catch (Exception)
                {
                    online = false;
                }
            }

            if (OnLine != online)
            {
                OnLine = online;
                if (CoordinatorServiceStateChanged != null) CoordinatorServiceStateChanged(this, online);
            }

            if (online) _dictionarySubscribeHistory.Clear();

            return online;
        }

		/// <param name="coordinatorData">
		/// A <see cref="CoordinatorData"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		public bool SendCoordinatorEvent(ref CoordinatorData coordinatorData)
        {
            // This reconnects only when the client believes it is offline.
            bool online = OnLine;
            if (!online)
            {
                // attempt to open connection
                online = OpenConnection(ref _client);
            }
            if (online)
            {
                try
                {
                    // This is a request-reply call, so the service may change coordinatorData,
                    // which comes back to the caller through the ref argument.
                    _client.CoordinatorEvent(ref coordinatorData);
                }
                catch(Exception)
                {
                    online = false;
                }
            }
            
            if (OnLine != online)
            {
                OnLine = online;
                if (CoordinatorServiceStateChanged != null) CoordinatorServiceStateChanged(this, online);
            }
            
            // the send method will return false to the calling application if the communication channel can not be opened
            return online;
        }

		/// <summary>
		/// OnLine is not reset and no state-changed event is raised.
		/// </summary>
		public void CloseCommunication()
        {
            if (_client != null)
            {
                // Abort tears down the channel at once and leaves it closed. A Close after it would
                // run the close again under Mono and wait out its timeout.
                _client.Abort();
            }
        }

		/// <param name="coordinatorData">
		/// A <see cref="CoordinatorData"/>
		/// </param>
        public void PostCoordinatorEvent(ref CoordinatorData coordinatorData)
        {
            // This runs on the callback thread that received the message. Handlers must marshal
            // the call to a UI thread themselves.
            if (CoordinatorCommunicate != null) CoordinatorCommunicate(this, coordinatorData);
        }
    }
}
