using PrileVan.Common.Base.Models.Dtos.WeCom;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace PrileVan.Common.Base.Services.Interface;

/// <summary>
/// 企业微信管理类
/// </summary>
public interface IWeComManager : IDependency
{
    /// <summary>
    /// 获取企微账号
    /// </summary>
    /// <returns></returns>
    Task<SysCorpAccount> GetSysCorpAccountAsync();

    /// <summary>
    /// 获取accesstoken
    /// </summary>
    /// <param name="isForceRefresh"></param>
    /// <returns></returns>
    Task<string> GetAccessTokenAsync(bool isForceRefresh = false);

    /// <summary>
    /// 企业微信api-异步
    /// </summary>
    /// <param name="apiPath">请求路径，api地址https://qyapi.weixin.qq.com/cgi-bin/</param>
    /// <param name="httpMethod">请求类型</param>
    /// <param name="urlParamDic">路径参数（不包含access_token）</param>
    /// <param name="requestBody">请求体可选项</param>
    /// <param name="isResponseThrowException">响应结果如果有错误报error的异常弹框</param>
    /// <returns></returns>
    Task<string> ApiExecuteAsync(string apiPath, HttpMethod httpMethod, string apiDescription = "",
        Dictionary<string, string> urlParamDic = null, object requestBody = null, bool isResponseThrowException = true);

    /// <summary>
    /// 企业微信api-异步
    /// </summary>
    /// <typeparam name="T">响应结果对象类型</typeparam>
    /// <param name="apiPath">请求路径，api地址https://qyapi.weixin.qq.com/cgi-bin/</param>
    /// <param name="httpMethod">请求类型</param>
    /// <param name="urlParamDic">路径参数（不包含access_token）</param>
    /// <param name="requestBody">请求体可选项</param>
    /// <param name="isResponseThrowException">响应结果如果有错误报error的异常弹框</param>
     /// <returns></returns>
    Task<T> ApiExecuteAsync<T>(string apiPath, HttpMethod httpMethod, string apiDescription = "",
        Dictionary<string, string> urlParamDic = null, object requestBody = null, bool isResponseThrowException = true)
        where T : WeComResponseBaseDto;

    /// <summary>
    /// 企业微信api-异步匿名类型
    /// </summary>
    /// <typeparam name="T">响应结果对象类型</typeparam>
    /// <param name="apiPath">请求路径，api地址https://qyapi.weixin.qq.com/cgi-bin/</param>
    /// <param name="httpMethod">请求类型</param>
    /// <param name="urlParamDic">路径参数（不包含access_token）</param>
    /// <param name="anonymousObj">匿名类型实例，用于存放返回结果的类型指示（仅支持匿名类型的响应结果）</param>
    /// <param name="requestBody">请求体可选项</param>
    /// <param name="isResponseThrowException">响应结果如果有错误报error的异常弹框</param>
    /// <returns></returns>
    Task<T> ApiExecuteAsyncAnonymous<T>(string apiPath, HttpMethod httpMethod, T anonymousObj, string apiDescription = "",
        Dictionary<string, string> urlParamDic = null, object requestBody = null, bool isResponseThrowException = true);

    /// <summary>
    /// 上传文件到企微并返回媒体请求到的
    /// </summary>
    /// <param name="apiPath">请求路径，api地址https://qyapi.weixin.qq.com/cgi-bin/</param>
    /// <param name="fileName">文件名</param>
    /// <param name="fieldName">形式参数名字</param>
    /// <param name="bytes">要上传的文件数据</param>
    /// <param name="urlParamDic">请求参数</param>
    /// <param name="anonymousObj">匿名类型实例，用于存放返回结果的类型指示（仅支持匿名类型的响应结果）</param>
    /// <param name="apiDescription">接口描述</param>
    /// <returns></returns>
    Task<T> UploadFileAsync<T>(string apiPath, string fileName, string fieldName, byte[] bytes, T anonymousObj,
       Dictionary<string, string> urlParamDic = null, string apiDescription = "上传文件到企微");
}
