using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Dtos.WeCom
{
    /// <summary>
    /// Row of scrm_sys_corp_account. The five Required strings must be set before saving. is_delete
    /// marks removal while the row stays, and the update fields stay null until the first edit.
    /// </summary>
    [Serializable]
    [Table("scrm_sys_corp_account")]
    public class SysCorpAccount : EntityBase
    {
        /// <summary>
        /// 企业名称
        /// </summary>
        [Required]
        public string company_name { get; set; }

        /// <summary>
        /// 企业ID
        /// </summary>
        [Required]
        public string wecom_corp_id { get; set; }

        /// <summary>
        /// 应用的ID 不同应用调用API需要的token有所不同
        /// </summary>
        [Required]
        public string wecom_agent_id { get; set; }

        /// <summary>
        /// 应用的接口调用密钥
        /// </summary>
        [Required]
        public string wecom_agent_secret { get; set; }

        /// <summary>
        /// 应用的名称
        /// </summary>
        [Required]
        public string wecom_agent_name { get; set; }

        /// <summary>
        /// 企业类型 0：主企业  1：小班课企业
        /// </summary>
        public int type { get; set; }

        /// <summary>
        /// 是否已删除
        /// </summary>
        public bool is_delete { get; set; }

        /// <summary>
        /// 创建人ID
        /// </summary>
        public long create_user_id { get; set; }

        /// <summary>
        /// 创建人姓名
        /// </summary>
        public string create_user_name { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 最后一次修改人ID
        /// </summary>
        public Int64? update_user_id { get; set; }

        /// <summary>
        /// 最后一次修改人姓名
        /// </summary>
        public string update_user_name { get; set; }

        /// <summary>
        /// 最后一次修改时间
        /// </summary>
        public DateTime? update_time { get; set; }
    }
}
