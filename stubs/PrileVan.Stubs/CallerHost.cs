// The callers' side of the library, as a service of the ERP would wire it, built from the stand-ins:
// configuration, logging, IHttpClientFactory, Redis, the EF provider (MariaDB through the SQL Server stand-in),
// then the library's own registration (CommonBaseContainer). Shared by the tests and the example.
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PrileVan.Common.Base;
using PrileVan.Stubs.TSql;

namespace PrileVan.Stubs
{
    public static class CallerHost
    {
        private static readonly ServerVersion MariaDb = ServerVersion.Parse("10.11-mariadb");

        public static IConfiguration Configuration(IDictionary<string, string> overrides = null)
        {
            var password = Environment.GetEnvironmentVariable("PRILEVAN_DB_PASSWORD") ?? "prilevan";
            var settings = new Dictionary<string, string>
            {
                ["ConnectionStrings:Main"] = $"Server=127.0.0.1;Port=3306;User ID=root;Password={password};Database=prilevan",
                ["ConnectionStrings:Other"] = $"Server=127.0.0.1;Port=3306;User ID=root;Password={password};Database=prilevan_other",
                ["ConnectionStrings:Redis"] = "127.0.0.1:6379,defaultDatabase=0",
            };
            foreach (var kv in overrides ?? new Dictionary<string, string>()) settings[kv.Key] = kv.Value;
            return new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        }

        public static IContainer Build(IConfiguration configuration)
        {
            RedisHelper.Initialization(new CSRedis.CSRedisClient(configuration.GetConnectionString("Redis")));

            var services = new ServiceCollection();
            services.AddSingleton(configuration);
            services.AddLogging(b => b.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning));
            services.AddHttpClient();

            return CommonBaseContainer.Build(services,
                o => o.UseMySql(new TSqlConnection(configuration.GetConnectionString("Main")), MariaDb),
                o => o.UseMySql(new TSqlConnection(configuration.GetConnectionString("Other")), MariaDb));
        }

        /// <summary>A connection to the main database through the SQL Server stand-in, for callers that hand one in.</summary>
        public static TSqlConnection OpenMainConnection(IConfiguration configuration)
        {
            var connection = new TSqlConnection(configuration.GetConnectionString("Main"));
            connection.Open();
            return connection;
        }
    }
}
