namespace CyneRex.ProjectPublications.BotStoreServiceReference {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="BotStoreServiceReference.BotStoreSoap")]
    public interface BotStoreSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetBotList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        BotInfo[] GetBotList(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetBotList", ReplyAction="*")]
        System.Threading.Tasks.Task<BotInfo[]> GetBotListAsync(string login, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSales", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SaleInfo[] GetSales(string login, string password, string filterByCustomerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSales", ReplyAction="*")]
        System.Threading.Tasks.Task<SaleInfo[]> GetSalesAsync(string login, string password, string filterByCustomerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSoldBots", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetSoldBots(string login, string password, string filterByCustomerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSoldBots", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetSoldBotsAsync(string login, string password, string filterByCustomerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSaleInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SaleInfo GetSaleInfo(string login, string password, int saleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetSaleInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<SaleInfo> GetSaleInfoAsync(string login, string password, int saleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCurrentCustomerEmail", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetCurrentCustomerEmail(string login, string password, string customerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCurrentCustomerEmail", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetCurrentCustomerEmailAsync(string login, string password, string customerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCurrentCustomerId", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetCurrentCustomerId(string login, string password, string customerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCurrentCustomerId", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetCurrentCustomerIdAsync(string login, string password, string customerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RegisterCustomer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RegisterCustomer(string login, string password, string email, string lang);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RegisterCustomer", ReplyAction="*")]
        System.Threading.Tasks.Task<string> RegisterCustomerAsync(string login, string password, string email, string lang);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ResetPassword", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string ResetPassword(string login, string password, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ResetPassword", ReplyAction="*")]
        System.Threading.Tasks.Task<string> ResetPasswordAsync(string login, string password, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCustomerBoxLink", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetCustomerBoxLink(string login, string password, string customerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetCustomerBoxLink", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GetCustomerBoxLinkAsync(string login, string password, string customerEmail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SaleBots", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int SaleBots(string login, string password, string customerEmail, string ids, bool isSubscription, int subscriptionDaysCount, int forProducts);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SaleBots", ReplyAction="*")]
        System.Threading.Tasks.Task<int> SaleBotsAsync(string login, string password, string customerEmail, string ids, bool isSubscription, int subscriptionDaysCount, int forProducts);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RefundSale", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string RefundSale(string login, string password, int saleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RefundSale", ReplyAction="*")]
        System.Threading.Tasks.Task<string> RefundSaleAsync(string login, string password, int saleId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ChangeSubscription", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string ChangeSubscription(string login, string password, int saleId, int addDays);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ChangeSubscription", ReplyAction="*")]
        System.Threading.Tasks.Task<string> ChangeSubscriptionAsync(string login, string password, int saleId, int addDays);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CreateBot", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CreateBot(string login, string password, string botName, string fileName, string comment);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/CreateBot", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CreateBotAsync(string login, string password, string botName, string fileName, string comment);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadBotContent", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string UploadBotContent(string login, string password, int botId, string botContent, string comment);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/UploadBotContent", ReplyAction="*")]
        System.Threading.Tasks.Task<string> UploadBotContentAsync(string login, string password, int botId, string botContent, string comment);
    }
}
