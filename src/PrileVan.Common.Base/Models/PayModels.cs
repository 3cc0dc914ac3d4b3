/*
 * Defines integer codes for payment status, refund status and payment terminal channel; each enum
 * starts at one, so a default zero value matches no named member.
 */
namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 支付状态
    /// </summary>
    public enum EnumPayStatus
    {
        待支付 = 1,
        支付中 = 2,
        支付成功 = 3,
        支付失败 = 4,
    }
    /// <summary>
    /// 支付退款状态
    /// </summary>
    public enum EnumPayRefundStatus
    {
        待退款 = 1,
        退款成功 = 2,
        退款失败 = 3,
    }
    /// <summary>
    /// 支付终端通道类型
    /// </summary>
    public enum EnumPayTerminalChannel
    {
        B扫C = 1,
        H5与JSAPI = 2,
    }
}
