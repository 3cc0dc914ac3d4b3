// Stand-in for the ERP's service gateway and operation domain (AppSettings:ServiceGateWayDomain / OperationDomain):
// a small HTTP server on 127.0.0.1 that takes the template and subscribe messages the library posts, refuses one
// without authorization, receiver or template, keeps the rest, and lists a receiver's messages back.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrileVan.Stubs.Gateway
{
    public class ServiceGatewayStandIn : IDisposable
    {
        // path -> (receiver field, template field) of the message posted there
        private static readonly Dictionary<string, (string Receiver, string Template)> SendPaths = new()
        {
            ["/ump/api/thirdpart/wxmp/sendtemplate"] = ("openId", "templateId"),
            ["/thirdpart/wechat/sendTemplate"] = ("openId", "templateId"),
            ["/erpxcx/weixin/sendsubscribe"] = ("touser", "template_id"),
        };

        public const string MessagesPath = "/ump/api/thirdpart/wxmp/messages";

        private readonly HttpListener _listener = new();

        public ConcurrentQueue<(string Path, string Receiver, JObject Message)> Messages { get; } = new();

        public string Url { get; }

        public ServiceGatewayStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _ = Task.Run(ServeAsync);
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                var result = Answer(context.Request);
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        private object Answer(HttpListenerRequest request)
        {
            var path = request.Url!.AbsolutePath;
            if (request.HttpMethod == "GET" && path == MessagesPath)
            {
                var receiver = request.QueryString["openId"];
                return Ok(Messages.Where(m => m.Receiver == receiver).Select(m => m.Message).ToList());
            }
            if (request.HttpMethod != "POST" || !SendPaths.TryGetValue(path, out var fields))
            {
                return Fail("未知的接口:" + path);
            }
            if (string.IsNullOrEmpty(request.Headers["Authorization"])) return Fail("未授权");

            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            var message = JObject.Parse(reader.ReadToEnd());
            var receiverValue = message.Value<string>(fields.Receiver);
            if (string.IsNullOrEmpty(receiverValue)) return Fail("接收者为空");
            if (string.IsNullOrEmpty(message.Value<string>(fields.Template))) return Fail("模板为空");

            var msgId = Guid.NewGuid().ToString("N");
            message["msgId"] = msgId;
            Messages.Enqueue((path, receiverValue, message));
            return Ok(msgId);
        }

        private static object Ok(object data) => new { Success = true, Code = 200, Data = data };

        private static object Fail(string message) => new { Success = false, Code = 500, Message = message };

        public void Dispose() => _listener.Close();
    }
}
