/*
 * Records one stock row's change amount and its count after the change, both whole numbers.
 */
namespace PrileVan.Common.Base.Models.Dtos.WhseStock
{
    public class WhseStockChangeContentItemDto
    {
        public long stock_id { get; set; }
        public int change_num { get; set; }
        public int after_num { get; set; }
    }
}
