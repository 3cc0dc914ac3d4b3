// Stand-in for the ChinaUMS pay gateway client: remote (H5 / JSAPI / mini-program) pay, report and e-receipt
// messages (members PayManager uses).
namespace PrileVan.Payment.Models.ChinaUMSPay
{
    public class RemotePayInputDto
    {
        public string msgId { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public string merOrderId { get; set; }
        public string orderDesc { get; set; }
        public int totalAmount { get; set; }
        public string notifyUrl { get; set; }
    }

    public class BuildH5PayUrlInputDto : RemotePayInputDto
    {
        public string returnUrl { get; set; }
        public string instMid { get; set; } = "H5DEFAULT";
    }

    public class SubmitWxPublicAccountPayInputDto : RemotePayInputDto
    {
        public string returnUrl { get; set; }
        public string subAppId { get; set; }
        public string subOpenId { get; set; }
        public string instMid { get; set; } = "YUEDANDEFAULT";
    }

    public class WxMiniProgramPayUnifiedOrderAsyncInputDto : RemotePayInputDto
    {
        public string subAppId { get; set; }
        public string subOpenId { get; set; }
        public string instMid { get; set; } = "MINIDEFAULT";
    }

    public class RemoteResultOutputDto
    {
        public string errCode { get; set; }
        public string errMsg { get; set; }
    }

    public class WxPayRequestDto
    {
        public string appId { get; set; }
        public string timeStamp { get; set; }
        public string nonceStr { get; set; }
        public string package { get; set; }
        public string signType { get; set; }
        public string paySign { get; set; }
    }

    public class WxMiniPayRequestDto : WxPayRequestDto
    {
        public string return_code { get; set; }
        public string result_code { get; set; }
    }

    public class SubmitWxPublicAccountPayOutputDto : RemoteResultOutputDto
    {
        public WxPayRequestDto jsPayRequest { get; set; }
    }

    public class WxMiniProgramPayUnifiedOrderAsyncOutputDto : RemoteResultOutputDto
    {
        public WxMiniPayRequestDto miniPayRequest { get; set; }
    }

    public class QueryRemotePayStatusInputDto
    {
        public string msgId { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public string srcReserve { get; set; }
        public string merOrderId { get; set; }
        public string instMid { get; set; }
    }

    public class QueryRemotePayStatusOutputDto : RemoteResultOutputDto
    {
        public string status { get; set; }
        public int totalAmount { get; set; }
        public string targetOrderId { get; set; }
        public string billFundsDesc { get; set; }
        public string buyerUsername { get; set; }
        public string buyerId { get; set; }
        public string subBuyerId { get; set; }
    }

    public class RefundRemotePayInputDto
    {
        public string instMid { get; set; }
        public string msgId { get; set; }
        public string mid { get; set; }
        public string tid { get; set; }
        public string merOrderId { get; set; }
        public int refundAmount { get; set; }
        public string refundDesc { get; set; }
        public string refundOrderId { get; set; }
    }

    public class RefundRemotePayOutputDto : RemoteResultOutputDto
    {
        public string status { get; set; }
        public string refundOrderId { get; set; }
    }

    public class QueryRealTimeReportInputDto
    {
        public string belongBranch { get; set; }
        public string mchntNo { get; set; }
        public string termNo { get; set; }
        public string queryType { get; set; }
        public string pageIdx { get; set; }
        public string pageSize { get; set; }
        public string transBeginTime { get; set; }
        public string transEndTime { get; set; }
    }

    public class QueryRealTimeReportPageItemDto
    {
        public string transType { get; set; }
        public decimal realTransAmt { get; set; }
    }

    public class QueryRealTimeReportOutputDto
    {
        public string respCode { get; set; }
        public string respDesc { get; set; }
        public string finalPage { get; set; }
        public List<QueryRealTimeReportPageItemDto> queryResult { get; set; } = new();
        public bool IsResultSuccess => respCode == "00";
    }

    public class UploadShoppingReceiptsJumpInfo
    {
        public string merchant_appid { get; set; }
        public string merchant_path { get; set; }
    }

    public class UploadWxPayShoppingReceiptsInputDto
    {
        public string openid { get; set; }
        public string transaction_id { get; set; }
        public string transaction_mchid { get; set; }
        public UploadShoppingReceiptsJumpInfo jump_info { get; set; }
    }

    public class UploadAlipayShoppingReceiptsItemOrder
    {
        public string Barcode { get; set; }
        public string ItemName { get; set; }
        public string SkuId { get; set; }
        public string ItemId { get; set; }
        public decimal QuantityDec { get; set; }
        public decimal SkuTotalPrice { get; set; }
        public decimal UnitPrice { get; set; }
    }

    public class UploadAlipayShoppingReceiptsOrderInfo
    {
        public decimal AlipayAmount { get; set; }
        public string AlipayUid { get; set; }
        public string OrderCreateTime { get; set; }
        public string OrderModifiedTime { get; set; }
        public string OrderPayTime { get; set; }
        public string OrderType { get; set; }
        public string TradeNo { get; set; }
        public string MerchantName { get; set; }
        public decimal Amount { get; set; }
        public string PayType { get; set; }
        public decimal OtherPayAmount { get; set; }
        public decimal PayAmount { get; set; }
        public string OutBizNo { get; set; }
        public List<UploadAlipayShoppingReceiptsItemOrder> ItemOrderList { get; set; }
    }

    public class UploadAlipayShoppingReceiptsInputDto
    {
        public List<UploadAlipayShoppingReceiptsOrderInfo> OrderList { get; set; }
    }

    public class UploadShoppingReceiptsOutputDto
    {
        public string respCode { get; set; }
        public string respDesc { get; set; }
    }
}
