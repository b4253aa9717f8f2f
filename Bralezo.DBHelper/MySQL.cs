/*
 * Declares an internal MySQL class whose only member is an empty constructor.
 */
using MySql.Data.MySqlClient;

namespace Bralezo.DBHelper
{
    class MySQL
    {
        public MySQL()
        {
        }
    }
}
