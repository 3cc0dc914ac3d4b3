/*
 * Reads configuration strings by key, first from Redis under a sys_config_param prefix and then
 * from the tb_sys_config_param table. The typed wrappers deserialize the stored JSON and fall back
 * to a default when the value is empty.
 */
using System.Collections.Generic;
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.EntityFrameworkCore.Repositories;
using Newtonsoft.Json;

namespace PrileVan.Common.Base.Services.Implement;

public class ConfigManager : IConfigManager, IDependency
{
    private readonly IRepository _repository;

    public ConfigManager(IRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// 获取配置值 先redis再数据库
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string GetConfigValue(string key)
    {
        var configValue = RedisHelper.Get($"sys_config_param:{key}");
        // An empty cached value counts as a miss, so the table is queried.
        if (string.IsNullOrEmpty(configValue))
        {
            const string sql = "SELECT config_value FROM tb_sys_config_param WHERE config_key=@config_key";
            configValue = _repository.ExecuteSqlScalar<string>(sql, new { config_key = key });
        }

        return configValue;
    }

    public T GetConfigValue<T>(string key, T anonymousObj)
    {
        var configValue = GetConfigValue(key);
        // An empty value returns the sample object itself as the default; otherwise the JSON is
        // read into the sample's anonymous shape.
        if (string.IsNullOrEmpty(configValue)) return anonymousObj;
        return JsonConvert.DeserializeAnonymousType(configValue, anonymousObj);
    }

    public List<T> GetConfigListValue<T>(string key, T anonymousObj)
    {
        var configValue = GetConfigValue(key);
        // Empty config yields an empty list; the sample argument only lets the caller infer T.
        if (string.IsNullOrEmpty(configValue)) return new List<T>();
        return JsonConvert.DeserializeObject<List<T>>(configValue!);
    }
}
