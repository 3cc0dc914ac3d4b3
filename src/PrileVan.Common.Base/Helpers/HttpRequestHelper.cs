/*
 * Sends HTTP requests through WebClient with a JSON content type and an optional Authorization
 * header, and returns the response text. POST serializes the parameter object as a JSON body. GET
 * turns the object's public properties into a query string. The generic overloads call the string
 * versions and then deserialize the text into CallResult<T>. An empty response becomes an
 * exception instead of being returned.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using PrileVan.Core.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrileVan.Common.Base.Helpers
{
    public class HttpRequestHelper
    {
        /// <summary>
        /// POST请求获取结果数据【参数域：JSON形式】
        /// </summary>
        public static CallResult<T> Post<T>(string url, object param, string token = "")
        {
            // Any exception from the request or from deserialization reaches the caller, so the
            // response text must parse as a CallResult<T>.
            return JsonConvert.DeserializeObject<CallResult<T>>(Post(url, param, token));
        }
        /// <summary>
        /// POST请求获取结果数据【参数域：JSON形式】
        /// </summary>
        public static string Post(string url, object param,string token="")
        {
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                if(!string.IsNullOrEmpty(token))
                {
                    // The token is used as the whole header value, with no scheme prefix added, so
                    // callers pass the complete value.
                    wc.Headers[HttpRequestHeader.Authorization] = token;
                }
                // The converter replaces Json.NET's default ISO date output with a space-separated
                // pattern that has no time-zone part.
                var requestBody = JsonConvert.SerializeObject(param,new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                // UploadData with no method argument sends a POST.
                var result = wc.UploadData(url, Encoding.UTF8.GetBytes(requestBody));
                if (result == null)
                    throw new Exception("响应为空");
                var content = Encoding.UTF8.GetString(result);
                if (string.IsNullOrEmpty(content))
                    throw new Exception("响应文本为空");
                return content;
            }
        }

        /// <summary>
        /// GET请求获取结果数据【参数域：QueryString形式】
        /// </summary>
        public static CallResult<T> Get<T>(string url, object param, string token = "")
        {
            return JsonConvert.DeserializeObject<CallResult<T>>(Get(url, param, token));
        }
        /// <summary>
        /// GET请求获取结果数据【参数域：QueryString形式】
        /// </summary>
        public static string Get(string url, object param, string token = "")
        {
            using (var wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                if (!string.IsNullOrEmpty(token))
                {
                    wc.Headers[HttpRequestHeader.Authorization] = token;
                }
                StringBuilder stringBuilder = new StringBuilder();
                if (param != null)
                {
                    var properties = param.GetType().GetProperties();
                    foreach (var item in properties)
                    {
                        // Each property becomes "name=value&", and only the value is URL-encoded.
                        // For example, new { id = 5, q = "a b" } gives "id=5&q=a+b&". A null value
                        // is sent as an empty value, not left out.
                        stringBuilder.Append($"{item.Name}={HttpUtility.UrlEncode(item.GetValue(param)?.ToString())}&");
                    }
                }
                // "?" is always added, so a null param requests "url?". The query keeps its
                // trailing "&".
                var responseText = wc.DownloadString(url + "?" + stringBuilder.ToString());

                if (string.IsNullOrEmpty(responseText))
                    throw new Exception("响应文本为空");
                return responseText;
            }
        }
    }
}
