using System.ServiceModel;

namespace CyneRex.CommunicationInterfaces
{
    /// <summary>
    /// Контракт сервиса, открытого через PipeServiceFactory
    /// </summary>
    [ServiceContract]
    public interface IPipeService
    {
        [OperationContract]
        bool TestConnection();
    }
}
