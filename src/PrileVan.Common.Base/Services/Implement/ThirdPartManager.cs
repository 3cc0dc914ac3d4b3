/*
 * Sends a WeChat template message by posting the serialized DTO as JSON to a fixed path on the
 * service gateway, with the caller's access token as the Authorization header, and returns the
 * gateway's reply parsed as a CallResult. The gateway base address is read once from configuration
 * when the manager is built.
 */
using System.Net;
using System.Threading.Tasks;
using PrileVan.Common.Base.Models.Dtos.WechatMP;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace PrileVan.Common.Base.Services.Implement;

/// <summary>
/// 第三方系统管理器
/// </summary>
public class ThirdPartManager : IThirdPartManager
{
    private readonly IConfiguration _configuration;
    private readonly string _serviceGatewayUrl;

    public ThirdPartManager(IConfiguration configuration)
    {
        _configuration = configuration;
        // If the key is missing this stays null, and the request URL becomes only the path.
        _serviceGatewayUrl = configuration.GetSection("AppSettings:ServiceGateWayDomain")?.Value;
    }

    /// <summary>
    /// 推送服务消息模板
    /// </summary>
    /// <param name="accessToken"></param>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    public async Task<CallResult> SendWxTemplateMsgAsync(string accessToken, SendTemplateMsgAsyncInputDto inputDto)
    {
        var url = _serviceGatewayUrl + "/ump/api/thirdpart/wxmp/sendtemplate";
        using (var clt = new WebClient())
        {
            clt.Headers[HttpRequestHeader.ContentType] = "application/json";
            clt.Headers[HttpRequestHeader.ContentEncoding] = "utf-8";
            // The token is sent exactly as given, with no scheme prefix added.
            clt.Headers[HttpRequestHeader.Authorization] = accessToken;
            var response = await clt.UploadStringTaskAsync(url,JsonConvert.SerializeObject(inputDto));
            // An empty body is raised as a server error, because deserializing it would give null
            // instead of a result.
            if (string.IsNullOrEmpty(response))
            {
                throw new PrileVanException("推送模板消息响应为空", EnumStateCode.ServerException);
            }
            return JsonConvert.DeserializeObject<CallResult>(response);
        }
    }
}
