/*
 * Declares a public SqlServer class whose only member is an empty constructor.
 */
using System.Web;
using System.Web.Security;
using Bralezo.DBHelper.SimpleDBH;



namespace Bralezo.DBHelper
{
    public class SqlServer
    {
        public SqlServer()
        {
        }


    }
    
}
