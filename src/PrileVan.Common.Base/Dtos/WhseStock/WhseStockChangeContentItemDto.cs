namespace PrileVan.Common.Base.Dtos.WhseStock
{
    /// <summary>
    /// 仓库库存变化内容项DTO
    /// </summary>
    public class WhseStockChangeContentItemDto
    {
        /// <summary>
        /// 仓库库存Id
        /// </summary>
        public long stock_id { get; set; }

        /// <summary>
        /// 库存变化数量
        /// </summary>
        public int change_num { get; set; }

        /// <summary>
        /// 变更完成后库存数量
        /// </summary>
        public int after_num { get; set; }
    }
}
