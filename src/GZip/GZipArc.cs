/*
 * The GZip packer: the string's bytes in the given encoding are compressed, and the compressed
 * bytes are passed as a string, one character of the same encoding per byte. With the base64 flag
 * the string is turned into base64 before compression and back from it after unpacking.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

using Contracts;
using Encoder;

namespace GZip
{
    /// <summary>
    /// Упаковка строк методом GZip
    /// </summary>
    public class GZipArc : iZipApi
    {
        private Encoding _encoding;
        private bool _isUseBase64Encoding;

        public GZipArc(Encoding encoding, bool isUseBase64Encoding)
        {
            _encoding = encoding;
            _isUseBase64Encoding = isUseBase64Encoding;
        }

        public string ZipString(string data)
        {
            byte[] bytes = _encoding.GetBytes(data);
            if (_isUseBase64Encoding)
            {
                bytes = _encoding.GetBytes(Convert.ToBase64String(bytes));
            }
            using (MemoryStream ms = new MemoryStream())
            {
                pack(bytes, ms);
                return _encoding.GetString(ms.ToArray());
            }
        }

        public string UnzipString(string data)
        {
            return unzipBytes(_encoding.GetBytes(data));
        }

        public string UnzipStream(Stream stream)
        {
            return unzipBytes(EncodeHelper.ReadFromStart(stream));
        }

        public bool IsContainsWrongSymbols(string data)
        {
            return _encoding.GetString(_encoding.GetBytes(data)) != data;
        }

        /// <summary>
        /// Сжать байты в поток to
        /// </summary>
        protected virtual void pack(byte[] bytes, Stream to)
        {
            using (GZipStream gz = new GZipStream(to, CompressionMode.Compress, true))
            {
                gz.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Распаковать поток from в поток to
        /// </summary>
        protected virtual void unpack(Stream from, Stream to)
        {
            using (GZipStream gz = new GZipStream(from, CompressionMode.Decompress))
            {
                gz.CopyTo(to);
            }
        }

        private string unzipBytes(byte[] packed)
        {
            using (MemoryStream to = new MemoryStream())
            {
                unpack(new MemoryStream(packed), to);
                string res = _encoding.GetString(to.ToArray());
                return _isUseBase64Encoding ? _encoding.GetString(Convert.FromBase64String(res)) : res;
            }
        }
    }
}
