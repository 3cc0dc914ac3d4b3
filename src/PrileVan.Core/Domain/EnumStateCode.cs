/*
 * Status codes for call results, each carrying a Description label.
 */
using System.ComponentModel;

namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 调用结果状态码
    /// </summary>
    public enum EnumStateCode
    {
        [Description("成功")]
        Success = 200,

        [Description("服务器内部错误")]
        InternalServerError = 500,
        /// <summary>
        /// Equals InternalServerError (500), so ToString on 500 may give any of the three names.
        /// </summary>
        [Description("服务器内部错误")]
        INTERNAL_SERVER_ERROR = InternalServerError,
        [Description("服务器内部错误")]
        ServerException = InternalServerError,

        [Description("余额不足")]
        UserBalanceInsufficient = 1001,
    }
}
