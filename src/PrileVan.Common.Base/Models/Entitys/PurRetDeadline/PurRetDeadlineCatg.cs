using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.PurRetDeadline
{
    /// <summary>
    /// 采退期限配置表(MODEL)
    /// </summary>
    [Serializable]
    [Table("erp_pur_ret_deadline_catg")]
    public class PurRetDeadlineCatg : EntityBase
    {
        /// <summary>
        /// 类型名称
        /// </summary>
        public string catg_name { get; set; }

        /// <summary>
        /// 采退期限类型: 按月, 按时间段, 按时间点, 按年
        /// </summary>
        /// <remarks>ByMonth, ByTimeSlot, ByTimePoint, ByYear</remarks>
        public string time_point_type { get; set; }

        /// <summary>
        /// 起算时间
        /// </summary>
        /// <remarks>STo, EntryTime</remarks>
        public string interval_type { get; set; }

        /// <summary>
        /// 时长天数
        /// </summary>
        public int? interval_days { get; set; }

        /// <summary>
        /// 限期到月份
        /// </summary>
        public string deadline_month { get; set; }

        /// <summary>
        /// 限期到日期
        /// </summary>
        public string deadline_day { get; set; }

        /// <summary>
        /// 采退提醒, 距采退限期X天
        /// </summary>
        public int? reminder_days { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remarks { get; set; }

        /// <summary>
        /// 排序序号
        /// </summary>
        public int order_index { get; set; } = 0;

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime update_time { get; set; }
    }
}
