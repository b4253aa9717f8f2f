/*
 * Checks the string helpers by calling them on small literal inputs: marker-based extraction and
 * HTML stripping in Parse, encoding and host parsing in Url, and escape conversion in
 * ChineseInUnicode.
 */
using System.Collections.Generic;
using Bralezo.UpdateHelper.WinForm.String;
using Xunit;

namespace Bralezo.Tests
{
    public class ParseTests
    {
        [Fact]
        public void GetStringTakesFirstMatchAndGetStringsAll()
        {
            // GetString returns the text between the first start and end markers, GetStrings
            // collects every such pair, and input with no start marker gives an empty string.
            Assert.Equal("bc", Parse.GetString("a[bc]d[e]", "[", "]"));
            Assert.Equal(new List<string> { "bc", "e" }, Parse.GetStrings("a[bc]d[e]", "[", "]"));
            Assert.Equal(string.Empty, Parse.GetString("abc", "[", "]"));
        }

        [Fact]
        public void WrappedResultsAndReturnFirst()
        {
            // The two extra arguments are placed around each result, and true as the last argument
            // keeps only the first match.
            Assert.Equal("<bc>", Parse.GetString("a[bc]d[e]", "[", "]", "<", ">"));
            Assert.Equal(new List<string> { "<bc>", "<e>" }, Parse.GetStrings("a[bc]d[e]", "[", "]", "<", ">"));
            Assert.Equal(new List<string> { "<bc>" }, Parse.GetStrings("a[bc]d[e]", "[", "]", "<", ">", true));
        }

        [Fact]
        public void StartMarkerWithNoEndStopsTheScan()
        {
            // The unclosed "[e" yields nothing, so only bc is returned.
            Assert.Equal(new List<string> { "bc" }, Parse.GetStrings("a[bc]d[e", "[", "]"));
        }

        [Fact]
        public void ClearHtmlRemovesTags()
        {
            Assert.Equal("Hi there", Parse.ClearHTML("<p>Hi <b class=\"x\">there</b></p>"));
            // Input of only whitespace comes back empty, so the result is trimmed.
            Assert.Equal(string.Empty, Parse.ClearHTML("   "));
        }

        [Fact]
        public void ClearHrefRemovesLinksInEitherCase()
        {
            // Anchor tags are removed whatever their letter case, while the link text stays.
            Assert.Equal("<p>one two</p>", Parse.ClearHref("<p><a href=\"x\">one</a> <A HREF=\"y\">two</A></p>"));
        }
    }

    public class UrlTests
    {
        [Fact]
        public void UrlEncodeRoundTripsInUtf8AndGb2312()
        {
            string utf8 = Url.UrlEncode("中文 a/b", "UTF-8");
            // Hex digits are lowercase, a space becomes + and / becomes %2f; decoding with the
            // same encoding name restores the input.
            Assert.Equal("%e4%b8%ad%e6%96%87+a%2fb", utf8);
            Assert.Equal("中文 a/b", Url.UrlDecode(utf8, "UTF-8"));

            string gb2312 = Url.UrlEncode("中文", "GB2312");
            Assert.Equal("%d6%d0%ce%c4", gb2312);
            Assert.Equal("中文", Url.UrlDecode(gb2312, "GB2312"));
        }

        [Fact]
        public void MuliUrlEncodeEncodesTwice()
        {
            // Encoding twice turns / into %2f and then the % into %25, which gives %252f.
            Assert.Equal("a%252fb", Url.MuliUrlEncode("a/b", "UTF-8"));
        }

        [Fact]
        public void GetHostNameDropsSchemeAndPath()
        {
            // The host comes back lowercased, a port stays attached, and the scheme and path are
            // dropped.
            Assert.Equal("www.example.com", Url.GetHostName("http://www.Example.com/path/page.html"));
            Assert.Equal("host:21", Url.GetHostName("ftp://host:21/dir"));
            Assert.Equal("secure.example.com", Url.GetHostName("https://secure.example.com/login"));
        }
    }

    public class ChineseInUnicodeTests
    {
        [Fact]
        public void ChineseRoundTripsThroughEscapes()
        {
            // Each character becomes an escape with four uppercase hex digits.
            Assert.Equal("\\u4E2D\\u6587", ChineseInUnicode.StringToUnicode("中文"));
            Assert.Equal("中文", ChineseInUnicode.UnicodeToString("\\u4E2D\\u6587"));
        }

        [Fact]
        public void TrailingPartialEscapeIsDropped()
        {
            // The last escape has only two hex digits, so it is dropped and only the complete
            // escape is converted.
            Assert.Equal("中", ChineseInUnicode.UnicodeToString("\\u4E2D\\u65"));
        }
    }
}
