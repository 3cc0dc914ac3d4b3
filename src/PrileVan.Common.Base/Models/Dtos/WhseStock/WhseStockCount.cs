/*
 * Holds stock counts per store, location and SKU. Each count can carry a list of locks grouped by
 * business type.
 */
using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.WhseStock
{
    public class WhseStockCount
    {
        public long store_id { get; set; }
        public long whse_id { get; set; }
        public long area_id { get; set; }
        public long shelf_id { get; set; }
        public long sku_id { get; set; }
        /// <summary>
        /// Marks whether the counted stock is out in transit.
        /// </summary>
        public bool is_out_trans { get; set; }
        public int stock_count { get; set; }
        public List<WhseStockLockCountDetails> lock_details { get; set; }
    }

    /// <summary>
    /// One lock entry: the same location and SKU keys plus the business type holding lock_count
    /// units.
    /// </summary>
    public class WhseStockLockCountDetails
    {
        public long whse_id { get; set; }
        public long area_id { get; set; }
        public long shelf_id { get; set; }
        public long sku_id { get; set; }
        public EnumWhseStockCountLockBizType biz_type { get; set; }
        public int lock_count { get; set; }
    }
}
