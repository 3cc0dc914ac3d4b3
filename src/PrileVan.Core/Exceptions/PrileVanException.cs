/*
 * A business exception with an EnumStateCode. A message alone gives InternalServerError, and a
 * code alone takes its message from the code's Description attribute or its name.
 */
using PrileVan.Core.Domain;
using PrileVan.Core.Extensions;

namespace PrileVan.Core.Exceptions
{
    /// <summary>
    /// 业务异常
    /// </summary>
    public class PrileVanException : Exception
    {
        public EnumStateCode Code { get; }

        public PrileVanException(string message) : this(message, EnumStateCode.InternalServerError)
        {
        }

        public PrileVanException(string message, EnumStateCode code) : base(message)
        {
            Code = code;
        }

        public PrileVanException(EnumStateCode code) : this(code.ToDescription(), code)
        {
        }
    }
}
