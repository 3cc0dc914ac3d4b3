/*
 * Holds a WeCom access-token response: the token and its lifetime in seconds on top of errcode and
 * errmsg.
 */
using PrileVan.Common.Base.Models.Dtos.WeCom;

namespace PrileVan.Common.Base.Models.Dtos.WeCom
{
    public class WeComGetTokenResponseDto : WeComResponseBaseDto
    {
        /// <summary>
        /// 获取到的凭证，最长为512字节
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// 凭证的有效时间（秒）
        /// </summary>
        public int expires_in { get; set; }
    }
}
