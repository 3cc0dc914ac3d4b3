/*
 * Defines integer codes for book fair discount modes, starting at zero.
 */
namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// 书展活动折扣方式
    /// </summary>
    public enum EnumBookFairDiscountType
    {
        NoUnSupported = 0,
        只取工号折扣 = 1,
        单品最优 = 2,
    }
}
