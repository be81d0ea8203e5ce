namespace CommonTypes
{
    /// <summary>
    /// 请求资源的状态
    /// </summary>
    public enum ChannelWorkingState
    {
        /// <summary>
        /// 不被使用
        /// </summary>
        NotUsed = 0,
        /// <summary>
        /// 正在工作
        /// </summary>
        Working = 1,
        /// <summary>
        /// 完成
        /// </summary>
        Finished = 2,
    }
}
