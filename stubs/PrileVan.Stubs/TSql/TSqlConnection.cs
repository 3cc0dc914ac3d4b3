// Stand-in for SQL Server: a DbConnection over MariaDB (MySqlConnector) that rewrites the T-SQL idioms the
// library's SQL uses before each command runs. The SQL in src/ stays as written; only this wrapper adapts.
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace PrileVan.Stubs.TSql
{
    public static class TSqlRewriter
    {
        private static readonly (Regex Pattern, string Replacement)[] Rules =
        {
            (new Regex(@"\s*with\s*\(\s*nolock\s*\)", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bISNULL\s*\(", RegexOptions.IgnoreCase), "IFNULL("),
            (new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", RegexOptions.IgnoreCase), "LAST_INSERT_ID()"),
            (new Regex(@"\bexec(?:ute)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*(@\w+(?:\s*,\s*@\w+)*)?", RegexOptions.IgnoreCase), "CALL $1($2)"),
            (new Regex(@"\b(\w+)\s*\+=\s*"), "$1 = $1 + "),
        };

        public static string Rewrite(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            foreach (var (pattern, replacement) in Rules)
            {
                sql = pattern.Replace(sql, replacement);
            }
            return sql;
        }
    }

    public class TSqlConnection : DbConnection
    {
        public MySqlConnection Inner { get; }

        public TSqlConnection(string connectionString)
        {
            Inner = new MySqlConnection(connectionString);
            Inner.StateChange += (_, e) => OnStateChange(e);
        }

        [AllowNull]
        public override string ConnectionString
        {
            get => Inner.ConnectionString;
            set => Inner.ConnectionString = value;
        }

        public override string Database => Inner.Database;
        public override string DataSource => Inner.DataSource;
        public override string ServerVersion => Inner.ServerVersion;
        public override ConnectionState State => Inner.State;
        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
        public override void Open() => Inner.Open();
        public override Task OpenAsync(CancellationToken cancellationToken) => Inner.OpenAsync(cancellationToken);
        public override void Close() => Inner.Close();

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new TSqlTransaction(this, Inner.BeginTransaction(isolationLevel));

        protected override DbCommand CreateDbCommand() => new TSqlCommand(this, Inner.CreateCommand());

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class TSqlTransaction : DbTransaction
    {
        private readonly TSqlConnection _connection;

        public MySqlTransaction Inner { get; }

        public TSqlTransaction(TSqlConnection connection, MySqlTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
        public override void Commit() => Inner.Commit();
        public override void Rollback() => Inner.Rollback();
        public override Task CommitAsync(CancellationToken cancellationToken = default) => Inner.CommitAsync(cancellationToken);
        public override Task RollbackAsync(CancellationToken cancellationToken = default) => Inner.RollbackAsync(cancellationToken);

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class TSqlCommand : DbCommand
    {
        private readonly MySqlCommand _inner;
        private TSqlConnection _connection;
        private DbTransaction _transaction;

        public TSqlCommand(TSqlConnection connection, MySqlCommand inner)
        {
            _connection = connection;
            _inner = inner;
        }

        [AllowNull]
        public override string CommandText
        {
            get => _inner.CommandText;
            // Reading CommandText back gives the rewritten text, unlike SqlCommand, which returns
            // the text as it was assigned.
            set => _inner.CommandText = TSqlRewriter.Rewrite(value);
        }

        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        public override CommandType CommandType { get => _inner.CommandType; set => _inner.CommandType = value; }
        public override bool DesignTimeVisible { get => _inner.DesignTimeVisible; set => _inner.DesignTimeVisible = value; }
        public override UpdateRowSource UpdatedRowSource { get => _inner.UpdatedRowSource; set => _inner.UpdatedRowSource = value; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (TSqlConnection)value;
                _inner.Connection = _connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = value;
                _inner.Transaction = value switch
                {
                    TSqlTransaction wrapped => wrapped.Inner,
                    MySqlTransaction plain => plain,
                    _ => null
                };
            }
        }

        public override void Cancel() => _inner.Cancel();
        public override int ExecuteNonQuery() => _inner.ExecuteNonQuery();
        public override object ExecuteScalar() => _inner.ExecuteScalar();
        public override void Prepare() => _inner.Prepare();
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => _inner.ExecuteReader(behavior);

        public override Task<int> ExecuteNonQueryAsync(CancellationToken cancellationToken) => _inner.ExecuteNonQueryAsync(cancellationToken);
        public override Task<object> ExecuteScalarAsync(CancellationToken cancellationToken) => _inner.ExecuteScalarAsync(cancellationToken);

        protected override async Task<DbDataReader> ExecuteDbDataReaderAsync(CommandBehavior behavior, CancellationToken cancellationToken)
            => await _inner.ExecuteReaderAsync(behavior, cancellationToken);

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
