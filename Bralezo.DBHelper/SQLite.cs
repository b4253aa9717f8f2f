/*
 * Declares an internal SQLite class whose only member is an empty constructor.
 */
using System.Web;
using System.Web.Security;
using Bralezo.DBHelper.SimpleDBH;

namespace Bralezo.DBHelper
{
    class SQLite
    {
        public SQLite()
        {
            
        }


    }
    
}
