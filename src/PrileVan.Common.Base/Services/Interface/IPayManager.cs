namespace PrileVan.Common.Base.Services.Interface;

using PrileVan.Common.Base.Models.Dtos.Pay;
using PrileVan.Core.Dependency;
using PrileVan.Core.Domain;

/// <summary>
/// 支付管理器
/// </summary>
public interface IPayManager : IDependency
{
    /// <summary>
    /// 扫码支付异步
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult> ScanCodePayOrderAsync(long store_id, PayOrderAsyncInputDto inputDto);

    /// <summary>
    /// 查询支付异步
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="order_no"></param>
    /// <returns></returns>
    Task<CallResult<QueryPayAsyncOutputDto>> QueryPayAsync(long store_id, string order_no);

    /// <summary>
    /// 退款支付异步
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult<string>> RefundPayAsync(long store_id, RefundOrderAsyncInputDto inputDto);

    /// <summary>
    /// 生成支付宝h5支付链接
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="inputDto"></param>
    CallResult<string> BuildAlipayPayH5Url(long store_id, BuildAlipayPayH5InputDto inputDto);

    /// <summary>
    /// 微信JSAPI支付异步
    /// </summary>
    Task<CallResult<WxJSAPIPayOutputDto>> WxJSAPIPayAsync(long store_id, WxJSAPIPayInputDto inputDto);

    /// <summary>
    /// 查询远程支付
    /// </summary>
    /// <param name="order_no">本地的订单号</param>
    /// <param name="pay_order_no">远程的订单号</param>
    /// <returns></returns>
    Task<CallResult<QueryRemotePayOutputDto>> QueryRemotePayAsync(string order_no = "", string pay_order_no = "");

    /// <summary>
    /// 上传微信扫码小票异步
    /// </summary>
    /// <param name="order_no"></param>
    /// <returns></returns>
    Task<CallResult> UploadWeChatCodeShoppingReceiptsAsync(string order_no);

    /// <summary>
    /// 查询实时收款构成
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="pos_no"></param>
    /// <param name="start_time"></param>
    /// <param name="end_time"></param>
    /// <returns></returns>
    Task<CallResult<QueryRealTimeSummaryReportOutputDto>> QueryRealTimeSummaryReport(long store_id, string pos_no,
        DateTime start_time, DateTime end_time);

    /// <summary>
    /// 上传支付宝扫码小票
    /// </summary>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult> UploadAlipayCodeShoppingReceiptsAsync(UploadAlipayCodeAsyncInputDto inputDto);

    /// <summary>
    /// 远程退款
    /// </summary>
    /// <param name="store_id"></param>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult<string>> RefundRemotePayAsync(long store_id, RefundOrderAsyncInputDto inputDto);

    /// <summary>
    /// 微信小程序统一下单异步
    /// </summary>
    /// <param name="storeId"></param>
    /// <param name="inputDto"></param>
    /// <returns></returns>
    Task<CallResult<WxMiniProgramUnifiedOrderAsyncOutputDto>> WxMiniProgramUnifiedOrderAsync(long storeId, WxMiniProgramUnifiedOrderAsyncInputDto inputDto);
}
