namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 企业微信常量
    /// </summary>
    public class WeComConst
    {
        /// <summary>
        /// 企业微信请求域名
        /// </summary>
        public const string WECOM_URL_PREFIX = "https://qyapi.weixin.qq.com/cgi-bin";

        /// <summary>
        /// Redis缓存key前缀
        /// </summary>
        public const string WECOM_REDIS_CACHE_KEY_PREFIX = "SCRM_WeCom_";

        /// <summary>
        /// 企业微信请求接口最大重试次数
        /// </summary>
        /// <remarks>不应大于2，如果企业微信的token丢失，可能会导致token获取失败</remarks>
        public const int WECOM_REQUEST_RETRY_MAX_COUNT = 1;
    }
}
