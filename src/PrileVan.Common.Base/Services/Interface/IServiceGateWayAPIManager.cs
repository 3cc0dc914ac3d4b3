namespace PrileVan.Common.Base.Services.Interface;

using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;

/// <summary>
/// 三方通用方法工具类
/// </summary>
public interface IServiceGateWayAPIManager : IDependency
{
    /// <summary>
    /// post请求
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    CallResult<T> Post<T>(string url, object param, string token = "");


    /// <summary>
    /// post请求
    /// </summary>
    /// <param name="url"></param>
    /// <param name="token"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    string Post(string url, object param, string token = "");

    /// <summary>
    /// get请求
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="url"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    CallResult<T> Get<T>(string url, object param, string token = "");

    /// <summary>
    /// get请求
    /// </summary>
    /// <param name="url"></param>
    /// <param name="param"></param>
    /// <returns></returns>
    string Get(string url, object param, string token = "");
}
