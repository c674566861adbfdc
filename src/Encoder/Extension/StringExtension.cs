/*
 * Splits a string into parts with a prefix: the prefix is asked for once per part, in order, so a
 * numbering prefix counts the parts.
 */
using System;
using System.Collections.Generic;

namespace Encoder.Extension
{
    /// <summary>
    /// Расширения строк
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Возвращает части, каждая из которых - createPrefix() и следующий кусок text, не длиннее
        /// partLength символов вместе с префиксом; хотя бы одна часть
        /// </summary>
        public static string[] SplitOnParts(this string text, int partLength, Func<string> createPrefix)
        {
            List<string> res = new List<string>();
            int pos = 0;
            do
            {
                string prefix = createPrefix();
                int len = Math.Min(partLength - prefix.Length, text.Length - pos);
                res.Add(prefix + text.Substring(pos, len));
                pos += len;
            }
            while (pos < text.Length);
            return res.ToArray();
        }
    }
}
