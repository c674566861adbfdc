/*
 * Разбиение строки на части с префиксом: префикс запрашивается по одному разу на часть, по
 * порядку, так что нумерующий префикс считает части.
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
