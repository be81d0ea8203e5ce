namespace CommonTypes
{
    /// <summary>
    /// 代理服务器检测规则检测类型
    /// </summary>
    public enum CheckRuleType
    {
        /// <summary>
        /// 包含
        /// </summary>
        Contains = 0,
        /// <summary>
        /// 不包含
        /// </summary>
        NotContains = 1,
        /// <summary>
        /// 正则匹配
        /// </summary>
        Regex = 2
    }

    /// <summary>
    /// 代理服务器检测状态名称
    /// </summary>
    public enum CheckStateName
    {
        /// <summary>
        /// http 状态
        /// </summary>
        Http = 0,
        /// <summary>
        /// socks4 状态
        /// </summary>
        Socks4 = 1,
        /// <summary>
        /// sockcs5 状态
        /// </summary>
        Socks5 = 2,
        /// <summary>
        /// https 状态
        /// </summary>
        Https = 3,
        /// <summary>
        /// post 状态
        /// </summary>
        Post = 4,
        /// <summary>
        /// 速度
        /// </summary>
        Speed = 5,
        /// <summary>
        /// 禁用状态
        /// </summary>
        Ban = 6
    }

    /// <summary>
    /// 执行 JS 代码
    /// 包括使用那种方式执行 JS 代码
    /// </summary>
    public enum ExecJS
    {
        /// <summary>
        /// 不确定状态
        /// </summary>
        Indeterminate = -1,
        /// <summary>
        /// 自动设置
        /// </summary>
        Auto = 0,
        /// <summary>
        /// 不执行
        /// </summary>
        NoExec = 1,
        /// <summary>
        /// 通过规范方式执行
        /// </summary>
        Exec = 2
    }

    /// <summary>
    /// 支持状态，不知道，不支持，支持
    /// </summary>
    public enum FeatureStatusEnum
    {
        /// <summary>
        /// 不知道
        /// </summary>
        DontKnow = 0,
        /// <summary>
        /// 不支持
        /// </summary>
        NotSupported = 1,
        /// <summary>
        /// 支持
        /// </summary>
        Supported = 2
    }
}
