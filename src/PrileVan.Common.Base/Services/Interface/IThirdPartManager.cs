using System.Threading.Tasks;
using PrileVan.Common.Base.Models.Dtos.WechatMP;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;

namespace PrileVan.Common.Base.Services.Interface;

/// <summary>
/// 第三方系统管理器接口
/// </summary>
public interface IThirdPartManager : IDependency
{
    /// <summary>
    /// 推送服务消息模板
    /// </summary>
    /// <param name="accessToken"></param>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult> SendWxTemplateMsgAsync(string accessToken,SendTemplateMsgAsyncInputDto inputDto);
}
