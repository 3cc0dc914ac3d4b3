// Stand-in for the WeCom API (https://qyapi.weixin.qq.com/cgi-bin): an HttpMessageHandler that the caller's
// IHttpClientFactory uses, so no call leaves the machine (other hosts get an error). It checks corp id and
// secret on gettoken and issues tokens with expires_in that carry their issue time and a signature made with the
// corp secret, so a token stays good across processes; it answers 42001 for a token past expires_in or issued
// before a test expired them, and keeps the members and media it is sent.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrileVan.Stubs.WeCom
{
    public class WeComApiStandIn(string corpId, string corpSecret)
    {
        public const string Host = "qyapi.weixin.qq.com";

        private const int ExpiresIn = 7200;

        private long _expiredBeforeTicks;
        private readonly ConcurrentDictionary<string, JObject> _users = new();

        public ConcurrentDictionary<string, (string FieldName, string FileName, byte[] Bytes)> Media { get; } = new();

        public string CorpId => corpId;
        public string CorpSecret => corpSecret;

        /// <summary>A test's own call: every token issued so far has expired.</summary>
        public void ExpireTokens() => Interlocked.Exchange(ref _expiredBeforeTicks, DateTime.UtcNow.Ticks);

        public async Task<HttpResponseMessage> AnswerAsync(HttpRequestMessage request)
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri!.Query);
            var path = request.RequestUri.AbsolutePath.Replace("/cgi-bin", "");
            if (path == "/gettoken") return Json(GetToken(query["corpid"], query["corpsecret"]));

            var token = query["access_token"];
            if (token is not { Length: 96 } || Sign(token[..32]) != token[32..]) return Error(40014, "invalid access_token");
            var issued = Convert.ToInt64(token[..16], 16);
            if (issued <= Interlocked.Read(ref _expiredBeforeTicks) || new DateTime(issued).AddSeconds(ExpiresIn) < DateTime.UtcNow) return Error(42001, "access_token expired");

            var body = request.Content == null ? Array.Empty<byte>() : await request.Content.ReadAsByteArrayAsync();
            return (request.Method.Method, path) switch
            {
                ("POST", "/user/create") => CreateUser(JObject.Parse(Encoding.UTF8.GetString(body))),
                ("GET", "/user/get") => _users.TryGetValue(query["userid"] ?? "", out var user) ? Json(Ok(user)) : Error(60111, "userid not found"),
                ("POST", "/media/upload") => Upload(query["type"], request.Content?.Headers.ContentType?.Parameters.FirstOrDefault(p => p.Name == "boundary")?.Value, body),
                _ => Error(404, "api not found: " + path),
            };
        }

        private JObject GetToken(string id, string secret)
        {
            if (id != corpId) return Err(40013, "invalid corpid");
            if (secret != corpSecret) return Err(40001, "invalid credential");
            var issued = $"{DateTime.UtcNow.Ticks:x16}{Random.Shared.NextInt64():x16}";
            var token = issued + Sign(issued);
            return Ok(new JObject { ["access_token"] = token, ["expires_in"] = ExpiresIn });
        }

        private HttpResponseMessage CreateUser(JObject user)
        {
            var userId = user.Value<string>("userid");
            if (string.IsNullOrEmpty(userId)) return Error(40003, "invalid userid");
            return _users.TryAdd(userId, user) ? Json(Err(0, "created")) : Error(60102, "userid existed");
        }

        // multipart/form-data read off the wire, split on the boundary that the Content-Type header names
        private HttpResponseMessage Upload(string type, string boundary, byte[] body)
        {
            if (string.IsNullOrEmpty(boundary)) return Error(41004, "media data missing: no multipart boundary");
            var text = Encoding.Latin1.GetString(body);
            foreach (var part in text.Split("--" + boundary.Trim('"')).Skip(1).Where(p => !p.StartsWith("--")))
            {
                var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var headers = part[..headerEnd];
                var field = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                var fileName = Regex.Match(headers, "filename=\"([^\"]*)\"").Groups[1].Value;
                var content = part[(headerEnd + 4)..^2];
                if (string.IsNullOrEmpty(fileName)) continue;
                var mediaId = Guid.NewGuid().ToString("N");
                Media[mediaId] = (field, fileName, Encoding.Latin1.GetBytes(content));
                return Json(Ok(new JObject { ["type"] = type, ["media_id"] = mediaId, ["created_at"] = DateTimeOffset.Now.ToUnixTimeSeconds().ToString() }));
            }
            return Error(41004, "media data missing");
        }

        private string Sign(string issued) => Convert.ToHexStringLower(HMACSHA256.HashData(Encoding.UTF8.GetBytes(corpSecret), Encoding.UTF8.GetBytes(corpId + issued)));

        private static JObject Ok(JObject data)
        {
            var result = Err(0, "ok");
            result.Merge(data);
            return result;
        }

        private static JObject Err(int code, string message) => new() { ["errcode"] = code, ["errmsg"] = message };

        private static HttpResponseMessage Error(int code, string message) => Json(Err(code, message));

        private static HttpResponseMessage Json(JObject body)
            => new(HttpStatusCode.OK) { Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json") };
    }

    /// <summary>The handler the caller's IHttpClientFactory uses: WeCom requests go to the stand-in, others get an error.</summary>
    public class WeComApiHandler(WeComApiStandIn standIn) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => request.RequestUri?.Host == WeComApiStandIn.Host ? standIn.AnswerAsync(request)
                : Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadGateway) { Content = new StringContent("no host but " + WeComApiStandIn.Host + " is served here") });
    }
}
