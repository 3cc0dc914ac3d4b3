// The callers' side of the library, as a service of the ERP would wire it, built from the stand-ins:
// configuration (the gateway domains pointed at the gateway stand-in), logging, IHttpClientFactory (WeCom API
// answered by its stand-in), Redis, CAP (PostgreSQL storage, in-process broker), the EF provider
// (MariaDB through the SQL Server stand-in), then the library's own registration (CommonBaseContainer), and CAP started.
// Shared by the tests and the example.
using System.Reflection;
using System.Runtime.Loader;
using Autofac;
using DotNetCore.CAP;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PrileVan.Common.Base;
using PrileVan.Stubs.Cap;
using PrileVan.Stubs.Gateway;
using PrileVan.Stubs.TSql;
using PrileVan.Stubs.WeCom;

namespace PrileVan.Stubs
{
    public static class CallerHost
    {
        private static readonly ServerVersion MariaDb = ServerVersion.Parse("10.11-mariadb");

        private static readonly Lazy<ServiceGatewayStandIn> GatewayServer = new(() => new ServiceGatewayStandIn());

        /// <summary>The service gateway stand-in the settings point at, started on first use.</summary>
        public static ServiceGatewayStandIn Gateway => GatewayServer.Value;

        /// <summary>The WeCom API stand-in behind the callers' IHttpClientFactory.</summary>
        public static WeComApiStandIn WeComApi { get; } = new("ww-standin-corp", "standin-agent-secret");

        static CallerHost()
        {
            // DotNetCore.CAP.PostgreSql 10 is built against EF Core 10, Pomelo's MySQL provider runs on EF Core 9:
            // bind CAP's EF Core references to the EF Core 9 that the process has.
            AssemblyLoadContext.Default.Resolving += (context, name) =>
                name.Name!.StartsWith("Microsoft.EntityFrameworkCore") ? context.LoadFromAssemblyName(new AssemblyName(name.Name)) : null;
        }

        public static IConfiguration Configuration()
        {
            var password = Environment.GetEnvironmentVariable("PRILEVAN_DB_PASSWORD") ?? "prilevan";
            var settings = new Dictionary<string, string>
            {
                ["ConnectionStrings:Main"] = $"Server=127.0.0.1;Port=3306;User ID=root;Password={password};Database=prilevan",
                ["ConnectionStrings:Other"] = $"Server=127.0.0.1;Port=3306;User ID=root;Password={password};Database=prilevan_other",
                ["ConnectionStrings:Redis"] = "127.0.0.1:6379,defaultDatabase=0",
                ["AppSettings:ServiceGateWayDomain"] = Gateway.Url,
                ["AppSettings:OperationDomain"] = Gateway.Url,
                ["ConnectionStrings:Cap"] = $"Host=127.0.0.1;Port=5432;Username=postgres;Password={password};Database=prilevan_cap",
            };
            return new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        }

        /// <param name="addServices">the caller's own services, such as its CAP subscribers</param>
        public static IContainer Build(IConfiguration configuration, Action<IServiceCollection> addServices = null)
        {
            RedisHelper.Initialization(new CSRedis.CSRedisClient(configuration.GetConnectionString("Redis")));

            var services = new ServiceCollection();
            services.AddSingleton(configuration);
            services.AddLogging(b => b.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning));
            services.AddHttpClient(Microsoft.Extensions.Options.Options.DefaultName)
                .ConfigurePrimaryHttpMessageHandler(() => new WeComApiHandler(WeComApi));
            services.AddCap(cap =>
            {
                cap.UsePostgreSql(configuration.GetConnectionString("Cap"));
                cap.UseInProcessBroker();
            });
            addServices?.Invoke(services);

            var container = CommonBaseContainer.Build(services,
                o => o.UseMySql(new TSqlConnection(configuration.GetConnectionString("Main")), MariaDb),
                o => o.UseMySql(new TSqlConnection(configuration.GetConnectionString("Other")), MariaDb));
            container.Resolve<IBootstrapper>().BootstrapAsync(CancellationToken.None).GetAwaiter().GetResult();
            return container;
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
