using System;
using Global;

namespace CyneRex.ProjectPublications
{
	public partial class BotLoader
	{
		/// <summary>
		/// The store's address: setting [ZennoPoster] BotStore.Url
		/// </summary>
		private BotLoader()
		{
			string url = GlobalSettings.Settings.ReadSetting<string>("ZennoPoster", "BotStore", "Url", "http://localhost/BotStore.asmx");
			this.client = new SmartSoapClients.SmartBotStoreSoapClient(new Uri(url));
		}

		/// <summary>
		/// The store account the calls are made with.
		/// </summary>
		public void SetCredentials(string login, string password)
		{
			this.login = login;
			this.password = password;
		}
	}
}
