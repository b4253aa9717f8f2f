/*
 * Declares a public MongoDB class whose only member is an empty constructor.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;


namespace Bralezo.DBHelper
{
    public class MongoDB
    {
        public MongoDB()
	    {

        }
    }
}
