namespace PrileVan.Common.Base.Models
{
    /// <summary>
    /// Numbering starts at 1, so an unset value defaults to 0, which matches no member.
    /// </summary>
    public enum EnumModuleType
    {
        /// <summary>
        /// 管理后台
        /// </summary>
        管理后台 = 1,
        /// <summary>
        /// UMP(外卖)
        /// </summary>
        UMP = 2,
        /// <summary>
        /// 门店系统
        /// </summary>
        POS = 3,
        /// <summary>
        /// ERP小程序
        /// </summary>
        ERP小程序 = 4,
        /// <summary>
        /// JOB
        /// </summary>
        Job = 5,
    }
}
