/*
 * Declares configuration lookup by key, returning the raw string, an object shaped like a
 * template, or a list parsed from JSON.
 */
using PrileVan.Common.Base.Services.Implement;
using PrileVan.Core.Dependency;
using System.Collections.Generic;

namespace PrileVan.Common.Base.Services.Interface
{
    public interface ICacheManager: IDependency
    {
        string GetConfigValue(string key);
        T GetConfigValue<T>(string key, T anonymousObj) where T : new();
        List<T> GetConfigListValue<T>(string key, T anonymousObj) where T : new();
    }
}
