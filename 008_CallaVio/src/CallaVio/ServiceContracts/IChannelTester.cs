using System.ServiceModel;
using System.Windows.Forms;
using CyneRex.InterfacesLibrary.Enums.ChannelTester;
using CyneRex.InterfacesLibrary;

namespace CommonTypes
{
    /// <summary>
    /// 通道测速进程的 WCF 服务契约
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface IChannelTester : IWcfService
    {
        /// <summary>
        /// 开始测试代理服务器
        /// </summary>
        [OperationContract]
        bool Run();

        /// <summary>
        /// 停止测试代理服务器
        /// </summary>
        [OperationContract]
        bool Destroy();

        /// <summary>
        /// 获得通道测速工作进程中代理服务器状态信息
        /// </summary>
        /// <param name="address">代理服务器地址，IP:Port格式</param>
        [OperationContract]
        ChannelState GetChannelState(string address);

        /// <summary>
        /// 通道测速工作进程启动后第一时间调用设置的初始化信息
        /// </summary>
        /// <param name="pid">父进程(主进程)的 PID</param>
        /// <param name="path">父进程(主进程)的设置路径</param>
        [OperationContract]
        void SetInitInfo(int pid, string path);

        /// <summary>
        /// 获得主进程信息
        /// </summary>
        /// <returns></returns>
        int GetParentId();

        /// <summary>
        /// 获得设置信息的保存路径
        /// </summary>
        /// <returns></returns>
        string GetParentPath();
    }
}
