/*
 * Stock row that adds a count to the change item, also held as a double.
 */
namespace PrileVan.Common.Base.Models.Dtos.WhseStock
{
    public class WhseStockDto : WhseStockChangeItemDto
    {
        public double count { get; set; }
    }
}
