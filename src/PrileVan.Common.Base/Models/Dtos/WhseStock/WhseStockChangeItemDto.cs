/*
 * Describes a change of stock for a product and spec set at a warehouse, area and shelf. Unlike
 * the content item, change_num here is a double.
 */
namespace PrileVan.Common.Base.Models.Dtos.WhseStock
{
    public class WhseStockChangeItemDto
    {
        public long id { get; set; }
        public long whse_id { get; set; }
        public long area_id { get; set; }
        public long shelf_id { get; set; }
        public string specset { get; set; }
        public long product_id { get; set; }
        public double change_num { get; set; }
    }
}
