/*
 * The Zip packer: the same as GZipArc, but the compressed bytes are a zip archive with one entry.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Zip
{
    /// <summary>
    /// Упаковка строк zip-архивом
    /// </summary>
    public class ZipArc : GZip.GZipArc
    {
        public ZipArc(Encoding encoding, bool isUseBase64Encoding)
            : base(encoding, isUseBase64Encoding)
        {
        }

        protected override void pack(byte[] bytes, Stream to)
        {
            using (ZipArchive archive = new ZipArchive(to, ZipArchiveMode.Create, true))
            {
                using (Stream entry = archive.CreateEntry("data").Open())
                {
                    entry.Write(bytes, 0, bytes.Length);
                }
            }
        }

        protected override void unpack(Stream from, Stream to)
        {
            using (ZipArchive archive = new ZipArchive(from, ZipArchiveMode.Read))
            {
                using (Stream entry = archive.Entries.Single().Open())
                {
                    entry.CopyTo(to);
                }
            }
        }
    }
}
