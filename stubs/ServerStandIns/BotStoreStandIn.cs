// Stand-in for the bot store (the maker's SOAP server, not rebuilt here): serves GetBotList, CreateBot and
// UploadBotContent as SOAP 1.1 (tempuri.org) on 127.0.0.1, keeps each login's bots in memory with their content,
// size and dates, and answers a wrong login or password, or any other operation, with a SOAP fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CyneRex.Stubs
{
    public class BotStoreStandIn : StandInServer
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Store = "http://tempuri.org/";

        public class Bot
        {
            public int Id;
            public string Name;
            public string FileName;
            public string Comment;
            public string Content = string.Empty;
            public DateTime Created;
            public DateTime Modified;
        }

        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        public readonly Dictionary<string, List<Bot>> Bots = new Dictionary<string, List<Bot>>();
        private int _nextId = 1;

        public BotStoreStandIn(int port) : base(port)
        {
        }

        protected override void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            var call = XDocument.Parse(Encoding.UTF8.GetString(body)).Root.Element(Soap + "Body").Elements().First();
            string Arg(string name) => (string)call.Element(Store + name);
            XElement result;
            try
            {
                if (!Users.TryGetValue(Arg("login") ?? string.Empty, out var password) || password != Arg("password"))
                {
                    throw new InvalidOperationException("Wrong login or password");
                }
                if (!Bots.TryGetValue(Arg("login"), out var bots))
                {
                    Bots[Arg("login")] = bots = new List<Bot>();
                }
                switch (call.Name.LocalName)
                {
                    case "GetBotList":
                        result = new XElement(Store + "GetBotListResult", bots.Select(bot => new XElement(Store + "BotInfo",
                            new XElement(Store + "Id", bot.Id), new XElement(Store + "Name", bot.Name), new XElement(Store + "FileName", bot.FileName),
                            new XElement(Store + "Created", XmlConvert.ToString(bot.Created, XmlDateTimeSerializationMode.RoundtripKind)),
                            new XElement(Store + "Modified", XmlConvert.ToString(bot.Modified, XmlDateTimeSerializationMode.RoundtripKind)),
                            new XElement(Store + "Comment", bot.Comment), new XElement(Store + "Size", Encoding.UTF8.GetByteCount(bot.Content)))));
                        break;
                    case "CreateBot":
                        var created = new Bot { Id = _nextId++, Name = Arg("botName"), FileName = Arg("fileName"), Comment = Arg("comment"), Created = DateTime.UtcNow, Modified = DateTime.UtcNow };
                        bots.Add(created);
                        result = new XElement(Store + "CreateBotResult", created.Id);
                        break;
                    case "UploadBotContent":
                        var bot = bots.FirstOrDefault(b => b.Id == int.Parse(Arg("botId"))) ?? throw new InvalidOperationException("No bot " + Arg("botId"));
                        bot.Content = Arg("botContent") ?? string.Empty;
                        bot.Comment = Arg("comment");
                        bot.Modified = DateTime.UtcNow;
                        result = new XElement(Store + "UploadBotContentResult", "OK");
                        break;
                    default:
                        throw new NotSupportedException(call.Name.LocalName + " is not served by the stand-in");
                }
                Console.WriteLine("botstore: {0} {1} -> {2}", call.Name.LocalName, Arg("login"), result.Value);
                result = new XElement(Store + call.Name.LocalName + "Response", result);
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                result = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message));
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", result));
            Write(response, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)));
        }
    }
}
