using System;
using System.ServiceModel;
using System.Threading.Tasks;
using CyneRex.ProjectPublications.BotStoreServiceReference;

namespace CyneRex.ProjectPublications.SmartSoapClients
{
	/// <summary>
	/// The bot store's client: runs the synchronous operations on tasks (channel operations returning Task fail under Mono).
	/// </summary>
	public class SmartBotStoreSoapClient
	{
		private readonly BotStoreSoapClient client;

		public SmartBotStoreSoapClient(Uri address)
		{
			var binding = new BasicHttpBinding(address.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
			{
				MaxReceivedMessageSize = int.MaxValue
			};
			this.client = new BotStoreSoapClient(binding, new EndpointAddress(address));
		}

		public Task<BotInfo[]> GetBotListAsync(string login, string password)
		{
			return Task.Run(() => this.client.GetBotList(login, password));
		}

		public Task<string> CreateBotAsync(string login, string password, string botName, string fileName, string comment)
		{
			return Task.Run(() => this.client.CreateBot(login, password, botName, fileName, comment));
		}

		public Task<string> UploadBotContentAsync(string login, string password, int botId, string botContent, string comment)
		{
			return Task.Run(() => this.client.UploadBotContent(login, password, botId, botContent, comment));
		}
	}
}
