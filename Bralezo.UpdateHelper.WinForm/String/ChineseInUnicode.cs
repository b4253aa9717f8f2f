/*
 * Converts text to and from a backslash-u form with four hex digits per UTF-16 code unit, using
 * the little-endian byte order of Encoding.Unicode in both directions so the two methods mirror
 * each other.
 */
using System;
using System.Text;

namespace Bralezo.UpdateHelper.WinForm.String
{
    public class ChineseInUnicode
    {
        /// <summary>
        /// 中文转Unicode编码
        /// </summary>
        /// <param name="srcText">待处理字符串</param>
        /// <returns></returns>
        public static string StringToUnicode(string srcText)
        {
            string newText = "";
            char[] chars = srcText.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                byte[] bts = Encoding.Unicode.GetBytes(chars[i].ToString());
                newText += "\\u" + bts[1].ToString("X2") + bts[0].ToString("X2");
            }
            return newText;
        }

        /// <summary>
        /// Unicode编码转中文
        /// </summary>
        /// <param name="srcText">待处理字符串</param>
        /// <returns></returns>
        public static string UnicodeToString(string srcText)
        {
            string newText = "";
            string tmpText = srcText;
            // Input is read in six-character blocks, so a 14-character string yields two blocks
            // and its last two characters are ignored.
            int blockCount = srcText.Length / 6;
            for (int j = 0; j <= blockCount - 1; j++)
            {
                // The first two characters of each block are skipped without being checked;
                // byte.Parse throws if the next four are not hex.
                string hex = tmpText.Substring(0, 6).Substring(2);

                tmpText = tmpText.Substring(6);
                byte[] bts = new byte[2];
                // The high hex pair goes into bts[1] to rebuild the little-endian pair that
                // Encoding.Unicode.GetString expects.
                bts[1] = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                bts[0] = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                newText += Encoding.Unicode.GetString(bts);
            }
            return newText;
        }
    }
}
