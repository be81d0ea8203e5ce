// Stand-in for Amplitude's HTTP API (not rebuilt here): takes upload requests at /2/httpapi and records each batch
// ({"api_key": ..., "events": [...]}); a batch without an API key or events is refused with 400.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CyneRex.Stubs
{
    public class AmplitudeStandIn : StandInServer
    {
        public readonly List<JObject> Batches = new List<JObject>();

        public AmplitudeStandIn(int port) : base(port)
        {
        }

        protected override void Handle(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            var batch = JObject.Parse(Encoding.UTF8.GetString(body));
            var events = batch["events"] as JArray;
            if (request.Url.AbsolutePath != "/2/httpapi" || string.IsNullOrEmpty((string)batch["api_key"]) || events == null || events.Count == 0)
            {
                response.StatusCode = 400;
                Write(response, "application/json", Encoding.UTF8.GetBytes("{\"code\":400,\"error\":\"invalid request\"}"));
                return;
            }
            Batches.Add(batch);
            Console.WriteLine("amplitude: {0}", batch.ToString(Newtonsoft.Json.Formatting.None));
            Write(response, "application/json", Encoding.UTF8.GetBytes("{\"code\":200,\"events_ingested\":" + events.Count + "}"));
        }
    }
}
