/*
 * Two EF Core contexts, one per database. Each maps the entity types named in its OnModelCreating,
 * plus any that EF Core reaches from them. An entity mapped only in one context can only be used
 * through a repository built on that context.
 */
using Microsoft.EntityFrameworkCore;
using PrileVan.Common.Base.Models.Dtos.WeCom;
using PrileVan.Common.Base.Models.Entitys.Member;
using PrileVan.Common.Base.Models.Entitys.OperateLog;
using PrileVan.Common.Base.Models.Entitys.Pay;
using PrileVan.Common.Base.Models.Entitys.WeCom;
using PrileVan.Common.Base.Models.Entitys.WhseStock;

namespace PrileVan.EntityFrameworkCore
{
    /// <summary>
    /// 主库（ERP 业务库）
    /// </summary>
    public class PrileVanDbContext : DbContext
    {
        public PrileVanDbContext(DbContextOptions<PrileVanDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// There are no DbSet properties, so registering the types here is what lets Set&lt;T&gt;
        /// on this context find them.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<JobLog>();
            modelBuilder.Entity<WhseStockChangeLog>();
            modelBuilder.Entity<UserFundsFlow>();
            modelBuilder.Entity<UserTradeRecord>();
            modelBuilder.Entity<StorePayLog>();
            modelBuilder.Entity<StorePayRefundLog>();
            modelBuilder.Entity<WeChatAccountEntToken>();
        }
    }

    /// <summary>
    /// 其他库（操作日志、SCRM 企业账号）
    /// </summary>
    public class PrileVanOtherDbContext : DbContext
    {
        public PrileVanOtherDbContext(DbContextOptions<PrileVanOtherDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// ERPOperateLog and SysCorpAccount are mapped here, not in the main context, so they go
        /// through IOtherRepository.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ERPOperateLog>();
            modelBuilder.Entity<SysCorpAccount>();
        }
    }
}
