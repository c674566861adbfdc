/*
 * Builds and reads the header placed in front of each code's text: a length char, two version
 * chars, a packing method char, the part number, the part count and the QrCodeInfo string. Parse
 * splits a received string into that header and the packed payload after it, and looks up the
 * packing implementation in QrUtils tables. UnzipMany takes the parts of one document, keeps one
 * per number, joins their payloads in number order and unpacks the joined text once. The
 * compatibility property compares the stored version with the running assembly's version.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

using Contracts;
using Encoder;
using Common;
using QRLib.Extension;

namespace QRLib.Data
{
    public class QrCodePrefix
    {
        /// <summary>
        /// Separate locks serialize Parse and UnzipMany independently of each other.
        /// </summary>
        private static object __parseLocker = new object();
        private static object __unzipManyLocker = new object();

        /// <summary>
        /// Версия создания
        /// </summary>
        public Version Version { get; set; }

        /// <summary>
        /// Методы упаковки данных
        /// </summary>
        public ZipType ZipType { get; set; }

        /// <summary>
        /// Данные без префикса
        /// </summary>
        public string NoPrefixData { get; set; }

        /// <summary>
        /// Номер по порядку
        /// </summary>
        public byte Number { get; set; }

        /// <summary>
        /// Количество qr кодво в данных
        /// </summary>
        public byte Count { get; set; }

        /// <summary>
        /// Реализация  для распаковки данных
        /// </summary>
        public iZipApi ArcItem { get; set; }

        public QrCodeInfo QrCodeData { get; set; }

        /// <summary>
        /// Проверка совместимости эти данных с текущей версии
        /// </summary>
        public bool IsComapibleWithCurrVersion
        {
            get
            {
                // Compatible if equal, or if the compatible version list pairs the running version
                // with the data's version; running 2.0 reading 1.5 needs an entry (2.0, 1.5).
                Version currVersion = Assembly.GetExecutingAssembly().GetName().Version;

                return currVersion.Equals(Version) || QrUtils.СompatibleVersionList.FirstOrDefault(a => a.Version.Equals(currVersion) && a.CompatibleTo.Equals(Version)) != null;
            }
        }

        private QrCodePrefix()
        {

        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="qrCodeData">Метаданные qr-кода</param>
        /// <param name="zipType">Метод упаковки</param>
        /// <param name="number">Номер по порядку</param>
        /// <param name="count">Количество qr-кодов разбиения</param>
        public QrCodePrefix(QrCodeInfo qrCodeData, ZipType zipType, byte number, byte count)
        {
            QrCodeData = qrCodeData;
            ZipType = zipType;
            Number = number;
            Count = count;
            // Defaults to the running assembly's version; the five-argument constructor overwrites
            // it afterwards.
            Version = Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="qrCodeData">Метаданные qr-кода</param>
        /// <param name="zipType">Метод упаковки</param>
        /// <param name="number">Номер по порядку</param>
        /// <param name="count">Количество qr-кодов разбиения</param>
        /// <param name="version">Версия библиотеки</param>
        public QrCodePrefix(QrCodeInfo qrCodeData, ZipType zipType, byte number, byte count, Version version)
            : this(qrCodeData, zipType, number, count)
        {
            Version = version;
        }

        /// <summary>
        /// Распаковать данные
        /// </summary>
        /// <returns></returns>
        public QrCodeInfo UnzipNoPrefixData()
        {
            // Needs ArcItem and NoPrefixData, which only Parse sets; it overwrites Data on the
            // same QrCodeInfo it returns.
            QrCodeData.Data = ArcItem.UnzipString(NoPrefixData);
            return QrCodeData;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The version is packed into a ushort and spread over two chars; Parse reverses this
            // with ConvertUShortToVersion.
            char[] chVersionNum = EncodeHelper.GetCharArrayFromULongValue(Version.ToUShort(), 2);

            sb.Append(chVersionNum[0]);
            sb.Append(chVersionNum[1]);
            // ArcEnum maps the packing method to a byte index; Parse looks that index up in
            // reverse.
            sb.Append(EncodeHelper.GetChar(QrUtils.ArcEnum[ZipType]));
            sb.Append(EncodeHelper.GetChar(Number));
            sb.Append(EncodeHelper.GetChar(Count));
            sb.Append(QrCodeData.ToString());

            // The length excludes its own char: 5 header chars plus 23 info chars gives 28 with no
            // other number. A byte cast wraps above 255.
            byte len = (byte)sb.ToString().Length;
            sb.Insert(0, EncodeHelper.GetChar(len));

            return sb.ToString();
        }

        /// <summary>
        /// Разобрать из строки
        /// </summary>
        public static QrCodePrefix Parse(string data)
        {
            lock (__parseLocker)
            {
                QrCodePrefix res = new QrCodePrefix();

                // The first char gives the header length n; the header is chars 1 to n and the
                // payload runs from n+1 to the end.
                byte prefixSize = EncodeHelper.GetByte(data[0]);
                string prefixData = data.Substring(1, prefixSize);
                // Length is total minus n minus 1, so with n = 28 the payload starts at index 29.
                res.NoPrefixData = data.Substring(prefixSize + 1, data.Length - prefixData.Length - 1);

                ulong version = EncodeHelper.GetULongValueFromCharArray(new[] { prefixData[0], prefixData[1] });
                res.Version = CommonUtils.ConvertUShortToVersion((ushort)version);

                byte arcIndex = EncodeHelper.GetByte(prefixData[2]);
                // Single throws if the index is unknown or mapped more than once.
                res.ZipType = QrUtils.ArcEnum.Where(item => item.Value == arcIndex).Single().Key;
                res.ArcItem = QrUtils.ArcDict.Single(a => a.Key == res.ZipType).Value;

                res.Number = EncodeHelper.GetByte(prefixData[3]);
                res.Count = EncodeHelper.GetByte(prefixData[4]);

                // Everything after the five header chars is the QrCodeInfo string.
                res.QrCodeData = QrCodeInfo.Parse(prefixData.Substring(5, prefixData.Length - 5));

                return res;
            }
        }

        /// <summary>
        /// Распаковать несколько кодо и вернуть данные, по сути, только для данных выходных данных
        /// </summary>
        public static QrCodeInfo UnzipMany(params QrCodePrefix[] data)
        {
            lock (__unzipManyLocker)
            {
                // All parts must share one packing method, because the joined text is unpacked as
                // a single string.
                int countZipTypes = data.Select(a => a.ZipType).Distinct().ToList().Count;

                if (countZipTypes > 1)
                {
                    throw new InvalidOperationException("Все части данных должны быть упакованы одинаковым методом");
                }

                List<QrCodePrefix> qrCodePrefixes = new List<QrCodePrefix>();

                // The count of distinct numbers must equal the first part's Count: parts 1, 2, 2,
                // 3 with Count 3 pass, while parts 1, 2 with Count 3 throw. An empty call throws
                // at data[0].
                byte[] numbs = data.Select(a => a.Number).Distinct().ToArray();

                if (numbs.Length != data[0].Count)
                {
                    throw new InvalidOperationException("Количество уникальных номеров страниц префиксов не совпадает с заявленым количеством страниц, указанном в префиксе");
                }

                foreach (byte uniqNumber in numbs)
                {
                    // For a duplicated number, the first occurrence in argument order is kept.
                    qrCodePrefixes.Add(data.First(a => a.Number == uniqNumber));
                }

                // Payloads are joined in number order, whatever order the parts arrived in.
                QrCodePrefix[] resQrCodePrefixes = qrCodePrefixes.OrderBy(p => p.Number).ToArray();

                StringBuilder sb = new StringBuilder();

                foreach (QrCodePrefix item in resQrCodePrefixes)
                {
                    sb.Append(item.NoPrefixData);
                }

                // The first part's implementation unpacks the whole joined payload, and the
                // lowest-numbered part's metadata object is returned with its Data replaced.
                iZipApi arcItem = resQrCodePrefixes.First().ArcItem;
                string data2Parse = arcItem.UnzipString(sb.ToString());
                QrCodeInfo res = resQrCodePrefixes.First().QrCodeData;
                res.Data = data2Parse;

                return res;
            }
        }
    }
}
