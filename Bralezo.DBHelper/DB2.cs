/*
 * Declares an internal class DB2 with no members in this namespace.
 */
namespace Bralezo.DBHelper
{
    class DB2
    {
    }
}
