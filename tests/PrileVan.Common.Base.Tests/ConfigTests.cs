/*
 * Checks that IConfigManager and ICacheManager read a key from redis under sys_config_param: plus
 * the key before falling back to the tb_sys_config_param row. Both deserialize the JSON into the
 * shape of the template passed in. Keys come from Unique, so each test writes its own rows.
 */
using PrileVan.Common.Base.Services.Interface;
using Xunit;

namespace PrileVan.Common.Base.Tests
{
    public class ConfigTests : TestBase
    {
        public class LimitConfig
        {
            public string name { get; set; }
            public int days { get; set; }
        }

        private string TableConfig(string value)
        {
            var key = Unique("cfg_");
            Sql("INSERT INTO tb_sys_config_param(config_key,config_value) VALUES(@key,@value)", new { key, value });
            return key;
        }

        [Fact]
        public void ConfigManager_reads_redis_before_the_table_and_fills_templates()
        {
            var manager = Resolve<IConfigManager>();
            var key = TableConfig("{\"name\":\"table\",\"days\":3}");

            // Anonymous types compare by value, so this checks that both fields were filled from
            // the table row.
            Assert.Equal(new { name = "table", days = 3 }, manager.GetConfigValue(key, new { name = "", days = 0 }));

            // Set only after the table read, so the changed name proves that redis is read first.
            RedisHelper.Set("sys_config_param:" + key, "{\"name\":\"redis\",\"days\":5}", 60);
            Assert.Equal("redis", manager.GetConfigValue(key, new { name = "", days = 0 }).name);

            var listKey = TableConfig("[{\"name\":\"a\",\"days\":1},{\"name\":\"b\",\"days\":2}]");
            Assert.Equal(new[] { "a", "b" }, manager.GetConfigListValue(listKey, new { name = "", days = 0 }).Select(x => x.name));

            var template = new { name = "none", days = 0 };
            // A missing key hands back the very template instance, or an empty list, or null when
            // no template is given.
            Assert.Same(template, manager.GetConfigValue(Unique("missing_"), template));
            Assert.Empty(manager.GetConfigListValue(Unique("missing_"), template));
            Assert.Null(manager.GetConfigValue(Unique("missing_")));
        }

        [Fact]
        public void CacheManager_reads_redis_before_the_table_and_fills_types()
        {
            var manager = Resolve<ICacheManager>();
            var key = TableConfig("{\"name\":\"table\",\"days\":3}");
            Assert.Equal(3, manager.GetConfigValue(key, new LimitConfig()).days);

            // The table holds an object but redis holds a list, so the list read can only succeed
            // from redis.
            RedisHelper.Set("sys_config_param:" + key, "[{\"name\":\"redis\",\"days\":5}]", 60);
            Assert.Equal("redis", manager.GetConfigListValue(key, new LimitConfig()).Single().name);

            var template = new LimitConfig();
            Assert.Same(template, manager.GetConfigValue(Unique("missing_"), template));
            Assert.Empty(manager.GetConfigListValue(Unique("missing_"), template));
        }
    }
}
