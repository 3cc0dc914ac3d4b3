/*
 * Repositories over EF Core for both databases. The SQL methods run Dapper on the DbContext's own
 * connection and pass its open transaction, so raw SQL and EF saves in one scope commit or roll
 * back together inside RunInTransaction. Repository<T,TKey> adds set operations, and
 * OtherRepository only hands the second context to the protected constructors. Contexts and
 * repositories are scoped, so all repositories resolved in one scope share one context per
 * database.
 */
using System.Data;
using System.Linq.Expressions;
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using PrileVan.Core.Entity;

namespace PrileVan.EntityFrameworkCore.Repositories.Implement
{
    /// <summary>
    /// SQL 仓储：Dapper 运行在 DbContext 的连接与当前事务上
    /// </summary>
    public class Repository : IRepository
    {
        protected readonly DbContext _dbContext;

        public Repository(PrileVanDbContext dbContext) : this((DbContext)dbContext)
        {
        }

        protected Repository(DbContext dbContext)
        {
            _dbContext = dbContext;
        }

        private IDbConnection Connection => _dbContext.Database.GetDbConnection();

        /// <summary>
        /// Null when no EF transaction is open; otherwise Dapper commands are enlisted in that
        /// transaction instead of running on their own.
        /// </summary>
        private IDbTransaction Transaction => _dbContext.Database.CurrentTransaction?.GetDbTransaction();

        public List<T> SqlQuery<T>(string sql, object param = null, int? commandTimeout = null)
        {
            return Connection.Query<T>(sql, param, Transaction, commandTimeout: commandTimeout).AsList();
        }

        public DataTable SqlQuery(string sql, object param = null, int? commandTimeout = null)
        {
            var table = new DataTable();
            using (var reader = Connection.ExecuteReader(sql, param, Transaction, commandTimeout))
            {
                table.Load(reader);
            }
            return table;
        }

        public T ExecuteSqlScalar<T>(string sql, object param = null)
        {
            return Connection.ExecuteScalar<T>(sql, param, Transaction);
        }

        public int ExecuteSqlRaw(string sql, object param = null)
        {
            return Connection.Execute(sql, param, Transaction);
        }

        /// <summary>
        /// The row is round-tripped through JSON into the template's anonymous type, so columns
        /// with no matching member are ignored. For example, the row {a: 5, b: NULL} against new {
        /// a = 0, b = 0 } gives { a = 5, b = 0 }.
        /// </summary>
        public T SqlFirstOrDefaultAnonymousType<T>(string sql, T anonymousObj, object param = null)
        {
            IDictionary<string, object> row = Connection.QueryFirstOrDefault(sql, param, Transaction);
            // a NULL column keeps the template member's default
            return row == null ? default : JsonConvert.DeserializeAnonymousType(JsonConvert.SerializeObject(row.Where(c => c.Value != null).ToDictionary()), anonymousObj);
        }

        /// <summary>
        /// A nested call joins the open transaction and leaves the commit to the outermost call. If
        /// action throws, the transaction is disposed uncommitted, which rolls it back, and the
        /// exception propagates.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            if (_dbContext.Database.CurrentTransaction != null)
            {
                action();
                return;
            }
            using var transaction = _dbContext.Database.BeginTransaction();
            action();
            transaction.Commit();
        }
    }

    /// <summary>
    /// 实体仓储（EF Core）
    /// </summary>
    public class Repository<T, TKey> : Repository, IRepository<T, TKey> where T : EntityBase
    {
        public Repository(PrileVanDbContext dbContext) : base(dbContext)
        {
        }

        protected Repository(DbContext dbContext) : base(dbContext)
        {
        }

        private DbSet<T> Set => _dbContext.Set<T>();

        public IQueryable<T> AsTracking() => Set.AsTracking();

        public IQueryable<T> AsNoTracking() => Set.AsNoTracking();

        public bool Exist(Expression<Func<T, bool>> predicate) => Set.Any(predicate);

        public Task<bool> ExistAsync(Expression<Func<T, bool>> predicate) => Set.AnyAsync(predicate);

        public Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate) => Set.FirstOrDefaultAsync(predicate);

        /// <summary>
        /// SaveChanges writes every pending change on the shared scoped context, including changes
        /// left by other calls made with autoSave false.
        /// </summary>
        public T Insert(T entity, bool autoSave = true)
        {
            Set.Add(entity);
            if (autoSave) _dbContext.SaveChanges();
            return entity;
        }

        public async Task<T> InsertAsync(T entity, bool autoSave = true)
        {
            await Set.AddAsync(entity);
            if (autoSave) await _dbContext.SaveChangesAsync();
            return entity;
        }

        /// <summary>
        /// Update marks the entity as modified in full, so a save writes every mapped column rather
        /// than only the changed ones.
        /// </summary>
        public async Task<T> UpdateAsync(T entity, bool autoSave = true)
        {
            Set.Update(entity);
            if (autoSave) await _dbContext.SaveChangesAsync();
            return entity;
        }

        public void InsertBulk(List<T> entities, bool autoSave = true)
        {
            Set.AddRange(entities);
            if (autoSave) _dbContext.SaveChanges();
        }
    }

    /// <summary>
    /// 其他库的实体仓储
    /// </summary>
    public class OtherRepository<T, TKey> : Repository<T, TKey>, IOtherRepository<T, TKey> where T : EntityBase
    {
        public OtherRepository(PrileVanOtherDbContext dbContext) : base(dbContext)
        {
        }
    }
}
