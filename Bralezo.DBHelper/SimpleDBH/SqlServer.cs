/*
 * Runs the DBA database operations against SQL Server through one shared SqlConnection held in
 * conn. Each call opens that connection before running and closes it afterwards, unless a
 * transaction is active. Column lists are strings of the form name or name|TYPE. Insert and Update
 * turn them into SQL text, and in the parameterized case pass the same strings to Command, which
 * maps the TYPE part to a SqlDbType and binds one @name parameter per entry. Reads go through the
 * Search overloads, which fill a DataSet table named DataList; GetDataTable, GetDataRow and
 * GetRecordCount each narrow that result further. BeginTransaction must come before any call meant
 * to join the transaction, because every method checks inTransAction to decide whether to attach
 * sqlTrans and whether to close the connection.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Bralezo.DBHelper.SimpleDBH
{
    public class SqlServer : DBA
    {
        public static void ClearAllPool()
        {
            // Clears every SqlClient connection pool in the process, not only the ones used by
            // this instance, so later Open calls anywhere must build new physical connections.
            SqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Formats a value as a bare SQL numeric literal for the non-parameterized Insert and
        /// Update paths. Null and DBNull become NULL. Other values go through decimal with the
        /// invariant culture, so 1234.5 prints as 1234.5 even where the local decimal separator is
        /// a comma. A string that is not a number throws FormatException from Convert.ToDecimal.
        /// </summary>
        private static string NumericLiteral(object val)
        {
            if (val == null || val is DBNull) return "NULL";
            return Convert.ToDecimal(val, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        #region 构造函数

        /// <summary>
        /// Shared by every method of the instance. Connection replaces it, and each call outside a
        /// transaction opens it and closes it again before returning.
        /// </summary>
        public SqlConnection conn = null;    //所建连接类对象
        /// <summary>
        /// Set by BeginTransaction and attached to each command while inTransAction is true. It
        /// keeps its reference after Commit or Rollback.
        /// </summary>
        private SqlTransaction sqlTrans = null;    //创建一个事务类对象
        /// <summary>
        /// While true, methods neither open nor close conn on their own, so the connection opened
        /// by BeginTransaction stays open for every statement in the transaction.
        /// </summary>
        private bool inTransAction = false;         //是否打开事务

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="connectionString">连接字符串</param>
        public SqlServer(string connectionString)
        {
            // CONN_STR is kept because Connection needs it now and BulkInsert opens its own
            // separate connection from it later.
            CONN_STR = connectionString;
            Connection();
        }

        /// <summary>
        /// 重载
        /// </summary>
        /// <param name="host">服务器名</param>
        /// <param name="database">数据库名</param>
        /// <param name="username">登陆名</param>
        /// <param name="password">登陆密码</param>
        public SqlServer(string host, string database, string username, string password)
        {
            // Builds a SqlClient keyword string from the four arguments, inserted as given.
            // Connection then tests it the same way as the first constructor does.
            CONN_STR = string.Format("server={0};database={1};uid={2};pwd={3}",host,database,username,password);
            Connection();
        }
        #endregion

        #region Connection
        /// <summary>
        /// 检查数据库连接
        /// </summary>		
        protected override void Connection()
        {
            // Opens and immediately closes a new connection, only to prove the server is reachable
            // at construction time. Any failure becomes a plain Exception whose message carries
            // the driver's message.
            try
            {
                this.conn = new SqlConnection(this.CONN_STR);
                this.conn.Open();
                this.conn.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Can not connection for the database : " + ex.Message.ToString());
            }
        }
        #endregion Connection


        #region 数据库打开，关闭！

        public override void Open()
        {
            // Opens only from the Closed state, so calling it on an already open connection is a
            // no-op; any other state is left untouched.
            if (this.conn != null && this.conn.State == System.Data.ConnectionState.Closed)
            {
                this.conn.Open();
            }
        }

        public override void Close()
        {
            // Closes only an Open connection, which is why the methods below can call Close
            // several times on one path without harm.
            if (this.conn != null && this.conn.State == System.Data.ConnectionState.Open)
            {
                this.conn.Close();
            }
        }

        #endregion 数据库打开，关闭！

        #region 关于事务

        /// <summary>
        /// 开始事务
        /// </summary>
        public override void BeginTransaction()
        {
            try
            {
                // Opens the connection and leaves it open. Commit and Rollback do not close it
                // either; the next method called outside a transaction closes it on its way out.
                this.Open();
                sqlTrans = conn.BeginTransaction();
                this.inTransAction = true;
            }
            catch (Exception ex)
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
                // Does nothing when no transaction was begun. The flag is cleared only after
                // Commit returns, so if Commit throws, later calls still attach sqlTrans.
                if (this.inTransAction)
                {
                    sqlTrans.Commit();
                    this.inTransAction = false;
                }
            }
            catch (Exception ex)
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
                if (this.inTransAction)
                {
                    sqlTrans.Rollback();
                    this.inTransAction = false;
                }
            }
            catch (Exception ex)
            {
                // Clears the flag even when Rollback throws, so the calls that follow run with
                // their own open and close instead of an unusable transaction.
                this.inTransAction = false;
                throw;
            }
        }
        #endregion


        #region Insert
        /// <summary>
        /// 添加
        /// 
        /// 。。。。。。。
        /// 使用范例：
        /// string[] cols = {"post_flink_sitename","post_flink_siteurl","post_flink_siteimage"};
        /// object[] vals = {sitename, siteurl, siteimage};
        /// try
        /// {
        /// int affect = dbh.Insert("T_POST_FLINK", cols, vals);
        /// }
        /// 。。。。。。。。
        /// 
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">列名，支持参数化插入</param>
        /// <param name="vals">列值，支持参数化插入</param>
        /// <returns>影响行数</returns>
        public override int Insert(string tableName, string[] cols, object[] vals)
        {
            // Defaults to the parameterized form. Here TYPE suffixes on cols only choose parameter
            // types in Command, and vals are bound rather than pasted into the SQL.
            return this.Insert(tableName, cols, vals, true);
        }

        /// <summary>
        /// 插入（是否参数化）
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">列名，如 STR or MONEY or Date or DateTime or INT，STR代表varchar型</param>
        /// <param name="vals">列值</param>
        /// <param name="isP">True：参数化|False：非参数化</param>
        /// <returns>受影响行数/返回值大于0代表返回值成功</returns>
        public override int Insert(string tableName, string[] cols, object[] vals,bool isP)
        {
            // tableName and the column names are concatenated into the statement text as given;
            // only the values go through parameters or quoting.
            string sql = "INSERT INTO " + tableName + " (";

            // Strips any |TYPE suffix. For example, {"title","price|MONEY"} gives "INSERT INTO T
            // (title,price) values (".
            foreach(string col in cols)
                sql += col.Split('|')[0] + ",";
            sql = sql.TrimEnd(',') + ") values (";
            // The parameterized branch writes @title,@price, the same names Command later creates
            // from the same cols strings, so both loops must split on '|' identically.
            for(int i=0; i < cols.Length; i++)
            {
                if(isP)
                    sql += "@" + cols[i].Split('|')[0] + ",";
                else
                {
                    string[] colTypes = cols[i].Split('|');
                    string type = "STR";
                    // An entry without a suffix is treated as STR and falls to the quoted default.
                    // The switch compares case-sensitively, so a lowercase "int" also ends up
                    // quoted as text.
                    if(colTypes.Length > 1) type = colTypes[1];
                    switch(type)
                    {
                        case "DATETIME":
                            // A DateTime is written as an ISO-8601 string such as
                            // 2020-01-02T03:04:05.000, which SQL Server reads the same way
                            // whatever its language settings. Any other value is inserted as its
                            // ToString text. Single quotes are doubled before the string is
                            // wrapped in N'...'.
                            sql += "N'"+(vals[i] is DateTime ? ((DateTime)vals[i]).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) : vals[i].ToString()).Replace("'","''")+"',";
                            break;
                        case "BIGINT":
                            // BIGINT, MONEY, INT and DECIMAL all go through NumericLiteral, so
                            // these are the only types where a null value becomes NULL. The quoted
                            // types call ToString on the value and throw on null.
                            sql += NumericLiteral(vals[i])+",";
                            break;
                        case "TEXT":
                            sql += "N'"+vals[i].ToString().Replace("'","''")+"',";
                            break;
                        case "MONEY":
                            sql += NumericLiteral(vals[i])+",";
                            break;
                        case "INT":
                            sql += NumericLiteral(vals[i])+",";

                            break;
                        case "DECIMAL":
                            sql += NumericLiteral(vals[i]) + ",";
                            break;
                        default:
                            // Unknown or missing types become Unicode string literals; O'Neil
                            // becomes N'O''Neil'.
                            sql += "N'"+vals[i].ToString().Replace("'","''")+"',";
                            break;
                    }
                }
            }
            // Removes the comma left after the last value before the closing parenthesis is added.
            sql = sql.TrimEnd(',');
            sql += ")";
            
            // The literal SQL is run here on conn, inside the current transaction if one is
            // active.
            if (!isP)
            {
                if (!this.inTransAction) this.Open();
                SqlCommand cmd = new SqlCommand(sql, this.conn);
                if (this.inTransAction) cmd.Transaction = this.sqlTrans;
                int val;
                try
                {
                    val = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    // Closes in finally so a failed statement still releases the connection when
                    // no transaction holds it open.
                    if (!this.inTransAction) this.Close();
                }

                return val;
            }
            else
                return this.Command(sql, cols, vals);
        }
        #endregion

        #region update
        /// <summary>
        /// 更新
        /// 
        /// 。。。。。。。
        /// 使用范例：
        /// string[] cols = {"post_flink_sitename","post_flink_siteurl","post_flink_siteimage"};
        /// object[] vals = {sitename, siteurl, siteimage};
        /// string[] whereid = {"1","2","3"};
        /// try
        /// {
        /// int affect = dbh.Update("T_POST_FLINK", cols, vals,"post_flink_id in (@ids)");
        /// }
        /// 。。。。。。。。
        /// 
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">列名，通过 | 来递交字段的数据类型，如 STR or MONEY or Date or DateTime or INT，STR代表varchar型</param>
        /// <param name="vals">update set值</param>
        /// <param name="whereStr">条件，包含Where关键字，不支持参数化</param>
        /// <returns>影响行数</returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr)
        {
            // Defaults to the parameterized form. whereStr is still appended as raw text, so any
            // @names it contains must match entries in cols to receive values.
            return this.Update(tableName, cols, vals, whereStr, true);
        }

        /// <summary>
        /// 更新数据（是否参数化）
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">列名，如 STR or MONEY or Date or DateTime or INT，STR代表varchar型</param>
        /// <param name="vals">列值</param>
        /// <param name="whereStr">条件，支持参数化（注意，当非参数化时候，where的column字段要包含数据类型）</param>
        /// <param name="isP">True:参数化|False:非参数化/返回值大于0代表返回值成功</param>
        /// <returns></returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr, bool isP)
        {
            string sql = "UPDATE " + tableName + " set ";
            for(int i=0; i < cols.Length; i++)
            {
                if(isP)
                    sql += cols[i].Split('|')[0] + "=@" + cols[i].Split('|')[0] + ",";
                else
                {
                    string[] colTypes = cols[i].Split('|');
                    string type = "STR";
                    if (colTypes.Length > 1) type = colTypes[1];
                    switch(type)
                    {
                        case "DATETIME":
                            // Same value formatting as Insert, prefixed with the bare column name,
                            // for example price=12.5 or title=N'O''Neil'.
                            sql += colTypes[0] + "=N'"+(vals[i] is DateTime ? ((DateTime)vals[i]).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) : vals[i].ToString()).Replace("'","''")+"',";
                            break;
                        case "BIGINT":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        case "TEXT":
                            sql += colTypes[0] + "=N'"+vals[i].ToString().Replace("'","''")+"',";
                            break;
                        case "MONEY":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        case "INT":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        case "DECIMAL":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        default:
                            sql += colTypes[0] + "=N'"+vals[i].ToString().Replace("'","''")+"',";
                            break;
                    }
                }
            }
            sql = sql.TrimEnd(',');
            // The where keyword is added here, so whereStr must not start with it. When whereStr
            // is null or empty, every row of the table is updated.
            if (!string.IsNullOrEmpty(whereStr)) sql = sql + " where " + whereStr;

            // Executes the literal SQL exactly as the non-parameterized Insert does.
            if (!isP)
            {
                if (!this.inTransAction) this.Open();
                SqlCommand cmd = new SqlCommand(sql, this.conn);
                if (this.inTransAction) cmd.Transaction = this.sqlTrans;
                int val;
                try
                {
                    val = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    if (!this.inTransAction) this.Close();
                }

                return val;
            }
            else
                return this.Command(sql, cols, vals);
        }
        #endregion Update

        #region 执行SQL语句（Command）

        #region override Command
        /// <summary>
        /// 执行一个不带参数的语句 返回Select的行数
        /// </summary>
        /// <param name="sql">执行的语句</param>
        /// <returns>Select的行数</returns>
        public override int Command(string sql)
        {
            // Returns the ExecuteNonQuery count: rows affected by INSERT, UPDATE or DELETE, and -1
            // for statements such as SELECT that affect no rows.
            if (!this.inTransAction) this.Open();
            int result = 0;

            try
            {
                using (SqlCommand dbCommand = new SqlCommand())
                {
                    dbCommand.Connection = this.conn;
                    dbCommand.CommandText = sql;
                    if (this.inTransAction) dbCommand.Transaction = this.sqlTrans;
                    // The command runs on the shared conn, and joins sqlTrans only while a
                    // transaction is active.
                    result = dbCommand.ExecuteNonQuery();
                    if (!this.inTransAction) this.Close();
                }
            }
            catch (Exception err)
            {
                if (!this.inTransAction) this.Close();
                // Callers receive a plain Exception holding only the message text; the original
                // exception type is not carried over.
                throw new Exception(err.Message.ToString());
            }
            finally
            {
                // Close may already have run in the try or catch; the state check inside Close
                // makes this repeat harmless.
                if (!this.inTransAction) this.Close();
            }
            return result;
        }

        /// <summary>
        /// 执行无输出参数存储过程或者带参数且带参数赋值的语句
        /// </summary>
        /// <param name="sql">存储过程名或者执行语句</param>
        /// <param name="cls">存储过程的参数字段数组</param>
        /// <param name="vas">存储过程的参数字段对应值的数组</param>
        /// <returns>影响的行数</returns>
        public override int Command(string sql, string[] cls, object[] vas)
        {
            // With returnCls null, the four-argument overload returns a one-element array holding
            // the row count as a string, which is parsed back into an int here.
            return int.Parse(this.Command(sql, cls, vas, null)[0].ToString());
        }
        
        /// <summary>
        /// 执行存储过程带输出参数的存储过程
        /// </summary>
        /// <param name="sql">执行语句或者存储过程名</param>
        /// <param name="cls">输入参数的参数字段数组</param>
        /// <param name="vas">输入参数及对应值的数组</param>
        /// <param name="returnCls">输出参数的参数字段数组</param>
        /// <returns></returns>
        public override object[] Command(string sql, string[] cls, object[] vas, string[] returnCls)
        {
            int result = 0;
            
            bool isProc = false;//true 表示存储过程；false 表示SQL exec语句

            if (cls.Length != vas.Length) throw new Exception("字段与字段值长度不相等");
            using (SqlCommand dbCommand = new SqlCommand())
            {
                dbCommand.Connection = this.conn;
                dbCommand.CommandText = sql;
                // Only text starting with update, insert or delete, ignoring case and leading
                // spaces, runs as plain SQL. Anything else, including a SELECT, is sent as a
                // stored procedure name. So "UPDATE T set a=@a" runs as text, while "p_Save" runs
                // as a procedure.
                if (!sql.Trim().ToLower().StartsWith("update") && !sql.Trim().ToLower().StartsWith("insert") && !sql.Trim().ToLower().StartsWith("delete"))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                    isProc = true;
                }

                for (int i = 0; i < cls.Length; i++)
                {
                    string cln = cls[i];
                    
                    // A name with no |TYPE is bound as VarChar. The value is assigned unchanged,
                    // so passing DBNull.Value sends SQL NULL.
                    if (cln.IndexOf("|") == -1)
                    {
                        dbCommand.Parameters.Add("@" + cln, SqlDbType.VarChar);
                        dbCommand.Parameters["@" + cln].Value = vas[i];
                    }
                    else
                    {
                        // Here the type is matched after ToUpper, so "price|money" binds as Money,
                        // unlike the case-sensitive switch in Insert and Update.
                        string colType = cln.Split('|')[1];
                        string colName = cln.Split('|')[0];
                        
                        switch (colType.ToUpper())
                        {
                            case "DATETIME":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.DateTime);
                                break;
                            case "BIGINT":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.BigInt);
                                break;
                            case "TEXT":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.NText);
                                break;
                            case "MONEY":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.Money);
                                break;
                            case "INT":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.Int);
                                break;
                            case "DECIMAL":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.Decimal);
                                break;
                            case "IMAGE":
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.Image);
                                break;
                            default:
                                // Unrecognised types, STR included, bind as NVarChar.
                                dbCommand.Parameters.Add("@" + colName, SqlDbType.NVarChar);
                                break;
                        }
                        dbCommand.Parameters["@" + colName].Value = vas[i];
                    }
                }

                // Output parameters are added after the inputs. An entry without a suffix defaults
                // to Int rather than VarChar.
                if (returnCls != null)
                {
                    foreach (string cln in returnCls)
                    {
                        if (cln.IndexOf("|") == -1)
                        {
                            dbCommand.Parameters.Add("@" + cln, SqlDbType.Int);
                        }
                        else
                        {
                            string colType = cln.Split('|')[1];

                            switch (colType.ToUpper())
                            {
                                case "DATETIME":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.DateTime);
                                    break;
                                case "BIGINT":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.BigInt);
                                    break;
                                case "TEXT":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.NText);
                                    break;
                                case "MONEY":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.Money);
                                    break;
                                case "INT":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.Int);
                                    break;
                                case "DECIMAL":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.Decimal);
                                    break;
                                case "IMAGE":
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.Image);
                                    break;
                                default:
                                    // Size -1 makes an NVarChar output parameter nvarchar(max), so
                                    // string outputs of any length come back without truncation.
                                    dbCommand.Parameters.Add("@" + cln.Split('|')[0], SqlDbType.NVarChar, -1);
                                    break;
                            }
                        }
                        // The Output direction is set for every returnCls entry, whichever type
                        // branch created it.
                        dbCommand.Parameters["@" + cln.Split('|')[0]].Direction = ParameterDirection.Output;
                    }
                }
                
                try
                {
                    // The transaction is attached before the connection is opened; the command
                    // runs on the already open transactional connection.
                    if (this.inTransAction) dbCommand.Transaction = this.sqlTrans;
                    if (!this.inTransAction) this.Open();
                    result = dbCommand.ExecuteNonQuery();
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

                // Output values are read only for stored procedure calls given a non-empty
                // returnCls; otherwise the single element is the row count as a string.
                if (isProc && returnCls != null && returnCls.Length > 0)
                {
                    object[] vals = new object[returnCls.Length];
                    for (int i = 0; i < vals.Length; i++)
                    {
                        // Each output value is returned as its string form, in the same order as
                        // returnCls; DBNull comes back as an empty string.
                        vals[i] = dbCommand.Parameters["@" + returnCls[i].Split('|')[0]].Value.ToString();
                    }
                    return vals;
                }
                else
                    return new object[] { result.ToString() };
            }
        }


        #endregion override Command

        #endregion 执行SQL语句（Command）

        #region 执行SQL语句并返回查询结果DataSet（Search）

        public override DataSet Search(string sql, string[] cls, object[] vas)
        {
            DataSet ds = new DataSet();

            // The number of column descriptors must equal the number of values, because parameters
            // are paired with values by index.
            if (cls.Length != vas.Length) throw new Exception("字段与字段值长度不相等");
            SqlDataAdapter dbAdapter = new SqlDataAdapter();
            using (SqlCommand dbCommand = new SqlCommand())
            {
                dbCommand.Connection = this.conn;
                dbCommand.CommandText = sql;
                // Any text not starting with select runs as a stored procedure.
                // GetDataTableByPageView relies on this to call p_PageView by name.
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                }

                

                if (this.inTransAction) dbCommand.Transaction = this.sqlTrans;

                for (int i = 0; i < cls.Length; i++)
                {
                    SqlParameter param = new SqlParameter();
                    // Parameters default to VarChar. The switch below recognises only INT, so
                    // every other suffix still binds as VarChar.
                    param.SqlDbType = SqlDbType.VarChar;
                    string fieldName=string.Empty;
                    string fieldType = string.Empty;
                    string[] column = cls[i].ToString().Split('|');

                    if (column.Length > 1)
                    {
                        fieldName = column[0];
                        fieldType = column[1];
                    }
                    else
                    {
                        fieldName = column[0];
                    }
                    
                    switch (fieldType.ToUpper())
                    { 
                        case "INT":
                            param.SqlDbType = SqlDbType.Int;
                            break;
                    
                    }
                    // The parameter name is taken as given, without adding @, so callers pass
                    // whatever form the command expects, for example select or CurrentPage.
                    param.ParameterName = fieldName;
                    param.Value = vas[i];
                    dbCommand.Parameters.Add(param);
                    
                }


                

                try
                {
                    if (!this.inTransAction) this.Open();

                    dbAdapter.SelectCommand = dbCommand;
                    // Each result set becomes its own table: the first is DataList and the
                    // following ones DataList1, DataList2 and so on, which is why callers can read
                    // Tables[1].
                    dbAdapter.Fill(ds, "DataList");

                    if (!this.inTransAction) this.Close();
                }
                catch (Exception err)
                {
                    if (!this.inTransAction) this.Close();
                    throw new Exception(err.Message.ToString());
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
            }
           
            return ds;
        }


        public override DataSet Search(string sql, string[] cls, object[] vas, int startIndex, int pageSize)
        {
            DataSet ds = new DataSet();

            if (cls.Length != vas.Length) throw new Exception("字段与字段值长度不相等");
            SqlDataAdapter dbAdapter = new SqlDataAdapter();
            using (SqlCommand dbCommand = new SqlCommand())
            {
                dbCommand.Connection = this.conn;
                dbCommand.CommandText = sql;

                if (this.inTransAction) dbCommand.Transaction = this.sqlTrans;

                // The same rule as the other Search overload: text not starting with select is run
                // as a stored procedure.
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    dbCommand.CommandType = CommandType.StoredProcedure;
                }
                for (int i = 0; i < cls.Length; i++)
                {
                    // Unlike the other Search overload, names get an @ prefix and the SqlDbType is
                    // inferred from each value's runtime type. Any |TYPE suffix is dropped without
                    // being used.
                    dbCommand.Parameters.Add("@" + cls[i].Split('|')[0], vas[i]);
                }

                try
                {
                    if (!this.inTransAction) this.Open();

                    dbAdapter.SelectCommand = dbCommand;
                    // The adapter skips startIndex rows and keeps at most pageSize, so the server
                    // still runs the whole query. For example, startIndex 20 and pageSize 10 keeps
                    // rows 21 to 30.
                    dbAdapter.Fill(ds, startIndex, pageSize, "DataList");

                    if (!this.inTransAction) this.Close();
                }
                catch (Exception err)
                {
                    if (!this.inTransAction) this.Close();
                    throw new Exception(err.Message.ToString());
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
            }

            return ds;
        }

        /// <summary>
        /// 返回一个数据集
        /// </summary>
        /// <param name="sql">sql查询语句</param>
        /// <returns>数据集</returns>
        public override DataSet Search(string sql)
        {
            DataSet ds = new DataSet();
            try
            {
                // The adapter built from sql and conn is given a new SelectCommand below; sqlTrans
                // is attached to it whether or not a transaction is active.
                using (SqlDataAdapter dbAdapter = new SqlDataAdapter(sql, conn))
                {
                    if (!this.inTransAction) this.Open();

                    SqlCommand cmd = new SqlCommand();//只是为了能执行有参数的查询
                    cmd.CommandText = sql;
                    cmd.Connection = this.conn;
                    cmd.Transaction = this.sqlTrans;
                    dbAdapter.SelectCommand = cmd;

                    dbAdapter.Fill(ds, "DataList");

                    if (!this.inTransAction) this.Close();
                }
            }
            catch (Exception err)
            {
                if (!this.inTransAction) this.Close();
                throw new Exception(err.Message.ToString());
            }

            return ds;
        }

        public override DataSet Search(string sql, int startIndex, int pageSize)
        {
            DataSet ds = new DataSet();
            try
            {
                using (SqlDataAdapter dbAdapter = new SqlDataAdapter(sql, conn))
                {
                    if (!this.inTransAction) this.Open();

                    SqlCommand cmd = new SqlCommand();//只是为了能执行有参数的查询
                    cmd.CommandText = sql;
                    cmd.Connection = this.conn;
                    cmd.Transaction = this.sqlTrans;
                    dbAdapter.SelectCommand = cmd;

                    // Uses the same client-side paging as the parameterized overload: rows before
                    // startIndex are read and thrown away.
                    dbAdapter.Fill(ds, startIndex, pageSize, "DataList");

                    if (!this.inTransAction) this.Close();
                }
            }
            catch (Exception err)
            {
                if (!this.inTransAction) this.Close();
                throw new Exception(err.Message.ToString());
            }

            return ds;
        }
        
        #endregion 执行SQL语句并返回查询结果DataSet（Search）

        #region override获取字段条目数

        public override int GetRecordCount(string sql)
        {
            // Expects a query whose first row's first column is a count, such as select count(*)
            // from T. If the query returns no row, GetDataRow returns null and the indexing here
            // throws.
            return int.Parse(this.GetDataRow(sql)[0].ToString());
        }

        public override int GetRecordCount(string sql, string[] cols, object[] vals)
        {
            // Same as above, with cols and vals bound through the parameterized Search.
            return int.Parse(this.GetDataRow(sql, cols, vals)[0].ToString());
        }

        #endregion 获取字段条目数

        #region 获取连续数据行 GetDataTable（和后面的GetDataRow相对应）

        #region overrride GetDataTable
        public override DataTable GetDataTable(string sql)
        {
            DataSet ds = this.Search(sql);
            // Returns null when the query produced no result set, instead of throwing.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public override DataTable GetDataTable(string sql, int startIndex, int pageSize)
        {
            DataSet ds = this.Search(sql, startIndex, pageSize);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public override DataTable GetDataTable(string sql, string[] cols, object[] vals)
        {
            // Indexes Tables[0] directly, so there is no null fallback like the one the
            // non-parameterized overloads have.
            return this.Search(sql, cols, vals).Tables[0];
        }

        public override DataTable GetDataTable(string sql, string[] cols, object[] vals, int startIndex, int pageSize)
        {
            return this.Search(sql, cols, vals, startIndex, pageSize).Tables[0];
        }
        #endregion override GetDataTable
        /// <summary>
        /// 说明：
        /// 原始SQLQUERY：
        /// select @selectfields from @table where @sqlWhere 
        /// order by @sqlOrder
        /// 
        /// 分割SQLQUERY（获取总记录数）：
        /// select count(@selectfields) from @table where @sqlWhere
        /// 
        /// 分割SQLQUERY（当前页记录）：
        /// select @selectfields from @table 
        /// where @keyfield >
        /// (
        ///	select max(@keyfield) from 
        ///		(select top @currentIndex * [currentDropRecord::分割(currentPage-1)*pagesize] @keyfield from @table order by @sqlOrder) as KeyTable
        /// )
        /// order by @sqlOrder
        /// </summary>
        public DataTable GetDataTableByPageView(string selectFields, string tableOrViewName, string keyField,
            string sqlWhere, string sqlOrder, int pageSize, int currentPage,
            ref int pageCount, ref int recordCount)
        {
            StringBuilder sb = new StringBuilder();

            if (sqlOrder != null && sqlOrder != string.Empty)
            {
                // The prefix test is case-sensitive, so only a lowercase "order by " is left as it
                // is. The result is wrapped for use as a window clause; "id desc" becomes "
                // over(order by id desc)".
                if (!sqlOrder.StartsWith("order by ")) sqlOrder = "order by " + sqlOrder;
                sqlOrder = string.Format(" over({0})", sqlOrder);
            }
            else
            {
                // With no order given, rows are numbered by keyField descending.
                sqlOrder = string.Format(" over(order by {0} desc)", keyField);
            }

            if (sqlWhere != null && sqlWhere != string.Empty)
            {
                // A leading space is kept so the clause follows the table name directly; "a=1"
                // becomes " where a=1". A null sqlWhere stays null and adds nothing to the query
                // below.
                if (!sqlWhere.Trim().StartsWith("where")) sqlWhere = "where " + sqlWhere;
                sqlWhere = " " + sqlWhere.Trim();
            }

            // Builds a query that numbers every matching row; for example: select
            // id,name,(row_number() over(order by id desc))as rownumber from T where a=1.
            sb.Append(string.Format("select {0},(row_number(){1})as rownumber from {2}{3}", selectFields,
                sqlOrder, tableOrViewName, sqlWhere));

            // The numbered query is sent as the value of the select parameter to the p_PageView
            // procedure, together with the page number and page size.
            DataSet ds =
                this.Search("p_PageView",
                    new[] { "select", "CurrentPage|INT", "PageSize|INT" }, new object[] { sb.ToString(), currentPage, pageSize });
            // The procedure's first result set must hold pageCount and recordCount in its first
            // row, and its second result set the rows of the page.
            DataTable dt = ds.Tables[1];
            pageCount = int.Parse(ds.Tables[0].Rows[0]["pageCount"].ToString());
            recordCount = int.Parse(ds.Tables[0].Rows[0]["recordCount"].ToString());

            return dt;
        }

        /// <summary>
        /// 适合大数据量查询的分页功能
        /// </summary>
        /// <param name="pageSize">一页的记录数</param>
        /// <param name="currentPage">当前页码</param>
        /// <param name="pageCount">返回总页数</param>
        /// <param name="recordCount">返回记录总数</param>
        /// <returns>返回指定的页总记录</returns>
        public DataTable GetDataTable(string selectFields, string tableOrViewName, string keyField,
            string sqlWhere, string sqlOrder, int pageSize, int currentPage,
            ref int pageCount, ref int recordCount)
        {
            #region 获取记录总数

            // 1=1 keeps the where clauses below valid when there is no filter.
            if (string.IsNullOrEmpty(sqlWhere)) sqlWhere = "1=1";
            StringBuilder sbTemp = new StringBuilder();
            // The extra sqlOrder argument has no placeholder in the format string, so the count
            // query is unordered: select count(id) from T where 1=1.
            sbTemp.Append(string.Format("select count({0}) from {1} where {2}", keyField, tableOrViewName, sqlWhere,
                                        sqlOrder));
            recordCount = int.Parse(GetDataRow(sbTemp.ToString())[0].ToString());
            // Rounds up to a whole page: 45 records with pageSize 10 gives 4 full pages, then 5
            // because of the remainder of 5. A pageSize of 0 throws DivideByZeroException.
            pageCount = recordCount / pageSize;
            if (recordCount % pageSize > 0)
            {
                pageCount = pageCount + 1;
            }

            // Page 0 is treated as page 1, so the skip count below is never negative for that
            // input.
            if (currentPage == 0) currentPage = 1;

            #endregion

            StringBuilder sb = new StringBuilder();
            string symbol = ">";//要获取的数据以keyField为依据
            string aggregate = "MAX";
            //如果是要获取较大的数据时，取正向采集的信息，如果是要获取较小数据的时候，则采用反向采集信息
            //同时改变排序的方式与MIN(keyField)
            if (sqlOrder != null && sqlOrder.ToUpper().IndexOf(keyField.ToUpper() + " DESC") > -1)
            {
                // When the order contains keyField DESC, the page is taken below the smallest key
                // skipped so far rather than above the largest.
                symbol = "<";
                aggregate = "MIN";
            }

            #region 进行SQL语句分隔操作
            // Starts the outer query: at most pageSize rows whose key lies beyond the boundary
            // computed by the subquery that follows.
            sb.Append(string.Format("select top {0} {1} from {2} where {3} and {4} {5} ", pageSize.ToString(),
                                    selectFields, tableOrViewName, sqlWhere, keyField, symbol));
            sb.Append("(");
            // ISNULL supplies int.MinValue for >, or int.MaxValue for <, when nothing is skipped.
            // On page 1 the inner TOP 0 returns no rows, the aggregate is NULL, and every key
            // passes the test.
            sb.Append(string.Format(" select ISNULL({0}({1}),{2}) from ", aggregate, keyField, symbol == ">" ? int.MinValue : int.MaxValue));
            sb.Append("(");
            // Skips (currentPage - 1) * pageSize keys in the requested order. For page 3 with size
            // 10 this takes TOP 20; if the largest of those ids is 20, the outer query returns the
            // next 10 rows with id > 20. sqlOrder must be a bare column list without the order by
            // keyword, and keyField must be numeric and follow that order.
            sb.Append(string.Format(" select TOP {0} {1} from {2} where {3} order by {4}", (currentPage - 1) * pageSize,
                                    keyField, tableOrViewName, sqlWhere, sqlOrder));
            sb.Append(") as KeyFieldValueTable");
            sb.Append(") ");
            sb.Append(string.Format(" order by {0}", sqlOrder));
            #endregion


            // The assembled text runs through the non-parameterized GetDataTable, so sqlWhere and
            // the other fragments are sent as written.
            return GetDataTable(sb.ToString());
        }

        #endregion 获取连续数据行 GetDataTable（和后面的GetDataRow相对应）

        #region 获取连续数据行 GetDataRow（和前面的GetDataTable相对应）

        #region override GetDataRow
        public override DataRow GetDataRow(string sql)
        {
            DataTable tempTable = this.GetDataTable(sql);

            // Returns only the first row. A null table or an empty result gives null rather than
            // an exception.
            if (tempTable != null && tempTable.Rows.Count > 0)
            {
                return tempTable.Rows[0];
            }

            return null;

        }

        public override DataRow GetDataRow(string sql, string[] cols, object[] vals)
        {
            // Same first-row rule for the parameterized query; GetRecordCount relies on it.
            DataTable tempTable = this.GetDataTable(sql, cols, vals);

            if (tempTable != null && tempTable.Rows.Count > 0)
            {
                return tempTable.Rows[0];
            }

            return null;
        }
        #endregion override GetDataRow
        #endregion 获取连续数据行 GetDataRow（和前面的GetDataTable相对应）

        #region BulkInsert
        /// <summary>
        /// 高速批量插入数据（不支持事务）
        /// </summary>
        /// <param name="tableName">目标表</param>
        /// <param name="data">数据，数据表的列和目标表的列要一致，列名为字段名(可带 "|类型")</param>
        public override void BulkInsert(string tableName, DataTable data)
        {
            // Opens its own connection from CONN_STR, so the copy neither uses conn nor joins a
            // transaction begun through this instance.
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(this.CONN_STR))
            {
                bulkCopy.DestinationTableName = tableName;
                foreach (DataColumn column in data.Columns)
                {
                    // Each source column is mapped by its full name to the destination column
                    // named by the part before '|'; for example, a column price|MONEY fills price.
                    bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName.Split('|')[0]);
                }
                // Sends every row of data in one bulk operation; the DataTable itself is not
                // changed.
                bulkCopy.WriteToServer(data);
            }
        }
        #endregion BulkInsert

    }
}
