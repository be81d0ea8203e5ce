namespace CyneRex.CommunicationInterfaces
{
    public interface IBaseServiceUIConfigurator
    {
        void SetProxy(string proxy);
    }
}
