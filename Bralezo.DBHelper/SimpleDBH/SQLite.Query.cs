/*
 * Runs statements and queries against SQLite through a new SQLiteCommand per call on the shared
 * conn. Outside a transaction each call opens the connection and closes it in a finally block.
 * While inTransAction is set, the connection is left open and sqlTrans goes on the command, except
 * in BulkInsert, which never attaches it. Parameters are named "@" plus a column name; in Command
 * and BulkInsert that name may carry a "|TYPE" suffix read by GetColumnDbType. Shorter overloads
 * funnel into the four-argument Command and the five-argument Search, and the table, row and count
 * readers are built on Search.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;

namespace Bralezo.DBHelper.SimpleDBH
{
    public partial class SQLite
    {
        #region Command
        /// <summary>
        /// 直接执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>受影响行数</returns>
        public override int Command(string sql)
        {
            // Outside a transaction this call owns the connection: it opens it here and closes it
            // in finally. Inside one the connection is left alone, so it stays open for the
            // transaction's later calls.
            if (!this.inTransAction) this.Open();
            int result = 0;

            try
            {
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    cmd.Connection = this.conn;
                    cmd.CommandText = sql;
                    if (inTransAction) cmd.Transaction = this.sqlTrans;
                    result = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (!this.inTransAction) this.Close();
                // Failures are rethrown as a plain Exception that carries only the message, so the
                // original type and stack trace are lost and callers can only catch Exception.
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
            // Delegates to the four-argument overload, which returns the affected-row count as
            // text in element 0, and parses it back; a result of { "1" } gives 1.
            return int.Parse(this.Command(sql, cls, vas, null)[0].ToString());
        }

        /// <summary>
        /// 执行指定sql语句,vars的值与cls的顺序也必须一致; SQLite没有存储过程和输出参数, 返回受影响行数
        /// </summary>
        /// <param name="sql">SQL</param>
        /// <param name="cls">数据列</param>
        /// <param name="vas">数据值</param>
        /// <param name="returnCls">返回输出的列</param>
        /// <returns>受影响行数</returns>
        public override object[] Command(string sql, string[] cls, object[] vas, string[] returnCls)
        {
            int result = 0;

            // Each cls entry pairs with the vas entry at the same index, so the lengths must
            // match; this is checked before any command is built or the connection opened.
            if (!(cls.Length == vas.Length)) throw new Exception("字段与字段值长度不相等");
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.Connection = conn;
                cmd.CommandText = sql;

                for (int i = 0; i < cls.Length; i++)
                {
                    // A cls entry is either "name" or "name|TYPE". "id|INT" yields parameter @id
                    // with DbType Int64, while "title" has no bar and counts as STR, yielding
                    // @title with DbType String. The SQL must use the same @name placeholders.
                    string colName = cls[i].Split('|')[0];
                    string colType = cls[i].IndexOf("|") == -1 ? "STR" : cls[i].Split('|')[1];
                    SQLiteParameter parameter = new SQLiteParameter("@" + colName, GetColumnDbType(colType.ToUpper()));
                    // A null value is bound as DBNull.Value so it is written as SQL NULL.
                    parameter.Value = vas[i] == null ? DBNull.Value : vas[i];
                    cmd.Parameters.Add(parameter);
                }

                try
                {
                    // The transaction is attached before Open. Outside a transaction the
                    // connection opened here is closed again in finally, even when execution
                    // fails.
                    if (this.inTransAction) cmd.Transaction = this.sqlTrans;
                    if (!this.inTransAction) this.Open();
                    result = cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message.ToString());
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
                // The count goes back as a string in a one-element array, the shape the
                // three-argument overload parses.
                return new object[] { result.ToString() };
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// 根据sql及其条件(cls和vas)返回DataSet
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">字段值</param>
        /// <returns>数据集</returns>
        public override DataSet Search(string sql, string[] cls, object[] vas)
        {
            return this.Search(sql, cls, vas, 0, 0);
        }

        /// <summary>
        /// 根据sql语句及其条件(cls和vas)返回DataSet
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">字段值</param>
        /// <param name="startIndex">索引开始</param>
        /// <param name="pageSize">总共项数, 0表示全部</param>
        /// <returns>数据集</returns>
        public override DataSet Search(string sql, string[] cls, object[] vas, int startIndex, int pageSize)
        {
            DataSet ds = new DataSet();
            SQLiteDataAdapter adapter = new SQLiteDataAdapter();

            if (!(cls.Length == vas.Length)) throw new Exception("字段与字段值长度不相等");
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                cmd.Connection = this.conn;
                cmd.CommandText = sql;
                if (this.inTransAction) cmd.Transaction = this.sqlTrans;

                for (int i = 0; i < cls.Length; i++)
                {
                    // Here the whole cls entry follows "@", with no split on "|", and AddWithValue
                    // infers the type from the value, so an entry such as "id" must match the
                    // placeholder @id exactly.
                    cmd.Parameters.AddWithValue("@" + cls[i].ToString(), vas[i]);
                }

                try
                {
                    if (!this.inTransAction) this.Open();
                    adapter.SelectCommand = cmd;
                    // Fill skips the first startIndex rows and keeps at most pageSize, where 0
                    // means no limit, in a table named DataList. For example, startIndex 1 and
                    // pageSize 1 over three rows keeps only the second. Skipped rows are still
                    // read, because paging happens while filling.
                    adapter.Fill(ds, startIndex, pageSize, "DataList");
                }
                catch (Exception ex)
                {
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
            return this.Search(sql, new string[0], new object[0], 0, 0);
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
            return this.Search(sql, new string[0], new object[0], startIndex, pageSize);
        }
        #endregion

        #region GetRecordCount GetDataTable GetDataRow
        /// <summary>
        /// 根据SQL语句返回行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>行数</returns>
        public override int GetRecordCount(string sql)
        {
            // Reads the first column of the first row as text and parses it, so the SQL must yield
            // an integer first, as SELECT COUNT(*) does. If no row comes back, GetDataRow gives
            // null and indexing it throws.
            return int.Parse(this.GetDataRow(sql)[0].ToString());
        }

        /// <summary>
        /// 根据SQL语句及其字段和参数返回行数
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cols">字段</param>
        /// <param name="vals">参数</param>
        /// <returns>行数</returns>
        public override int GetRecordCount(string sql, string[] cols, object[] vals)
        {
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
            // A statement that produces no result set leaves the DataSet without tables; this
            // overload then returns null instead of throwing.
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
        /// <param name="cols">字段</param>
        /// <param name="vals">字段值</param>
        /// <returns>数据表对象</returns>
        public override DataTable GetDataTable(string sql, string[] cols, object[] vals)
        {
            // Unlike the overloads without parameters, this indexes Tables[0] without checking the
            // table count.
            return this.Search(sql, cols, vals).Tables[0];
        }

        /// <summary>
        /// 带参数的查询, 可以指定起始位置和返回记录数.
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cols">字段</param>
        /// <param name="vals">字段值</param>
        /// <param name="startIndex">起始位置</param>
        /// <param name="pageSize">返回记录数</param>
        /// <returns>数据表对象</returns>
        public override DataTable GetDataTable(string sql, string[] cols, object[] vals, int startIndex, int pageSize)
        {
            return this.Search(sql, cols, vals, startIndex, pageSize).Tables[0];
        }

        /// <summary>
        /// 根据sql返回单条记录
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>数据库记录</returns>
        public override DataRow GetDataRow(string sql)
        {
            DataTable dt = this.GetDataTable(sql);
            // Null when there is no table or no row, so callers must check before indexing.
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }

        /// <summary>
        /// 根据字段及其对应的值返回单条记录
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cols">字段</param>
        /// <param name="vals">字段值</param>
        /// <returns>数据库记录</returns>
        public override DataRow GetDataRow(string sql, string[] cols, object[] vals)
        {
            DataTable dt = this.GetDataTable(sql, cols, vals);
            return dt != null && dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }
        #endregion

        #region BulkInsert
        /// <summary>
        /// 高速批量插入数据（不支持事务）
        /// </summary>
        /// <param name="tableName">目标表</param>
        /// <param name="data">数据，数据表的列和目标表的列要一致，列名为字段名(可带 "|类型")</param>
        public override void BulkInsert(string tableName, DataTable data)
        {
            int cols = data.Columns.Count;

            StringBuilder format = new StringBuilder();
            // Builds one multi-row INSERT whose column list uses each column name up to its first
            // "|".
            format.AppendFormat("INSERT INTO {0} (", tableName);
            List<string> columnList = new List<string>();
            foreach (DataColumn column in data.Columns)
            {
                if (columnList.Count > 0) format.Append(",");
                columnList.Add(column.ColumnName);
                format.Append(column.ColumnName.Split('|')[0]);
            }
            format.Append(") VALUES ");
            List<SQLiteParameter> parameterList = new List<SQLiteParameter>();
            for (int j = 0; j < data.Rows.Count; j++)
            {
                format.Append("(");
                for (int i = 0; i < cols; i++)
                {
                    string colName = columnList[i].Split('|')[0];
                    string colType = columnList[i].Split('|').Length <= 1 ? "STR" : columnList[i].Split('|')[1];
                    // Parameters are numbered by position across the whole table, cols * j + i, so
                    // no two collide. With columns "id|INT" and "title" and two rows, the text
                    // becomes INSERT INTO t (id,title) VALUES
                    // (@v_id_0,@v_title_1),(@v_id_2,@v_title_3);
                    string para = string.Format("@v_{0}_{1}", colName, cols * j + i);
                    SQLiteParameter parameter = new SQLiteParameter(para, GetColumnDbType(colType.ToUpper()));
                    // Values are taken by column index, so their order follows data.Columns, the
                    // same order as the column list above.
                    parameter.Value = data.Rows[j][i];
                    parameterList.Add(parameter);
                    format.Append(para);
                    if (i < cols - 1) { format.Append(","); }
                }
                format.Append("),");
            }
            // Trim(',') drops the comma left after the last row group before the semicolon is
            // added.
            string commandText = format.ToString().Trim(',') + ";";

            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                try
                {
                    cmd.Connection = conn;
                    cmd.CommandText = commandText;
                    foreach (SQLiteParameter p in parameterList)
                    {
                        cmd.Parameters.Add(p);
                    }
                    // Open runs whether or not a transaction is in progress, and sqlTrans is not
                    // attached here. The finally block still closes the connection only outside a
                    // transaction.
                    this.Open();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    if (!this.inTransAction) this.Close();
                }
            }
        }

        /// <summary>
        /// Maps an upper-cased type suffix to a DbType: INT and BIGINT both give Int64, MONEY and
        /// DECIMAL give Decimal, and IMAGE gives Binary. STR, or any name not listed, gives String.
        /// </summary>
        private static DbType GetColumnDbType(string type)
        {
            switch (type)
            {
                case "DATETIME": return DbType.DateTime;
                case "DATE": return DbType.Date;
                case "BIGINT": return DbType.Int64;
                case "MONEY": return DbType.Decimal;
                case "INT": return DbType.Int64;
                case "DECIMAL": return DbType.Decimal;
                case "IMAGE": return DbType.Binary;
                default: return DbType.String;
            }
        }
        #endregion
    }
}
