/*
 * Checks GridFS.Connection both ways: true against the server named by BRALEZO_MONGO, and false
 * against port 1 on loopback, where short timeouts keep the failing case quick.
 */
using System;
using Bralezo.DBHelper.SimpleDBH;
using Xunit;

namespace Bralezo.Tests
{
    public class GridFSTests
    {
        [Fact]
        public void ConnectionIsTrueWhenTheServerAnswers()
        {
            Assert.True(new GridFS(Environment.GetEnvironmentVariable("BRALEZO_MONGO")).Connection());
        }

        [Fact]
        public void ConnectionIsFalseOnAClosedPort()
        {
            Assert.False(new GridFS("mongodb://127.0.0.1:1/test?serverSelectionTimeoutMS=1000&connectTimeoutMS=500").Connection());
        }
    }
}
