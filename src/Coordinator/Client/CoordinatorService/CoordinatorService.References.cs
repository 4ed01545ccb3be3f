namespace Symenex.Coordinator.Client.CoordinatorService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CoordinatorData", Namespace="http://schemas.datacontract.org/2004/07/Symenex.Coordinator.Library")]
    [System.SerializableAttribute()]
    public partial class CoordinatorData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<string> DataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] DocumentXmlField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SourceIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Symenex.Coordinator.Client.CoordinatorService.Application TargetApplicationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TargetIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Symenex.Coordinator.Client.CoordinatorService.Operation TargetOperationField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> Data {
            get {
                return this.DataField;
            }
            set {
                if ((object.ReferenceEquals(this.DataField, value) != true)) {
                    this.DataField = value;
                    this.RaisePropertyChanged("Data");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] DocumentXml {
            get {
                return this.DocumentXmlField;
            }
            set {
                if ((object.ReferenceEquals(this.DocumentXmlField, value) != true)) {
                    this.DocumentXmlField = value;
                    this.RaisePropertyChanged("DocumentXml");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SourceId {
            get {
                return this.SourceIdField;
            }
            set {
                if ((object.ReferenceEquals(this.SourceIdField, value) != true)) {
                    this.SourceIdField = value;
                    this.RaisePropertyChanged("SourceId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Symenex.Coordinator.Client.CoordinatorService.Application TargetApplication {
            get {
                return this.TargetApplicationField;
            }
            set {
                if ((this.TargetApplicationField.Equals(value) != true)) {
                    this.TargetApplicationField = value;
                    this.RaisePropertyChanged("TargetApplication");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TargetId {
            get {
                return this.TargetIdField;
            }
            set {
                if ((object.ReferenceEquals(this.TargetIdField, value) != true)) {
                    this.TargetIdField = value;
                    this.RaisePropertyChanged("TargetId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Symenex.Coordinator.Client.CoordinatorService.Operation TargetOperation {
            get {
                return this.TargetOperationField;
            }
            set {
                if ((this.TargetOperationField.Equals(value) != true)) {
                    this.TargetOperationField = value;
                    this.RaisePropertyChanged("TargetOperation");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Application", Namespace="http://schemas.datacontract.org/2004/07/Symenex.Coordinator.Library")]
    [System.FlagsAttribute()]
    public enum Application : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EE = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Tools = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Compare = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Metadata = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IQ = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        A01 = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        A02 = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        A03 = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        A04 = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        A05 = 11,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Operation", Namespace="http://schemas.datacontract.org/2004/07/Symenex.Coordinator.Library")]
    [System.FlagsAttribute()]
    public enum Operation : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Add = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Get = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Set = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Update = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Delete = 5,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CoordinatorService.ICoordinatorService", CallbackContract=typeof(Symenex.Coordinator.Client.CoordinatorService.ICoordinatorServiceCallback))]
    public interface ICoordinatorService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoordinatorService/CoordinatorEvent", ReplyAction="http://tempuri.org/ICoordinatorService/CoordinatorEventResponse")]
        Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventResponse CoordinatorEvent(Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoordinatorService/CoordinatorEvent", ReplyAction="http://tempuri.org/ICoordinatorService/CoordinatorEventResponse")]
        System.Threading.Tasks.Task<Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventResponse> CoordinatorEventAsync(Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventRequest request);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICoordinatorService/Subscribe")]
        void Subscribe(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICoordinatorService/Subscribe")]
        System.Threading.Tasks.Task SubscribeAsync(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICoordinatorService/Unsubscribe")]
        void Unsubscribe(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICoordinatorService/Unsubscribe")]
        System.Threading.Tasks.Task UnsubscribeAsync(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICoordinatorService/UnsubscribeAll")]
        void UnsubscribeAll();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ICoordinatorService/UnsubscribeAll")]
        System.Threading.Tasks.Task UnsubscribeAllAsync();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ICoordinatorServiceCallback {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICoordinatorService/PostCoordinatorEvent", ReplyAction="http://tempuri.org/ICoordinatorService/PostCoordinatorEventResponse")]
        void PostCoordinatorEvent(ref Symenex.Coordinator.Client.CoordinatorService.CoordinatorData coordinatorData);
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CoordinatorEvent", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class CoordinatorEventRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Symenex.Coordinator.Client.CoordinatorService.CoordinatorData coordinatorData;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CoordinatorEventResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class CoordinatorEventResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public Symenex.Coordinator.Client.CoordinatorService.CoordinatorData coordinatorData;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ICoordinatorServiceChannel : Symenex.Coordinator.Client.CoordinatorService.ICoordinatorService, System.ServiceModel.IClientChannel {
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CoordinatorServiceClient : System.ServiceModel.DuplexClientBase<Symenex.Coordinator.Client.CoordinatorService.ICoordinatorService>, Symenex.Coordinator.Client.CoordinatorService.ICoordinatorService {

        public CoordinatorServiceClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }


        public CoordinatorServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName) {
        }


        public CoordinatorServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }

        public CoordinatorServiceClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }


        public CoordinatorServiceClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress) {
        }


        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventResponse Symenex.Coordinator.Client.CoordinatorService.ICoordinatorService.CoordinatorEvent(Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventRequest request) {
            return base.Channel.CoordinatorEvent(request);
        }
        
        public void CoordinatorEvent(ref Symenex.Coordinator.Client.CoordinatorService.CoordinatorData coordinatorData) {
            Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventRequest inValue = new Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventRequest();
            inValue.coordinatorData = coordinatorData;
            Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventResponse retVal = ((Symenex.Coordinator.Client.CoordinatorService.ICoordinatorService)(this)).CoordinatorEvent(inValue);
            coordinatorData = retVal.coordinatorData;
        }
        
        public System.Threading.Tasks.Task<Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventResponse> CoordinatorEventAsync(Symenex.Coordinator.Client.CoordinatorService.CoordinatorEventRequest request) {
            return base.Channel.CoordinatorEventAsync(request);
        }
        
        public void Subscribe(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation) {
            base.Channel.Subscribe(application, operation);
        }
        
        public System.Threading.Tasks.Task SubscribeAsync(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation) {
            return base.Channel.SubscribeAsync(application, operation);
        }
        
        public void Unsubscribe(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation) {
            base.Channel.Unsubscribe(application, operation);
        }
        
        public System.Threading.Tasks.Task UnsubscribeAsync(Symenex.Coordinator.Client.CoordinatorService.Application application, Symenex.Coordinator.Client.CoordinatorService.Operation operation) {
            return base.Channel.UnsubscribeAsync(application, operation);
        }
        
        public void UnsubscribeAll() {
            base.Channel.UnsubscribeAll();
        }
        
        public System.Threading.Tasks.Task UnsubscribeAllAsync() {
            return base.Channel.UnsubscribeAllAsync();
        }
    }
}
