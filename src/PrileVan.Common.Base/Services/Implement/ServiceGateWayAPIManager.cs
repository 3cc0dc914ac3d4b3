/*
 * Forwards GET and POST calls to a gateway whose base address comes from the
 * AppSettings:ServiceGateWayDomain setting, and hands the transfer itself to HttpRequestHelper.
 * Each public call runs PreCheck first, so a missing setting is reported as an exception when a
 * call is made, not when the class is constructed. GET calls also turn the public properties of
 * the param object into a query string that is appended to the path.
 */
using PrileVan.Core.Exceptions;
using PrileVan.Common.Base.Helpers;
using PrileVan.Common.Base.Services.Interface;
using System;
using System.Reflection;
using System.Text;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using Microsoft.Extensions.Configuration;
using System.Web;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// 调用远程API服务
    /// </summary>
    public class ServiceGateWayAPIManager : IServiceGateWayAPIManager, IDependency
    {
        private readonly string _domain;
        public ServiceGateWayAPIManager(IConfiguration configuration)
        {
            _domain = configuration.GetSection("AppSettings:ServiceGateWayDomain")?.Value;
        }

        private void PreCheck()
        {
            if (string.IsNullOrEmpty(_domain))
            {
                throw new PrileVanException("ServiceGateWayDomain未配置");
            }
        }

        public CallResult<T> Post<T>(string url, object param, string token = "")
        {
            PreCheck();
            // The path is joined to the domain with one slash. A domain D and url "orders/list"
            // give "D/orders/list".
            return HttpRequestHelper.Post<T>(_domain + "/" + url, param, token);
        }

        public string Post(string url, object param, string token = "")
        {
            PreCheck();
            return HttpRequestHelper.Post(_domain + "/" + url, param, token);
        }

        public CallResult<T> Get<T>(string url, object param, string token = "")
        {
            PreCheck();
            return HttpRequestHelper.Get<T>(_domain + "/" + url + GetUrlParams(url, param), param, token);
        }


        #region
        /// <summary>
        /// 获取url的参数
        /// </summary>
        /// <param name="url"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private StringBuilder GetUrlParams(string url, object param)
        {

            StringBuilder paramBuilder = new StringBuilder();
            // With a null param or url the builder stays empty and nothing is appended. Otherwise
            // each public property becomes name=value&, and HttpUtility encodes the value, so a
            // space becomes '+'. A null value gives an empty value, and the trailing '&' is kept.
            // For example, new { id = 5, name = "a b" } gives "id=5&name=a+b&".
            if (param != null && url != null)
            {
                PropertyInfo[] propertyInfos = param.GetType().GetProperties();
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    paramBuilder.Append($"{propertyInfo.Name}={HttpUtility.UrlEncode(propertyInfo.GetValue(param)?.ToString())}&");
                }

                // A url with no '?' gets '?' in front of the parameters. A url that already has a
                // query gets '&'. A url that ends in '?' gets nothing. A param object with no
                // properties still adds the lone separator.
                if (!url.Contains('?'))
                {
                    paramBuilder.Insert(0, "?");
                }
                else if (!url.EndsWith("?"))
                {
                    paramBuilder.Insert(0, "&");
                }
            }

            return paramBuilder;
        }

        public string Get(string url, object param, string token = "")
        {
            PreCheck();
            return HttpRequestHelper.Get(_domain + "/" + url + GetUrlParams(url, param), param, token);
        }
        #endregion
    }
}
