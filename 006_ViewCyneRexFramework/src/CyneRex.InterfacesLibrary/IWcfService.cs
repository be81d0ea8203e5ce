using System;

namespace CyneRex.InterfacesLibrary
{
    /// <summary>
    /// Base of the product's WCF service contracts.
    /// </summary>
    public interface IWcfService
    {
    }
}

namespace CyneRex.InterfacesLibrary.Enums.ChannelTester
{
    /// <summary>State of a proxy in the channel tester.</summary>
    [Serializable]
    public class ChannelState
    {
    }
}

namespace CyneRex.InterfacesLibrary.Enums.CheckingProcessor
{
    [Serializable]
    public class CheckingProcessorState
    {
    }

    [Serializable]
    public class CheckingProcessorSettings
    {
    }

    [Serializable]
    public class ProxyData
    {
    }

    [Serializable]
    public class CheckRuleData
    {
    }
}
