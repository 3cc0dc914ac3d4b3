/*
 * Filter for a stock count query over a list of SKUs in one store. The store id is required, while
 * the warehouse, area and shelf ids are nullable and can be left unset.
 */
using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.WhseStock
{
    public class QueryStockCountInputDto
    {
        public List<long> sku_ids { get; set; }
        public long store_id { get; set; }
        public long? whse_id { get; set; }
        public long? area_id { get; set; }
        public long? shelf_id { get; set; }
        /// <summary>
        /// 填查询否则送锁定库存为空
        /// </summary>
        public bool is_query_biz_lock_count { get; set; } = false;
        /// <summary>
        /// 排除业务的ID
        /// </summary>
        public long? exclude_biz_id { get; set; }

        /// <summary>
        /// 排除业务的类型
        /// </summary>
        public EnumWhseStockCountLockBizType? exclude_biz_type { get; set; }
    }
}
