using System.Collections.Generic;

namespace PrileVan.Common.Base.Models.Dtos.Pay
{
    /// <summary>
    /// Items is not initialized, so an unset list arrives as null rather than empty.
    /// </summary>
    public class UploadAlipayCodeAsyncInputDto
    {
        ///<summary>
        /// 商户单号，每一个单号代表同一笔交易。只能是数字、大小写字母_-且在同一个商户号下的单号不能重复和以及小票编号相同
        ///</summary>
        public string OrderNo { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string MerchantName { get; set; }

        /// <summary>
        /// 商品列表
        /// </summary>
        public List<UploadAlipayCodeAsyncItemDto> Items { get; set; }
    }

    /// <summary>
    /// Both UnitPrice and SkuTotalPrice are carried, and nothing here ties SkuTotalPrice to
    /// UnitPrice times QuantityDec, e.g. 3 × 2.50 = 7.50.
    /// </summary>
    public class UploadAlipayCodeAsyncItemDto
    {
        /// <summary>
        /// 商品条码
        /// </summary>
        public string Barcode { get; set; }

        /// <summary>
        /// 商品个数
        /// </summary>
        public int QuantityDec { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ItemId { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// 商品sku ID
        /// </summary>
        public string SkuId { get; set; }
        /// <summary>
        /// 商品sku价格
        /// </summary>
        public decimal SkuTotalPrice { get; set; }
        /// <summary>
        /// 商品单价
        /// </summary>
        public decimal UnitPrice { get; set; }
    }
}
