/*
 * Example use of the library: from the command line text it builds the upper code, the lower
 * codes, the first-page set and the free-form split, saves the images as BMP, reads them back with
 * ZXing and passes the read texts to the parsing methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using Contracts;
using QRLib.Data;
using ZXing;

namespace QRLib.Example
{
    public static class Program
    {
        private static BarcodeReader __reader = new BarcodeReader();

        public static void Main(string[] args)
        {
            string text = string.Join(" ", args);
            QrUtils utils = new QrUtils();
            QrCodeInfo info = new QrCodeInfo(text, 1, 1, 1, 1, "1234567890", "A-1", true, DateTime.Now);

            string upper = saveAndRead("upper", new[] { utils.GetUpperQrCode(info) })[0];
            Console.WriteLine("Верхний код: " + utils.ParseUpperQrCode(upper).Data);

            string[] lower = saveAndRead("lower", utils.GetLowerQrCodes(info, out _, out _, out _, out _));
            Console.WriteLine("Нижние коды: " + utils.ParseLowerQrCodes(lower[0], lower[1]).Data);

            string[] first = saveAndRead("first", utils.GetFirstPageQrCodes(info, out _, out _, out _, out _, out _, out _));
            Console.WriteLine("Первая страница: " + utils.ParseFirstPageQrCodes(first).Data);

            string[] parts = saveAndRead("split", utils.GetZipCompressedQrCodes(text, Guid.NewGuid(), 10, out _, out _, out _));
            IEnumerable<byte[]> payloads = parts.Select(a => Encoder.EncodeHelper.GetEncoding().GetBytes(a));
            Console.WriteLine("Свободное разбиение: " + utils.UnzipQrCodes(payloads, ZipType.GZip));
        }

        /// <summary>
        /// Сохраняет изображения в файлы name{N}.bmp и возвращает прочитанные из них тексты
        /// </summary>
        private static string[] saveAndRead(string name, IEnumerable<byte[]> images)
        {
            return images.Select((img, i) =>
            {
                string fileName = $"{name}{i + 1}.bmp";
                File.WriteAllBytes(fileName, img);
                using (Bitmap bitmap = new Bitmap(fileName))
                {
                    return __reader.Decode(bitmap).Text;
                }
            }).ToArray();
        }
    }
}
