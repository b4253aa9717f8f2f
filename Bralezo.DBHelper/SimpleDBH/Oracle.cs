/*
 * Runs Oracle inserts, updates, non-query commands, queries and row-by-row bulk inserts over a
 * single OracleConnection kept in conn. Columns are passed as strings of the form "name" or
 * "name|TYPE", with a parallel array of values. Insert and Update either build literal SQL
 * themselves or emit "@name" placeholders and hand the values to Command for binding. The read
 * methods are layered: GetRecordCount calls GetDataRow, which calls GetDataTable, which calls
 * Search. Each operation opens conn if it is closed and calls Close when it finishes, but Close
 * does nothing while the transaction flag set by BeginTransaction is true, so the connection stays
 * open until CommitTransaction or RollbackTransaction clears the flag and Close is called again.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Collections.Generic;
using Oracle.DataAccess.Client;
namespace Bralezo.DBHelper.SimpleDBH
{
    /// <summary>
    /// Overrides the members of DBA against Oracle; CONN_STR is the connection string that the
    /// constructor stores and Connection reads.
    /// </summary>
    public class Oracle : DBA
    {

        /// <summary>
        /// Created once in Connection and reused by every later call; methods open and close it
        /// around each statement instead of creating new connections.
        /// </summary>
        public OracleConnection conn = null;
        /// <summary>
        /// Set by BeginTransaction; CommitTransaction and RollbackTransaction use it only while
        /// inTransAction is true.
        /// </summary>
        private OracleTransaction sqlTrans = null;
        /// <summary>
        /// While this is true, Close leaves conn open, so the Close calls inside Insert, Update,
        /// Command and Search do not end the connection in the middle of a transaction.
        /// </summary>
        private bool inTransAction = false; //用于检测事务是否正在进行中
        /// <summary>
        /// 最后一次执行的非SQL语句,包含*参数
        /// </summary>
        public string LastNonSql = string.Empty;
        /// <summary>
        /// ORACLE数据库操作类
        /// </summary>
        /// <param name="connectionString"></param>
        public Oracle(string connectionString)
        {
            // CONN_STR must be assigned first because Connection reads it to build the
            // OracleConnection.
            CONN_STR = connectionString;
            Connection();

        }
        #region 连接类
        /// <summary>
        /// 建立与数据库的连接
        /// </summary>
        protected override void Connection()
        {
            try
            {
                // The connection is opened and closed immediately to check that the connection
                // string works; the closed object stays in conn for later Open calls. Any failure
                // is rethrown as a plain Exception that carries only the message text, and the
                // original exception is not kept as an inner exception.
                conn = new OracleConnection(this.CONN_STR);
                conn.Open();
                conn.Close();
            }
            catch (Exception ex)
            {
                throw new Exception("Can not connection for the ORACLE : " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public override void Open()
        {
            // Opens only from the Closed state, so calling Open on a connection that is already
            // open (for example inside a transaction) does nothing.
            if (conn != null && conn.State == ConnectionState.Closed)
            {
                conn.Open();

            }
        }

        /// <summary>
        /// 关闭当前数据库连接(每次操作完成后都要调用此方法!)
        /// </summary>
        public override void Close()
        {

            // Inside a transaction this returns without closing; once the flag is cleared, the
            // next Close call actually closes the connection.
            if (conn != null && !inTransAction)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 启动一个事务
        /// </summary>
        public override void BeginTransaction()
        {
            try
            {
                // The connection must be open before BeginTransaction; the flag is set only after
                // BeginTransaction succeeds, so a failed start leaves Close working normally.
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
                // With no active transaction this does nothing instead of throwing. After a commit
                // the connection is still open because Close is not called here, so the caller
                // must call Close afterwards.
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
                // The flag is cleared even when the rollback throws, so later Close calls can
                // still shut the connection.
                this.inTransAction = false;
                throw;
            }
        }
        #endregion


        #region Insert
        /// <summary>
        /// 插入一条纪录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">字段数组 多个逗号隔开</param>
        /// <param name="vals">字段值数组 多个逗号隔开</param>
        /// <returns>影响的行数</returns>
        public override int Insert(string tableName, string[] cols, object[] vals)
        {
            // Defaults to the parameterized path, which binds values through Command.
            return Insert(tableName, cols, vals, true);

        }
        /// <summary>
        /// 插入一条纪录
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cols">字段数组 多个逗号隔开</param>
        /// <param name="vals">字段值数组 多个逗号隔开</param>
        /// <param name="isP">true 使用参数化 false 不适用参数化</param>
        /// <returns></returns>
        public override int Insert(string tableName, string[] cols, object[] vals, bool isP)
        {
            //最终的SQL语句
            string sql = "INSERT INTO " + tableName + " (";

            //拼接SQL语句的前面部分 INSERT INTO 表名称  (列明...)
            foreach (string col in cols)
                sql += col.Split('|')[0] + ",";


            // Only the part before '|' becomes a column name. For example, cols {"ID|INT","NAME"}
            // produce "INSERT INTO T (ID,NAME) values (" once the trailing comma is trimmed.
            sql = sql.TrimEnd(',') + ") values (";

            // vals is read by the same index as cols. In the literal branch, a vals array shorter
            // than cols throws IndexOutOfRangeException and extra values are ignored; in the
            // parameterized branch, Command rejects arrays of unequal length.
            for (int j = 0; j < cols.Length; j++)
            {
                if (isP)
                {
                    // Emits only the placeholder "@name"; Command later creates a parameter with
                    // the same "@name" and assigns vals[j] to it.
                    sql += "@" + cols[j].Split('|')[0] + ",";
                }
                else
                {
                    //拆分参数
                    string[] colTypes = cols[j].Split('|');
                    //默认文本
                    string type = "STR";
                    // The type text is compared exactly as written, so "NAME|int" does not match
                    // "INT" and falls through to the quoted default; Command, by contrast,
                    // upper-cases the type.
                    if (colTypes.Length > 1) type = colTypes[1];

                    switch (type)
                    {
                        case "DATETIME":
                            // DATETIME values are written as quoted text with each single quote
                            // doubled, unlike DATE below, which is wrapped in to_date with a fixed
                            // mask.
                            sql += "'" + vals[j].ToString().Replace("'", "''") + "',";
                            break;
                        case "BIGINT":
                            // The numeric types (BIGINT, MONEY, INT, DECIMAL) go unquoted through
                            // NumericLiteral, so a null or DBNull value becomes NULL instead of
                            // throwing.
                            sql += NumericLiteral(vals[j]) + ",";
                            break;
                        case "TEXT":
                            sql += "'" + vals[j].ToString().Replace("'", "''") + "',";
                            break;
                        case "MONEY":
                            sql += NumericLiteral(vals[j]) + ",";
                            break;
                        case "INT":
                            sql += NumericLiteral(vals[j]) + ",";
                            break;
                        case "DECIMAL":
                            sql += NumericLiteral(vals[j]) + ",";
                            break;
                        case "DATE":
                            // Convert.ToString turns null into an empty string here, whereas the
                            // ToString calls in the other branches throw on a null value; the text
                            // must match the mask, for example "yyyy-mm-dd hh24:mi:ss".
                            sql += "to_date('" + Convert.ToString(vals[j]).Replace("'", "''") + "','yyyy-mm-dd hh24:mi:ss'),";
                            break;
                        default:
                            // Covers STR, any unrecognised type and entries with no '|': the value
                            // is quoted with single quotes doubled, and a null value throws
                            // NullReferenceException.
                            sql += "'" + vals[j].ToString().Replace("'", "''") + "',";
                            break;
                    }
                }
            }
            //去除无效的符号
            sql = sql.TrimEnd(',');
            sql += ")";
            // Recorded before execution, so it holds the statement even if ExecuteNonQuery then
            // fails.
            LastNonSql = sql;

            if (!isP)
            {

                // The literal path opens conn itself; the finally block disposes the command and
                // calls Close whether or not execution succeeds.
                Open();
                //拼装完成 创建Command对象
                OracleCommand cmd = new OracleCommand(sql, conn);
                //执行Sql语句 并返回影响行数
                int result;
                try
                {
                    result = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    Close();
                }
                //返回结果
                return result;

            }
            else
            {
                //调用批量传入方法
                return Command(sql, cols, vals);
            }

        }
        #endregion

        #region Update
        /// <summary>
        /// 更新一条纪录
        /// </summary>
        /// <param name="cols">字段2数组 多个逗号隔开</param>
        /// <param name="vals">字段值数组 多个逗号隔开</param>
        /// <param name="whereStr">判断条件（如：string whereStr="id=" + id;）</param>
        /// <returns></returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr)
        {
            // Defaults to the parameterized path, as Insert does.
            return Update(tableName, cols, vals, whereStr, true);
        }
        /// <summary>
        /// 更新一条纪录
        /// </summary>
        /// <param name="cols">字段2数组 多个逗号隔开</param>
        /// <param name="vals">字段值数组 多个逗号隔开</param>
        /// <param name="whereStr">判断条件（如：string whereStr="id=" + id;）</param>
        /// <returns></returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr, bool isP)
        {

            // Each column becomes "name=value,". For example, {"NAME","AGE|INT"} with isP true
            // gives "UPDATE T set NAME=@NAME,AGE=@AGE".
            string sql = "UPDATE " + tableName + " set ";
            //UPDATE 表名 set 
            for (int i = 0; i < cols.Length; i++)
            {
                // The parameter names match the "@name" entries that Command creates from the same
                // cols array.
                if (isP)
                {
                    //字段名=值,
                    sql = sql + cols[i].Split('|')[0] + "=@" + cols[i].Split('|')[0] + ",";
                }
                else
                {
                    //拆分字段
                    string[] colTypes = cols[i].Split('|');

                    //默认文字类型
                    string type = "STR";
                    //如果手动指定了类型 则使用指定类型
                    if (colTypes.Length > 1) type = colTypes[1];

                    //根据类型拼接SQL语句
                    switch (type)
                    {
                        case "DATETIME":
                            // Update has no DATE case, so a "|DATE" column reaches the default
                            // branch and is written as quoted text, not wrapped in to_date as
                            // Insert does.
                            sql = sql + colTypes[0] + "='" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "BIGINT":
                            // null or DBNull becomes "col=NULL" through NumericLiteral.
                            sql = sql + colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        case "TEXT":
                            sql = sql + colTypes[0] + "='" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "MONEY":
                            sql = sql + colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        case "INT":
                            sql = sql + colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        case "DECIMAL":
                            sql = sql + colTypes[0] + "=" + NumericLiteral(vals[i]) + ",";
                            break;
                        default:
                            // Null values throw NullReferenceException here, as in Insert's
                            // default branch.
                            sql = sql + colTypes[0] + "='" + vals[i].ToString().Replace("'", "''") + "',";

                            break;
                    }
                }
            }


            //去除无效的符号
            sql = sql.TrimEnd(',');
            // whereStr is appended exactly as given; a null or empty whereStr leaves no WHERE
            // clause, so every row in the table is updated.
            if (!string.IsNullOrEmpty(whereStr)) sql = sql + " where " + whereStr;

            if (!isP)
            {

                // The connection is opened only for the literal path; Command opens it itself on
                // the parameterized path.
                Open();
                //创建对象
                OracleCommand cmd = new OracleCommand(sql, conn);
                //执行sql语句 并返回影响行数
                int result;
                try
                {
                    result = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    // Runs after a failure too, and does nothing while a transaction is active.
                    Close();
                }
                //返回结果
                return result;

            }
            else
            {
                // Returns the affected-row count, which Command(sql, cols, vals) parses from the
                // first element of the object array.
                return Command(sql, cols, vals);
            }
        }
        #endregion

        /// <summary>
        /// 将数值转换为SQL数字文本
        /// </summary>
        private static string NumericLiteral(object value)
        {
            // Uses the invariant culture so the decimal separator is always '.', whatever the
            // thread culture: 1234.5m becomes "1234.5", and the string "12.50" becomes "12.50". A
            // value that cannot convert throws before any SQL is built.
            if (value == null || value is DBNull) return "NULL";
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        #region Command
        /// <summary>
        /// 执行一个无返回值的SQL
        /// </summary>
        /// <param name="sql">原生SQL语句</param>
        /// <returns>影响的行数</returns>
        public override int Command(string sql)
        {
            // The connection is opened before the command is created. Close is called in the
            // success path, the catch block and the finally block; repeated calls are harmless
            // because Close checks the connection state.
            Open();
            int value = 0;
            try
            {
                using (OracleCommand cmd = new OracleCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    value = cmd.ExecuteNonQuery();
                    Close();
                }
            }
            catch (Exception ex)
            {
                Close();
                // Rethrows as a plain Exception that carries only the message, so the provider's
                // exception type and stack trace are not passed on.
                throw new Exception(ex.Message.ToString());
            }
            finally
            {
                Close();
            }
            return value;
        }
        /// <summary>
        /// 执行一个无返回值的SQL
        /// </summary>
        /// <param name="sql">参数化的SQL语句</param>
        /// <param name="cls">参数列表</param>
        /// <param name="vas">参数值列表</param>
        /// <returns>影响的行数</returns>
        public override int Command(string sql, string[] cls, object[] vas)
        {
            // When returnCls is null, the four-argument overload always returns a one-element
            // array holding the affected-row count as a string, which is parsed back to an int
            // here.
            return int.Parse(Command(sql, cls, vas, null)[0].ToString());
        }

        /// <summary>
        /// 执行一个SQL 如果有返回值则返回null数组(此方法后期将被放弃!)
        /// </summary>
        /// <param name="sql">参数化的SQL语句</param>
        /// <param name="cls">参数列表</param>
        /// <param name="vas">参数值列表</param>
        /// <param name="returnCls">返回值列表</param>
        /// <returns>object数组 受影响的行数放在第一位</returns>
        public override object[] Command(string sql, string[] cls, object[] vas, string[] returnCls)
        {

            //SQL结果为0
            int value = 0;

            // Decides whether output parameters are read back after execution.
            bool isProc = false;
            //参数长度不一致 不继续执行
            if (cls.Length != vas.Length) throw new Exception("字段与字段值长度不相等");
            //实例化command
            using (OracleCommand cmd = new OracleCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                //update insert delete  查询则是存储过程
                if ((!sql.Trim().ToLower().StartsWith("update")) && (!sql.Trim().ToLower().StartsWith("insert")) && (!sql.Trim().ToLower().StartsWith("delete")))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    isProc = true;
                }

                //拼接全部参数
                for (int i = 0; i < cls.Length; i++)
                {

                    string c = cls[i];
                    // An entry without '|' becomes a Varchar2 parameter named "@" plus the whole
                    // entry.
                    if (c.IndexOf("|") == -1)
                    {
                        cmd.Parameters.Add("@" + c, OracleDbType.Varchar2);
                        cmd.Parameters["@" + c].Value = vas[i];
                        continue;
                    }
                    // Only the first two segments of "name|TYPE" are used; the type is upper-cased
                    // before matching, so "int" and "INT" both map to Int32. DATE is not listed
                    // here and falls to NVarchar2.
                    string colType = c.Split('|')[1];
                    string name = c.Split('|')[0];

                    switch (colType.ToUpper())
                    {
                        case "DATETIME":
                            cmd.Parameters.Add("@" + name, OracleDbType.Date);
                            break;
                        case "BIGINT":
                            cmd.Parameters.Add("@" + name, OracleDbType.Int64);
                            break;
                        case "TEXT":
                            cmd.Parameters.Add("@" + name, OracleDbType.Clob);
                            break;
                        case "MONEY":
                            cmd.Parameters.Add("@" + name, OracleDbType.Decimal);
                            break;
                        case "INT":
                            cmd.Parameters.Add("@" + name, OracleDbType.Int32);
                            break;
                        case "DECIMAL":
                            cmd.Parameters.Add("@" + name, OracleDbType.Decimal);
                            break;
                        case "IMAGE":
                            cmd.Parameters.Add("@" + name, OracleDbType.Blob);
                            break;
                        default:
                            cmd.Parameters.Add("@" + name, OracleDbType.NVarchar2);
                            break;
                    }

                    //当前参数赋值
                    cmd.Parameters["@" + name].Value = vas[i];
                }


                //拼接返回参数
                if (returnCls != null)
                {
                    // Output parameters: an entry without '|' becomes Int32. Only DATETIME,
                    // BIGINT, TEXT, MONEY and IMAGE are mapped, so "x|INT" or "x|DECIMAL" becomes
                    // Varchar2.
                    foreach (string c in returnCls)
                    {
                        if (c.IndexOf("|") == -1)
                        {
                            cmd.Parameters.Add("@" + c, OracleDbType.Int32);
                        }
                        else
                        {
                            string colType = c.Split('|')[1];

                            switch (colType.ToUpper())
                            {
                                case "DATETIME":
                                    cmd.Parameters.Add("@" + c.Split('|')[0], OracleDbType.Date);
                                    break;
                                case "BIGINT":
                                    cmd.Parameters.Add("@" + c.Split('|')[0], OracleDbType.Int64);
                                    break;
                                case "TEXT":
                                    cmd.Parameters.Add("@" + c.Split('|')[0], OracleDbType.Clob);
                                    break;
                                case "MONEY":
                                    cmd.Parameters.Add("@" + c.Split('|')[0], OracleDbType.Decimal);
                                    break;
                                case "IMAGE":
                                    cmd.Parameters.Add("@" + c.Split('|')[0], OracleDbType.Blob);
                                    break;
                                default:
                                    cmd.Parameters.Add("@" + c.Split('|')[0], OracleDbType.Varchar2);
                                    break;
                            }
                        }

                        //方向问题
                        cmd.Parameters["@" + c.Split('|')[0]].Direction = ParameterDirection.Output;
                    }
                }
                //底层操作SQL 保存结果
                try
                {
                    // The connection is opened only once all parameters are built, so an error
                    // while building them does not leave it open.
                    Open();
                    value = cmd.ExecuteNonQuery();
                    Close();
                }
                catch (Exception ex)
                {

                    //抛出异常
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {

                    Close();
                }
                // Output values are read only for stored-procedure calls with a non-empty
                // returnCls. Each value is converted to a string, in returnCls order; a DBNull
                // output becomes "".
                if (isProc && returnCls != null && returnCls.Length > 0)
                {
                    //实例化结果集
                    object[] o = new object[returnCls.Length];
                    for (int i = 0; i < o.Length; i++)
                    {
                        o[i] = cmd.Parameters["@" + returnCls[i].Split('|')[0]].Value.ToString();
                    }

                    return o;
                }
                else
                {
                    // Otherwise the caller gets a single string holding the ExecuteNonQuery
                    // result.
                    return new object[] { value.ToString() };

                }


            }



        }

        #endregion
        #region Search
        /// <summary>
        /// 查询一系列纪录
        /// </summary>
        /// <param name="sql">原生查询语句 如果是调用存储过程则可以不需要Select字样</param>
        /// <param name="cls">参数列表</param>
        /// <param name="vas">参数值列表</param>
        /// <returns>DataSet数据集</returns>
        public override System.Data.DataSet Search(string sql, string[] cls, object[] vas)
        {

            //创建数据集
            System.Data.DataSet ds = new System.Data.DataSet();

            //参数长度不一致 不能继续
            if (cls.Length != vas.Length) throw new Exception("字段与字段值长度不相等");

            //SQL与参数转换
            OracleDataAdapter da = new OracleDataAdapter();
            // The command and the adapter share conn; only the command is disposed by the using
            // block.
            using (OracleCommand cmd = new OracleCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                //如果SQL语句不是已select开始则默认是存储过程
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }
                //增加所有参数
                for (int i = 0; i < cls.Length; i++)
                {
                    // The whole cls entry is used as the parameter name, with no '|' split, and
                    // the provider infers the parameter type from the value.
                    cmd.Parameters.Add("@" + cls[i].ToString(), vas[i]);
                }
                //等待获取查询结果
                try
                {
                    // Opening before Fill keeps the connection open across the fill; Close then
                    // releases it unless a transaction is active.
                    Open();
                    da.SelectCommand = cmd;
                    // The result table is always named "DataList".
                    da.Fill(ds, "DataList");
                    Close();
                }
                catch (Exception ex)
                {
                    //断开
                    Close();
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {
                    Close();
                }
            }
            //返回数据集

            return ds;
        }

        /// <summary>
        /// 查询一系列纪录
        /// </summary>
        /// <param name="sql">原生查询语句 如果是调用存储过程则可以不需要Select字样</param>
        /// <param name="cls">参数列表</param>
        /// <param name="vas">参数值列表</param>
        /// <param name="startIndex">数据起始行</param>
        /// <param name="pageSize">获取行数</param>
        /// <returns>DataSet数据集</returns>
        public override System.Data.DataSet Search(string sql, string[] cls, object[] vas, int startIndex, int pageSize)
        {

            //创建数据集
            System.Data.DataSet ds = new System.Data.DataSet();

            //参数长度不一致 不能继续
            if (cls.Length != vas.Length) throw new Exception("字段与字段值长度不相等");

            //SQL与参数转换
            OracleDataAdapter da = new OracleDataAdapter();
            using (OracleCommand cmd = new OracleCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                //如果SQL语句不是已select开始则默认是存储过程
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }
                //增加所有参数
                for (int i = 0; i < cls.Length; i++)
                {
                    cmd.Parameters.Add("@" + cls[i].ToString(), vas[i]);
                }
                //等待获取查询结果
                try
                {
                    Open();
                    da.SelectCommand = cmd;
                    // Fill reads from the start of the result and skips rows before startIndex on
                    // the client side; startIndex 20 and pageSize 10 keep rows 20 through 29
                    // (zero-based) in the "DataList" table.
                    da.Fill(ds, startIndex, pageSize, "DataList");
                    Close();
                }
                catch (Exception ex)
                {
                    //断开
                    Close();
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {
                    Close();
                }
            }
            //返回数据集

            return ds;
        }

        /// <summary>
        /// 使用非参数化查询语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public override System.Data.DataSet Search(string sql)
        {
            //创建数据集
            System.Data.DataSet ds = new System.Data.DataSet();

            try
            {
                // There is no Open call here: the adapter's Fill opens a closed connection itself
                // and returns it to closed afterwards, while a connection already open for a
                // transaction is left open.
                using (OracleDataAdapter oda = new OracleDataAdapter(sql, conn))
                {
                    oda.Fill(ds, "DataList");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }

            //返回查询到的数据集
            return ds;
        }

        /// <summary>
        /// 使用非参数化查询语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="startIndex">数据起始行</param>
        /// <param name="pageSize">获取行数</param>
        /// <returns></returns>
        public override DataSet Search(string sql, int startIndex, int pageSize)
        {
            //创建数据集
            System.Data.DataSet ds = new System.Data.DataSet();

            try
            {
                using (OracleDataAdapter oda = new OracleDataAdapter(sql, conn))
                {
                    // Uses the same client-side paging as the parameterized overload, reading
                    // without a prior Open.
                    oda.Fill(ds, startIndex, pageSize, "DataList");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message.ToString());
            }

            //返回查询到的数据集
            return ds;
        }
        #endregion


        #region GetRecordCount

        /// <summary>
        /// 获取表的数量(无where条件)
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>该表的总行数</returns>
        public override int GetRecordCount(string sql)
        {

            // Parses the first column of the first row; for example, "select count(*) from T"
            // returning 42 gives 42. With no rows, GetDataRow returns null and the indexer throws
            // NullReferenceException.
            return int.Parse(GetDataRow(sql)[0].ToString());

        }
        /// <summary>
        /// 获取表的数量
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>该表的总行数</returns>
        public override int GetRecordCount(string sql, string[] cols, object[] vals)
        {
            // Goes through Search with parameters, so text that does not start with "select" is
            // run as a stored procedure.
            return int.Parse(GetDataRow(sql, cols, vals)[0].ToString());
        }
        #endregion



        #region TABLE DataRow DataSet
        /// <summary>
        /// 返回结果集
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>Table</returns>
        public override System.Data.DataTable GetDataTable(string sql)
        {
            System.Data.DataSet ds = this.Search(sql);
            // Returns null instead of throwing when Search produced no table.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }
        /// <summary>
        /// 返回结果集
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="startIndex">开始行</param>
        /// <param name="pageSize">数据大小</param>
        /// <returns>Table</returns>
        public override System.Data.DataTable GetDataTable(string sql, int startIndex, int pageSize)
        {
            System.Data.DataSet ds = this.Search(sql, startIndex, pageSize);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }
        /// <summary>
        /// 返回结果集
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="cols">参数数组</param>
        /// <param name="vals">参数值数组</param>
        /// <returns>Table</returns>
        public override System.Data.DataTable GetDataTable(string sql, string[] cols, object[] vals)
        {
            // Unlike the overloads without parameters, this indexes Tables[0] directly, with no
            // null fallback.
            return Search(sql, cols, vals).Tables[0];
        }
        /// <summary>
        /// 返回结果集
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="cols">参数数组</param>
        /// <param name="vals">参数值数组</param>
        /// <param name="startIndex">开始行</param>
        /// <param name="pageSize">数据大小</param>
        /// <returns>Table</returns>
        public override System.Data.DataTable GetDataTable(string sql, string[] cols, object[] vals, int startIndex, int pageSize)
        {
            return Search(sql, cols, vals, startIndex, pageSize).Tables[0];
        }
        /// <summary>
        /// 返回一行纪录
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <returns>DataRow</returns>
        public override System.Data.DataRow GetDataRow(string sql)
        {
            System.Data.DataTable dt = GetDataTable(sql);
            // Returns null when there is no table or the table has no rows, and callers such as
            // GetRecordCount must handle that.
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }
        /// <summary>
        /// 返回一行纪录
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="cols">参数数组</param>
        /// <param name="vals">参数值数组</param>
        /// <returns>DataRow</returns>
        public override System.Data.DataRow GetDataRow(string sql, string[] cols, object[] vals)
        {

            System.Data.DataTable dt = GetDataTable(sql, cols, vals);
            // Same null rule as the overload without parameters.
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;

        }
        #endregion

        #region BulkInsert
        /// <summary>
        /// 批量插入数据（不支持事务）, ORACLE 没有多行 VALUES, 每行执行一条 INSERT
        /// </summary>
        /// <param name="tableName">目标表</param>
        /// <param name="data">数据，数据表的列和目标表的列要一致，列名为字段名(可带 "|类型")</param>
        public override void BulkInsert(string tableName, DataTable data)
        {
            // One INSERT template is built from the DataTable's column names and executed once per
            // row with a new command each time. All rows run on one opened connection; the first
            // failing row stops the loop, and rows before it have already been executed.
            int cols = data.Columns.Count;

            StringBuilder format = new StringBuilder();
            format.AppendFormat("INSERT INTO {0} (", tableName);
            List<string> columnList = new List<string>();
            foreach (DataColumn column in data.Columns)
            {
                // A comma is added before every column except the first. For example, columns
                // "ID|INT" and "NAME" give "INSERT INTO T (ID,NAME) VALUES (@v_ID,@v_NAME)".
                if (columnList.Count > 0) format.Append(",");
                columnList.Add(column.ColumnName);
                format.Append(column.ColumnName.Split('|')[0]);
            }
            format.Append(") VALUES (");
            for (int i = 0; i < cols; i++)
            {
                // The "@v_" prefix here must match the parameter names created inside the row
                // loop.
                format.AppendFormat("@v_{0}", columnList[i].Split('|')[0]);
                if (i < cols - 1) { format.Append(","); }
            }
            format.Append(")");

            try
            {
                Open();
                for (int j = 0; j < data.Rows.Count; j++)
                {
                    // The parameters are rebuilt for each row because a new command is created per
                    // row.
                    using (OracleCommand cmd = new OracleCommand(format.ToString(), conn))
                    {
                        for (int i = 0; i < cols; i++)
                        {
                            string colName = columnList[i].Split('|')[0];
                            // A column without a type defaults to STR, which GetColumnDbType maps
                            // to NVarchar2; upper-casing makes the type case-insensitive.
                            string colType = columnList[i].Split('|').Length <= 1 ? "STR" : columnList[i].Split('|')[1];
                            cmd.Parameters.Add("@v_" + colName, GetColumnDbType(colType.ToUpper()));
                            // Values are read by column index, which matches columnList order
                            // because both come from data.Columns.
                            cmd.Parameters["@v_" + colName].Value = data.Rows[j][i];
                        }
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            finally
            {
                // Runs on success or failure; the connection stays open if a transaction is
                // active.
                Close();
            }
        }

        /// <summary>
        /// Maps an upper-cased type name to an OracleDbType. Unlike Command's switches, it includes
        /// DATE (as Date), and any unknown type becomes NVarchar2.
        /// </summary>
        private static OracleDbType GetColumnDbType(string type)
        {
            switch (type)
            {
                case "DATETIME": return OracleDbType.Date;
                case "DATE": return OracleDbType.Date;
                case "BIGINT": return OracleDbType.Int64;
                case "TEXT": return OracleDbType.Clob;
                case "MONEY": return OracleDbType.Decimal;
                case "INT": return OracleDbType.Int32;
                case "DECIMAL": return OracleDbType.Decimal;
                case "IMAGE": return OracleDbType.Blob;
                default: return OracleDbType.NVarchar2;
            }
        }
        #endregion
    }
}
