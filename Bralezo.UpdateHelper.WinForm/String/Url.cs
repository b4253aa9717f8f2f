/*
 * Wraps HttpUtility URL encoding and decoding around an encoding chosen by name, and pulls the
 * host part out of an http, https or ftp address.
 */
using System;
using System.Text;
using System.Web;

namespace Bralezo.UpdateHelper.WinForm.String
{
    /// <summary>
    /// 用于处理URL编码
    /// </summary>
    public class Url
    {
        /// <summary>
        /// 多重URL编码【例如URL参数中包含了URL相关字符，就需要多重编码】
        /// </summary>
        /// <param name="content"></param>
        /// <param name="encodeName">编码名称【UTF-8/UTF-16/GB2312】</param>
        /// <returns></returns>
        public static string MuliUrlEncode(string content, string encodeName)
        {
            // Encoding.GetEncoding throws for an unknown encoding name.
            System.Text.Encoding tmpEncoding = System.Text.Encoding.GetEncoding(encodeName);
            // The second pass encodes the '%' and '+' produced by the first: "a b&c" becomes
            // "a+b%26c", then "a%2bb%2526c".
            return System.Web.HttpUtility.UrlEncode(System.Web.HttpUtility.UrlEncode(content, tmpEncoding), tmpEncoding);
        }

        /// <summary>
        /// URL编码
        /// </summary>
        /// <param name="content"></param>
        /// <param name="encodeName">编码名称【UTF-8/UTF-16/GB2312】</param>
        /// <returns></returns>
        public static string UrlEncode(string content, string encodeName)
        {
            System.Text.Encoding tmpEncoding = System.Text.Encoding.GetEncoding(encodeName);
            return System.Web.HttpUtility.UrlEncode(content, tmpEncoding);
        }

        /// <summary>
        /// URL解码
        /// </summary>
        /// <param name="inputStr">待处理字符串</param>
        /// <param name="encodeName">编码名称【UTF-8/UTF-16/GB2312】</param>
        /// <returns></returns>
        public static string UrlDecode(string inputStr, string encodeName)
        {
            return System.Web.HttpUtility.UrlDecode(inputStr, Encoding.GetEncoding(encodeName));
        }

        /// <summary>
        /// 截取获取HTTP/FTP链接的域名
        /// </summary>
        /// <param name="httpOrFtpUrl"></param>
        /// <returns></returns>
        public static string GetHostName(string httpOrFtpUrl)
        {
            // The whole URL is lowercased and each scheme prefix is removed wherever it appears,
            // so the returned host is lowercase.
            string sHostUrl = httpOrFtpUrl.ToLower().Replace("http://", "").Replace("https://", "").Replace("ftp://", "");
            return sHostUrl.Split('/')[0];
        }
    }
}
