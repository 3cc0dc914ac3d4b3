
namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 系统常量定义
    /// </summary>
    public class AppConst
    {
        /// <summary>
        /// 带电商放公共供应商Id
        /// </summary>
        public const long BL_INNER_SUPPLIER_ID = 5234;

        /// <summary>
        /// 仅商城小程序使用的APPID
        /// </summary>
        public const string MALL_XCX_APP_ID = "YOUR_MALL_XCX_APP_ID";

        /// <summary>
        /// ERP小程序APPID
        /// </summary>
        public const string ERP_XCX_APP_ID = "YOUR_ERP_XCX_APP_ID";

        /// <summary>
        /// 门店商品表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string ProductTb(long id)
        {
            // The id is appended with no separator, e.g. 15 gives tb_sto_store_product15.
            return $"tb_sto_store_product{id}";
        }

        /// <summary>
        /// 门店商品SKU表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string PdtSkuTb(long id)
        {
            // Id 2 maps to the shared tb_pdt_sku table rather than a per-id table. Any other id
            // gets a suffixed name, e.g. 7 gives tb_sto_product_sku7.
            if (id == 2)
            {
                return "tb_pdt_sku"; // 兼容公共供应商
            }
            return $"tb_sto_product_sku{id}";
        }

        /// <summary>
        /// 门店仓库SKU库存表
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string StoreWhseSKUStockTb(long id)
        {
            return $"tb_sto_whse_sku_stock{id}";
        }
    }
}
