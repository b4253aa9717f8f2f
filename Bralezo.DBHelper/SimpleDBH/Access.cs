/*
 * Wraps one OleDb connection to run inserts, updates, arbitrary commands and queries, and returns
 * row counts, output parameters, DataSets, DataTables or single rows. Column descriptors take the
 * form "name" or "name|TYPE". The type picks either an OleDbType for a parameter or the quoting
 * used when a value is written straight into the SQL text. Every executing method opens the
 * connection itself and closes it afterwards, unless BeginTransaction has set the shared
 * inTransAction flag. In that case the connection stays open and each command is enlisted in
 * sqlTrans until CommitTransaction or RollbackTransaction. Text starting with insert, update or
 * delete (or select, for Search) runs as plain SQL; any other text is sent as a stored procedure
 * name.
 */
using System;
using System.Data.OleDb;
using System.Data;
using System.Globalization;

namespace Bralezo.DBHelper.SimpleDBH
{
    /// <summary>
    /// Overrides the DBA members; the connection string lives in the inherited CONN_STR, which only
    /// the constructor sets.
    /// </summary>
    public class Access:DBA
    {
        #region 数据库连接属性
        /// <summary>
        /// The single connection shared by every method here; Connection() creates it, and outside
        /// a transaction it is left closed between calls.
        /// </summary>
        public OleDbConnection conn = null;
        #endregion

        #region 事务属性
        /// <summary>
        /// Created by BeginTransaction; it is attached to a command whenever inTransAction is true.
        /// </summary>
        private OleDbTransaction sqlTrans = null;
        /// <summary>
        /// While true, methods neither open nor close conn, so several commands share one open
        /// connection and one transaction.
        /// </summary>
        private bool inTransAction = false;
        #endregion

   
        
        #region 构造函数函数
        public Access(string connectionString)
        {

            // CONN_STR must be set before Connection(), which reads it to build conn.
            CONN_STR = connectionString;
            // Makes construction fail at once if the database cannot be reached.
            Connection();
        }
        #endregion


        #region 初始化连接
        /// <summary>
        /// 初始化连接
        /// </summary>
        protected override void Connection()
        {
            try
            {
                // Opening and then closing at once only checks that the connection string works;
                // later calls reopen on demand.
                conn = new OleDbConnection(CONN_STR);
                conn.Open();
                conn.Close();
            }
            catch (Exception e)
            {
                // The wrapping exception keeps only the message of the original failure, not its
                // type.
                throw new Exception("Can not connection for the database : " + e.Message.ToString());
            }
        }
        #endregion

        #region 重载打开数据库
        /// <summary>
        /// 重载打开数据库
        /// </summary>
        public override void Open()
        {
            // Only a Closed connection is opened, so calling Open twice is harmless; other states
            // are left alone.
            if (conn != null && conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
        }
        #endregion

        #region 关闭连接
        /// <summary>
        /// 关闭连接
        /// </summary>
        public override void Close()
        {
            // Only an Open connection is closed, so the repeated Close calls in the execute
            // methods do nothing after the first.
            if (conn != null && conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }
        #endregion

        #region 开始事务
        /// <summary>
        /// 开始事务
        /// </summary>
        public override void BeginTransaction()
        {
            try
            {
                // OleDbConnection.BeginTransaction needs an open connection; it then stays open
                // because later calls see inTransAction and skip Close.
                this.Open();
                sqlTrans = conn.BeginTransaction();
                // Set only after the transaction exists, so a failed BeginTransaction leaves the
                // flag false.
                inTransAction = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region 提交事务
        /// <summary>
        /// 提交事务
        /// </summary>
        public override void CommitTransaction()
        {
            try
            {
                // Without an active transaction this does nothing. Neither commit nor rollback
                // closes conn, so Close must be called afterwards.
                if (inTransAction)
                {
                    sqlTrans.Commit();
                    // If Commit throws, the flag stays true, so RollbackTransaction can still run.
                    inTransAction = false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        #region 事务回滚
        /// <summary>
        /// 事务回滚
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
                // Cleared even when Rollback fails, so later calls go back to opening and closing
                // the connection themselves.
                inTransAction = false;
                throw;
            }
        }
        #endregion

      

        #region 重载 Insert 使用Prepare
        /// <summary>
        /// 重载 Insert 使用Prepare
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <param name="cols">字段数组</param>
        /// <param name="vals">参数数组</param>
        /// <returns></returns>
        public override int Insert(string tableName, string[] cols, object[] vals)
        {
            // Defaults to the parameterized path.
            return Insert(tableName, cols, vals, true);
        }
        #endregion

        #region 重载 Insert 灵活使用 Prepare
        /// <summary>
        /// 重载 Insert 灵活使用 Prepare
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <param name="cols">字段数组</param>
        /// <param name="vals">参数数组</param>
        /// <param name="isP">是否使用Prepare</param>
        /// <returns></returns>
        public override int Insert(string tableName, string[] cols, object[] vals, bool isP)
        {
            // Example: with cols {"Id|INT","Name"} and vals {5,"O'Neil"}, isP true builds INSERT
            // INTO T (Id,Name) values (@Id,@Name). With isP false it builds INSERT INTO T
            // (Id,Name) values (5,N'O''Neil').
            string sql = "INSERT INTO " + tableName + " (";//定义SQL语句
            //生成带有参数的SQL语句，字段与参数一一对应
            foreach (string col in cols)
            {
                // Only the part before '|' is the column name; the type suffix never reaches the
                // SQL.
                sql += col.Split('|')[0] + ",";
            }
            // TrimEnd removes the trailing comma the loop leaves behind.
            sql = sql.TrimEnd(',') + ") values (";
            for (int i = 0; i < cols.Length; i++)
            {
                if (isP)
                {
                    // Command adds its parameters in this same cols order. That order matters
                    // because OleDb binds parameters by position rather than by name.
                    sql += "@" + cols[i].Split('|')[0] + ",";

                }
                else
                {
                    //将值格式化成字符串拼成SQL语句，为了提高效率，尽量使用Prepare
                    string[] colTypes = cols[i].Split('|');
                    // A descriptor without '|' is treated as a string. The switch below is
                    // case-sensitive, so "int" falls to the default quoted string.
                    string type = "STR";
                    if (colTypes.Length > 1)
                        type = colTypes[1];

                    switch (type)
                    {
                        case "DATETIME":
                            // Dates are written as the value's ToString() text inside quotes.
                            sql += "N'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "BIGINT":
                            // Numeric types go through NumericLiteral, which writes NULL for null
                            // or DBNull; the quoted branches call ToString() and throw on a null
                            // value. BIGINT and INT are forced to whole numbers, while MONEY and
                            // DECIMAL keep fractions.
                            sql += NumericLiteral(vals[i], true) + ",";
                            break;
                        case "TEXT":
                            sql += "N'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "MONEY":
                            sql += NumericLiteral(vals[i], false) + ",";
                            break;
                        case "INT":
                            sql += NumericLiteral(vals[i], true) + ",";
                            break;
                        case "DECIMAL":
                            sql += NumericLiteral(vals[i], false) + ",";
                            break;
                        default:
                            // Doubling single quotes keeps a value such as O'Neil inside its
                            // literal.
                            sql += "N'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                    }
                }
            }
            sql = sql.TrimEnd(',');
            sql += ")";
            // The inline statement runs here. The placeholder statement is handed to Command,
            // which builds typed parameters from the same cols.
            if (!isP)
            {
                //判断是否使用事务，开启数据库
                if (!inTransAction)
                    Open();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                if (inTransAction)
                    cmd.Transaction = sqlTrans;
                int result;
                try
                {
                    result = cmd.ExecuteNonQuery();
                }
                finally
                {
                    // The finally block closes the connection even when ExecuteNonQuery throws.
                    cmd.Dispose();
                    if (!inTransAction)//如果不使用事务，则关闭数据库
                        Close();
                }
                return result;
            }
            else
            {
                //参考重载方法 Command
                return Command(sql, cols, vals);
            }
        }
        #endregion

        #region 重载 Update 默认使用Prepare
        /// <summary>
        /// 重载 Update 默认使用Prepare
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <param name="cols">字段数组</param>
        /// <param name="vals">参数数组</param>
        /// <param name="whereStr">条件字符串</param>
        /// <returns></returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr)
        {
            // Defaults to the parameterized path.
            return Update(tableName, cols, vals, whereStr, true);
        }
        #endregion

        #region 重载Update 灵活使用Prepare
        /// <summary>
        /// 重载灵活使用Prepare
        /// </summary>
        /// <param name="tableName">表名称</param>
        /// <param name="cols">字段数组</param>
        /// <param name="vals">参数数组</param>
        /// <param name="whereStr">条件字符串</param>
        /// <param name="isP">是否使用Prepare</param>
        /// <returns></returns>
        public override int Update(string tableName, string[] cols, object[] vals, string whereStr, bool isP)
        {
            //参考 Insert方法
            string sql = "UPDATE " + tableName + " set ";
            // Example: with cols {"Name","Age|INT"}, vals {"Ann",30} and whereStr "Id=3", isP true
            // gives UPDATE T set Name=@Name,Age=@Age where Id=3. isP false gives UPDATE T set
            // Name=N'Ann',Age=30 where Id=3.
            for (int i = 0; i < cols.Length; i++)
            {
                if (isP)
                {
                    sql += cols[i].Split('|')[0] + "=@" + cols[i].Split('|')[0] + ",";

                }
                else
                {
                    // Same type rules as Insert: a missing suffix means string, and type names
                    // must be upper case to match.
                    string[] colTypes = cols[i].Split('|');
                    string type = "STR";
                    if (colTypes.Length > 1)
                        type = colTypes[1];

                    switch (type)
                    {
                        case "DATETIME":
                            sql += colTypes[0] + "=N'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "BIGINT":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i], true) + ",";
                            break;
                        case "TEXT":
                            sql += colTypes[0] + "=N'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                        case "MONEY":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i], false) + ",";
                            break;
                        case "INT":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i], true) + ",";
                            break;
                        case "DECIMAL":
                            sql += colTypes[0] + "=" + NumericLiteral(vals[i], false) + ",";
                            break;
                        default:
                            sql += colTypes[0] + "=N'" + vals[i].ToString().Replace("'", "''") + "',";
                            break;
                    }
                }
            }
            sql = sql.TrimEnd(',');
            // whereStr is appended as raw SQL text; null or empty means no WHERE clause, so every
            // row in the table is updated.
            if (!string.IsNullOrEmpty(whereStr)) sql += " where " + whereStr;
            if (!isP)
            {
                // Same open/close rule as Insert: skipped inside a transaction and done around the
                // single statement otherwise.
                if (!inTransAction)
                    Open();
                OleDbCommand cmd = new OleDbCommand(sql, conn);
                if (inTransAction)
                    cmd.Transaction = sqlTrans;
                int result;
                try
                {
                    result = cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                    if (!inTransAction)
                        Close();
                }
                return result;
            }
            else
            {
                // Command sees the leading UPDATE and runs the text as plain SQL with one
                // parameter per cols entry.
                return Command(sql, cols, vals);
            }
        }
        #endregion

        /// <summary>
        /// 将数值格式化为SQL数值字面量
        /// </summary>
        private static string NumericLiteral(object value, bool integral)
        {
            // Null and DBNull become the SQL keyword NULL rather than a quoted value.
            if (value == null || value == DBNull.Value)
                return "NULL";
            // The invariant culture keeps '.' as the decimal point, so 1234.5 is written as
            // "1234.5" even where the current culture uses a comma.
            IFormatProvider inv = CultureInfo.InvariantCulture;
            // Convert.ToInt64 rounds a double or decimal to even (2.5 becomes 2, 3.5 becomes 4)
            // and throws for non-numeric or out-of-range input. Convert.ToDecimal keeps the
            // fraction.
            return integral
                ? Convert.ToInt64(value, inv).ToString(inv)
                : Convert.ToDecimal(value, inv).ToString(inv);
        }

        #region 执行SQL语句，返回Int类型代表影响行数
        /// <summary>
        /// 执行SQL语句，返回Int类型代表影响行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public override int Command(string sql)
        {
            // Outside a transaction each call opens and closes the connection around the one
            // statement.
            if (!inTransAction)
                Open();
            int result = 0;
            try
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandText = sql;
                    // A command on a connection with a pending transaction must carry that
                    // transaction, so it is attached whenever one is active.
                    if (inTransAction)
                        cmd.Transaction = sqlTrans;
                    result = cmd.ExecuteNonQuery();
                    // Close may run here, in catch and in finally; only the first call has an
                    // effect because Close checks the state.
                    if (!inTransAction)
                        Close();
                }
            }
            catch (Exception e)
            {
                if (!inTransAction)
                    Close();
                // Callers receive a plain Exception carrying only the message, not the provider's
                // own exception type.
                throw new Exception(e.Message.ToString());
            }
            finally
            {
                if (!inTransAction)
                    Close();
            }
            return result;
        }
        #endregion

        #region 使用预操作 执行SQL语句
        /// <summary>
        /// 使用预操作 执行SQL语句
        /// 以字段名=字段名|类型格式为例
        /// 下例在数据库Search进行应用示范
        /// 如果数据库执行出现问题，将会抛出单个异常
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段名=字段名|类型(类型默认为STR类型，如果使用DATETIME类型则用DATETIME)</param>
        /// <param name="vas">字段值</param>
        /// <returns></returns>
        public override int Command(string sql, string[] cls, object[] vas)
        {
            // Passes no output names, so the four-argument Command returns the affected-row count
            // as a string in element 0, which is parsed back to int.
            return int.Parse(Command(sql, cls, vas, null)[0].ToString());
        }
        #endregion

        #region 使用预操作 执行SQL，并且返回除一些输出参数
        /// <summary>
        /// 使用预操作 执行SQL，并且返回除一些输出参数
        /// 如果数据库执行出现问题，将会抛出单个异常
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段名=字段名|类型(除了这里的外其他参考Search方法)</param>
        /// <param name="vas">字段值</param>
        /// <param name="returnCls">要返回的字段数组 如Count</param>
        /// <returns></returns>
        public override object[] Command(string sql, string[] cls, object[] vas, string[] returnCls)
        {
            int result = 0;
            // Each descriptor in cls needs a value at the same index.
            if (cls.Length != vas.Length)
                throw new Exception("字段与字段值长度不相等");
            using (OleDbCommand cmd = new OleDbCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                bool isProc = false;
                // Only text beginning with update, insert or delete (after trimming, in any case)
                // runs as SQL. Any other text, a SELECT included, is sent as a stored procedure
                // name.
                if (!(sql.Trim().ToLower().StartsWith("update")
                    || sql.Trim().ToLower().StartsWith("insert")
                    || sql.Trim().ToLower().StartsWith("delete")))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // isProc decides later whether output parameters are read back.
                    isProc = true;
                }

                for (int i = 0; i < cls.Length; i++)
                {
                    string cl = cls[i];
                    // A plain name becomes a VarChar parameter named "@" plus the name.
                    if (cl.IndexOf("|") == -1)
                    {
                        cmd.Parameters.Add("@" + cl, OleDbType.VarChar);
                        cmd.Parameters["@" + cl].Value = vas[i];
                    }
                    else
                    {
                        string type = cl.Split('|')[1];
                        string cln = cl.Split('|')[0];
                        // The suffix is matched case-insensitively here, unlike the inline path of
                        // Insert and Update. MONEY and DECIMAL map to Decimal, TEXT to WChar,
                        // IMAGE to VarBinary, and unknown names to VarChar.
                        switch (type.ToUpper())
                        {
                            case "DATETIME":
                                cmd.Parameters.Add("@" + cln, OleDbType.DBTimeStamp);
                                break;
                            case "BIGINT":
                                cmd.Parameters.Add("@" + cln, OleDbType.BigInt);
                                break;
                            case "TEXT":
                                cmd.Parameters.Add("@" + cln, OleDbType.WChar);
                                break;
                            case "MONEY":
                                cmd.Parameters.Add("@" + cln, OleDbType.Decimal);
                                break;
                            case "INT":
                                cmd.Parameters.Add("@" + cln, OleDbType.Integer);
                                break;
                            case "DECIMAL":
                                cmd.Parameters.Add("@" + cln, OleDbType.Decimal);
                                break;
                            case "IMAGE":
                                cmd.Parameters.Add("@" + cln, OleDbType.VarBinary);
                                break;
                            default:
                                cmd.Parameters.Add("@" + cln, OleDbType.VarChar);
                                break;
                        }
                        cmd.Parameters["@" + cln].Value = vas[i];
                    }
                }
                // Output parameters are appended after all the input ones.
                if (returnCls != null)
                {
                    foreach (string cl in returnCls)
                    {
                        if (cl.IndexOf("|") == -1)
                        {
                            // An output name without a suffix is typed Integer, as for a count.
                            cmd.Parameters.Add("@" + cl, OleDbType.Integer);
                        }
                        else
                        {
                            string type = cl.Split('|')[1];
                            // This list has no INT or DECIMAL case, so those suffixes map to
                            // VarChar here.
                            switch (type.ToUpper())
                            {
                                case "DATETIME":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], OleDbType.DBTimeStamp);
                                    break;
                                case "BIGINT":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], OleDbType.BigInt);
                                    break;
                                case "TEXT":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], OleDbType.WChar);
                                    break;
                                case "MONEY":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], OleDbType.Decimal);
                                    break;
                                case "IMAGE":
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], OleDbType.VarBinary);
                                    break;
                                default:
                                    cmd.Parameters.Add("@" + cl.Split('|')[0], OleDbType.VarChar);
                                    break;
                            }
                        }
                        // Each returnCls entry is marked Output once its type has been chosen.
                        cmd.Parameters["@" + cl.Split('|')[0]].Direction = ParameterDirection.Output;
                    }
                }
                try
                {
                    // The transaction is attached before the connection is opened; both steps
                    // depend only on inTransAction.
                    if (inTransAction)
                        cmd.Transaction = sqlTrans;
                    if (!inTransAction)
                        Open();
                    // For SQL text this is the affected-row count; it is also the fallback return
                    // value.
                    result = cmd.ExecuteNonQuery();
                    if (!inTransAction)
                        Close();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message.ToString());
                }
                finally
                {
                    if (!inTransAction)
                        Close();
                }
                // Output values are read only for stored procedures with requested names. An
                // INSERT, UPDATE or DELETE always gets back the affected-row count, such as { "3"
                // } for three rows, even when returnCls was given.
                if (isProc && returnCls != null && returnCls.Length > 0)
                {
                    object[] vs = new object[returnCls.Length];
                    for (int i = 0; i < vs.Length; i++)
                    {
                        // Each output value is returned as a string, in returnCls order; a DBNull
                        // output becomes an empty string.
                        vs[i] = cmd.Parameters["@" + returnCls[i].Split('|')[0]].Value.ToString();
                    }
                    return vs;
                }
                else
                {
                    return new object[] { result.ToString() };
                }
            }
        }
        #endregion

        #region 检索数据库返回DataSet
        /// <summary>
        /// 检索数据库返回DataSet
        /// </summary>
        /// <param name="sql">存储过程名或者SQL语句</param>
        /// <param name="cls">存储过程参数(不考虑类型默认为STR)</param>
        /// <param name="vas">参数值</param>
        /// <returns></returns>
        public override DataSet Search(string sql, string[] cls, object[] vas)
        {
            DataSet set = new DataSet();
            // Each name in cls needs a value at the same index.
            if (cls.Length != vas.Length)
                throw new Exception("字段与字段值长度不相等");
            //检索使用填充器，可能执行SQL语句无参数
            OleDbDataAdapter sa = new OleDbDataAdapter();
            // cmd becomes the adapter's SelectCommand, so the parameters and transaction set on it
            // apply to the fill.
            using (OleDbCommand cmd = new OleDbCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                // Only text starting with select runs as SQL; any other text is treated as a
                // stored procedure name.
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }
                if (inTransAction)
                    cmd.Transaction = sqlTrans;
                for (int i = 0; i < cls.Length; i++)
                {
                    // Names in cls are used whole, so a "|TYPE" suffix is not parsed here; the
                    // OleDb type is inferred from each value.
                    cmd.Parameters.Add("@" + cls[i].ToString(), vas[i]);
                }
                try
                {
                    if (!inTransAction)
                        Open();
                    sa.SelectCommand = cmd;
                    // Results go into a table named DataList; a procedure returning several result
                    // sets adds DataList1, DataList2 and so on.
                    sa.Fill(set, "DataList");
                    if (!inTransAction)
                        Close();
                }
                catch (Exception e)
                {
                    if (!inTransAction)
                        Close();
                    throw new Exception(e.Message.ToString());
                }
                finally
                {
                    if (!inTransAction)
                        Close();
                }
            }
            return set;
        }

        /// <summary>
        /// 检索数据库返回DataSet
        /// </summary>
        /// <param name="sql">存储过程名或者SQL语句</param>
        /// <param name="cls">存储过程参数(不考虑类型默认为STR)</param>
        /// <param name="vas">参数值</param>
        /// <param name="startIndex">开始</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override DataSet Search(string sql, string[] cls, object[] vas, int startIndex, int pageSize)
        {
            DataSet set = new DataSet();
            if (cls.Length != vas.Length)
                throw new Exception("字段与字段值长度不相等");
            OleDbDataAdapter sa = new OleDbDataAdapter();
            using (OleDbCommand cmd = new OleDbCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;
                if (inTransAction)
                    cmd.Transaction = sqlTrans;
                // Same select-or-procedure rule as the unpaged overload.
                if (!sql.Trim().ToLower().StartsWith("select"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }
                for (int i = 0; i < cls.Length; i++)
                {
                    cmd.Parameters.Add("@" + cls[i].ToString(), vas[i]);
                }
                try
                {
                    if (!inTransAction)
                        Open();
                    sa.SelectCommand = cmd;
                    // startIndex is the zero-based first row to keep and pageSize the most rows
                    // kept, so 20 and 10 return rows 20 to 29. The skipped rows are still read
                    // from the provider, so later pages cost more; a pageSize of 0 keeps every row
                    // from startIndex on.
                    sa.Fill(set, startIndex, pageSize, "DataList");
                    if (!inTransAction)
                        Close();
                }
                catch (Exception e)
                {
                    if (!inTransAction)
                        Close();
                    throw new Exception(e.Message.ToString());
                }
                finally
                {
                    if (!inTransAction)
                        Close();
                }
            }
            return set;
        }



        /// <summary>
        /// 检索数据库返回DataSet
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public override DataSet Search(string sql)
        {
            DataSet set = new DataSet();
            try
            {
                // The command the adapter builds from sql is replaced below by one that can carry
                // sqlTrans.
                using (OleDbDataAdapter sa = new OleDbDataAdapter(sql, conn))
                {
                    if (!inTransAction)
                        Open();
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.CommandText = sql;
                    cmd.Connection = conn;
                    // Inside a transaction the query must carry sqlTrans to run on the shared open
                    // connection.
                    cmd.Transaction = sqlTrans;
                    sa.SelectCommand = cmd;
                    sa.Fill(set, "DataList");
                    if (!inTransAction)
                        Close();
                }
            }
            catch (Exception e)
            {
                // There is no finally here: the success path closes inside the using block, and
                // this catch closes on failure.
                if (!inTransAction)
                    Close();
                throw new Exception(e.Message.ToString());
            }
            return set;
        }
        /// <summary>
        /// 检索数据库返回DataSet
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="startIndex">开始位置</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override DataSet Search(string sql, int startIndex, int pageSize)
        {
            DataSet set = new DataSet();
            try
            {
                using (OleDbDataAdapter sa = new OleDbDataAdapter(sql, conn))
                {
                    if (!inTransAction)
                        Open();
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.CommandText = sql;
                    cmd.Connection = conn;
                    cmd.Transaction = sqlTrans;
                    sa.SelectCommand = cmd;
                    // Same paging as the parameterized overload: startIndex is zero-based and at
                    // most pageSize rows are kept.
                    sa.Fill(set, startIndex, pageSize, "DataList");
                    if (!inTransAction)
                        Close();
                }
            }
            catch (Exception e)
            {
                if (!inTransAction)
                    Close();
                throw new Exception(e.Message.ToString());
            }
            return set;
        }
        #endregion

        #region 返回查询到的数量
        /// <summary>
        /// 返回查询到的数量
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public override int GetRecordCount(string sql)
        {
            // Reads the first column of the first row, such as the result of SELECT COUNT(*) FROM
            // T. An empty result makes GetDataRow return null, which then throws on indexing, and
            // a non-integer value makes int.Parse throw.
            return int.Parse(GetDataRow(sql)[0].ToString());
        } 
        #endregion


        #region 返回查询到的数量 使用过程
        /// <summary>
        /// 返回查询到的数量 使用过程
        /// </summary>
        /// <param name="sql">统计程序名 例如：GetTableCount</param>
        /// <param name="cols">参数</param>
        /// <param name="vals">值</param>
        /// <returns></returns>
        public override int GetRecordCount(string sql, string[] cols, object[] vals)
        {
            // Runs through the parameterized Search, so a name not starting with select is called
            // as a stored procedure; the same first-row, first-column rule applies.
            return int.Parse(GetDataRow(sql, cols, vals)[0].ToString());
        } 
        #endregion

        #region 返回一个DataTable
        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql)
        {
            DataSet ds = Search(sql);
            // Returns null when the query produced no table.
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="startIndex">开始行</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql, int startIndex, int pageSize)
        {
            DataSet ds = Search(sql, startIndex, pageSize);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql">存储过程名</param>
        /// <param name="cols">存储过程参数(参考search)</param>
        /// <param name="vals">参数值</param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql, string[] cols, object[] vals)
        {
            // Indexes Tables[0] without the check the plain-SQL overloads make, so a call that
            // fills no table throws.
            return Search(sql, cols, vals).Tables[0];
        }

        /// <summary>
        /// 返回一个DataTable
        /// </summary>
        /// <param name="sql">存储过程名</param>
        /// <param name="cols">存储过程参数(参考search)</param>
        /// <param name="vals">参数值</param>
        /// <param name="startIndex">开始行</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override DataTable GetDataTable(string sql, string[] cols, object[] vals, int startIndex, int pageSize)
        {
            // Same as the unpaged overload, limited to pageSize rows starting at zero-based
            // startIndex.
            return Search(sql, cols, vals, startIndex, pageSize).Tables[0];
        } 
        #endregion

        #region 返回一行数据表格
        /// <summary>
        /// 返回一行数据表格
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns></returns>
        public override DataRow GetDataRow(string sql)
        {
            DataTable dt = GetDataTable(sql);
            // A null result covers both no table and an empty table, so callers must check it
            // before indexing.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// 返回一行数据表格
        /// </summary>
        /// <param name="sql">存储过程名</param>
        /// <param name="cols">存储过程参数(参考search)</param>
        /// <param name="vals">参数值</param>
        /// <returns></returns>
        public override DataRow GetDataRow(string sql, string[] cols, object[] vals)
        {
            // This GetDataTable throws rather than returning null when no table exists, so the
            // null test only matters for an empty table.
            DataTable dt = GetDataTable(sql, cols, vals);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region 批量插入数据
        /// <summary>
        /// 批量插入数据（不支持事务）, 每行调用一次 Insert
        /// </summary>
        /// <param name="tableName">目标表</param>
        /// <param name="data">数据，数据表的列和目标表的列要一致，列名为字段名(可带 "|类型")</param>
        public override void BulkInsert(string tableName, DataTable data)
        {
            // Column names double as descriptors, so a DataTable column named "Price|MONEY" gives
            // its parameter the Decimal type.
            string[] cols = new string[data.Columns.Count];
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = data.Columns[i].ColumnName;
            }
            // Each row becomes its own prepared INSERT. Outside a transaction the connection opens
            // and closes once per row, and an empty table runs nothing.
            foreach (DataRow row in data.Rows)
            {
                // ItemArray follows column order, matching cols; empty cells arrive as DBNull.
                Insert(tableName, cols, row.ItemArray);
            }
        }
        #endregion

    }
}
