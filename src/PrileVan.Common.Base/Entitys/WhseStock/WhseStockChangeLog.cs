using PrileVan.Common.Base.Models;
using PrileVan.Core.Entity;
using System;
using System.ComponentModel.DataAnnotations.Schema;


namespace PrileVan.Common.Base.Entitys.WhseStock
{
    /// <summary>
    /// 仓库库存变化记录
    /// </summary>
    [Table("tb_whse_stock_change_log")]
    public class WhseStockChangeLog : EntityBase
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public long store_id { get; set; }

        /// <summary>
        /// 来源业务单号
        /// </summary>
        public string source_biz_no { get; set; }

        /// <summary>
        /// 来源业务类型
        /// </summary>
        public EnumWhseStockChangeSourceBizType source_biz_type{ get; set; }

        /// <summary>
        /// 来源业务名称
        /// </summary>
        public string source_biz_name{ get; set;}

        /// <summary>
        /// 变化内容
        /// 变化的库存Id和数量，格式：[{"stock_id":[库存Id],"change_num":[变化的数量，正数表示增加，负数表示减少],}]
        /// </summary>
        public string change_content { get; set; }

        /// <summary>
        /// 库存是否变化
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
