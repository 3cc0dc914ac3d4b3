/*
 * Repository contracts: IRepository runs raw SQL, and IRepository<T,TKey> adds entity queries and
 * saves. IOtherRepository has the same members, but the container binds it to the second
 * database's context.
 */
using System.Data;
using System.Linq.Expressions;
using PrileVan.Core.Entity;

namespace PrileVan.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// 主库的 SQL 仓储
    /// </summary>
    public interface IRepository
    {
        List<T> SqlQuery<T>(string sql, object param = null, int? commandTimeout = null);

        DataTable SqlQuery(string sql, object param = null, int? commandTimeout = null);

        T ExecuteSqlScalar<T>(string sql, object param = null);

        int ExecuteSqlRaw(string sql, object param = null);

        /// <summary>
        /// 查询第一行，按匿名类型模板返回，无数据时返回 null
        /// </summary>
        T SqlFirstOrDefaultAnonymousType<T>(string sql, T anonymousObj, object param = null);

        /// <summary>
        /// 在事务中执行（已在事务中则加入该事务）
        /// </summary>
        void RunInTransaction(Action action);
    }

    /// <summary>
    /// 主库的实体仓储
    /// </summary>
    public interface IRepository<T, TKey> : IRepository where T : EntityBase
    {
        IQueryable<T> AsTracking();

        IQueryable<T> AsNoTracking();

        bool Exist(Expression<Func<T, bool>> predicate);

        Task<bool> ExistAsync(Expression<Func<T, bool>> predicate);

        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// With autoSave false, the entity is only tracked until a later save on the same context.
        /// </summary>
        T Insert(T entity, bool autoSave = true);

        Task<T> InsertAsync(T entity, bool autoSave = true);

        Task<T> UpdateAsync(T entity, bool autoSave = true);

        void InsertBulk(List<T> entities, bool autoSave = true);
    }

    /// <summary>
    /// 其他库（第二个数据库）的实体仓储
    /// </summary>
    public interface IOtherRepository<T, TKey> : IRepository<T, TKey> where T : EntityBase
    {
    }
}
