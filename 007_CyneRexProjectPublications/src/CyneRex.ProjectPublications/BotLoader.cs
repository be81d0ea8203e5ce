/*
 * Gives one shared instance that passes requests to list bots, create a bot and upload bot content
 * to a SOAP client, sending the stored login and password with each call.
 */
using System;
using System.Threading.Tasks;

namespace CyneRex.ProjectPublications
{
	public partial class BotLoader
	{
		private string login;

		private string password;

		/// <summary>
		/// Lazy builds the instance only on the first read of Instance, and by default only once,
		/// even across threads.
		/// </summary>
		private static readonly Lazy<BotLoader> instance = new Lazy<BotLoader>(() => new BotLoader());

		private SmartSoapClients.SmartBotStoreSoapClient client;

		public static BotLoader Instance
		{
			get
			{
				return instance.Value;
			}
		}

		public async Task<BotStoreServiceReference.BotInfo[]> GetBotsAsync()
		{
			return await client.GetBotListAsync(login, password);
		}

		public async Task<string> CreateBotAsync(string botName, string fileName, string comment)
		{
			return await client.CreateBotAsync(login, password, botName, fileName, comment);
		}

		public async Task<string> UploadBotContentAsync(int botId, string botContent, string comment)
		{
			return await client.UploadBotContentAsync(login, password, botId, botContent, comment);
		}
	}
}
