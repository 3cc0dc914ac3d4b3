using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.OperateLog
{
    /// <summary>
    /// ERP通用操作日志表(MODEL)
    /// </summary>
    [Serializable]
    [Table("erp_operate_log")]
    public class ERPOperateLog : EntityBase
    {
        /// <summary>
        /// 操作URL(请求URL)
        /// </summary>
        public string action_url { get; set; }

        /// <summary>
        /// 业务名称
        /// </summary>
        public string source_biz_name { get; set; }

        /// <summary>
        /// 业务单号
        /// </summary>
        public string source_biz_no { get; set; }

        /// <summary>
        /// 来源业务类型
        /// </summary>
        public EnumOperateLogSourceBizType? source_biz_type { get; set; }

        /// <summary>
        /// 操作客户端IP
        /// </summary>
        public string source_ip { get; set; }

        /// <summary>
        /// 门店Id
        /// </summary>
        public long store_id { get; set; }

        /// <summary>
        /// 操作人Id
        /// </summary>
        public long emp_id { get; set; }

        /// <summary>
        /// 操作人名称
        /// </summary>
        public string emp_name { get; set; }

        /// <summary>
        /// 模块类型
        /// </summary>
        public EnumOperateLogModuleType module_type { get; set; }

        /// <summary>
        /// 是否已完成
        /// </summary>
        public bool is_complete { get; set; }

        /// <summary>
        /// 完成时间
        /// </summary>
        public DateTime? complete_time { get; set; }

        /// <summary>
        /// 请求内容
        /// </summary>
        public string request_content { get; set; }

        /// <summary>
        /// 响应内容
        /// </summary>
        public string response_content { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; } = DateTime.Now;

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime? update_time { get; set; }
    }
}
