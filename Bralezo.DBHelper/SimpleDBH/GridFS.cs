/*
 * Checks whether a MongoDB server answers: the constructor stores a connection string, and
 * Connection parses it as a MongoUrl, pings the named database or admin, and returns false on any
 * failure, including a malformed string.
 */
using MongoDB.Driver;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace Bralezo.DBHelper.SimpleDBH
{
    public class GridFS
    {
        private string connString = string.Empty;

        public GridFS(string connString)
        {
            this.connString = connString;
        }

        public bool Connection()
        {
            try
            {
                MongoUrl url = new MongoUrl(connString);
                IMongoDatabase database = new MongoClient(url).GetDatabase(url.DatabaseName ?? "admin");
                database.RunCommand<BsonDocument>(new BsonDocument("ping", 1));
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
