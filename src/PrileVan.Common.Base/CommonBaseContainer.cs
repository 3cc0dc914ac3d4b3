/*
 * Builds the caller's Autofac container in one pass. The caller's IServiceCollection is copied in
 * first. Then every concrete IDependency class in this assembly, the two DbContexts and the
 * repositories are added, all scoped so that one lifetime scope shares one instance of each. The
 * built container is also stored in IocManager.Container before it is returned, so code that opens
 * scopes from there must run after Build.
 */
using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PrileVan.Core.Dependency;
using PrileVan.EntityFrameworkCore;
using PrileVan.EntityFrameworkCore.Repositories;
using PrileVan.EntityFrameworkCore.Repositories.Implement;

namespace PrileVan.Common.Base
{
    /// <summary>
    /// 构建调用方的 Autofac 容器：调用方的服务（配置、日志、HttpClientFactory、CAP）、
    /// 所有 IDependency 实现（按接口，每个生命周期域一个实例）、两个 DbContext 与仓储，最后设置 IocManager.Container
    /// </summary>
    public static class CommonBaseContainer
    {
        public static IContainer Build(IServiceCollection services,
            Action<DbContextOptionsBuilder> configureMainDb, Action<DbContextOptionsBuilder> configureOtherDb)
        {
            var builder = new ContainerBuilder();
            builder.Populate(services);

            builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
                .Where(t => typeof(IDependency).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract)
                .AsImplementedInterfaces()
                .InstancePerLifetimeScope();

            // Each context gets its own options from the caller's delegate, so the main and the
            // other database can use different connections. The typed builder in Options is needed
            // because the constructors take DbContextOptions<T>.
            builder.Register(_ => new PrileVanDbContext(Options<PrileVanDbContext>(configureMainDb))).AsSelf().InstancePerLifetimeScope();
            builder.Register(_ => new PrileVanOtherDbContext(Options<PrileVanOtherDbContext>(configureOtherDb))).AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<Repository>().As<IRepository>().InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(Repository<,>)).As(typeof(IRepository<,>)).InstancePerLifetimeScope();
            builder.RegisterGeneric(typeof(OtherRepository<,>)).As(typeof(IOtherRepository<,>)).InstancePerLifetimeScope();

            IocManager.Container = builder.Build();
            return IocManager.Container;
        }

        private static DbContextOptions<T> Options<T>(Action<DbContextOptionsBuilder> configure) where T : DbContext
        {
            var optionsBuilder = new DbContextOptionsBuilder<T>();
            configure(optionsBuilder);
            return optionsBuilder.Options;
        }
    }
}
