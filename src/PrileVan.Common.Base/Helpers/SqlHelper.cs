/*
 * Builds SQL INSERT statements for entity objects by reflection and runs them through Dapper, with
 * every value written into the SQL text as a literal. Both insert methods read the table name from
 * TableAttribute and use each public property except the one named "id" as a column. The "id"
 * match ignores case. GetInsertValueList formats each row's values in the same property order, so
 * columns and values line up. ExecInsert also appends SELECT SCOPE_IDENTITY() so the new key comes
 * back from the same batch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using PrileVan.Core.Entity;
using PrileVan.Core.Exceptions;
using Dapper;

namespace PrileVan.Common.Base.Helpers
{
    /// <summary>
    /// Sql 拼接助手类
    /// </summary>
    internal static class SqlHelper
    {
        /// <summary>
        /// Turns one entity's property values into SQL literal text, one entry per property and in
        /// the same order, for the caller to join into a VALUES tuple. For example, null becomes
        /// NULL, true becomes 1, and it's becomes 'it''s'.
        /// </summary>
        private static List<string> GetInsertValueList<T>(T item, IEnumerable<PropertyInfo> properties) where T : EntityBase
        {
            List<string> arr = new List<string>();

            foreach (var t in properties)
            {
                var val = t.GetValue(item);

                string value = null;


                if (val == null)
                {
                    value = "NULL";
                    arr.Add(value);
                    continue;
                }


                // Unwraps Nullable<T> so int? or DateTime? properties are formatted like their
                // base types; null values have already been handled above.
                var type = Nullable.GetUnderlyingType(t.PropertyType) ?? t.PropertyType;

                if (type == typeof(DateTime))
                {
                    // Formats to whole seconds, so any milliseconds are dropped from the stored
                    // value.
                    value = $"'{Convert.ToDateTime(val).ToString("yyyy-MM-dd HH:mm:ss")}'";
                }
                else if (type == typeof(string))
                {
                    // Doubles each single quote so a quote inside the text does not end the SQL
                    // string literal.
                    value = $"'{Convert.ToString(val).Replace("'", "''")}'";
                }
                else if (type == typeof(bool))
                {
                    value = Convert.ToBoolean(val) ? "1" : "0";
                }
                else if (type.IsEnum)
                {
                    // Unboxes to int, so this only succeeds for enums whose underlying type is
                    // int; the stored value is the member's number, not its name.
                    value = Convert.ToString((int)val);
                }
                else
                {
                    value = Convert.ToString(val);
                }

                arr.Add(value);
            }

            return arr;
        }

        /// <summary>
        /// 执行 Insert 操作,此方法有性能损耗,注意使用频率
        /// </summary>
        internal static void ExecInsertList<T>(List<T> entityList, IDbConnection connection, IDbTransaction transaction) where T : EntityBase
        {
            // An empty list returns before any SQL is built, which also keeps First() below from
            // throwing.
            if (!entityList.Any())
            {
                return;
            }

            var targetItem = entityList.First();

            // The PropertyInfo list comes from the first item's runtime type and is reused for
            // every item, so all items must share that type.
            var properties = targetItem.GetType().GetProperties().Where(t => t.Name.ToLower() != "id");

            var propNames = properties.Select(t => t.Name).ToList();

            var attr = targetItem.GetType().GetCustomAttribute<TableAttribute>();

            if (attr == null)
            {
                throw new PrileVanException("未找到Table定义:" + targetItem.GetType().FullName);
            }

            var insertSql = new StringBuilder("INSERT INTO " + attr.Name + " ");

            insertSql.Append($"({string.Join(",", propNames)})");

            // Produces text of the form INSERT INTO table (a,b)VALUES followed by a newline, then
            // all row tuples joined by commas.
            insertSql.AppendLine("VALUES");

            var insertSqlValueList = new List<string>();

            entityList.ForEach(item =>
            {
                var vals = GetInsertValueList(item, properties);

                insertSqlValueList.Add("(" + string.Join(",", vals) + ")");
            });

            insertSql.AppendLine(string.Join(",", insertSqlValueList));

            // Runs all rows as one statement in one round trip, inside the caller's transaction
            // when one is given.
            connection.Execute(insertSql.ToString(), transaction: transaction);
        }

        /// <summary>
        /// 执行 Insert 操作，返回刚插入的自增Id
        /// </summary>
        internal static long ExecInsert<T>(this T entity, IDbConnection connection, IDbTransaction transaction) where T : EntityBase
        {
            var properties = entity.GetType().GetProperties().Where(t => t.Name.ToLower() != "id");

            var propNames = properties.Select(t => t.Name).ToList();

            var attr = entity.GetType().GetCustomAttribute<TableAttribute>();

            if (attr == null)
            {
                throw new PrileVanException("未找到Table定义:" + entity.GetType().FullName);
            }

            var insertSql = new StringBuilder("INSERT INTO " + attr.Name + " ");

            insertSql.Append($"({string.Join(",", propNames)})");

            insertSql.AppendLine("VALUES");

            var insertSqlValueList = new List<string>();

            var vals = GetInsertValueList(entity, properties);

            insertSqlValueList.Add("(" + string.Join(",", vals) + ")");

            // The semicolon ends the INSERT so the SELECT below runs as a second statement in the
            // same batch.
            insertSql.AppendLine(string.Join(",", insertSqlValueList) + ";");

            // SCOPE_IDENTITY() is the SQL Server function that returns the last identity value
            // generated in the current scope, which is this insert.
            insertSql.AppendLine("SELECT SCOPE_IDENTITY()");

            return connection.ExecuteScalar<long>(insertSql.ToString(), transaction: transaction);
        }
    }
}
