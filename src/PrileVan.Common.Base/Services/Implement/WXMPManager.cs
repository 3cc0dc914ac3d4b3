/*
 * Sends WeChat messages through HTTP gateways and queues template pushes for later sending. The
 * two send methods POST a DTO as JSON to an endpoint built from a configured domain, pass the
 * access token as the Authorization header, and parse the reply into a CallResult.
 * GetBizChangeTemplateMsgData builds a template message from a JSON config entry that holds
 * templateId, a dataFormat with {{name}} placeholders and a dataRule with length limits.
 * PushBizChangeTemplateMsg uses that DTO, can skip repeats through a Redis NX key, stores the DTO
 * in Redis and publishes a CAP event that carries the key suffix.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using CSRedis;
using PrileVan.Common.Base.Helpers;
using PrileVan.Common.Base.Models.Dtos.WechatMP;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;
using PrileVan.Core.Exceptions;
using PrileVan.EntityFrameworkCore.Repositories;
using DotNetCore.CAP;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PrileVan.Common.Base.Services.Implement
{
    public class WXMPManager : IWXMPManager, IDependency
    {
        private readonly IConfigManager _configManager;
        private readonly IConfiguration _configuration;
        private readonly ILogger<WXMPManager> _logger;
        public WXMPManager(IConfigManager configManager, IConfiguration configuration, ILogger<WXMPManager> logger)
        {
            _configManager = configManager;
            _configuration = configuration;
            _logger = logger;
        }

        /// <summary>
        /// 发送微信小程序订阅消息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<CallResult> SendWxSubscribeMsgAsync(string accessToken, SendSubscribeMsgAsyncInputDto inputDto)
        {
            // The URL is the configured gateway domain plus a fixed path, so the setting must hold
            // the scheme and host with no trailing slash.
            string serviceGateWayDomain = _configuration.GetSection("AppSettings:ServiceGateWayDomain")?.Value;
            string url = serviceGateWayDomain + "/erpxcx/weixin/sendsubscribe";

            CallResult callResult = null;
            using (System.Net.WebClient clt = new System.Net.WebClient())
            {
                clt.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                clt.Headers[System.Net.HttpRequestHeader.ContentEncoding] = "utf-8";
                clt.Headers[System.Net.HttpRequestHeader.Authorization] = accessToken;
                // WebClient.UploadString sends a POST by default, and a non-success HTTP status
                // surfaces as a WebException rather than a return value.
                string returnValStr = await clt.UploadStringTaskAsync(url, JsonConvert.SerializeObject(inputDto));
                // An empty body is treated as a failure instead of being parsed into a null
                // CallResult.
                if (string.IsNullOrEmpty(returnValStr))
                {
                    throw new PrileVanException("推送模板消息响应为空", EnumStateCode.INTERNAL_SERVER_ERROR);
                }
                callResult = JsonConvert.DeserializeObject<CallResult>(returnValStr);
            }
            return callResult;
        }

        /// <summary>
        /// 发送微信模板消息
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="inputDto"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task<CallResult> SendWxTemplateMsgAsync(string accessToken, SendTemplateMsgAsyncInputDto inputDto)
        {
            // Same flow as the subscribe sender, but against the operation domain's template
            // endpoint.
            string operationDomain = _configuration.GetSection("AppSettings:OperationDomain")?.Value;
            string url = operationDomain + "/thirdpart/wechat/sendTemplate";

            CallResult callResult = null;
            using (System.Net.WebClient clt = new System.Net.WebClient())
            {
                clt.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                clt.Headers[System.Net.HttpRequestHeader.ContentEncoding] = "utf-8";
                clt.Headers[System.Net.HttpRequestHeader.Authorization] = accessToken;
                string returnValStr = await clt.UploadStringTaskAsync(url, JsonConvert.SerializeObject(inputDto));
                if (string.IsNullOrEmpty(returnValStr))
                {
                    throw new PrileVanException("推送模板消息响应为空", EnumStateCode.INTERNAL_SERVER_ERROR);
                }
                callResult = JsonConvert.DeserializeObject<CallResult>(returnValStr);
            }
            return callResult;
        }

        /// <summary>
        /// Produces only the DTO and sends nothing, so callers choose between sending directly and
        /// going through PushBizChangeTemplateMsg.
        /// </summary>
        public SendTemplateMsgAsyncInputDto GetBizChangeTemplateMsgData(string msgCate, string openId, string title, string content, string url, string mpAppId, string mpPath)
        {
            var tplConfigKey = "wx_template_msg_业务变更通知";
            string tplConfig = _configManager.GetConfigValue(tplConfigKey);
            if (string.IsNullOrEmpty(tplConfig))
            {
                throw new PrileVanException("模板消息配置为空", EnumStateCode.INTERNAL_SERVER_ERROR);
            }
            JObject jObjTplConfig = JObject.Parse(tplConfig);
            string templateId = jObjTplConfig.GetValue("templateId").ToString();
            // Checked after templateId is read from config, so a blank openId is rejected before
            // any formatting happens.
            if (string.IsNullOrEmpty(openId) || string.IsNullOrEmpty(templateId))
            {
                throw new PrileVanException("OpenId为空或模板Id为空:" + openId + "/" + templateId, EnumStateCode.INTERNAL_SERVER_ERROR);
            }
            string dataFormat = jObjTplConfig.GetValue("dataFormat").ToString();
            string dataRule = jObjTplConfig.GetValue("dataRule").ToString();

            // The values are taken in property order, and each one's index selects its entry in
            // lengthLimit; the time is formatted to minute precision.
            var dataVal = new { thing = title, thing2 = content, time3 = DateTime.Now.ToString("yyyy-MM-dd HH:mm") };
            dynamic dataRuleObj = JsonConvert.DeserializeObject<object>(dataRule);
            // If dataRule has no lengthLimit, this gives an empty array and no value is truncated.
            var lengthLimits = JsonConvert.DeserializeObject<int[]>(dataRuleObj.lengthLimit?.ToString() ?? "[]") ?? new int[] { };
            int propertyIndex = 0;
            foreach (var p in dataVal.GetType().GetProperties())
            {
                string value = p.GetValue(dataVal).ToString();
                // A limit applies only when the array has an entry at this index. For example,
                // with lengthLimit [20,20] a 25-character title is cut to 20, while time3 at index
                // 2 is left as is.
                if (lengthLimits.Length > 0 && lengthLimits.Length - 1 >= propertyIndex && value.Length > lengthLimits[propertyIndex])
                {
                    value = value.Substring(0, lengthLimits[propertyIndex]);
                }
                // JsonConvert.ToString yields a quoted, escaped JSON literal, and [1..^1] drops
                // the outer quotes so the text can sit inside quotes in dataFormat. For example,
                // He said "hi" becomes He said \"hi\".
                dataFormat = dataFormat.Replace("{{" + p.Name + "}}", JsonConvert.ToString(value)[1..^1]);
                propertyIndex++;
            }

            SendTemplateMsgAsyncInputDto inputDto = new SendTemplateMsgAsyncInputDto()
            {
                openId = openId,
                templateId = templateId,
                data = JsonConvert.DeserializeObject<object>(dataFormat),
                url = url
            };
            // The miniprogram block is attached when either the app id or the page path is given.
            if (!string.IsNullOrEmpty(mpAppId) || !string.IsNullOrEmpty(mpPath))
            {
                inputDto.miniprogram = new
                {
                    appid = mpAppId,
                    pagepath = mpPath
                };
            }
            return inputDto;
        }

        public bool PushBizChangeTemplateMsg(string msgCate, string openId, string title, string content, string url, string mpAppId, string mpPath, bool isDeduplication, int deduplicationOfSecond)
        {
            // The logger and CAP publisher are resolved from a fresh lifetime scope, which is
            // disposed when the method returns.
            using (ILifetimeScope scope = IocManager.Container.BeginLifetimeScope())
            {
                ILogger<WXMPManager> logger = scope.Resolve<ILogger<WXMPManager>>();
                if (string.IsNullOrEmpty(msgCate))
                {
                    logger.LogWarning("消息分类为空");
                    return false;
                }

                // Built outside the try block, so configuration or openId errors propagate to the
                // caller instead of returning false.
                var templateMsgDto = GetBizChangeTemplateMsgData(msgCate, openId, title, content, url, mpAppId, mpPath);

                try
                {
                    // The hash identifies a message by title, content, recipient and template, so
                    // identical pushes share a flag.
                    var dataFlag = AlgorithmHelper.ComputeMD5Hash($"{title}|{content}|{openId}|{templateMsgDto.templateId}");
                    if (isDeduplication)
                    {
                        var repeatFlagCK = $"push_wxmp_template_msg_repeat:{dataFlag}";
                        // SET with NX and an expiry of deduplicationOfSecond succeeds only if the
                        // key is absent, so a repeat inside that window returns false.
                        if (!RedisHelper.Set(repeatFlagCK, 1, deduplicationOfSecond, RedisExistence.Nx))
                        {
                            logger.LogWarning($"已触发防重:{title}|{content}");
                            return false;
                        }
                    }
                    else
                    {
                        // Without deduplication, a random flag gives each call its own data key,
                        // so identical messages don't overwrite each other.
                        dataFlag = Guid.NewGuid().ToString("N");
                    }

                    // 将数据存到redis里
                    RedisHelper.Set($"push_wxmp_template_msg_data:{dataFlag}", templateMsgDto, TimeSpan.FromMinutes(30));

                    //发送消息队列处理
                    var capPublisher = scope.Resolve<ICapPublisher>();
                    // The flag is the suffix of the Redis key holding the DTO, which is written
                    // first and expires after 30 minutes.
                    capPublisher.Publish("push.template.msg", new { msgCate = msgCate, flag = dataFlag });

                    return true;
                }
                catch (Exception ex)
                {
                    logger.LogError($"推送模板消息发生异常：" + ex.Message);
                    return false;
                }
            }
        }
    }
}
