/*
 * The windows-1251 encoding (ECI 22), in which one character is one byte, and the conversion of
 * numbers to characters and back. An instance is the ZipType.No packer: the string stays as is.
 */
using System.IO;
using System.Text;

using Common;
using Contracts;

namespace Encoder
{
    /// <summary>
    /// Вспомогательные методы кодирования
    /// </summary>
    public class EncodeHelper : iZipApi
    {
        private static Encoding __encoding = Encoding.GetEncoding(1251);

        /// <summary>
        /// Кодировка данных QR-Кодов
        /// </summary>
        public static Encoding GetEncoding()
        {
            return __encoding;
        }

        public static char GetChar(byte value)
        {
            return __encoding.GetChars(new[] { value })[0];
        }

        public static byte GetByte(char value)
        {
            return __encoding.GetBytes(new[] { value })[0];
        }

        /// <summary>
        /// Возвращает count символов, по одному младшему байту значения на символ
        /// </summary>
        public static char[] GetCharArrayFromULongValue(ulong value, int count)
        {
            char[] res = new char[count];
            for (int i = 0; i < count; i++)
            {
                res[i] = GetChar((byte)(value >> (8 * i)));
            }
            return res;
        }

        /// <summary>
        /// Обратное к GetCharArrayFromULongValue
        /// </summary>
        public static ulong GetULongValueFromCharArray(char[] chars)
        {
            ulong res = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                res |= (ulong)GetByte(chars[i]) << (8 * i);
            }
            return res;
        }

        public string ZipString(string data)
        {
            return data;
        }

        public string UnzipString(string data)
        {
            return data;
        }

        public string UnzipStream(Stream stream)
        {
            return __encoding.GetString(ReadFromStart(stream));
        }

        public bool IsContainsWrongSymbols(string data)
        {
            return __encoding.GetString(__encoding.GetBytes(data)) != data;
        }

        /// <summary>
        /// Возвращает все байты потока, начиная с его начала
        /// </summary>
        internal static byte[] ReadFromStart(Stream stream)
        {
            stream.Position = 0;
            using (MemoryStream ms = new MemoryStream())
            {
                CommonUtils.CopyStream(stream, ms);
                return ms.ToArray();
            }
        }
    }
}
