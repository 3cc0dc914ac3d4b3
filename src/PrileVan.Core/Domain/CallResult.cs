/*
 * Ok sets Success and code Success. Fail sets only the message and InternalServerError, leaving
 * Success false. The generic form adds Data, which Fail leaves at its default.
 */
namespace PrileVan.Core.Domain
{
    /// <summary>
    /// 调用结果
    /// </summary>
    public class CallResult
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public EnumStateCode Code { get; set; }

        public static CallResult Ok() => new CallResult { Success = true, Code = EnumStateCode.Success };

        public static CallResult<T> Ok<T>(T data) => new CallResult<T> { Success = true, Code = EnumStateCode.Success, Data = data };

        public static CallResult Fail(string message) => new CallResult { Message = message, Code = EnumStateCode.InternalServerError };

        public static CallResult<T> Fail<T>(string message) => new CallResult<T> { Message = message, Code = EnumStateCode.InternalServerError };
    }

    /// <summary>
    /// 带数据的调用结果
    /// </summary>
    public class CallResult<T> : CallResult
    {
        public T Data { get; set; }
    }
}
