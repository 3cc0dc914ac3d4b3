/*
 * Base for WeCom responses, holding the error code and message.
 */
using PrileVan.Common.Base.Models.Dtos.WeCom;

namespace PrileVan.Common.Base.Models.Dtos.WeCom
{
    public class WeComResponseBaseDto
    {
        /// <summary>
        /// 返回码  0:请求成功
        /// </summary>
        public int errcode { get; set; }
        public string errmsg { get; set; }

        /// <summary>
        /// Only errcode 0 counts as success.
        /// </summary>
        public bool is_success => errcode == 0;
    }
}
