using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace PrileVan.Common.Base.Models.Entitys.WhseStock
{
    /// <summary>
    /// 库存变更日志表(MODEL)
    /// </summary>
    [Table("tb_whse_stock_change_log")]
    public class WhseStockChangeLog : EntityBase
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public long store_id { get; set; }

        /// <summary>
        /// 来源单号
        /// </summary>
        public string source_biz_no { get; set; }

        /// <summary>
        /// 来源类型
        /// </summary>
        public EnumWhseStockChangeSourceBizType source_biz_type { get; set; }

        /// <summary>
        /// 来源名称
        /// </summary>
        public string source_biz_name { get; set; }

        /// <summary>
        /// 变更内容
        /// </summary>
        public string change_content { get; set; }

        /// <summary>
        /// 库存是否有变更
        /// </summary>
        public bool is_changed { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_time { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
    }
}
