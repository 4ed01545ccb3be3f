/*
 * Keeps one duplex proxy to the coordinator service alive and sends subscription changes and
 * events through it. OpenConnection rebuilds the proxy through GetClientObject whenever it is
 * missing, faulted or closed. It builds the proxy from the endpoint and behaviors in a .config
 * file beside the assembly, or from a built-in named-pipe binding when that file does not exist.
 * Subscribe, Unsubscribe, UnsubscribeAll and SendCoordinatorEvent share _client, the OnLine flag
 * and the subscription history. Each of them treats a thrown call as offline and raises
 * CoordinatorServiceStateChanged only when OnLine actually changes. When the channel faults, every
 * recorded subscription is replayed, which reconnects, and Dispose closes the proxy once.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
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
        /// <summary>
        /// Returns true when GetClientObject leaves a non-null proxy in client; the caller's field
        /// is replaced in place through ref, so a dead proxy is swapped for a new one without
        /// further work by the caller.
        /// </summary>
        private bool OpenConnection(ref CoordinatorServiceClient client)
        {
            GetClientObject(ref client);
            return client != null;
        }

        private void GetClientObject(ref CoordinatorServiceClient client)
        {
            try
            {
                #region Verifca se ClientObject é Valido
                if (client != null)
                {
                    // A proxy that is still closing is waited on in 50 ms steps, so that its final
                    // state decides below whether it is replaced; the loop has no time limit.
                    if (client.State == CommunicationState.Closing)
                    {
                        while (client.State == CommunicationState.Closing)
                        {
                            System.Threading.Thread.Sleep(50);
                        }
                    }
                    // Faulted and Closed proxies cannot be reused, so they are dropped and
                    // rebuilt; a proxy in any other state is kept as it is.
                    if (client.State == CommunicationState.Faulted)
                    {
                        client = null;
                    }
                    else if (client.State == CommunicationState.Closed)
                    {
                        client = null;
                    }
                }
                #endregion

                #region Cria um Objeto Coordinator client se for preciso
                if (client == null)
                {
                    // The config file is looked for beside the assembly reported by
                    // GetCallingAssembly, so Client.dll gives Client.dll.config.
                    string path = new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath + ".config";

                    if (File.Exists(path))
                    {
                        EndpointAddress endpointAddress;
                        // When the file exists but yields no endpoint or no matching binding,
                        // ResolveBinding returns null and no proxy is made; the named-pipe default
                        // below is used only when the file is missing.
                        Binding binding = ResolveBinding(path, out endpointAddress);
                        if (binding != null)
                        {
                            // InstanceContext(this) makes this object the callback target, so the
                            // service's PostCoordinatorEvent calls arrive at this class.
                            client = new CoordinatorServiceClient(new InstanceContext(this), binding, endpointAddress);
                            ServiceModelSectionGroup serviceModel = GetServiceModel(path);
                            BehaviorsSection section = GetBehaviorsSection(serviceModel);

                            IEnumerable<IEndpointBehavior> behaviors = GetEndpointBehaviors(section);
                            foreach (IEndpointBehavior endpointBehavior in behaviors)
                            {
                                // A behavior from the config replaces any behavior of the same
                                // type already on the endpoint, so each type appears once and
                                // carries the config's settings.
                                if (client.Endpoint.Behaviors.Contains(endpointBehavior.GetType()))
                                {
                                    client.Endpoint.Behaviors.Remove(endpointBehavior.GetType());
                                }
                                client.Endpoint.Behaviors.Add(endpointBehavior);
                            }
                        }
                        else
                        {
                            client = null;
                        }
                    }
                    else
                    {
                        // Without a config file, the proxy uses a transport-secured named pipe
                        // with transaction flow, five-minute send and receive timeouts,
                        // 20,000,000-byte message, buffer and string limits, and arrays capped at
                        // 2,000,000 elements.
                        NetNamedPipeBinding netNamedPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport)
                        {
                            TransactionFlow = true,
                            SendTimeout = new TimeSpan(0, 5, 0),
                            ReceiveTimeout = new TimeSpan(0, 5, 0),
                            MaxReceivedMessageSize = 20000000,
                            MaxBufferSize = 20000000,
                            MaxBufferPoolSize = 20000000,
                            ReaderQuotas =
                            {
                                MaxStringContentLength = 20000000,
                                MaxBytesPerRead = 20000000,
                                MaxArrayLength = 2000000
                            }
                        };
                        EndpointAddress endpointAddress = new EndpointAddress(@"net.pipe://localhost/SymenexCoordinatorService/");
                        client = new CoordinatorServiceClient(new InstanceContext(this), netNamedPipeBinding, endpointAddress);
                    }
                    #endregion

                    #region Inicia o Objeto se for possivel e ouve o evento de interrupção
                    try
                    {
                        if (client != null)
                        {
                            // Opening here makes a failure show at once; the Faulted and Closed
                            // handlers are attached only after a successful open, and an exception
                            // leaves client null so OpenConnection returns false.
                            client.Open();
                            client.InnerChannel.Faulted += Channel_Faulted;
                            client.InnerChannel.Closed += Channel_Closed;
                        }
                    }
                    catch (Exception)
                    {
                        client = null;
                    }
                    #endregion
                }
            }
            catch (Exception)
            {
                // Any failure while reading the config or building the proxy also ends with client
                // null rather than an exception reaching the caller.
                client = null;
            }
        }

        /// <summary>
        /// Loads the given file as a standalone configuration, apart from the running application's
        /// own config, and returns its serviceModel section group.
        /// </summary>
        private ServiceModelSectionGroup GetServiceModel(string path)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = path };
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            return ServiceModelSectionGroup.GetSectionGroup(config);
        }

        private BindingsSection GetBindingsSection(ServiceModelSectionGroup serviceModel)
        {
            return serviceModel.Bindings;
        }

        private ClientSection GetClientSection(ServiceModelSectionGroup serviceModel)
        {
            return serviceModel.Client;
        }

        /// <summary>
        /// Builds a binding from the first client endpoint in the file. It finds the binding
        /// collection whose name matches the endpoint's binding and that has at least one entry,
        /// then takes the entry named by bindingConfiguration, or else the first one. It creates
        /// that binding type and applies the entry to it, so binding netTcpBinding with
        /// bindingConfiguration B picks the netTcpBinding entry named B. When there is no endpoint
        /// or no matching collection, it returns null with a null address.
        /// </summary>
        private Binding ResolveBinding(string path, out EndpointAddress endpointAddress)
        {
            ServiceModelSectionGroup serviceModel = GetServiceModel(path);
            BindingsSection bindingsSection = GetBindingsSection(serviceModel);
            ClientSection clientSection = GetClientSection(serviceModel);

            Uri endPointUri = GetEndpointAddressUri(clientSection, out string endPointBinding, out string endPointBindingConfiguration);
            if (string.IsNullOrEmpty(endPointUri.OriginalString) == false)
            {
                foreach (BindingCollectionElement collection in bindingsSection.BindingCollections)
                {
                    if (collection.ConfiguredBindings.Count > 0 && string.Compare(collection.BindingName, endPointBinding, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        IBindingConfigurationElement configurationElement = collection.ConfiguredBindings[0];
                        // If no entry carries the requested name, the loop below changes nothing
                        // and the first entry stays selected.
                        if (string.IsNullOrEmpty(endPointBindingConfiguration) == false && string.Compare(configurationElement.Name, endPointBindingConfiguration, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            foreach (IBindingConfigurationElement tempConfigurationElement in collection.ConfiguredBindings)
                            {
                                if (string.Compare(tempConfigurationElement.Name, endPointBindingConfiguration, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    configurationElement = tempConfigurationElement;
                                    break;
                                }
                            }
                        }
                        // A default instance of the collection's binding type is created and then
                        // receives the chosen entry's settings through ApplyConfiguration.
                        Binding binding = (Binding)Activator.CreateInstance(collection.BindingType);
                        binding.Name = configurationElement.Name;
                        configurationElement.ApplyConfiguration(binding);

                        endpointAddress = new EndpointAddress(endPointUri);
                        return binding;
                    }
                }
            }

            endpointAddress = null;
            return null;
        }

        /// <summary>
        /// Only the first client endpoint is read. With no endpoints, both binding names are empty
        /// and an empty relative Uri is returned, and its empty OriginalString makes ResolveBinding
        /// return null.
        /// </summary>
        private Uri GetEndpointAddressUri(ClientSection clientSection, out string endPointBinding, out string endPointBindingConfiguration)
        {
            if (clientSection.Endpoints.Count > 0)
            {
                endPointBinding = clientSection.Endpoints[0].Binding;
                endPointBindingConfiguration = clientSection.Endpoints[0].BindingConfiguration;
                return clientSection.Endpoints[0].Address;
            }

            endPointBinding = string.Empty;
            endPointBindingConfiguration = string.Empty;
            return new Uri(string.Empty, UriKind.Relative);
        }

        private BehaviorsSection GetBehaviorsSection(ServiceModelSectionGroup serviceModel)
        {
            return serviceModel.Behaviors;
        }

        /// <summary>
        /// Only the first endpoint behavior group in the section is used. Each of its extension
        /// elements becomes a behavior by invoking its non-public CreateBehavior method through
        /// reflection; with no groups the list is empty.
        /// </summary>
        private IEnumerable<IEndpointBehavior> GetEndpointBehaviors(BehaviorsSection section)
        {
            List<IEndpointBehavior> endpointBehaviors = new List<IEndpointBehavior>();

            if (section.EndpointBehaviors.Count > 0)
            {
                foreach (BehaviorExtensionElement element in section.EndpointBehaviors[0])
                {
                    object endpointBehavior = element.GetType().InvokeMember("CreateBehavior", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance, null, element, null);
                    endpointBehaviors.Add((IEndpointBehavior)endpointBehavior);
                }
            }
            return endpointBehaviors;
        }

        /// <summary>
        /// Detaches both handlers from a channel that closed, so this object stops receiving its
        /// events; OnLine is not changed here.
        /// </summary>
        private void Channel_Closed(object sender, EventArgs e)
        {
            ((IClientChannel)sender).Faulted -= Channel_Faulted;
            ((IClientChannel)sender).Closed -= Channel_Closed;
        }

        /// <summary>
        /// On a fault the handlers are detached and OnLine is set to false directly, without
        /// raising CoordinatorServiceStateChanged. Each recorded pair is then passed to Subscribe,
        /// whose OpenConnection finds _client faulted and builds a new proxy; the first replay that
        /// succeeds sets OnLine back to true and raises the event. History {EE: {Add, Get}} gives
        /// two Subscribe calls, and the second reuses the proxy made by the first. The replays add
        /// nothing to the history, because each pair is already in it.
        /// </summary>
        private void Channel_Faulted(object sender, EventArgs e)
        {
            ((IClientChannel)sender).Faulted -= Channel_Faulted;
            ((IClientChannel)sender).Closed -= Channel_Closed;
            OnLine = false;
            foreach (var appKey in _dictionarySubscribeHistory)
            {
                foreach (var opValue in appKey.Value)
                {
                    Subscribe(appKey.Key, opValue.Value);
                }
            }
        }

        /// <summary>
        /// Always goes through OpenConnection, so it can reconnect while offline. The pair is
        /// stored only when the call did not throw, and a repeated pair is stored once. This
        /// history is what Channel_Faulted replays.
        /// </summary>
        public bool Subscribe(Application application, Operation operation)
        {
            bool onLine = OpenConnection(ref _client);
            if (onLine)
            {
                try
                {
                    _client.Subscribe(application, operation);
                }
                catch
                {
                    onLine = false;
                }
            }

            if (OnLine != onLine)
            {
                OnLine = onLine;
                if (CoordinatorServiceStateChanged != null)
                {
                    CoordinatorServiceStateChanged(this, onLine);
                }
            }

            if(onLine)
            {
                if(_dictionarySubscribeHistory.ContainsKey(application) == false)
                {
                    _dictionarySubscribeHistory.Add(application, 
                        new Dictionary<Operation, Operation>());
                }
                if(_dictionarySubscribeHistory[application].ContainsKey(operation) == false)
                {
                    _dictionarySubscribeHistory[application].Add(operation, operation);
                }
            }

            return onLine;
        }
        /// <summary>
        /// Unlike Subscribe, this never opens a connection. When OnLine is false it returns false,
        /// and the pair stays in the history, so it is still replayed after a fault. On success the
        /// operation is removed but the application key stays, possibly with an empty set.
        /// </summary>
        public bool Unsubscribe(Application application, Operation operation)
        {
            bool onLine = OnLine;
            if (onLine)
            {
                try
                {
                    _client.Unsubscribe(application, operation);
                }
                catch
                {
                    onLine = false;
                }
            }

            if (OnLine != onLine)
            {
                OnLine = onLine;
                if (CoordinatorServiceStateChanged != null)
                {
                    CoordinatorServiceStateChanged(this, onLine);
                }
            }

            if (onLine 
                && _dictionarySubscribeHistory.ContainsKey(application) 
                && _dictionarySubscribeHistory[application].ContainsKey(operation))
            {
                _dictionarySubscribeHistory[application].Remove(operation);
            }

            return onLine;
        }
        /// <summary>
        /// The subscription history is cleared only after the service accepted the call, so a
        /// later fault replays none of the earlier subscriptions.
        /// </summary>
        public bool UnsubscribeAll()
        {
            bool onLine = OnLine;
            if (onLine)
            {
                try
                {
                    _client.UnsubscribeAll();
                }
                catch
                {
                    onLine = false;
                }
            }

            if (OnLine != onLine)
            {
                OnLine = onLine;
                if (CoordinatorServiceStateChanged != null)
                {
                    CoordinatorServiceStateChanged(this, onLine);
                }
            }

            if (onLine)
            {
                _dictionarySubscribeHistory.Clear();
            }

            return onLine;
        }

        /// <summary>
        /// Reuses _client when OnLine is true and reconnects only when offline. The call waits for
        /// a reply, and coordinatorData is replaced through ref by the data the service returns.
        /// </summary>
        public bool SendCoordinatorEvent(ref CoordinatorData coordinatorData)
        {
            bool onLine = OnLine;

            if (!onLine)
                onLine = OpenConnection(ref _client);

            if(onLine)
            {
                try
                {
                    _client.CoordinatorEvent(ref coordinatorData);
                }
                catch
                {
                    onLine = false;
                }
            }

            if(OnLine != onLine)
            {
                OnLine = onLine;
                if(CoordinatorServiceStateChanged != null)
                {
                    CoordinatorServiceStateChanged(this, onLine);
                }
            }

            return onLine;
        }
    }

    public partial class CoordinatorClient : ICoordinatorServiceCallback
    {
        /// <summary>
        ///  Finaliza a classe base e uma classe derivada.
        /// </summary>
        ~CoordinatorClient()
        {
            // Passing false keeps the finalizer from calling CloseCommunication, so the proxy is
            // not touched during garbage collection.
            Dispose(false);
        }
        /// <summary>
        /// Implementação da interface IDisposable.
        /// </summary>
        public void Dispose()
        {
            // Apenas faça UMA vez a limpeza/finalização.
            // Fazendo a limpeza/finalização aqui não haverá finalização no GC.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        ///  Dispose(Boolean) realiza a decisão de que código será executado.
        ///  O código dessa rotina define se a limpeza e finalização está
        ///  sendo executado no contexto de Dispose ou Finalização.
        /// </summary>
        /// <param name="disposing">Se for true, está realizando limpeza/finalização normal.
        /// Se for false, o objeto está na finalização do GC.</param>
        protected void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            if (disposing)
            {
                // Only an explicit Dispose reaches this point; CloseCommunication closes or aborts
                // the proxy and sets _client to null.
                CloseCommunication();
            }
            // Informa que limpeza/finalização já fez.
            // Essa rotina não libera memória nem zera
            // variáveis. Mesmo que seja uma chamada a Dispose()
            // não fará nada se já tiver sido executada e você a chamar
            // novamente.
            _disposed = true;
        }


    }
}
