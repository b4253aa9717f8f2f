using System.Collections.Generic;
using Bralezo.UpdateHelper.WinForm.String;
using Xunit;

namespace Bralezo.Tests
{
    public class StringTests
    {
        [Fact]
        public void GetStringReturnsFirstMatch()
        {
            Assert.Equal("bc", Parse.GetString("a[bc]d[e]", "[", "]"));
        }
    }
}
