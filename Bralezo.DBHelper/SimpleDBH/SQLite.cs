/*
 * Implements the DBA operations for SQLite over one shared SQLiteConnection. Each constructor sets
 * the inherited CONN_STR and calls Connection, which proves the database can be opened. Insert and
 * Update turn column specs of the form name or name|TYPE into SQL text. They either use @name
 * placeholders handed to Command or inline values as literals. The inTransAction flag decides
 * connection handling: outside a transaction each inlined statement opens and closes conn itself,
 * while after BeginTransaction the connection stays open and commands join sqlTrans until commit
 * or rollback clears the flag.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace Bralezo.DBHelper.SimpleDBH
{
    public partial class SQLite : DBA
    {
        /// <summary>
        /// Created by Connection and reused by every later call; it is left closed between calls
        /// unless a transaction is active.
        /// </summary>
        public SQLiteConnection conn = null;//连接
        private SQLiteTransaction sqlTrans = null;
        /// <summary>
        /// While true, Insert and Update skip Open and Close and attach their command to sqlTrans.
        /// </summary>
        private bool inTransAction = false;
        
        public SQLite(string connectionString)
        {
            this.CONN_STR = connectionString;
            this.Connection();
        }
        public SQLite(string databaseName, string password)
        {
            // For example, databaseName app.db and password pw give Data
            // Source=app.db;Pooling=true;FailIfMissing=false;password=pw, and FailIfMissing=false
            // lets the provider create a missing file.
            this.CONN_STR = "Data Source=" + databaseName + ";Pooling=true;FailIfMissing=false;password=" + password;
            this.Connection();
        }
        /// <summary>
        /// Opens and at once closes a fresh connection as a probe, so conn ends up closed and needs
        /// Open before use; a failure is rethrown as a plain Exception carrying only the original
        /// message.
        /// </summary>
        protected override void Connection()
        {
            try
            {
                this.conn = new SQLiteConnection(CONN_STR);
                this.conn.Open();
                this.conn.Close();
            }
            catch (Exception err)
            {
                throw new Exception("Can not connection for the database : " + err.Message.ToString());
            }
        }
        #region 连接与事务
        /// <summary>
        /// 打开连接
        /// </summary>
        public override void Open()
        {
            // Acting only on Closed makes repeated calls harmless; a connection in any other state
            // is left untouched.
            if (conn != null && conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public override void Close()
        {
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }
        /// <summary>
        /// 开始事务
        /// </summary>
        public override void BeginTransaction()
        {
            try
            {
                // The transaction needs an open connection, and neither CommitTransaction nor
                // RollbackTransaction closes it, so Close must be called afterwards.
                this.Open();
                sqlTrans = conn.BeginTransaction();
                this.inTransAction = true;

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 提交事务
        /// </summary>
        public override void CommitTransaction()
        {

            try
            {
                // Without an active transaction this is a no-op; if Commit throws, the flag stays
                // true.
                if (inTransAction)
                {
                    sqlTrans.Commit();
                    inTransAction = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 回滚事务
        /// </summary>
        public override void RollbackTransaction()
        {
            try
            {
                if (inTransAction)
                {
                    sqlTrans.Rollback();
                    inTransAction = false;
                }
            }
            catch (Exception)
            {
                // Unlike commit, a failed rollback still clears the flag, so later statements go
                // back to opening and closing conn themselves.
                inTransAction = false;
                throw;
            }
        }
        #endregion
        #region "insert update delete"
        public override int Insert(string tableName, string[] cols, object[] vals)
        {
            return this.Insert(tableName, cols, vals, true);
        }
        public override int Insert(string tableName, string[] cols, object[] vals, bool isP)
        {
            // vals must line up with cols by index, and the text before the first '|' is the
            // column name; an empty cols array yields INSERT INTO t () values ().
            string sql = "INSERT INTO " + tableName + " (";
            foreach (string s in cols)
            {
                sql += s.Split('|')[0] + ",";
            }
            sql = sql.TrimEnd(',') + ") values (";
            for (int i = 0; i < cols.Length; i++)
            {
                // For example, cols {id|INT, name} with vals {5, O'Brien} gives values (@id,@name)
                // when isP is true and values (5,'O''Brien') when false.
                if (isP)
                    sql += "@" + cols[i].Split('|')[0] + ",";
                else
                {
                    string[] colTypes = cols[i].Split('|');
                    string type = "STR";
                    // A spec with no type part counts as STR; types match case-sensitively, and
                    // DATETIME, TEXT and unknown types become quoted strings, where a null value
                    // throws on ToString.
                    if (colTypes.Length > 1) type = colTypes[1];
                    switch (type)
                    {
                        case "DATETIME":
                            sql += "'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "BIGINT":
                            sql += NumberLiteral(vals[i]) + ",";
                            break;
                        case "TEXT":
                            sql += "'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "MONEY":
                            sql += NumberLiteral(vals[i]) + ",";
                            break;
                        case "INT":
                            sql += NumberLiteral(vals[i]) + ",";
                            break;
                        case "DECIMAL":
                            sql += NumberLiteral(vals[i]) + ",";
                            break;
                        default:
                            sql += "'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                    }
                }
            }
            sql = sql.TrimEnd(',');
            sql += ")";
            if (!isP)
            {
                // Outside a transaction the connection is opened here and closed in finally even
                // if execution fails; inside one it is already open from BeginTransaction.
                if (!inTransAction) this.Open();
                SQLiteCommand comm = new SQLiteCommand(sql, conn);
                if (inTransAction) comm.Transaction = this.sqlTrans;
                int i;
                try
                {
                    i = comm.ExecuteNonQuery();
                }
                finally
                {
                    comm.Dispose();
                    if (!inTransAction) this.Close();
                }
                return i;
            }
            else
            {
                // Command receives the SQL with @name placeholders together with cols and vals and
                // does the binding and execution.
                return this.Command(sql, cols, vals);
            }
        }
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr)
        {
            return this.Update(tableName, cols, vals, whereStr, true);
        }
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr, bool isP)
        {
            // For example, table t, cols {n|INT}, vals {3} and whereStr id=1 give UPDATE t set n=3
            // where id=1, or set n=@n in placeholder form.
            string sql = "UPDATE " + tableName + " set ";
            for (int i = 0; i < cols.Length; i++)
            {
                if (isP)
                    sql += cols[i].Split('|')[0] + "=@" + cols[i].Split('|')[0] + "," ;
                else
                {
                    string[] colTypes = cols[i].Split('|');
                    string col = colTypes[0];
                    string type = "STR";
                    if (colTypes.Length > 1) type = colTypes[1];
                    switch (type)
                    {
                        case "DATETIME":
                            sql += col + "='" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "BIGINT":
                            sql += col + "=" + NumberLiteral(vals[i]) + ",";
                            break;
                        case "TEXT":
                            sql += col + "='" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "MONEY":
                            sql += col + "=" + NumberLiteral(vals[i]) + ",";
                            break;
                        case "INT":
                            sql += col + "=" + NumberLiteral(vals[i]) + ",";
                            break;
                        case "DECIMAL":
                            sql += col + "=" + NumberLiteral(vals[i]) + ",";
                            break;
                        default:
                            sql += col + "='" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                    }
                }
            }
            sql = sql.TrimEnd(',');
            // whereStr is appended as raw SQL; when it is null or empty there is no where clause
            // and every row is updated.
            if (!string.IsNullOrEmpty(whereStr)) sql += " where " + whereStr;
            if (!isP)
            {
                if (!inTransAction) this.Open();
                SQLiteCommand comm = new SQLiteCommand(sql, conn);
                if (inTransAction) comm.Transaction = this.sqlTrans;
                int i;
                try
                {
                    i = comm.ExecuteNonQuery();
                }
                finally
                {
                    comm.Dispose();
                    if (!inTransAction) this.Close();
                }
                return i;
            }
            else
            {
                return this.Command(sql, cols, vals);
            }
        }
        /// <summary>
        /// 数值字面量，非数值按字符串转义
        /// </summary>
        private static string NumberLiteral(object val)
        {
            // InvariantCulture keeps a decimal point, so 12.5 stays 12.5 under any locale; a null
            // value converts to an empty string and becomes NULL.
            string s = Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(s)) return "NULL";
            // Only an optional sign, digits and an optional fraction pass unquoted, so -3 stays -3
            // while 1e5 becomes '1e5'.
            if (Regex.IsMatch(s, @"^[+-]?\d+(\.\d+)?$")) return s;
            return "'" + s.Replace("'", "''") + "'";
        }
        #endregion
    }
}
