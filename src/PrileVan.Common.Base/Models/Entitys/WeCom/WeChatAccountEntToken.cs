using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.WeCom
{
    /// <summary>
    /// 微信企业配置和Token表(MODEL)
    /// </summary>
    [Serializable]
    [Table("tb_wx_account_ent_token")]
    public class WeChatAccountEntToken : EntityBase
    {
        /// <summary>
        /// 有效期（秒）
        /// </summary>
        public int expires_in { get; set; }

        /// <summary>
        /// 授权访问令牌
        /// </summary>
        public string access_token { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime expires_time { get; set; }
    }
}
