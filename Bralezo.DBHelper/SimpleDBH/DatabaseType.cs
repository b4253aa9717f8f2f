/*
 * Defines DatabaseType, an enum naming five database kinds: MSSQL, ACCESS, ORACLE, MYSQL and DB2.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using Oracle.DataAccess.Client;
using MySql.Data.MySqlClient;

namespace Bralezo.DBHelper.SimpleDBH
{
    public enum DatabaseType
    {
        MSSQL,
        ACCESS,
        ORACLE,
        MYSQL,
		DB2
    }
}
