// Stand-in for ODP.NET's Oracle.DataAccess.Client, which is not served for net48 and needs an Oracle server.
// It holds only the members that SimpleDBH.Oracle calls and hands the work on to Npgsql against PostgreSQL.
// The connection string keeps Oracle's form: Data Source=HOST:PORT/DATABASE;User Id=USER;Password=PASSWORD
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.DataAccess.Client
{
    public enum OracleDbType
    {
        Blob,
        Clob,
        Date,
        Decimal,
        Int32,
        Int64,
        NVarchar2,
        Varchar2
    }

    public class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            // Data Source is read only in host:port/database form, and the part after the slash
            // becomes a PostgreSQL database name. ODP.NET also takes TNS aliases and treats that
            // part as a service name. A missing port gives 5432 here rather than Oracle's 1521.
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string source = Convert.ToString(oracle["Data Source"]);
            string[] hostAndDatabase = source.Split('/');
            string[] hostAndPort = hostAndDatabase[0].Split(':');
            NpgsqlConnectionStringBuilder npgsql = new NpgsqlConnectionStringBuilder
            {
                Host = hostAndPort[0],
                Port = hostAndPort.Length > 1 ? int.Parse(hostAndPort[1]) : 5432,
                Database = hostAndDatabase.Length > 1 ? hostAndDatabase[1] : null,
                Username = Convert.ToString(oracle["User Id"]),
                Password = Convert.ToString(oracle["Password"])
            };
            Inner = new NpgsqlConnection(npgsql.ConnectionString);
        }

        public ConnectionState State
        {
            get { return Inner.State; }
        }

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Inner.BeginTransaction());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    /// <summary>
    /// This class has no Dispose, so it cannot sit in a using block; ODP.NET's OracleTransaction is
    /// disposable.
    /// </summary>
    public class OracleTransaction
    {
        private readonly NpgsqlTransaction inner;

        internal OracleTransaction(NpgsqlTransaction inner)
        {
            this.inner = inner;
        }

        public void Commit()
        {
            inner.Commit();
        }

        public void Rollback()
        {
            inner.Rollback();
        }
    }

    public class OracleCommand : IDisposable
    {
        internal readonly NpgsqlCommand Inner = new NpgsqlCommand();
        private OracleConnection connection;

        public OracleCommand()
        {
            Parameters = new OracleParameterCollection(Inner.Parameters);
        }

        public OracleCommand(string sql, OracleConnection conn) : this()
        {
            CommandText = sql;
            Connection = conn;
        }

        public OracleConnection Connection
        {
            get { return connection; }
            set { connection = value; Inner.Connection = value == null ? null : value.Inner; }
        }

        public string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return Inner.CommandType; }
            set { Inner.CommandType = value; }
        }

        public OracleParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class OracleParameterCollection
    {
        private readonly NpgsqlParameterCollection inner;

        internal OracleParameterCollection(NpgsqlParameterCollection inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// This indexer returns DbParameter, whereas ODP.NET's collection returns OracleParameter.
        /// </summary>
        public DbParameter this[string name]
        {
            get { return inner[name]; }
        }

        public DbParameter Add(string name, OracleDbType type)
        {
            return inner.Add(new NpgsqlParameter(name, ToNpgsqlDbType(type)));
        }

        public DbParameter Add(string name, object value)
        {
            return inner.Add(new NpgsqlParameter(name, value ?? DBNull.Value));
        }

        private static NpgsqlDbType ToNpgsqlDbType(OracleDbType type)
        {
            switch (type)
            {
                case OracleDbType.Blob: return NpgsqlDbType.Bytea;
                case OracleDbType.Clob: return NpgsqlDbType.Text;
                case OracleDbType.Date: return NpgsqlDbType.Timestamp;
                case OracleDbType.Decimal: return NpgsqlDbType.Numeric;
                case OracleDbType.Int32: return NpgsqlDbType.Integer;
                case OracleDbType.Int64: return NpgsqlDbType.Bigint;
                default: return NpgsqlDbType.Varchar;
            }
        }
    }

    public class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(string sql, OracleConnection conn)
        {
            SelectCommand = new OracleCommand(sql, conn);
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet, string srcTable)
        {
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(SelectCommand.Inner))
            {
                return adapter.Fill(dataSet, srcTable);
            }
        }

        public int Fill(DataSet dataSet, int startRecord, int maxRecords, string srcTable)
        {
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(SelectCommand.Inner))
            {
                return adapter.Fill(dataSet, startRecord, maxRecords, srcTable);
            }
        }

        public void Dispose()
        {
        }
    }
}
