/*
 * Plain containers with no logic: one holds a code's byte array and a size byte, the other a
 * sequence of those with an int and a bool.
 */
using System.Collections.Generic;

namespace QRLib.Data
{
    /// <summary>
    /// Данные кодирование qr-кода
    /// </summary>
    public class LowerQrCodeData
    {
        public byte[] QrCode { get; set; }

        public byte Size { get; set; }

        public LowerQrCodeData()
        {

        }
    }

    /// <summary>
    /// Набор данных кодирования нескольких qr-кодов
    /// </summary>
    public class LowerQrCodeDatas
    {
        public IEnumerable<LowerQrCodeData> QrCodes { get; set; }

        public int BiggerSize { get; set; }

        public bool IsQrCodeEquals { get; set; }

        public LowerQrCodeDatas()
        {

        }
    }
}
