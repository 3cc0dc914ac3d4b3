/*
 * Reads configuration values by key: it tries Redis under the "sys_config_param:" prefix first
 * and, on a miss, queries tb_sys_config_param through the repository. The generic overloads call
 * that string lookup and parse the result as JSON, into one object or a list.
 */
using PrileVan.Common.Base.Services.Interface;
using PrileVan.Core.Dependency;
using PrileVan.EntityFrameworkCore.Repositories;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Implement
{
    public class CacheManager : ICacheManager
    {
        readonly IRepository _repository;

        public CacheManager(IRepository repository) {
            _repository = repository;
        }
        /// <summary>
        /// 获取配置值
        /// </summary>
        public string GetConfigValue(string key)
        {
            string cacheVal = RedisHelper.Get("sys_config_param:" + key);
            // An empty cached string also counts as a miss, and this method does not write the
            // database result back to Redis.
            if (string.IsNullOrEmpty(cacheVal))
            {
                cacheVal = _repository.ExecuteSqlScalar<string>("SELECT config_value FROM tb_sys_config_param WHERE config_key=@config_key", new { config_key = key});
            }
            return cacheVal;
        }

        /// <summary>
        /// 获取配置值
        /// </summary>
        /// <param name="anonymousObj">泛型变量</param>
        public T GetConfigValue<T>(string key, T anonymousObj) where T : new()
        {
            var configVal = GetConfigValue(key);
            if (string.IsNullOrEmpty(configVal))
            {
                // When no value is stored, the caller's template object is returned as the
                // default.
                return anonymousObj;
            }
            return JsonConvert.DeserializeAnonymousType(configVal, anonymousObj);
        }

        /// <summary>
        /// 获取配置值
        /// </summary>
        /// <param name="anonymousObj">泛型变量</param>
        public List<T> GetConfigListValue<T>(string key, T anonymousObj) where T : new()
        {
            var configVal = GetConfigValue(key);
            if (string.IsNullOrEmpty(configVal))
            {
                // Here anonymousObj only fixes T; a missing value gives an empty list instead of
                // null.
                return new List<T>();
            }
            return JsonConvert.DeserializeObject<List<T>>(configVal);
        }
    }
}
