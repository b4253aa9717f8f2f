/*
 * Extracts text between start and end markers, and strips HTML tags or anchor tags from strings.
 * Every GetString and GetStrings overload funnels into the six-argument GetStrings, which scans
 * left to right. Each match resumes searching after the previous end marker, so matches never
 * overlap. ClearHTML uses one lazy regex, while ClearHref collects opening anchor tags by scanning
 * and then removes each one with Replace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Bralezo.UpdateHelper.WinForm.String
{
    /// <summary>
    /// 用于解析字符串【截取指定标签内的字符串】
    /// </summary>
    public class Parse
    {
        /// <summary>
        /// 读取指定文本开始与结束的中间内容[只获取第一个匹配成功的字符串]
        /// </summary>
        /// <param name="destString">原文本</param>
        /// <param name="startStr">指定文本开始字符串</param>
        /// <param name="endStr">指定文本结束字符串</param>
        /// <returns></returns>
        public static string GetString(string destString, string startStr, string endStr)
        {
            List<string> tmpList = GetStrings(destString, startStr, endStr);
            // The full list is built without returnFirst, then only its first entry is kept; no
            // match gives an empty string.
            return tmpList.Count == 0 ? string.Empty : tmpList[0];
        }

        /// <summary>
        /// 读取指定文本开始与结束的中间内容[只获取第一个匹配成功的字符串]
        /// </summary>
        /// <param name="destString">原文本</param>
        /// <param name="startStr">指定文本开始字符串</param>
        /// <param name="endStr">指定文本结束字符串</param>
        /// <param name="returnStartStr">返回结果开始字符串</param>
        /// <param name="returnEndStr">返回结果结束字符串</param>
        /// <returns></returns>
        public static string GetString(string destString, string startStr, string endStr, string returnStartStr, string returnEndStr)
        {
            // The wrappers are added even when nothing matches, so the result is then just
            // returnStartStr + returnEndStr.
            return returnStartStr + Parse.GetString(destString, startStr, endStr) + returnEndStr;
        }

        /// <summary>
        /// 读取指定文本开始与结束的中间内容[返回结果集]
        /// </summary>
        /// <param name="destString">原文本</param>
        /// <param name="startStr">指定文本开始字符串</param>
        /// <param name="endStr">指定文本结束字符串</param>
        /// <returns></returns>
        public static List<string> GetStrings(string destString, string startStr, string endStr)
        {
            return GetStrings(destString, startStr, endStr, string.Empty, string.Empty);
        }

        /// <summary>
        /// 读取指定文本开始与结束的中间内容[返回结果集]
        /// </summary>
        /// <param name="destString">原文本</param>
        /// <param name="startStr">指定文本开始字符串</param>
        /// <param name="endStr">指定文本结束字符串</param>
        /// <param name="returnStartStr">返回结果开始字符串</param>
        /// <param name="returnEndStr">返回结果结束字符串</param>
        /// <returns></returns>
        public static List<string> GetStrings(string destString, string startStr, string endStr, string returnStartStr, string returnEndStr)
        {
            return GetStrings(destString, startStr, endStr, returnStartStr, returnEndStr, false);
        }

        /// <summary>
        /// 读取指定文本开始与结束的中间内容[返回结果集]
        /// </summary>
        /// <param name="destString">原文本</param>
        /// <param name="startStr">指定文本开始字符串</param>
        /// <param name="endStr">指定文本结束字符串</param>
        /// <param name="returnStartStr">返回结果开始字符串</param>
        /// <param name="returnEndStr">返回结果结束字符串</param>
        /// <param name="returnFirst">是否只返回第一个匹配成功的结果[PS:提高效率]</param>
        /// <returns></returns>
        public static List<string> GetStrings(string destString, string startStr, string endStr, string returnStartStr, string returnEndStr, bool returnFirst)
        {
            /*读取指定的字符串*/
            int s = destString.IndexOf(startStr);
            List<string> backList = new List<string>();

            // Example: "a[x]b[y]" with "[" and "]" gives s=1, e=3, "x"; then s=5, e=7, "y".
            while (s >= 0)
            {
                int e = destString.IndexOf(endStr, s + startStr.Length);
                // The end search starts past the start marker, so e is either -1, which stops the
                // scan, or greater than s.
                if (e > s)
                {
                    // The marker text itself is excluded: the slice begins after startStr and has
                    // length e - s - startStr.Length.
                    backList.Add(string.Format("{0}{1}{2}", returnStartStr, destString.Substring(s + startStr.Length, e - s - startStr.Length), returnEndStr));

                    if (returnFirst)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }

                // Scanning resumes after the end marker, so a start marker that appears inside a
                // previous match is not reused.
                s = destString.IndexOf(startStr, e + endStr.Length);
            }

            return backList;
        }

        /// <summary>
        /// 去除HTML标记
        /// </summary>
        /// <param name="strHtml">原文本</param>
        /// <returns></returns>
        public static string ClearHTML(string strHtml)
        {
            // Null, empty or whitespace-only input returns an empty string rather than null.
            if (strHtml == null || strHtml.Trim() == "")
                return "";
            //1.用正则表达式将Html格式转换成Html的txt文本格式
            Regex regEx = new Regex("<.+?>", RegexOptions.IgnoreCase);
            // The lazy pattern removes from each '<' to the nearest '>'; since '.' does not match
            // a newline, a tag spanning lines stays, and "<>" stays because .+ needs one
            // character.
            strHtml = regEx.Replace(strHtml, "");
            return strHtml;
        }

        /// <summary>
        /// 去除超链接
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string ClearHref(string html)
        {
            try
            {
                // Null or strings shorter than four characters are returned unchanged.
                if (html == null || html.Length < 4)
                {
                    return html;
                }
                string startTag = "<a ";
                string endTag = ">";

                // The search runs on a lowercased copy so "<A " is found too, while the tag text
                // is cut from the original string.
                int stag = html.ToLower().IndexOf(startTag);
                ArrayList arr = new ArrayList();
                int passes = 0;
                while (stag >= 0)
                {
                    int etag = html.ToLower().IndexOf(endTag, stag + startTag.Length);
                    if (etag > stag)
                    {
                        arr.Add(html.Substring(stag, etag - stag + endTag.Length));
                        stag = html.ToLower().IndexOf(startTag, etag + endTag.Length);
                    }
                    else
                    {
                        stag += startTag.Length;
                    }
                    passes++;
                    // The loop is capped at 500 passes; any anchor tags beyond that are left in
                    // the text.
                    if (passes >= 500)
                    {
                        stag = -1;
                    }
                }
                for (int i = 0; i < arr.Count; i++)
                {
                    // Each collected tag is removed everywhere it occurs, so a duplicate entry
                    // finds nothing left to replace.
                    if (arr[i] != null && arr[i].ToString().Trim() != "")
                        html = html.Replace(arr[i].ToString(), "");
                }

                // Closing tags are removed only as "</a>" or "</A>": "<a href='x'>Go</a>" becomes
                // "Go".
                return html.Replace("</a>", "").Replace("</A>", "");
            }
            catch
            {
                // On any exception, html is returned as it stands at that point.
                return html;
            }
        }
    }
}
