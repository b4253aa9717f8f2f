/*
 * Implements the abstract database access class for MySQL through MySqlClient: the constructor
 * fills the type table and test-opens one shared connection, which later calls on the instance
 * reuse. Each data method checks the inTransAction flag: outside a transaction it opens the
 * connection itself and closes it when done, and inside one it leaves the connection open and
 * attaches sqlTrans to the command. Insert and Update build INSERT/UPDATE text from "name|TYPE"
 * column specs, then either bind the parameters themselves or pass the text to the parameterized
 * Command, which maps the type suffix to a MySqlDbType. GetDataTable, GetDataRow and
 * GetRecordCount sit on top of the Search overloads, each of which fills a table named "DataList".
 */
using System;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.Generic;
namespace Bralezo.DBHelper.SimpleDBH
{
    public class MySQL : DBA
    {
        /// <summary>
        /// Single connection created by Connection() and reused by the data methods; it is public,
        /// so callers can also reach it directly.
        /// </summary>
        public MySqlConnection conn = null;
        /// <summary>
        /// Transaction started by BeginTransaction; commands get it only while inTransAction is
        /// true, and it is not cleared after commit or rollback.
        /// </summary>
        private MySqlTransaction sqlTrans = null;

        /// <summary>
        /// While true, data methods neither open nor close conn, so every statement runs on the
        /// same open connection inside sqlTrans; set by BeginTransaction and cleared by
        /// Commit/Rollback.
        /// </summary>
        private bool inTransAction = false; //用于检测事务是否正在进行中

        public MySQL(string connectionString)
        {
            this.CONN_STR = connectionString;
            // Maps DbType values to MySQL column type names; GetSQLType reads this table and falls
            // back to the DbType.Object entry, TEXT.
            DICT_LANG2SQL_TYPE[DbType.String] = "VARCHAR";
            DICT_LANG2SQL_TYPE[DbType.Int32] = "INT";
            DICT_LANG2SQL_TYPE[DbType.Int64] = "BIGINT";
            DICT_LANG2SQL_TYPE[DbType.DateTime] = "DATETIME";
            DICT_LANG2SQL_TYPE[DbType.Object] = "TEXT";
            // Test-opens the connection now, so a bad connection string fails at construction
            // instead of on first use.
            Connection();
        }

        /// <summary>
        /// 初始化数据库连接
        /// </summary>
        protected override void Connection()
        {
            try
            {
                // Opens and closes at once only to check that the server is reachable; the
                // connection is left closed and later calls reopen it.
                conn = new MySqlConnection(this.CONN_STR);
                conn.Open();//连接数据库
                conn.Close();
            }
            catch (System.Exception ex)
            {
                // Wraps the driver failure in a plain Exception that carries only the prefixed
                // message; the original exception type and stack are not kept.
                throw new Exception("Can not connection for the database (MySql) : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// 检测并打开数据库连接
        /// </summary>
        public override void Open()
        {
            // Only a Closed connection is opened; an open one is left alone, so nested calls can
            // share it, and other states such as Broken are not touched.
            if (conn != null && conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
        }

        /// <summary>
        /// 检测并关闭数据库连接
        /// </summary>
        public override void Close()
        {
            // Only an Open connection is closed; the base class Dispose calls this and swallows
            // any error.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 启动一个事务
        /// </summary>
        public override void BeginTransaction()
        {
            try
            {
                // The connection must be open before a transaction can start, and it then stays
                // open because the data methods skip Close while inTransAction is true.
                this.Open();
                this.sqlTrans = conn.BeginTransaction();
                this.inTransAction = true;
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// 提交一个事务
        /// </summary>
        public override void CommitTransaction()
        {
            try
            {
                // Does nothing when no transaction is active; committing does not close the
                // connection, so call Close or Dispose afterwards.
                if (this.inTransAction)
                {
                    this.sqlTrans.Commit();
                    this.inTransAction = false;
                }

            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// 回滚一个事务
        /// </summary>
        public override void RollbackTransaction()
        {
            try
            {
                if (this.inTransAction)
                {
                    this.sqlTrans.Rollback();
                    this.inTransAction = false;
                }

            }
            catch (Exception ex)
            {
                // Clears the flag even when rollback fails, so later calls go back to opening and
                // closing the connection for each call.
                this.inTransAction = false;
                throw;
            }
        }

        /// <summary>
        /// 插入一条记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">列名</param>
        /// <param name="vals">值</param>
        /// <returns>受影响行数</returns>
        public override int Insert(string tableName, String[] cols, Object[] vals)
        {
            // Defaults to isP = true, which sends the statement through the parameterized Command.
            return this.Insert(tableName, cols, vals, true);
        }

        /// <summary>
        /// 插入一条记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">列名</param>
        /// <param name="vals">值</param>
        /// <param name="isP">是否使用参数化,false则使用SQL语句直接拼接</param>
        /// <returns>受影响行数</returns>
        public override int Insert(string tableName, string[] cols, object[] vals, bool isP)
        {

            // Example: cols {"name|STR","age|INT"} first gives INSERT INTO `t` (`name`,`age`,)
            // values (@name,@age,), and the trailing commas are stripped below; only the part
            // before '|' becomes the column and parameter name.
            string sql = "INSERT INTO `" + tableName + "` (";
            List<MySqlParameter> parameters = new List<MySqlParameter>();
            foreach (string col in cols) sql += "`" + col.Split('|')[0] + "`,";
            sql += ") values (";
            for (int i = 0; i < cols.Length; i++)
            {
                if (isP)
                {
                    // Only the placeholder is written here; Command(sql, cols, vals) later binds
                    // vals and reads the type suffix from the same cols entries.
                    sql += "@" + cols[i].Split('|')[0] + ",";
                }
                else
                {
                    //如果不是请参数化，则值设置中会含有数据类型
                    string[] colTypes = cols[i].Split('|');
                    // Without a suffix the value is bound as VarChar; GetColumnDbType matches
                    // case-sensitively, so a lowercase suffix such as "int" also ends up as
                    // VarChar.
                    string type = "STR";
                    if (colTypes.Length > 1) type = colTypes[1];
                    string para = "@" + colTypes[0];
                    MySqlParameter parameter = new MySqlParameter(para, GetColumnDbType(type));
                    parameter.Value = vals[i];
                    parameters.Add(parameter);
                    sql += para + ",";
                }
            }
            sql += ")";
            // Removes the comma before each closing parenthesis, so "(`name`,`age`,)" becomes
            // "(`name`,`age`)"; with empty cols the text becomes "() values ()".
            sql = sql.Replace(",)", ")");

            if (!isP)
            {
                if (!this.inTransAction) this.Open();
                // Prefixes SET NAMES utf8mb4 so the session uses that character set, and sends it
                // in the same command text as the insert.
                MySqlCommand cmd = new MySqlCommand("SET NAMES utf8mb4;" + sql + ";", conn);
                foreach (MySqlParameter p in parameters) cmd.Parameters.Add(p);
                // Joins the active transaction if there is one; otherwise the connection was
                // opened just above and is closed in finally.
                if (this.inTransAction) cmd.Transaction = this.sqlTrans;

                int num;
                try
                {
                    num = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    // Closes even when ExecuteNonQuery throws, unless a transaction keeps the
                    // connection open.
                    if (!this.inTransAction) this.Close();
                }
                return num;
            }
            else
            {
                // Parameterized path: the text starts with INSERT, so Command runs it as plain
                // text and not as a stored procedure.
                return this.Command(sql, cols, vals);
            }
        }

        /// <summary>
        /// 更新一条记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cls">列</param>
        /// <param name="vals">列名对应的值</param>
        /// <param name="vars">更新条件(WHERE,可以为空串)</param>
        /// <returns>受影响行数</returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr)
        {
            // Defaults to isP = true, which leaves parameter binding to Command.
            return this.Update(tableName, cols, vals, whereStr, true);
        }

        /// <summary>
        /// 更新一条记录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cls">列</param>
        /// <param name="vals">列名对应的值</param>
        /// <param name="vars">更新条件(WHERE,可以为空串)</param>
        /// <param name="isP">是否使用参数化,false则使用SQL语句直接拼接</param>
        /// <returns>受影响行数</returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr, bool isP)
        {
            string sql = "UPDATE `" + tableName + "` set ";
            List<MySqlParameter> parameters = new List<MySqlParameter>();

            for (int i = 0; i < cols.Length; i++)
            {
                if (isP)
                {
                    // Example: "name|STR" becomes `name`=@name, and Command later binds the value
                    // from the same cols entry.
                    sql += "`" + cols[i].Split('|')[0] + "`=@" + cols[i].Split('|')[0] + ",";
                }
                else
                {
                    //如果不是请参数化，则值设置中会含有数据类型
                    string[] colTypes = cols[i].Split('|');
                    string type = "STR";
                    if (colTypes.Length > 1) type = colTypes[1];
                    string para = "@" + colTypes[0];
                    MySqlParameter parameter = new MySqlParameter(para, GetColumnDbType(type));
                    parameter.Value = vals[i];
                    parameters.Add(parameter);
                    // This branch writes the column name without backquotes, unlike the isP
                    // branch.
                    sql += colTypes[0] + "=" + para + ",";
                }
            }
            // Drops the last comma, so "set `a`=@a,`b`=@b," ends as "set `a`=@a,`b`=@b".
            sql = sql.TrimEnd(',');
            // whereStr is appended as raw SQL text; when it is null or empty the statement updates
            // every row of the table.
            if (!string.IsNullOrEmpty(whereStr)) sql += " where " + whereStr;
            if (!isP)
            {
                if (!this.inTransAction) this.Open();
                MySqlCommand cmd = new MySqlCommand("SET NAMES utf8mb4;" + sql + ";", conn);
                foreach (MySqlParameter p in parameters) cmd.Parameters.Add(p);
                if (this.inTransAction) cmd.Transaction = this.sqlTrans;

                int num;
                try
                {
                    num = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    if (!this.inTransAction) this.Close();
                }
                return num;
            }
            else
            {
                // The text starts with UPDATE, so Command treats it as a statement and not as a
                // stored procedure.
                return this.Command(sql, cols, vals);
            }
        }

        /// <summary>
        /// 直接执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>受影响行数</returns>
        public override int Command(string sql)
        {
            // Outside a transaction each call opens the connection and closes it in finally;
            // inside one it relies on the connection that BeginTransaction opened.
            if (!this.inTransAction) this.Open();
            int result = 0;

            try
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    cmd.Connection = this.conn;
                    // The charset statement and the caller's SQL go to the server together as one
                    // command text.
                    cmd.CommandText = "SET NAMES utf8mb4;" + sql + ";";
                    if (inTransAction) cmd.Transaction = this.sqlTrans;
                    result = cmd.ExecuteNonQuery();
                    if (!this.inTransAction) this.Close();

                }
            }
            catch (Exception ex)
            {
                if (!this.inTransAction) this.Close();
                // Rethrows as a plain Exception with the same message, dropping the original type
                // and stack trace.
                throw new Exception(ex.Message.ToString());
            }
            finally
            {
                if (!this.inTransAction) this.Close();
            }

            return result;
        }

        /// <summary>
        /// 带参数的执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">数据列</param>
        /// <param name="vas">数据值</param>
        /// <returns>受影响行数</returns>
        public override int Command(string sql, string[] cls, object[] vas)
        {
            // Calls the four-argument overload with no output columns; that overload returns the
            // affected-row count as its only element, a string that is parsed back to int here.
            return int.Parse(this.Command(sql, cls, vas, null)[0].ToString());
        }

        /// <summary>
        /// 执行指定sql语句,vars的值与cls的顺序也必须一致
        /// </summary>
        /// <param name="sql">SQL</param>
        /// <param name="cls">数据列</param>
        /// <param name="vas">数据值</param>
        /// <param name="returnCls">返回输出的列</param>
        /// <returns>返回指定列的字符串数组</returns>
        public override object[] Command(string sql, string[] cls, object[] vas, string[] returnCls)
        {
            #region 检测执行SQL的代码
            // result holds the count from ExecuteNonQuery; isProc records whether sql was treated
            // as a stored procedure name.
            int result = 0;
            bool isProc = false;

            // cls and vas are matched by index, so their lengths must be equal.
            if (!(cls.Length == vas.Length)) throw new Exception("字段与字段值长度不相等");
            using (MySqlCommand cmd = new MySqlCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = "SET NAMES utf8mb4;" + sql + ";";


                // Only text that starts with update, insert or delete (in any case, after
                // trimming) runs as a statement; anything else, a SELECT included, is run as a
                // stored procedure named by sql and loses the SET NAMES prefix.
                if (!sql.Trim().ToLower().StartsWith("update") &&
                    !sql.Trim().ToLower().StartsWith("insert") &&
                    !sql.Trim().ToLower().StartsWith("delete")
                    )
                {
                    cmd.CommandType = CommandType.StoredProcedure; isProc = true;
                    cmd.CommandText = sql;
                }


                for (int i = 0; i < cls.Length; i++)
                {
                    // A column without '|' is bound as VarChar under "@" plus the whole name.
                    string cl = cls[i];
                    if (cl.IndexOf("|") == -1)
                    {
                        cmd.Parameters.Add("@" + cl, MySqlDbType.VarChar);
                        cmd.Parameters["@" + cl].Value = vas[i];
                    }
                    else
                    {
                        // Example: "birth|datetime" binds @birth as DateTime, because the type is
                        // upper-cased before matching, unlike in GetColumnDbType.
                        string colType = cl.Split('|')[1];
                        string colName = cl.Split('|')[0];

                        switch (colType.ToUpper())
                        {
                            case "DATETIME":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.DateTime);
                                break;
                            case "DATE":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.Date);
                                break;
                            case "BIGINT":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.Int64);
                                break;
                            case "TEXT":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.Text);
                                break;
                            case "MONEY":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.Decimal);
                                break;
                            // INT input parameters are bound as Int64 here, while INT output
                            // parameters below use Int32.
                            case "INT":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.Int64);
                                break;
                            case "DECIMAL":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.Decimal);
                                break;
                            case "IMAGE":
                                cmd.Parameters.Add("@" + colName, MySqlDbType.VarBinary);
                                break;
                            default:
                                cmd.Parameters.Add("@" + colName, MySqlDbType.VarChar);
                                break;
                        }
                        cmd.Parameters["@" + colName].Value = vas[i];
                    }
                }

                // Output parameters are added only when return columns are requested; names
                // without a type default to Int32.
                if (returnCls != null)
                {
                    foreach (string cl in returnCls)
                    {
                        #region 初始化返回变量
                        if (cl.IndexOf("|") == -1)
                        {
                            cmd.Parameters.Add("@" + cl, MySqlDbType.Int32);
                        }
                        else
                        {
                            string colType = cl.Split('|')[1];
                            string colName = cl.Split('|')[0];

                            switch (colType.ToUpper())
                            {
                                case "DATETIME":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.DateTime);
                                    break;
                                case "BIGINT":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.Int64);
                                    break;
                                case "TEXT":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.Text);
                                    break;
                                case "MONEY":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.Decimal);
                                    break;
                                case "IMAGE":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.VarBinary);
                                    break;
                                case "INT":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.Int32);
                                    break;
                                default:
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], MySqlDbType.VarChar);
                                    break;
                            }
                        }

                        // Each return column becomes an Output parameter whose value is read after
                        // execution.
                        cmd.Parameters["@" + cl.Split('|')[0]].Direction = ParameterDirection.Output;
                        #endregion
                    }
                }

                try
                {
                    // The transaction is attached before the connection is opened; outside a
                    // transaction the connection is opened here and closed in finally even if
                    // execution throws.
                    if (this.inTransAction) cmd.Transaction = this.sqlTrans;
                    if (!this.inTransAction) this.Open();
                    result = cmd.ExecuteNonQuery();
                    if (!this.inTransAction) this.Close();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
                // Output values are read only for stored procedures with at least one return
                // column, in returnCls order and as strings; in every other case the single
                // element is the affected-row count as a string.
                if (isProc && returnCls != null && returnCls.Length > 0)
                {
                    object[] rs = new object[returnCls.Length];
                    for (int i = 0; i < rs.Length; i++)
                    {
                        rs[i] = cmd.Parameters["@" + returnCls[i].Split('|')[0]].Value.ToString();
                    }
                    return rs;
                }
                else
                {
                    return new object[] { result.ToString() };
                }
            }
            #endregion
        }

        /// <summary>
        /// 根据sql及其条件(cls和vas)返回DataSet
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">字段值</param>
        /// <returns>数据集</returns>
        public override DataSet Search(string sql, string[] cls, object[] vas)
        {
            DataSet ds = new DataSet();
            MySqlDataAdapter adapter = new MySqlDataAdapter();
            //执行SQL语句返回ds
            if (!(cls.Length == vas.Length)) throw new Exception("字段与字段值长度不相等");
            using (MySqlCommand cmd = new MySqlCommand())
            {
                cmd.Connection = this.conn;
                cmd.CommandText = sql;

                // Text that does not start with select is treated as a stored procedure name, and
                // this overload adds no SET NAMES prefix.
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }

                if (this.inTransAction) cmd.Transaction = this.sqlTrans;
                for (int i = 0; i < cls.Length; i++)
                {
                    // The parameter name is "@" plus the full cls entry with no '|' split, and
                    // AddWithValue infers the type from the value; "id" matches @id in the SQL,
                    // but "id|INT" would be named @id|INT.
                    cmd.Parameters.AddWithValue("@" + cls[i].ToString(), vas[i]);
                }
                try
                {
                    if (!this.inTransAction) this.Open();
                    adapter.SelectCommand = cmd;
                    // Results go into a table named DataList inside a new DataSet; GetDataTable
                    // reads the first table.
                    adapter.Fill(ds, "DataList");
                    if (!this.inTransAction) this.Close();
                }
                catch (Exception ex)
                {
                    if (!this.inTransAction) this.Close();
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// 根据sql语句及其条件(cls和vas)返回DataSet
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">字段值</param>
        /// <param name="startIndex">索引开始</param>
        /// <param name="pageSize">总共项数</param>
        /// <returns>数据集</returns>
        public override DataSet Search(string sql, string[] cls, object[] vas, int startIndex, int pageSize)
        {
            DataSet ds = new DataSet();
            MySqlDataAdapter adapter = new MySqlDataAdapter();
            //执行SQL语句返回ds

            if (!(cls.Length == vas.Length)) throw new Exception("字段与字段值长度不相等");
            using (MySqlCommand cmd = new MySqlCommand())
            {
                cmd.Connection = this.conn;
                cmd.CommandText = sql;
                if (this.inTransAction) cmd.Transaction = this.sqlTrans;

                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }

                for (int i = 0; i < cls.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@" + cls[i].ToString(), vas[i]);
                }

                try
                {
                    if (!this.inTransAction) this.Open();
                    adapter.SelectCommand = cmd;
                    // This Fill overload skips the first startIndex records and keeps at most
                    // pageSize, so startIndex 20 with pageSize 10 returns rows 21 to 30; paging
                    // happens after the server has run the whole query.
                    adapter.Fill(ds, startIndex, pageSize, "DataList");
                    if (!this.inTransAction) this.Close();
                }
                catch (Exception ex)
                {
                    if (!this.inTransAction) this.Close();
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
            }
            return ds;
        }

        /// <summary>
        /// 搜索并返回全部数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>返回DataSet</returns>
        public override DataSet Search(string sql)
        {
            DataSet ds = new DataSet();
            try
            {
                // The adapter's own select command is replaced by cmd just below.
                using (MySqlDataAdapter da = new MySqlDataAdapter(sql, conn))
                {
                    if (!this.inTransAction) this.Open();

                    MySqlCommand cmd = new MySqlCommand();
                    cmd.CommandText = sql;
                    cmd.Connection = conn;
                    cmd.Transaction = this.sqlTrans;
                    da.SelectCommand = cmd;
                    da.Fill(ds, "DataList");
                    if (!this.inTransAction) this.Close();
                }
            }
            catch (Exception ex)
            {
                if (!this.inTransAction) this.Close();
                throw new Exception(ex.Message.ToString());
            }
            return ds;
        }

        /// <summary>
        /// 搜索并返指定行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="startIndex">开始索引</param>
        /// <param name="pageSize">检索条数</param>
        /// <returns>返回DataSet</returns>
        public override DataSet Search(string sql, int startIndex, int pageSize)
        {
            DataSet ds = new DataSet();
            try
            {
                using (MySqlDataAdapter da = new MySqlDataAdapter(sql, conn))
                {
                    if (!this.inTransAction) this.Open();

                    MySqlCommand cmd = new MySqlCommand();
                    cmd.CommandText = sql;
                    cmd.Connection = conn;
                    cmd.Transaction = this.sqlTrans;
                    da.SelectCommand = cmd;
                    // Same paging as the parameterized overload: the first startIndex rows are
                    // skipped on the client and at most pageSize are kept.
                    da.Fill(ds, startIndex, pageSize, "DataList");
                    if (!this.inTransAction) this.Close();
                }
            }
            catch (Exception ex)
            {
                if (!this.inTransAction) this.Close();
                throw new Exception(ex.Message.ToString());
            }
            return ds;
        }

        /// <summary>
        /// 根据SQL语句返回行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>行数</returns>
        public override int GetRecordCount(string sql)
        {
            // Reads the first column of the first row, so sql must return a row whose first value
            // parses as int, for example SELECT COUNT(*) FROM t.
            return int.Parse(this.GetDataRow(sql)[0].ToString());
        }

        /// <summary>
        /// 根据SQL语句及其字段和参数返回行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">参数</param>
        /// <returns>行数</returns>
        public override int GetRecordCount(string sql, string[] cols, object[] vals)
        {
            // Same as above, with cols and vals bound by the parameterized Search.
            return int.Parse(this.GetDataRow(sql, cols, vals)[0].ToString());
        }

        /// <summary>
        /// 获取查询所有数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>返回数据表</returns>
        public override DataTable GetDataTable(string sql)
        {
            DataSet ds = this.Search(sql);
            // Returns null when the query produced no table.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 获取查询指定的数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="startIndex">开始索引</param>
        /// <param name="pageSize">检索行数</param>
        /// <returns>返回数据表</returns>
        public override DataTable GetDataTable(string sql, int startIndex, int pageSize)
        {
            DataSet ds = this.Search(sql, startIndex, pageSize);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 带参数的查询
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vals">字段值</param>
        /// <returns>数据表对象</returns>
        public override DataTable GetDataTable(string sql, string[] cols, object[] vals)
        {
            // Indexes Tables[0] directly, without the empty-table check of the overloads above.
            return this.Search(sql, cols, vals).Tables[0];
        }

        /// <summary>
        /// 带参数的查询, 可以指定起始位置和返回记录数.
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vals">字段值</param>
        /// <param name="startIndex">起始位置</param>
        /// <param name="pageSize">返回记录数</param>
        /// <returns>数据表对象</returns>
        public override DataTable GetDataTable(string sql, string[] cols, object[] vals, int startIndex, int pageSize)
        {
            return this.Search(sql, cols, vals, startIndex, pageSize).Tables[0];
        }

        /// <summary>
        /// 根据sql返回单条记录，可以同断 DataSet.Tables[0].Rows.Count 是否存在记录
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>数据库记录</returns>
        public override DataRow GetDataRow(string sql)
        {
            // Only the first row is returned; null means there was no table or no row.
            DataTable dt = this.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 根据字段及其对应的值返回单条记录，可以同断 DataSet.Tables[0].Rows.Count 是否存在记录
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vals">字段值</param>
        /// <returns>数据库记录</returns>
        public override DataRow GetDataRow(string sql, string[] cols, object[] vals)
        {
            DataTable dt = this.GetDataTable(sql, cols, vals);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 高速批量插入数据（不支持事务）
        /// </summary>
        /// <param name="tableName">目标表</param>
        /// <param name="data">数据，数据表的列和目标表的列要一致，列名为字段名</param>
        public override void BulkInsert(string tableName, DataTable data)
        {
            //获取数据库列个数
            int cols = data.Columns.Count;

            StringBuilder format = new StringBuilder();
            // The table name is inserted as given, without backquotes; column names are backquoted
            // after any '|TYPE' suffix is dropped.
            format.AppendFormat("INSERT INTO {0} (", tableName);
            int x = 0;
            // Keeps the full column names, suffix included, so the value loop below can read each
            // column's type.
            List<string> columnList = new List<string>();
            foreach (DataColumn column in data.Columns)
            {
                x++;
                columnList.Add(column.ColumnName);
                if (x > 1) { format.AppendFormat(","); }
                format.AppendFormat("`{0}`", column.ColumnName.Split('|')[0]);
            }
            format.Append(") VALUES ");
            string para = string.Empty;
            // Example: columns id|INT and name with two rows give VALUES
            // (@v_id_0,@v_name_1),(@v_id_2,@v_name_3), where cols*j+i numbers each cell in
            // row-major order.
            for (int j = 0; j < data.Rows.Count; j++)
            {
                format.Append("(");
                for (int i = 0; i < cols; i++)
                {
                    //用columnList[i]是为了取字段名，防止连续的添加两个相同名称的参数出错，用 cols*j + i 也是为了防止添加两个相同名称的参数出错
                    para = string.Format("@v_{0}_{1}", columnList[i].Split('|')[0], cols * j + i);
                    format.Append(para);
                    if (i < cols - 1) { format.Append(","); }
                }
                format.Append("),");
            }
            List<MySqlParameter> parameterList = new List<MySqlParameter>();
            // Second pass creates parameters under exactly the names written above, in the same
            // row-major order.
            for (int j = 0; j < data.Rows.Count; j++)
            {
                for (int i = 0; i < cols; i++)
                {
                    string colName = columnList[i].Split('|')[0];
                    // A column name without '|' defaults to STR, which the switch maps to VarChar.
                    string colType = columnList[i].Split('|').Length <= 1 ? "STR" : columnList[i].Split('|')[1];
                    para = string.Format("@v_{0}_{1}", colName, cols * j + i);
                    MySqlParameter parameter = null;
                    switch (colType.ToUpper())
                    {
                        case "DATETIME":
                            parameter = new MySqlParameter(para, MySqlDbType.DateTime);
                            break;
                        case "DATE":
                            parameter = new MySqlParameter(para, MySqlDbType.Date);
                            break;
                        case "BIGINT":
                            parameter = new MySqlParameter(para, MySqlDbType.Int64);
                            break;
                        case "TEXT":
                            parameter = new MySqlParameter(para, MySqlDbType.Text);
                            break;
                        case "MONEY":
                            parameter = new MySqlParameter(para, MySqlDbType.Decimal);
                            break;
                        case "INT":
                            parameter = new MySqlParameter(para, MySqlDbType.Int32);
                            break;
                        case "DECIMAL":
                            parameter = new MySqlParameter(para, MySqlDbType.Decimal);
                            break;
                        case "IMAGE":
                            parameter = new MySqlParameter(para, MySqlDbType.VarBinary);
                            break;
                        default:
                            parameter = new MySqlParameter(para, MySqlDbType.VarChar);
                            break;
                    }
                    // Cell values are bound as they are, DBNull included.
                    parameter.Value = data.Rows[j][i];
                    parameterList.Add(parameter);
                }
            }
            // Trim removes the comma after the last row's group.
            string commandText = format.ToString().Trim(',') + ";";

            using (MySqlCommand cmd = new MySqlCommand())
            {
                try
                {
                    cmd.Connection = conn;
                    cmd.CommandText = commandText;
                    // The timeout in seconds equals the row count, so 500 rows allow 500 seconds;
                    // zero rows give 0, which ADO.NET providers treat as no time limit.
                    cmd.CommandTimeout = data.Rows.Count;
                    foreach (MySqlParameter p in parameterList)
                    {
                        cmd.Parameters.Add(p);
                    }
                    // Opens the connection without attaching sqlTrans, so the insert runs outside
                    // any active transaction; afterwards the connection is closed only when no
                    // transaction is active.
                    this.Open();
                    cmd.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
            }
        }

        /// <summary>
        /// Maps a CLR type to a MySQL column type by parsing its Name as a DbType: typeof(int)
        /// gives "Int32" and so INT; typeof(bool) parses to Boolean, which has no entry, so TEXT; a
        /// name that is not a DbType also gives TEXT.
        /// </summary>
        public object GetSQLType(Type type)
        {
            DbType dbType;
            if (!Enum.TryParse(type.Name, out dbType) || !DICT_LANG2SQL_TYPE.ContainsKey(dbType)) dbType = DbType.Object;
            return DICT_LANG2SQL_TYPE[dbType];
        }

        /// <summary>
        /// Used by the non-parameterized Insert and Update paths; matching is case-sensitive, INT
        /// maps to Int64, and DATE or IMAGE fall through to VarChar, unlike in Command.
        /// </summary>
        private static MySqlDbType GetColumnDbType(string type)
        {
            switch (type)
            {
                case "DATETIME": return MySqlDbType.DateTime;
                case "BIGINT": return MySqlDbType.Int64;
                case "TEXT": return MySqlDbType.Text;
                case "MONEY": return MySqlDbType.Decimal;
                case "INT": return MySqlDbType.Int64;
                case "DECIMAL": return MySqlDbType.Decimal;
                default: return MySqlDbType.VarChar;
            }
        }
    }
}
