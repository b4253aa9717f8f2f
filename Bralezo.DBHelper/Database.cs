/*
 * Declares an empty public Database class with only a parameterless constructor.
 */
#region Using region

using MySql.Data;

#endregion
namespace Bralezo.DBHelper
{
    public class Database
    {
        public Database()
        {
        }
    }
}
