using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Interface
{
    /// <summary>
    /// 配置文件读取管理器
    /// </summary>
    public interface IConfigManager : PrileVan.Core.Dependency.IDependency
    {
        /// <summary>
        /// 获取配置文件的值
        /// </summary>
        string GetConfigValue(string key);

        /// <summary>
        /// 获取配置文件的值
        /// </summary>
        T GetConfigValue<T>(string key, T anonymousObj);

        /// <summary>
        /// 获取配置文件列表结构的值
        /// </summary>
        List<T> GetConfigListValue<T>(string key, T anonymousObj);
    }
}
