namespace PrileVan.Common.Base.Models.Dtos.PurRetDeadline
{
    /// <summary>
    /// school_term is nullable, so a SKU may carry no term, while school_year is free text.
    /// </summary>
    public class PurRetDeadlineSkuInfoDto
    {
        /// <summary>
        /// 商品sku名称
        /// </summary>
        public string sku_name { get; set; }
        /// <summary>
        /// 商品学年
        /// </summary>
        public string school_year { get; set; }
        /// <summary>
        /// 商品学期
        /// </summary>
        public int? school_term { get; set; }
    }
}
