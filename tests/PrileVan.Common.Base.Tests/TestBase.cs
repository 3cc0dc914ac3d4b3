using Autofac;
using Microsoft.Extensions.DependencyInjection;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrileVan.Common.Base.Tests
{
    /// <summary>
    /// One container for the run, built as a caller builds it; each test works in its own lifetime scope.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        /// <summary>
        /// Configuration and container are static, so one container serves the whole run.
        /// </summary>
        protected static readonly Microsoft.Extensions.Configuration.IConfiguration Configuration = CallerHost.Configuration();

        /// <summary>
        /// It is built lazily, on first use. Test parallelization is off for the assembly because
        /// all tests share one container, database and Redis.
        /// </summary>
        private static readonly Lazy<IContainer> Container = new(() => CallerHost.Build(Configuration, services => services.AddSingleton<CapConsumer>()));

        /// <summary>
        /// Each test instance has its own scope, disposed in Dispose, so scoped services are not
        /// shared between tests.
        /// </summary>
        protected readonly ILifetimeScope Scope = Container.Value.BeginLifetimeScope();

        protected T Resolve<T>() => Scope.Resolve<T>();

        /// <summary>Runs SQL on the main database (through the SQL Server stand-in).</summary>
        protected int Sql(string sql, object param = null) => Resolve<IRepository>().ExecuteSqlRaw(sql, param);

        protected T Scalar<T>(string sql, object param = null) => Resolve<IRepository>().ExecuteSqlScalar<T>(sql, param);

        protected List<T> Query<T>(string sql, object param = null) => Resolve<IRepository>().SqlQuery<T>(sql, param);

        /// <summary>
        /// The result is the prefix plus 12 hex chars, e.g. "OP" gives a 14-char value.
        /// </summary>
        protected static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

        public void Dispose() => Scope.Dispose();
    }
}
