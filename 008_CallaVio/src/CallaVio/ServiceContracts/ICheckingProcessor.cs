using System.Collections.Generic;
using System.ServiceModel;
using System.Windows.Forms;
using CyneRex.InterfacesLibrary.Enums.CheckingProcessor;
using CyneRex.InterfacesLibrary;

namespace CommonTypes
{
    /// <summary>
    /// 代理服务器检测工作进程的WCF服务契约
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Allowed)]
    public interface ICheckingProcessor : IWcfService
    {
        /// <summary>
        /// 开始检测
        /// </summary>
        [OperationContract]
        bool Run();

        /// <summary>
        /// 停止检测
        /// </summary>
        [OperationContract]
        bool Destroy();

        /// <summary>
        /// 清空检测队列
        /// </summary>
        [OperationContract]
        void ClearTasks();

        /// <summary>
        /// 获取检测状态
        /// </summary>
        [OperationContract]
        CheckingProcessorState GetState();

        /// <summary>
        /// 设置检测状态
        /// </summary>
        /// <param name="state">状态</param>
        [OperationContract]
        void SetState(CheckingProcessorState state);

        /// <summary>
        /// 设置检测设置
        /// </summary>
        /// <param name="settings">设置</param>
        [OperationContract]
        void SetSettings(CheckingProcessorSettings settings);

        /// <summary>
        /// 设置检测队列
        /// </summary>
        [OperationContract]
        void SetTasks(List<ProxyData> tasks);


        /// <summary>
        /// 设置检测规则
        /// </summary>
        /// <param name="rules">检测规则</param>
        [OperationContract]
        void SetCheckRules(List<CheckRuleData> rules);

        /// <summary>
        /// 获取解决方案
        /// </summary>
        [OperationContract]
        List<ProxyData> GetSolutions();

        /// <summary>
        /// 获取任务
        /// </summary>
        [OperationContract]
        int GetTaskSize();

        /// <summary>
        /// 设置是否可以工作
        /// </summary>
        /// <param name="isCanWork"></param>
        [OperationContract]
        void CanWork(bool isCanWork);

        /// <summary>
        /// Tasks 队列
        /// </summary>
        [OperationContract]
        Queue<ProxyData> Tasks();

        /// <summary>
        /// 任务数量
        /// </summary>
        [OperationContract]
        int TasksCount();

        /// <summary>
        /// Solutions队列
        /// </summary>
        [OperationContract]
        Queue<ProxyData> Solutions();

        /// <summary>
        /// Rules
        /// </summary>
        [OperationContract]
        List<CheckRuleData> Rules();

        /// <summary>
        /// CpState
        /// </summary>
        [OperationContract]
        CheckingProcessorState CpState();

        /// <summary>
        /// CpSettings()
        /// </summary>
        [OperationContract]
        CheckingProcessorSettings CpSettings();

        /// <summary>
        /// 设置初始化信息
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="path"></param>
        [OperationContract]
        void SetInitInfo(int pid, string path);

        /// <summary>
        /// 获取父进程的PID
        /// </summary>
        /// <returns></returns>
        int GetParentId();

        /// <summary>
        /// 获取配置的路径
        /// </summary>
        /// <returns></returns>
        string GetParentPath();
    }
}
