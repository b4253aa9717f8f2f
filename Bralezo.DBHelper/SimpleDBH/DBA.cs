using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;

namespace Bralezo.DBHelper.SimpleDBH
{
    /// <summary>
    /// Database Access 基类，各数据库处理类继承该类
    /// </summary>
    public abstract class DBA : IDisposable
    {
        protected string CONN_STR = null;//链接字符串

        /// <summary>
        /// 数据类型表"`VARCHAR`", "`INT`", "`BIGINT`" ,"`DATETIME`", "`TEXT`"
        /// </summary>
        protected Dictionary<DbType, object> DICT_LANG2SQL_TYPE = new Dictionary<DbType, object>();

        /// <summary>
        /// 初始化数据库连接
        /// </summary>
        protected abstract void Connection();

        /// <summary>
        /// 打开数据库连接
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// 事务开始
        /// </summary>
        public abstract void BeginTransaction();

        /// <summary>
        /// 事务提交
        /// </summary>
        public abstract void CommitTransaction();

        /// <summary>
        /// 事务回滚
        /// </summary>
        public abstract void RollbackTransaction();

        /// <summary>
        /// 插入一条数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cls">字段值，字段请以 "字段名|数据类型" 格式输入: 如 "name|STR"</param>
        /// <param name="vals">字段值</param>
        /// <returns>影响行数</returns>
        public abstract int Insert(string tableName, string[] cols, object[] vals);

        /// <summary>
        /// 插入一条数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cls">字段值，字段请以 "字段名|数据类型" 格式输入: 如 "name|STR"</param>
        /// <param name="vals">字段值</param>
        /// <param name="isP">是否使用SQL参数化</param>
        /// <returns>影响行数</returns>
        public abstract int Insert(string tableName, string[] cols, object[] vals, bool isP);

        /// <summary>
        /// 高速批量插入数据（不支持事务）
        /// </summary>
        /// <param name="tableName">目标表</param>
        /// <param name="data">数据，数据表的列和目标表的列要一致，列名为字段名</param>
        public abstract void BulkInsert(string tableName, DataTable data);

        /// <summary>
        /// 更新一条数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cls">字段，请以 "字段名|数据类型" 格式输入: 如 "name|STR"</param>
        /// <param name="vals">字段值</param>
        /// <param name="wStr">SQL WHERE 条件</param>
        /// <returns>影响行数</returns>
        public abstract int Update(string tableName, string[] cols, object[] vals, string whereStr);

        /// <summary>
        /// 更新一条数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="cls">字段，请以 "字段名|数据类型" 格式输入: 如 "name|STR"</param>
        /// <param name="vals">字段值</param>
        /// <param name="wStr">SQL WHERE 条件</param>
        /// <param name="isP">是否使用SQL参数化</param>
        /// <returns>影响行数</returns>
        public abstract int Update(string tableName, string[] cols, object[] vals, string whereStr, bool isP);

        /// <summary>
        /// 直接执行SQL语句，不返回结果
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>影响行数</returns>
        public abstract int Command(string sql);

        /// <summary>
        /// 使用 SQL 参数执行 SQL 语句, 返回影响行数
        /// </summary>
        /// <param name="sql">SQL 语句</param>
        /// <param name="cols">要使用的列</param>
        /// <param name="vals">要使用的列的值</param>
        /// <returns>SQL影响行数</returns>
        public abstract int Command(string sql, string[] cols, object[] vals);

        /// <summary>
        /// 使用 SQL 参数执行 SQL 语句, 并返回结果集
        /// </summary>
        /// <param name="sql">SQL 语句</param>
        /// <param name="cols">要执行的数据库列</param>
        /// <param name="vals">数据列对应的值</param>
        /// <param name="returnCls">需要返回的列</param>
        /// <returns>返回指定列的字符串数组</returns>
        public abstract object[] Command(string sql, string[] cols, object[] vals, string[] returnCls);

        /// <summary>
        /// 带参数的查询, 其中cols和vals是相对应的, 跟列名相对应的变量值, 以"@"加列名的格式表示.
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">字段值</param>
        /// <returns>返回数据集</returns>
        public abstract DataSet Search(string sql, string[] cols, object[] vals);

        /// <summary>
        /// 带参数的查询, 其中cols和vals是相对应的, 跟列名相对应的变量值, 以"@"加列名的格式表示.
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="cls">请插入的字段</param>
        /// <param name="vas">请插入的字段的对应的值</param>
        /// <param name="startIndex">查询的起始行, 0表示从第一行开始查询</param>
        /// <param name="pageSize">返回的最大行数量</param>
        /// <returns>返回数据集</returns>
        public abstract DataSet Search(string sql, string[] cols, object[] vals, int startIndex, int pageSize);

        /// <summary>
        /// 不带参数的查询
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <returns>返回数据集</returns>
        public abstract DataSet Search(string sql);

        /// <summary>
        /// 不带参数的查询
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="startIndex">查询的起始行, 0表示从第一行开始查询</param>
        /// <param name="pageSize">返回的最大行数量</param>
        /// <returns>返回数据集</returns>
        public abstract DataSet Search(string sql, int startIndex, int pageSize);

        /// <summary>
        /// 返回记录数
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>记录数</returns>
        public abstract int GetRecordCount(string sql);

        /// <summary>
        /// 返回记录数
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <param name="cls">字段</param>
        /// <param name="vas">字段值</param>
        /// <returns>记录数</returns>
        public abstract int GetRecordCount(string sql, string[] cols, object[] vals);

        /// <summary>
        /// 执行SQL语句, 返回数据表
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>数据表对象</returns>
        public abstract DataTable GetDataTable(string sql);

        /// <summary>
        /// 执行SQL语句, 返回数据表
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>数据表对象</returns>
        public abstract DataTable GetDataTable(string sql, string[] cols, object[] vals);

        /// <summary>
        /// 分页取获得数据
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="startIndex">查询的起始行, 0表示从第一行开始查询</param>
        /// <param name="pageSize">返回的最大行数量</param>
        /// <returns>数据表对象</returns>
        public abstract DataTable GetDataTable(string sql, int startIndex, int pageSize);

        /// <summary>
        /// 分页取获得数据
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="cls">请插入的字段</param>
        /// <param name="vas">请插入的字段的对应的值</param>
        /// <param name="startIndex">查询的起始行, 0表示从第一行开始查询</param>
        /// <param name="pageSize">返回的最大行数量</param>
        /// <returns>数据表对象</returns>
        public abstract DataTable GetDataTable(string sql, string[] cols, object[] vals, int startIndex, int pageSize);

        /// <summary>
        /// 根据sql返回单条记录，可以同断 DataSet.Tables[0].Rows.Count 是否存在记录
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>数据库记录</returns>
        public abstract DataRow GetDataRow(string sql);

        /// <summary>
        /// 根据字段及其对应的值返回单条记录，可以同断 DataSet.Tables[0].Rows.Count 是否存在记录
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <param name="cols">字段</param>
        /// <param name="vals">字段值</param>
        /// <returns>数据库记录</returns>
        public abstract DataRow GetDataRow(string sql, string[] cols, object[] vals);

        /// <summary>
        /// 根据数据库类型返回DBA实现类
        /// </summary>
        /// <param name="databaseType">数据库类型</param>
        /// <returns>DBA实现类</returns>
        public static DBA GetDatabaseInstance(DatabaseType databaseType, string connectionString)
        {
            DBA dba = null;
            switch (databaseType)
            {
                case DatabaseType.MSSQL:
                    dba = new SqlServer(connectionString);
                    break;
                case DatabaseType.ORACLE:
                    dba = new Oracle(connectionString);
                    break;
                case DatabaseType.MYSQL:
                    dba = new MySQL(connectionString);
                    break;
                case DatabaseType.ACCESS:
                    dba = new Access(connectionString);
                    break;
            }
            return dba;
        }

        /// <summary>
        /// 获取数据表中的指定行
        /// </summary>
        /// <param name="table">数据表(表结构)</param>
        /// <param name="rows">数据行集合</param>
        /// <param name="top">获取上下限制</param>
        /// <param name="random">是否随机</param>
        /// <returns>返回结果</returns>
        public DataTable FilteData(DataTable table, DataRow[] rows, int top, bool random)
        {
            if (rows.Length == 0) return table;

            if (top < 0) top = 0;
            if (top > rows.Length) top = rows.Length;
            if (random)
            {
                int[] indexes = RandomNumbers(top, 0, rows.Length - 1);
                if (indexes != null)
                {
                    for (int i = 0; i < indexes.Length; i++)
                    {
                        table.ImportRow(rows[indexes[i]]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < rows.Length; i++)
                {
                    if (i < top)
                    {
                        table.ImportRow(rows[i]);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// 生成minValuer和maxValue之间的指定个(num)数的伪随机整数
        /// </summary>
        /// <param name="num">生成数</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <returns></returns>
        public int[] RandomNumbers(int num, int minValue, int maxValue)
        {
            if (num <= 0) return null;

            if (maxValue < minValue)
            {
                int x = maxValue;
                maxValue = minValue;
                minValue = x;
            }
            if (num > maxValue - minValue + 1) return null;

            ArrayList alNum = new ArrayList();
            for (int a = minValue; a <= maxValue; a++)
            {
                alNum.Add(a);
            }
            int[] IntRandom = new int[num];

            Random RandKey = new Random();
            for (int i = 0; i < IntRandom.Length; i++)
            {
                int RandValue = RandKey.Next(alNum.Count);
                IntRandom[i] = int.Parse(alNum[RandValue].ToString());
                alNum.RemoveAt(RandValue);
            }

            return IntRandom;
        }

        /// <summary>
        /// 将数据表导出为CSV文件
        /// </summary>
        /// <param name="dt">要导出的数据表</param>
        /// <param name="fileName">文件名（应包含路径！）</param>
        /// <returns>状态反馈</returns>
        public bool SaveCSV(DataTable dt, string fileName)
        {
            System.IO.FileStream fs = null;
            System.IO.StreamWriter sw = null;
            bool result = false;
            try
            {
                fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                sw = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
                string data = "";

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    data = "";
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        string cell = dt.Rows[i][j].ToString();
                        if (cell.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) > -1) cell = "\"" + cell.Replace("\"", "\"\"") + "\"";
                        data += cell;
                        if (j < dt.Columns.Count - 1)
                        {
                            data += ",";
                        }
                    }
                    sw.WriteLine(data);
                }

                result = true;
            }
            catch
            {
            }
            finally
            {
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }
            return result;
        }

        public void Dispose()
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
