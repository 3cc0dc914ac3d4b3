/*
 * Publishes system business-message events through CAP, after a duplicate check in Redis.
 * SendSysBizMsg hashes type, bizId and content into one key and claims it for 30 seconds with
 * set-if-absent. Only the caller that creates the key goes on to publish.
 */
using PrileVan.Common.Base.Helpers;
using PrileVan.Common.Base.Models;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using CSRedis;
using DotNetCore.CAP;

using Microsoft.Extensions.Logging;
using PrileVan.Core.Extensions;

namespace PrileVan.Common.Base.Services.Implement
{
    /// <summary>
    /// 发送系统业务消息回执
    /// </summary>
    public class SysBizMsgManager : ISysBizMsgManager, IDependency
    {
        private readonly ICapPublisher _capPublisher;
        private readonly ILogger<SysBizMsgManager> logger;
        public SysBizMsgManager(ICapPublisher capPublisher, ILogger<SysBizMsgManager> logger)
        {
            _capPublisher = capPublisher;
            this.logger = logger;
        }

        /// <summary>
        /// 发送系统业务消息回执
        /// </summary>
        /// <param name="type"></param>
        /// <param name="bizId"></param>
        public void SendSysBizMsg(EnumSysBizMsgType type, long bizId, string content)
        {
            // Any change to type, bizId or content gives a different key. For example, bizId 42
            // with content "done" hashes "type|42|done".
            string msgNoRepeatKey = AlgorithmHelper.ComputeMD5Hash($"{type}|{bizId}|{content}");
            string redisRepeatCheckKey="push_biz_msg_repeat:"+ msgNoRepeatKey;

            //重复判断，30秒内同内容只发送1条（内容取MD5作为防重键）
            if (!RedisHelper.Set(redisRepeatCheckKey, 1, 30, RedisExistence.Nx)) //30秒内相同内容进行防重操作，没有30秒的设置是业务上极端的情况引起避免
            {
                logger.LogWarning($"已触发防重:{type.ToDescription()}{bizId}|{content}");
                return;
            }

            //发送到cap中处理
            _capPublisher.Publish("sys.biz.msg.generate", new
            {
                bizId,
                type,
                content
            });
        }
    }
}
