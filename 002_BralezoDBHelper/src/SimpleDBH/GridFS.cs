using MongoDB.Driver;
using MongoDB.Driver.Builders;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace Bralezo.DBHelper.SimpleDBH
{
    public class GridFS
    {
        private string connString = string.Empty;

        public GridFS(string connString)
        {
        }

        public bool Connection()
        {
                
            return true;
        }
    }
}
