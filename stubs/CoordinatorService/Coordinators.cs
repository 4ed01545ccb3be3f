// Part of the stand-in for the Symenex coordinator Windows service (see Program.cs).
using System.ServiceModel;

using ClientData = Symenex.Coordinator.Client.CoordinatorService;
using ServiceData = Symenex.Service.Coordinator.CoordinatorService;

namespace CoordinatorService
{
    // The two service contracts, with the names, namespace, actions and session mode of the
    // clients' generated ones. PostCoordinatorEvent is one-way here: under Mono a request-reply
    // callback to a session other than the caller's never gets its reply.

    [ServiceContract(Name = "ICoordinatorService", CallbackContract = typeof(IClientCoordinatorCallback))]
    public interface IClientCoordinator
    {
        [OperationContract(Action = "http://tempuri.org/ICoordinatorService/CoordinatorEvent", ReplyAction = "http://tempuri.org/ICoordinatorService/CoordinatorEventResponse")]
        void CoordinatorEvent(ref ClientData.CoordinatorData coordinatorData);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/Subscribe")]
        void Subscribe(ClientData.Application application, ClientData.Operation operation);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/Unsubscribe")]
        void Unsubscribe(ClientData.Application application, ClientData.Operation operation);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/UnsubscribeAll")]
        void UnsubscribeAll();
    }

    public interface IClientCoordinatorCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/PostCoordinatorEvent")]
        void PostCoordinatorEvent(ClientData.CoordinatorData coordinatorData);
    }

    [ServiceContract(Name = "ICoordinatorService", CallbackContract = typeof(IServiceCoordinatorCallback), SessionMode = SessionMode.Required)]
    public interface IServiceCoordinator
    {
        [OperationContract(Action = "http://tempuri.org/ICoordinatorService/CoordinatorEvent", ReplyAction = "http://tempuri.org/ICoordinatorService/CoordinatorEventResponse")]
        void CoordinatorEvent(ref ServiceData.CoordinatorData coordinatorData);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/Subscribe")]
        void Subscribe(ServiceData.Application application, ServiceData.Operation operation);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/Unsubscribe")]
        void Unsubscribe(ServiceData.Application application, ServiceData.Operation operation);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/UnsubscribeAll")]
        void UnsubscribeAll();
    }

    public interface IServiceCoordinatorCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ICoordinatorService/PostCoordinatorEvent")]
        void PostCoordinatorEvent(ServiceData.CoordinatorData coordinatorData);
    }

    public class ClientCoordinator : Router<IClientCoordinatorCallback, ClientData.Application, ClientData.Operation>, IClientCoordinator
    {
        public ClientCoordinator() : base(ClientData.Application.All)
        {
        }

        public void CoordinatorEvent(ref ClientData.CoordinatorData coordinatorData)
        {
            ClientData.CoordinatorData data = coordinatorData;
            Route(data.TargetApplication, data.TargetOperation, callback => callback.PostCoordinatorEvent(data));
        }
    }

    public class ServiceCoordinator : Router<IServiceCoordinatorCallback, ServiceData.Application, ServiceData.Operation>, IServiceCoordinator
    {
        public ServiceCoordinator() : base(ServiceData.Application.All)
        {
        }

        public void CoordinatorEvent(ref ServiceData.CoordinatorData coordinatorData)
        {
            ServiceData.CoordinatorData data = coordinatorData;
            Route(data.TargetApplication, data.TargetOperation, callback => callback.PostCoordinatorEvent(data));
        }
    }
}
