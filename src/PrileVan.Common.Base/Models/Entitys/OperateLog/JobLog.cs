using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.OperateLog
{
    /// <summary>
    /// 定时任务日志表(MODEL)
    /// </summary>
    [Serializable]
    [Table("tb_logs_job")]
    public class JobLog : EntityBase
    {
        /// <summary>
        /// 执行的时间
        /// </summary>
        public DateTime created_date { get; set; }

        /// <summary>
        /// 任务ID
        /// </summary>
        public long? sys_job_id { get; set; }

        /// <summary>
        /// 职称状态
        /// </summary>
        public int? execute_status { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        [StringLength(int.MaxValue)]
        public string content { get; set; } = "";
    }
}
