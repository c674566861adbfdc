/*
 * Packs a document's data into QR code images and reads decoded code texts back. There are three
 * page layouts: one upper code of matrix size at most 69, a pair of lower codes of at most 85, and
 * a first-page set of up to three codes. A free-form mode also splits a compressed string across a
 * requested number of codes. The page layouts first pick, through getBestArc, the archiver giving
 * the shortest text, then try the error correction levels in the order stored in __eclRanges (H,
 * Q, M, L), keep the first level whose size ranges accept the data, and prefix every code with a
 * QrCodePrefix. The Is... methods run the same fitting as the matching Get... methods without
 * rendering, and the public methods that take a QrCodeInfo clone it because the private ones
 * overwrite its Data. Parsing goes through QrCodePrefix.Parse, a version compatibility check, and
 * UnzipNoPrefixData or UnzipMany, while all rendering passes through getCodeByteArray under one
 * static lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Contracts;
using QRLib.Data;
using QRLib.Properties;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using Version = System.Version;

namespace QRLib
{
    /// <summary>
    /// Instances differ only in the base64 flag; the size tables, the archiver dictionary and the
    /// rendering lock are static and shared by every instance.
    /// </summary>
    public class QrUtils
    {
        /// <summary>
        /// Пикселей в сантиметре
        /// </summary>
        public const double PIXEl_IN_SM = 37.7;
        /// <summary>
        /// Upper limit for lower codes and the range used by the free-form split;
        /// isInsizeLowerQrCodesWithEclRange moves to two codes as soon as one code with its prefix
        /// would reach this size.
        /// </summary>
        public const byte MATRIX_SIZE_85 = 85;
        /// <summary>
        /// Upper limit for the upper code, and the range that sizes the first code of the
        /// first-page set.
        /// </summary>
        public const byte MATRIX_SIZE_69 = 69;
        
        /// <summary>
        /// Message thrown whenever a parsed prefix reports IsComapibleWithCurrVersion as false.
        /// </summary>
        public const string NO_COMPATIBLE_VERSION_STRING =
            @"Текущая версия сборки не совместима с версией сборки, которой были упакованы данные";

        /// <summary>
        /// Runs after the static field initializers, so the lock object exists before any
        /// rendering. The order of the four Add calls is the order in which every fitting loop
        /// tries levels: strongest correction first, so the first level that fits is the most
        /// robust one the data allows.
        /// </summary>
        static QrUtils()
        {
            __getQRCodeLocker = new object();
            __eclRanges = new List<EclRanges>();
            lock (__getQRCodeLocker)
            {
                __eclRanges.Add(new EclRanges(ErrorCorrectionLevelExternal.H, Resources.QrCodeRanges30));
                __eclRanges.Add(new EclRanges(ErrorCorrectionLevelExternal.Q, Resources.QrCodeRanges25));
                __eclRanges.Add(new EclRanges(ErrorCorrectionLevelExternal.M, Resources.QrCodeRanges15));
                __eclRanges.Add(new EclRanges(ErrorCorrectionLevelExternal.L, Resources.QrCodeRanges7));
            }
        }

        /// <summary>
        /// Both getCodeByteArray overloads index this map directly, so an external level without an
        /// entry here would throw KeyNotFoundException at render time; all four levels are present.
        /// </summary>
        private static Dictionary<ErrorCorrectionLevelExternal, ErrorCorrectionLevel> __errQrCodeLevel 
            = new Dictionary<ErrorCorrectionLevelExternal, ErrorCorrectionLevel>
            {
                {ErrorCorrectionLevelExternal.H, ErrorCorrectionLevel.H},
                {ErrorCorrectionLevelExternal.L, ErrorCorrectionLevel.L},
                {ErrorCorrectionLevelExternal.M, ErrorCorrectionLevel.M},
                {ErrorCorrectionLevelExternal.Q, ErrorCorrectionLevel.Q},
            };
            


        private static List<ErrorCorrectionLevelExternal> _errorCorrectionLevelExternalList = new List<ErrorCorrectionLevelExternal>()
        {
            ErrorCorrectionLevelExternal.H,
            ErrorCorrectionLevelExternal.Q,
            ErrorCorrectionLevelExternal.M,
            ErrorCorrectionLevelExternal.L
        };
        #region Поля и свойства класса
        /// <summary>
        /// True - если необходимо использовать кодирования base64
        /// перед Zip-упаковкой
        /// </summary>
        private bool _isUseBase64Encoding;
        /// <summary>
        /// Монитор многопоточного доступа к GetQRCodeByteArray()
        /// </summary>
        private static object __getQRCodeLocker;
        /// <summary>
        /// Коллекция которая содержит правила генерации Prefix-а под конкретную
        /// версию библиотеки
        /// </summary>
        public static List<CompatibleVersion> СompatibleVersionList = new List<CompatibleVersion>()
        {
            new CompatibleVersion(new Version(1, 0, 0, 1), new Version(1, 0, 0, 0))
        };
        /// <summary>
        /// Коллекция перелистывания перечисления архиватора в byte
        /// </summary>
        public static Dictionary<ZipType, byte> ArcEnum = 
            new Dictionary<ZipType, byte>
            {
                {ZipType.GZip, 0},
                {ZipType.No, 2},
                {ZipType.EncoderGZip, 3}
            };
        /// <summary>
        /// Коллекция перелистывания перечисления архиватора в архиватор
        /// </summary>
        public static Dictionary<ZipType, iZipApi> ArcDict =
            new Dictionary<ZipType, iZipApi>
            {
                {ZipType.GZip, new GZip.GZipArc(Encoder.EncodeHelper.GetEncoding(), false)},
                {ZipType.No, new Encoder.EncodeHelper()},
                {ZipType.EncoderGZip, new Encoder.EncoderGZip()}
            };
        /// <summary>
        /// Коллекция с настройками возможного распределения кода в одном QR-Коде
        /// </summary>
        private static List<EclRanges> __eclRanges;
        #endregion
        /// <summary>
        /// The flag reaches only the Zip and GZip archivers built by GetZIP; getBestArc uses the
        /// shared ArcDict instances, whose GZip archiver is always built with false.
        /// </summary>
        public QrUtils(bool isUseBase64Encoding = false)
        {
            _isUseBase64Encoding = isUseBase64Encoding;
        }

        #region Public методы
        /// <summary>
        /// Возвращает ИСТИНУ в случае если переданные данные qrCodeData помещаются в 
        /// первую порцию кодирования (как минимум для 1шт. QrCode)
        /// </summary>
        /// <param name="qrCodeData">Передаваемый объект данных</param>
        /// <param name="ecl">Возвратный параметр - использованный уровень для 
        /// определения ИСТИНЫ. Для ЛОЖНОГО ответа = L</param>
        /// <param name="encodedLen">Возвращает реальную длину шифрованной строки</param>
        /// <param name="zipType">Архиватор использованный при генерации 
        /// шифрованной строки</param>
        /// <param name="len0">Вовзращает количество символо из переданной строки
        /// для первого QR-Кода</param>
        /// <param name="len1">Вовзращает количество символо из переданной строки
        /// для второго QR-Кода</param>
        /// <param name="len2">Вовзращает количество символо из переданной строки
        /// для третьего QR-Кода</param>
        /// <returns></returns>
        public bool IsInSizeFirstPageQrCodes(QrCodeInfo qrCodeData, out ErrorCorrectionLevelExternal ecl, 
            out int encodedLen, out ZipType zipType, out int len0, out int len1, out int len2)
        {
            // A clone is used because Data is replaced by the compressed text below.
            var dataClone = qrCodeData.Clone();
            ecl = ErrorCorrectionLevelExternal.L;
            EclRange eclRange1;
            EclRange eclRange2;
            EclRange eclRange3;
            string encodedData;
            // Compression is chosen here, so the private check receives already encoded data and
            // encodedLen reports the compressed length without any prefix.
            zipType = getBestArc(dataClone.Data, out encodedData);
            dataClone.Data = encodedData;
            // len0, len1 and len2 receive the private method's len1, len2 and len3; the three
            // range outputs are discarded.
            return
                isInSizeFirstPageQrCodes(dataClone, out ecl, out encodedLen, out len0, out len1, out len2, out eclRange1, out eclRange2, out eclRange3);
        }

        public IEnumerable<byte[]> GetFirstPageQrCodes(
            QrCodeInfo qrCodeData, out int encodedLen,
            out byte size1, out byte size2, out byte size3,
            out ErrorCorrectionLevelExternal clOut, out ZipType zipType)
        {
            size3 = 
                size2 = 
                    size1 = 
                        0;
            clOut = ErrorCorrectionLevelExternal.L;
            zipType = ZipType.EncoderGZip;
            // The clone lets the private method overwrite Data with the compressed text without
            // touching the caller's object; the result always holds three images, repeated as
            // described in getFirstPageQrCodes.
            return getFirstPageQrCodes(qrCodeData.Clone(), out encodedLen, out size1, out size2, out size3, out clOut,
                out zipType);
        }

        /// <summary>
        /// Null or empty entries are skipped, so codes that could not be read may be passed as
        /// null.
        /// </summary>
        public QrCodeInfo ParseFirstPageQrCodes(params string[] datas)
        {
            return parseFirstPageQrCodes(datas);
        }

        /// <summary>
        /// Возвращает массив байт - изображение верхнего QR-Кода для 
        /// передаваемого qrCodeData
        /// </summary>
        /// <param name="qrCodeData">Объект с данными для генерации QR_Кодов</param>
        /// <returns>Байтовый массив - изброжение с полем ecl - Error Corretion Level</returns>
        public byte[] GetUpperQrCode(QrCodeInfo qrCodeData)
        {
            // The clone is needed because getUpperQrCode replaces Data with the full prefixed code
            // text.
            return getUpperQrCode(qrCodeData.Clone());
        }

        public bool IsInsizeUpperQrCode(QrCodeInfo qrCodeData, out byte matrixSize, out ErrorCorrectionLevelExternal clOut,
            out int encodedLen, out ZipType zipType)
        {
            var dataClone = qrCodeData.Clone();
            var encodedData = dataClone.Data;
            encodedLen = encodedData.Length;
            clOut = ErrorCorrectionLevelExternal.L;

            zipType = getBestArc(dataClone.Data, out encodedData);
            dataClone.Data = encodedData;
            // Unlike the lower and first-page checks, the prefix is added before measuring, so
            // encodedLen here includes it and isInsizeUpperQrCode compares the complete code text
            // against the ranges.
            encodedData = addPrefixToQrData(dataClone, zipType, encodedData, 1, 1);
            encodedLen = encodedData.Length;
            dataClone.Data = encodedData;
            return 
                isInsizeUpperQrCode(dataClone, out matrixSize,
                    out clOut);
        }

        public QrCodeInfo ParseUpperQrCode(string data)
        {
            // Expects the full text of one upper code, prefix included.
            return parseUpperQrCode(data);
        }

        public IEnumerable<byte[]> GetLowerQrCodes(
            QrCodeInfo qrCodeData, out byte size1, out byte size2,
            out ErrorCorrectionLevelExternal clOut, out ZipType zipType)
        {
            // Always yields two images; with one part the second is a copy of the first.
            return getLowerQrCodes(qrCodeData.Clone(), out size1, out size2, out clOut, out zipType);
        }

        public bool IsInsizeLowerQrCodes(QrCodeInfo qrCodeData, out ErrorCorrectionLevelExternal ecl,
            out int encodedLen, out ZipType zipType)
        {
            var dataClone = qrCodeData.Clone();
            var encodedData = dataClone.Data;
            ecl = ErrorCorrectionLevelExternal.L;
            zipType = getBestArc(dataClone.Data, out encodedData);
            dataClone.Data = encodedData;
            encodedLen = encodedData.Length;
            int l1 = 0; int l2 = 0;  
            EclRanges eclRanges;
            EclRange r1 = null; EclRange r2 = null;
            // The prefix length is accounted for inside the per-level check, so encodedLen stays
            // the prefix-free compressed length.
            var res = isInsizeLowerQrCodes( dataClone,
                
                out eclRanges, out l1, out l2, out r1, out r2);
            // On failure eclRanges holds the last level tried, so ecl is L whenever false is
            // returned.
            ecl = eclRanges.ErrCorrLevel;
            return res;
        }

        public QrCodeInfo ParseLowerQrCodes(string data1, string data2)
        {
            // Either argument may be null or empty when the data went into a single code.
            return parseLowerQrCodes(data1, data2);
        }

        public IEnumerable<byte[]> GetZipCompressedQrCodes(
            string data, Guid docId, int qrCodeCount,
            out ErrorCorrectionLevelExternal ecl, out int uniqCount, out int compressedSize,
            int imgSize = 170, ZipType zipType = ZipType.GZip)
        {
            // The archiver is the one passed in, not the shortest one; the images number exactly
            // qrCodeCount, with repeats when fewer distinct codes suffice, and uniqCount tells how
            // many are distinct.
            return getZipCompressedQrCodes(data, docId, qrCodeCount, out ecl, out uniqCount, out compressedSize, imgSize,
                zipType);
        }
        public string UnzipQrCodes(IEnumerable<byte[]> sourceData, ZipType zipType = ZipType.GZip)
        {
            // sourceData are the raw byte payloads read from the codes, duplicates allowed, and
            // zipType must be the archiver used when the codes were made.
            return unzipQrCodes(sourceData,zipType);
        }

        public int GetZipCompressedQrCodesUniqCount(
            string data, Guid docId, int qrCodeCount,
            out ErrorCorrectionLevelExternal ecl, out int compressedSize,
            int imgSize = 170, ZipType zipType = ZipType.GZip)
        {
            // Counts the distinct codes GetZipCompressedQrCodes would need without rendering any
            // image.
            return getZipCompressedQrCodesUniqCount(data, docId, qrCodeCount, out ecl, out compressedSize, imgSize, zipType);
        }

        /// <summary>
        /// Потоко-безопасный метод, возвращает байтовый массив - изображение QRCode для
        /// byte[] - по ссылке byte matrixSize - размерность матрицы имиджа
        /// переданных в параметр data данных
        /// </summary>
        /// <param name="data">Строка данных для кодирования в QR-код</param>
        /// <param name="outImgWidth">Ширина генерируемого изображения</param>
        /// <param name="outImgHeight">Длинна генерируемого изображения</param>
        /// <param name="outImageFormat">Формат возвращаемого изображения</param>
        /// <param name="errCorrLevel">Уровень коррекции ошибок генерируемого изображения</param>
        /// <param name="matrixSize">Возвращает размер матрицы - изображения</param>
        /// <returns>Байтовый массив - изображение QRCode для переданных в параметр 
        /// data данных.</returns>
        public byte[] GetQRCodeByteArray(
            string data, int outImgWidth, int outImgHeight,
            ImageFormat outImageFormat, ErrorCorrectionLevelExternal errCorrLevel, out byte matrixSize)
        {
            byte[] imgBytes;

            // getCodeByteArray takes the same lock again; a C# lock is reentrant for the thread
            // that holds it, so the nested lock does not block.
            lock (__getQRCodeLocker)
            {
                imgBytes = getCodeByteArray(BarcodeFormat.QR_CODE, data, outImgWidth,
                    outImgHeight,
                    outImageFormat,
                    errCorrLevel, out matrixSize);
            }
            return imgBytes;
        }
        #endregion 
        #region Private методы
        /// <summary>
        /// Возвращает объект интерфейса iZipApi - в соответствии с переданным параметром zipType
        /// </summary>
        /// <param name="zipType">При Z - ZipArc, при G - GZipArc</param>
        /// <returns>Объект ZIP</returns>
        private iZipApi GetZIP(ZipType zipType)
        {
            // A new archiver is built on every call, unlike the shared ArcDict ones; Zip and GZip
            // follow the instance's base64 flag. Zip exists only here, so getBestArc never selects
            // it.
            switch (zipType)
            {
                    case ZipType.Zip:
                    return new Zip.ZipArc(Encoder.EncodeHelper.GetEncoding(), _isUseBase64Encoding);
                    case ZipType.GZip:
                    return new GZip.GZipArc(Encoder.EncodeHelper.GetEncoding(), _isUseBase64Encoding);
                    case ZipType.EncoderGZip:
                    return new Encoder.EncoderGZip();
                    case ZipType.No:
                    return new Encoder.EncodeHelper();
                default:
                    throw new InvalidOperationException("Неожиданный тип архиватора");
            }
        }

        /// <summary>
        /// Разархивирует список массивов данных в строку
        /// </summary>
        /// <param name="sourceDatas">Массив данных для расзаривации</param>
        /// <param name="zipType">Тип архиватора для разархивации</param>
        /// <returns>Строка - результат разархивации</returns>
        private string unzipQrCodes(IEnumerable<byte[]> sourceDatas, ZipType zipType)
        {
            // Each raw packet is wrapped so its DocId, PacketNum, TotalPacket, Key and Data can be
            // read.
            var toUnzipList = new List<ZipPacketResponced>();
            foreach (var pck in sourceDatas)
            {
                toUnzipList.Add(new ZipPacketResponced(pck));
            }
            // All packets must carry the same document id; a mix throws.
            var docIds = 
                 (from a in toUnzipList select a.DocId).Distinct();
            if(docIds.ToList().Count > 1)
            {
                throw new InvalidOperationException("В переданном массиве данных есть фрагменты принадлежащие разным документам");
            }
            // The number of distinct packet numbers must equal TotalPacket of the first packet, so
            // repeats pass, e.g. seven packets numbered 0,1,2,0,1,2,0 with TotalPacket 3. An empty
            // input makes First throw InvalidOperationException.
            var uniqPacketNums = 
                (from a in toUnzipList select a.PacketNum).Distinct();
            if(toUnzipList.First().TotalPacket != uniqPacketNums.ToList().Count)
            {
                throw new InvalidOperationException("Количество переданных пакетов не совпадает с необходимым для распаковки количеством пакетов данных");
            }
            // Keeps the first packet for each distinct Key, so repeated copies are written only
            // once.
            var uniqKeys = (from a in toUnzipList select a.Key).Distinct().ToList();
            var packArr = (from key in uniqKeys select new {key, item = toUnzipList.First(a => a.Key == key)}).Select(a=>a.item).ToList();
            using (var ms = new MemoryStream())
            {
                // Payloads are joined in PacketNum order whatever the scan order was, rebuilding
                // the compressed stream.
                foreach (var pck in packArr.OrderBy(a => a.PacketNum))
                {
                    ms.Write(pck.Data,0,pck.Data.Length);
                }
                // Decompression uses the caller's archiver type.
                var unzipedArc = GetZIP(zipType);
                return unzipedArc.UnzipStream(ms);
            }

        }

        private int getZipCompressedQrCodesUniqCount(
            string data, Guid docId, int qrCodeCount,
            out ErrorCorrectionLevelExternal ecl, out int compressedSize, int imgSize, ZipType zipType)
        {
            ecl = ErrorCorrectionLevelExternal.L;
            compressedSize = 0;

            var encoding = Encoder.EncodeHelper.GetEncoding();

            var zipArc = GetZIP(zipType);
            // The whole text is compressed once; each level below only re-splits this string.
            var zipStr = zipArc.ZipString(data);
            compressedSize = zipStr.Length;
            // totalPackets lives outside the loop, so after the first level the prefix lambda
            // formats the count found for the previous level. Under D2 that does not change the
            // prefix width while counts stay below 100.
            byte totalPackets = 0;
            // Levels run from H to L and the loop stops at the first whose split needs at most
            // qrCodeCount codes. If none does, the count computed at L is returned; unlike
            // getZipCompressedQrCodes nothing is thrown.
            foreach (var er in __eclRanges)
            {
                ecl = er.ErrCorrLevel;

                // Single throws if this level's table has no range, or more than one, for matrix
                // size 85.
                var eclRange = er.RangeList.Single(a => a.MatrixSize == QrUtils.MATRIX_SIZE_85);
                var docIdBytes = encoding.GetBytes(docId.ToString());
                byte packetNum = 0;
                // The lambda captures packetNum and totalPackets as variables, so it reads
                // whatever they hold at the moment it is called. The prefix is the Guid's default
                // 36-character form followed by two two-digit numbers.
                Func<string> createPrefix =
                    () =>
                    {
                        string docIdStr = encoding.GetString(docIdBytes);
                        return $"{docIdStr}{packetNum:D2}{totalPackets:D2}";
                    };
                var evenData = evenMatrixDataRanges(zipStr, createPrefix, eclRange, ref packetNum);
                totalPackets = (byte)evenData.Length;
                packetNum = 0;

                if (totalPackets<= qrCodeCount)
                {
                    
                    break;
                }
            }
            return totalPackets;
        }

        private IEnumerable<byte[]> getZipCompressedQrCodes(
            string data, Guid docId, int qrCodeCount,
            out ErrorCorrectionLevelExternal ecl, out int uniqCount, out int compressedSize,
            int imgSize, ZipType zipType)
        {
            var res = new List<byte[]>();
            ecl = ErrorCorrectionLevelExternal.L;
            compressedSize = 0;
            uniqCount = 0;
            
            var encoding = Encoder.EncodeHelper.GetEncoding();

            var zipArc = GetZIP(zipType);
            // The document is compressed once with the requested archiver; every level below
            // re-splits this same string.
            var zipStr = zipArc.ZipString(data);
            compressedSize = zipStr.Length;
            // Levels run from H to L and the first whose split fits into qrCodeCount codes is
            // rendered.
            foreach (var er in __eclRanges)
            {
                ecl = er.ErrCorrLevel;
                
                var eclRange = er.RangeList.Single(a => a.MatrixSize == QrUtils.MATRIX_SIZE_85);
                var docIdBytes = encoding.GetBytes(docId.ToString());
                byte packetNum = 0;
                byte totalPackets = 0;
                Func<string> createPrefix =
                    () =>
                    {
                        string docIdStr = encoding.GetString(docIdBytes);
                        return $"{docIdStr}{packetNum:D2}{totalPackets:D2}";
                    };
                // This first split only counts the parts. packetNum is never incremented and
                // totalPackets is still 0, so every prefix carries zeros of the final width.
                var evenData = evenMatrixDataRanges(zipStr, createPrefix, eclRange, ref packetNum);
                totalPackets = (byte)evenData.Length;
                packetNum = 0;

                // Once the count is known, the split is redone with a lambda that returns the
                // current packetNum and then increments it, and that writes the real total.
                if (totalPackets <= qrCodeCount)
                {
                    createPrefix =
                        () =>
                        {
                            string docIdStr = encoding.GetString(docIdBytes);
                            return $"{docIdStr}{packetNum++:D2}{totalPackets:D2}";
                        };
                    // evenMatrixDataRanges resets packetNum to 0 through its ref parameter before
                    // every split attempt. Since the lambda captured that same variable, a retried
                    // attempt numbers from 0 again instead of continuing.
                    evenData = evenMatrixDataRanges(zipStr, createPrefix, eclRange, ref packetNum);
                    foreach (string dataRow in evenData)
                    {
                        // Each part becomes a square BMP of imgSize pixels at the chosen level.
                        byte[] byteArray = getCodeByteArray(BarcodeFormat.QR_CODE,
                            dataRow,
                            imgSize, imgSize,
                            ImageFormat.Bmp,
                            er.ErrCorrLevel);
                        res.Add(byteArray);
                    }

                    // Pads the list to exactly qrCodeCount images by cycling through the distinct
                    // ones, each addition being a fresh copy of the bytes. For example, distinct
                    // A, B, C with qrCodeCount 7 give A B C A B C A.
                    uniqCount = res.Count;
                    var cloneResList = res.ToList();
                    var i = uniqCount;
                    var sourceIndex = 0;
                    while(i< qrCodeCount)
                    {
                        // Wraps the index back to the first distinct image after the last one.
                        if (sourceIndex >= cloneResList.Count) sourceIndex = 0;
                        var source = cloneResList[sourceIndex];
                        var copy = new byte[source.Length];
                        source.CopyTo(copy, 0);
                        res.Add(copy);
                        i++;
                        sourceIndex++;
                    }
                    
                    return res;
                }
            }

            // Reached only when even level L needs more than qrCodeCount codes; no image is
            // returned.
            throw new InvalidOperationException(
                $"Формируемое количество QrCode превышает заданный предел {qrCodeCount}");
        }

        /// <summary>
        /// Tries each part length i from BytesTo down to BytesFrom, hands it to SplitOnParts with
        /// the prefix factory, and returns the first split whose shortest string is at least
        /// BytesFrom, so no part falls below this range. If no i qualifies, the split for i equal
        /// to BytesFrom is returned. If BytesFrom exceeds BytesTo the loop never runs and null is
        /// returned.
        /// </summary>
        private static string[] evenMatrixDataRanges(
            string strToQrCodes, Func<string> createPrefix, EclRange eclRange,
            ref byte packetNum)
        {
            string[] res = null; 
            var to = eclRange.BytesTo;
            var from = eclRange.BytesFrom;
            for (var i = to; i >= from; i--)
            {
                // Resets the caller's counter, which a numbering prefix lambda may have advanced
                // during the previous attempt.
                packetNum = 0;
                res = Encoder.Extension.StringExtension.SplitOnParts(strToQrCodes, i, createPrefix);
                // Only the shortest string matters; a short leftover is what pushes a code into a
                // smaller range.
                var min = res.Min(a => a.Length);
                if (min >= from)
                {
                    return res;
                }
            }
            return res;
        }

        /// <summary>
        /// Возвращает ИСТИНУ в случае если переданные в qrCodeData данные помещаются в
        /// 1-2 QR-Кода
        /// </summary>
        /// <param name="qrCodeData">Объект-контейнер для пакетирования данных в  
        /// QR-Коды</param>
        /// <param name="ecl">Выходной параметр - определяет
        /// какой максимальный уровень коррекции (восстановления)
        /// используется для указанного количества данных</param>
        /// <param name="encodedLen">Возвращает фактичecкий размер строки qrCodeData.Data
        /// возможно сжатый архиватором</param>
        /// <param name="len1">Возвращает количество символов из qrCodeData.Data для первого QR-Кода</param>
        /// <param name="len2">Возвращает количество символов из qrCodeData.Data для второго QR-Кода</param>
        /// <param name="len3">Возвращает количество символов из qrCodeData.Data для третьего QR-Кода</param>
        /// <param name="eclRange1">ссылка на объект диапазон размеров символов для
        /// превого QR-Кода</param>
        /// <param name="eclRange2">ссылка на объект диапазон размеров символов для
        /// второго QR-Кода</param>
        /// <param name="eclRange3">ссылка на объект диапазон размеров символов для
        /// третьего QR-Кода</param>
        /// <returns>True - если на 1-3 QR-Кодах могут полностью поместиться 
        /// переданные данные. False - если данные не помещаются на 2-х кодах
        /// с любым допустимым уровнем коррекции ошибок. Либо данные не соответствуют
        /// правилам использования данной версии библиотеки.</returns>
        private bool isInSizeFirstPageQrCodes(
            QrCodeInfo qrCodeData, out ErrorCorrectionLevelExternal ecl,
            out int encodedLen, out int len1, out int len2, out int len3,
            out EclRange eclRange1, out EclRange eclRange2, out EclRange eclRange3)
        {
            ecl = ErrorCorrectionLevelExternal.L;
            // Data arrives already compressed, so encodedLen is its length without any prefix.
            encodedLen = qrCodeData.Data.Length;
            len1 = len2 = len3 = 0;
            eclRange1 = eclRange2 = eclRange3 = null;
            // Tries H, Q, M, L with a fresh clone each time, because the per-level check cuts Data
            // down. On failure ecl ends at L and all lengths are 0 with null ranges.
            foreach (var eclRanges in __eclRanges)
            {
                ecl = eclRanges.ErrCorrLevel;
                var res = isInSizeFirstPageQrCodesWithEclRange(qrCodeData.Clone(), eclRanges, out len1, out len2, out len3, out eclRange1,
                    out eclRange2, out eclRange3);
                if (res)
                    return true;
            }
            return false;
        }

        private bool isInSizeFirstPageQrCodesWithEclRange(
            QrCodeInfo qrCodeData, EclRanges eclRanges,
            out int len1, out int len2, out int len3,
            out EclRange eclRange1, out EclRange eclRange2, out EclRange eclRange3)
        {
            len1 = len2 = len3 = 0;
            eclRange1 = eclRange2 = eclRange3 = null;
            // A prefix with placeholder part number and count 0 is built only to learn its length,
            // which is then reserved in each code.
            string fakePrefix = new QrCodePrefix(
                    qrCodeData,
                    ZipType.EncoderGZip,
                    0,
                    0
                ).ToString();

            var fakePrefixLen = fakePrefix.Length;
            var dataLen = qrCodeData.Data.Length;

            // The first code is measured against this level's range for matrix size 69; Single
            // throws if the table lacks exactly one.
            var eclRange = eclRanges.RangeList.Single(a => a.MatrixSize == QrUtils.MATRIX_SIZE_69);
            eclRange1 = eclRange;
            // The comparison is strict. With BytesTo 300 and a 50-character prefix, up to 249 data
            // characters go into the single code.
            if (dataLen + fakePrefixLen < eclRange.BytesTo)
            {
                len1 = dataLen;
                return true;
            }
            else
            {
                // Otherwise the first code is filled to BytesTo exactly, e.g. 250 characters with
                // the numbers above. The remainder goes to the lower-code check, which places it
                // in one or two more codes of at most 85.
                len1 = eclRange.BytesTo - fakePrefixLen;
                qrCodeData.Data = qrCodeData.Data.Substring(len1);
                var res = isInsizeLowerQrCodesWithEclRange(qrCodeData.Clone(), eclRanges, out len2, out len3, out eclRange2, out eclRange3);
                if (!res)
                {
                    // A remainder that does not fit discards the whole layout for this level, so
                    // all lengths return 0.
                    len1 = len2 = len3 = 0;
                    eclRange1 = eclRange2 = eclRange3 = null;
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Возвращает массив массивов байт(изображений) с необходимым количеством QR-Кодов для
        /// записи переданных в qrCodeData данных
        /// </summary>
        /// <param name="qrCodeData">Данные для записи в QR-Коды</param>
        /// <param name="encodedLen">Возвращает фактичecкий размер строки qrCodeData.Data
        /// возможно сжатый архиватором</param>
        /// <param name="size1">Размер первого QR-Кода в пикселях</param>
        /// <param name="size2">Размер второго QR-Кода в пикселях</param>
        /// <param name="size3">Размер третьего QR-Кода в пикселях</param>
        /// <param name="clOut">уровень коррекции ошибок генерируемых QR-Кодов</param>
        /// <param name="zipType">Тип архиватора использованный при компрессии данных</param>
        /// <returns>Массив byte[] - изображений в формате BMP c надписями</returns>
        private IEnumerable<byte[]> getFirstPageQrCodes(
            QrCodeInfo qrCodeData, out int encodedLen,
            out byte size1, out byte size2, out byte size3,
            out ErrorCorrectionLevelExternal clOut, out ZipType zipType)
        {
            size1 = size2 = size3 = 0;
            List<byte[]> res = new List<byte[]>();
            string encodedData;
            // Data becomes the compressed text; the fit check and all slices below work on it.
            zipType = getBestArc(qrCodeData.Data, out encodedData);
            qrCodeData.Data = encodedData;

            int len1, len2, len3;
            // Throws if no level yields a layout; clOut is the single level used for every code in
            // the set.
            if (!isInSizeFirstPageQrCodes(qrCodeData, out clOut, out encodedLen,
                out len1, out len2, out len3, 
                out EclRange eclRange1, out EclRange eclRange2, out EclRange eclRange3))
                throw new InvalidOperationException("Данные не помещаются в QR-Коды");
            // Out parameters cannot be used inside lambdas, so the archiver and level are copied
            // to locals the three functions capture.
            var locZipType = zipType;
            var locClOut = clOut;
            byte cnt = 1;
            // The number of codes that hold data follows from which lengths are non-zero.
            if (len3 > 0)
            {
                cnt = 3;
            }
            else if (len2 > 0)
            {
                cnt = 2;
            }
            else
            {
                cnt = 1;
            }
            
            Func<byte, byte> func1;
            Func<byte, byte> func2;
            Func<byte, byte> func3;
            // Each function renders one slice: the first takes characters 0 to len1, the second
            // the next len2, the third the next len3. Each stamps the slice with its part number
            // out of cnt, adds the image count times, and returns the matrix size ZXing produced.
            func1 = count =>
            {
                // The clone carries only this slice as Data when the prefix is built.
                var qrCodeDataLoc = qrCodeData.Clone();
                var str = encodedData.Substring(0, len1);
                qrCodeDataLoc.Data = str;
                str = addPrefixToQrData(qrCodeDataLoc, locZipType, str,
                    1,
                    cnt);
                // Рассчитаем колличество пикселей на QR-код с учетом необходимости 
                // запаса в один символ чтобы выполнить разбиение матрицы на равные 
                // подматрицы
                var qrSize1 = 138;
                // Integer division, then multiplying back, gives an image width that is an exact
                // multiple of the matrix size, e.g. 138 / 69 = 2 and a 138-pixel image.
                var iSZ = qrSize1 / eclRange1.MatrixSize;

                var imageSize = (byte)(eclRange1.MatrixSize * iSZ); 

                if (imageSize > 138) imageSize = 138;

                var imgBytes1 = getCodeByteArray(BarcodeFormat.QR_CODE,
                    str,
                    imageSize, imageSize,
                    ImageFormat.Bmp,
                    locClOut, out byte sizeTmp);

                // The same array reference is added each time, so repeated entries share one
                // buffer.
                for (int i1 = 0; i1 < count; i1++)
                {
                    res.Add(imgBytes1);
                }
                
                return sizeTmp;

            };
            func2 = count =>
            {
                var qrCodeDataLoc = qrCodeData.Clone();
                var str = encodedData.Substring(len1, len2);
                qrCodeDataLoc.Data = str;
                str = addPrefixToQrData(qrCodeDataLoc, locZipType, str,
                    2,
                    cnt);
                // The second and third codes aim at 170 pixels, e.g. 85 modules give 2 pixels per
                // module and 170 pixels, 57 modules give 114.
                var qrSize2 = 170;
                var iSZ = qrSize2 / eclRange2.MatrixSize;
                var imageSize = (byte)(eclRange2.MatrixSize * iSZ); 

                if (imageSize > 170) imageSize = 170;

                var imgBytes2 = getCodeByteArray(BarcodeFormat.QR_CODE,
                    str,
                    imageSize, imageSize,
                    ImageFormat.Bmp,
                    locClOut,
                    out byte sizeTmp);
                for (int i1 = 0; i1 < count; i1++)
                {
                    res.Add(imgBytes2);
                }

                return sizeTmp;
            };
            func3 = count =>
            {
                var qrCodeDataLoc = qrCodeData.Clone();
                var str = encodedData.Substring(len1 + len2, len3);
                qrCodeDataLoc.Data = str;
                str = addPrefixToQrData(qrCodeDataLoc, locZipType, str,
                    3,
                    cnt);
                var qrSize3 = 170;
                var iSZ = qrSize3 / eclRange3.MatrixSize;
                var imageSize = (byte)(eclRange3.MatrixSize * iSZ); 

                if (imageSize > 170) imageSize = 170;

                var imgBytes3 = getCodeByteArray(BarcodeFormat.QR_CODE,
                    str,
                    imageSize, imageSize,
                    ImageFormat.Bmp,
                    locClOut,
                    out byte sizeTmp);
                for (int i1 = 0; i1 < count; i1++)
                {
                    res.Add(imgBytes3);
                }

                return sizeTmp;
            };

            
            // The result always holds three images: one slice drawn three times, two slices as
            // first once and second twice, or three slices once each. Sizes of codes not drawn
            // stay 0.
            switch (cnt)
            {
                case 1:
                    size1 = func1(3);
                    break;
                case 2:
                    size1 = func1(1);
                    size2 = func2(2);
                    break;
                default:
                    size1 = func1(1);
                    size2 = func2(1);
                    size3 = func3(1);
                    break;
            }
            return res;
        }

        /// <summary>
        /// Возвращает QrCodeInfo - информацию об объекте, которые хранивхся
        /// в AztecQRCode
        /// </summary>
        /// <param name="datas">Данные из QRCode</param>
        /// <returns></returns>
        private QrCodeInfo parseFirstPageQrCodes(params String[] datas)
        {
            // Null or empty strings are skipped and the rest are parsed. At least one must remain
            // and every one must be version compatible, and UnzipMany then joins them into one
            // object.
            var prefExists = new List<QrCodePrefix>();
            foreach (var d in datas)
            if(!string.IsNullOrEmpty(d))
               prefExists.Add(QrCodePrefix.Parse(d));
            if (prefExists.Count == 0)
                throw new ArgumentNullException("Хотя бы одна строка данных должна быть значимой");
            if (prefExists.Count(a => !a.IsComapibleWithCurrVersion) > 0)
                throw new InvalidOperationException(NO_COMPATIBLE_VERSION_STRING);
            
            return QrCodePrefix.UnzipMany(prefExists.ToArray());
        }
        /// <summary>
        /// Возвращает ИСТИНУ в случае если переданные в qrCodeData данные помещаются в
        /// 1-2 QR-Кода
        /// </summary>
        /// <param name="qrCodeData">Объект-контейнер для пакетирования данных в  
        /// QR-Коды</param>
        /// <param name="eclRanges">Уровень коррекции ошибок для определения ИСТИНЫ</param>
        /// <param name="len1">Возвращает длину данных для первого QR-Кода</param>
        /// <param name="len2">Возвращает длину данных для второго QR-Кода</param>
        /// <param name="eclRange1">ссылка на объект диапазон размеров символов для
        /// превого QR-Кода</param>
        /// <param name="eclRange2">ссылка на объект диапазон размеров символов для
        /// второго QR-Кода</param>
        /// <returns>True - если на 1-2 QR-Кодах могут полностью поместиться 
        /// переданные данные. False - если данные не помещаются на 2-х кодах
        /// с любым допустимым уровнем коррекции ошибок. Либо данные не соответствуют
        /// правилам использования данной версии библиотеки.</returns>
        private bool isInsizeLowerQrCodes(
            QrCodeInfo qrCodeData, out EclRanges eclRanges, 
            out int len1, out int len2, out EclRange eclRange1, out EclRange eclRange2)
        {
            len1 = len2 = 0;
            eclRanges = null;
            eclRange1 = eclRange2 = null;
            // Tries H to L with a fresh clone each time. eclRanges is set before each attempt, so
            // it is the fitting level on success and L on failure.
            foreach (var eclRanges1 in __eclRanges)
            {
                eclRanges = eclRanges1;
                var res = isInsizeLowerQrCodesWithEclRange(qrCodeData.Clone(), eclRanges1, out len1, out len2, out eclRange1, out eclRange2);
                if (res)
                    return true;
            }
            return false;
        }

        private bool isInsizeLowerQrCodesWithEclRange(
            QrCodeInfo qrCodeData, EclRanges eclRanges, 
            out int len1, out int len2, out EclRange eclRange1, out EclRange eclRange2)
        {
            var dataLen = qrCodeData.Data.Length;
            len1 = len2 = 0;
            // Placeholder part number and count 0 serve only to measure the prefix length.
            string fakePrefix = new QrCodePrefix(
                qrCodeData,
                ZipType.EncoderGZip,
                0,
                0
            ).ToString();
            var fakePrefixLen = fakePrefix.Length;

            eclRange1 = eclRange2 = null;
            // The prefix-free length decides between one and two codes; false when no range of
            // this level covers it. SingleOrDefault throws if two ranges cover the same length.
            var eclRange = eclRanges.RangeList
                .SingleOrDefault(a => a.BytesFrom <= dataLen
                                      && a.BytesTo >= dataLen);
            if (eclRange == null) return false;
            // Without its prefix the data needs at most 85; the lookup is repeated with the prefix
            // added.
            if (eclRange.MatrixSize <= MATRIX_SIZE_85)
            {
                eclRange = eclRanges.RangeList
                    .SingleOrDefault(a => a.BytesFrom <= dataLen + fakePrefixLen
                                          && a.BytesTo >= dataLen + fakePrefixLen);

                eclRange1 = eclRange;
                // Still below 85 with the prefix: one code holds everything and len2 is 0.
                if (eclRange.MatrixSize < QrUtils.MATRIX_SIZE_85)
                {
                    len1 = dataLen;
                    len2 = 0;
                    return true;
                }

                // Reaching 85 with the prefix splits the data into halves, the odd character going
                // to the second, e.g. 301 gives 150 and 151. Each half plus its prefix picks its
                // own range.
                len1 = dataLen / 2;
                len2 = dataLen - len1;
                var l1 = len1;
                var l2 = len2;
                eclRange1 = eclRanges.RangeList
                    .SingleOrDefault(a => a.BytesFrom <= l1 + fakePrefixLen
                                          && a.BytesTo >= l1 + fakePrefixLen);
                eclRange2 = eclRanges.RangeList
                    .SingleOrDefault(a => a.BytesFrom <= l2 + fakePrefixLen
                                          && a.BytesTo >= l2 + fakePrefixLen);

                return true;
            }
            else
            {

                // The data alone needs more than 85. It is halved the same way, and the layout
                // holds only if both halves with their prefixes stay at or below 85; otherwise all
                // outputs are cleared.
                len1 = dataLen / 2;
                len2 = dataLen - len1;
                var l1 = len1;
                var l2 = len2;
                var eclRange1Tmp = eclRanges.RangeList
                    .SingleOrDefault(a => a.BytesFrom <= l1 + fakePrefixLen
                                          && a.BytesTo >= l1 + fakePrefixLen);
                eclRange2 = eclRanges.RangeList
                    .SingleOrDefault(a => a.BytesFrom <= l2 + fakePrefixLen
                                          && a.BytesTo >= l2 + fakePrefixLen);
                var res = (eclRange1Tmp.MatrixSize <= MATRIX_SIZE_85) && (eclRange2.MatrixSize <= MATRIX_SIZE_85);
                eclRange1 = eclRange1Tmp;
                if (!res)
                {
                    len1 = 0; len2 = 0;
                    eclRange1 = eclRange2 = null;
                }

                return res;
            }
        }

        private IEnumerable<byte[]> getLowerQrCodes(QrCodeInfo qrCodeData,
            out byte size1, out byte size2,
            out ErrorCorrectionLevelExternal clOut, out ZipType zipType)
        {
            var res = new List<byte[]>();
            size1 = 0;
            size2 = 0;
            string encodedData;
            byte sizeTmp1 = 0, sizeTmp2 = 0;
            // Data is compressed first; the check and the slices use the compressed text.
            zipType = getBestArc(qrCodeData.Data, out encodedData);
            qrCodeData.Data = encodedData;

            EclRanges eclRanges;
            var len1 = 0; var len2 = 0;
            EclRange eclRange1 = null, eclRange2 = null;
            // Throws when no level fits the data into two codes of at most 85.
            if (!isInsizeLowerQrCodes(qrCodeData, out eclRanges, 
                out len1, out len2, out eclRange1, out eclRange2))
            {
                throw new InvalidOperationException(
                    $"Размерность матрицы превышает {QrUtils.MATRIX_SIZE_85} единиц");
            }

            // The level that fit is used for both codes.
            clOut = eclRanges.ErrCorrLevel;
            // One part: the code is rendered once and a byte-for-byte copy is added, so two images
            // are always returned with equal sizes.
            if (len2 == 0)
            {
                encodedData = addPrefixToQrData(qrCodeData, zipType, encodedData,
                    1, 
                    1);
                var qrSize = 170;
                var iSZ = qrSize / eclRange1.MatrixSize;
                var imageSize = (byte)(eclRange1.MatrixSize * iSZ);
                if (imageSize > 170) imageSize = 170;
                var imgBytes1 = getCodeByteArray(BarcodeFormat.QR_CODE,
                    encodedData,
                    imageSize, imageSize,
                    ImageFormat.Bmp, clOut, out sizeTmp1);
                res.Add(imgBytes1);
                var imgBytes2 = new byte[imgBytes1.Length];
                imgBytes1.CopyTo(imgBytes2, 0);
                res.Add(imgBytes2);
                size1 = 
                    size2 = sizeTmp1;
            }
            else
            {
                // Two parts are stamped 1 of 2 and 2 of 2. Each image is sized from its own range,
                // aiming at 170 pixels.
                var encodedData1 = addPrefixToQrData(qrCodeData, zipType, encodedData.Substring(0, len1),
                    1, 
                    2);
                var encodedData2 = addPrefixToQrData(qrCodeData, zipType, encodedData.Substring(len1, len2),
                    2, 
                    2);
                var qrSize = 170;
                // For example, a 77-module part gives 170 / 77 = 2 pixels per module and a
                // 154-pixel image.
                var iSZ = qrSize / eclRange1.MatrixSize;
                var imageSize = (byte)(eclRange1.MatrixSize * iSZ);

                if (imageSize > 170) imageSize = 170;
                var imgBytes1 = getCodeByteArray(BarcodeFormat.QR_CODE,
                    encodedData1,
                    imageSize, imageSize,
                    ImageFormat.Bmp, clOut, out sizeTmp1);
                res.Add(imgBytes1);
                size1 = sizeTmp1;
                iSZ = qrSize / eclRange2.MatrixSize;

                imageSize = (byte)(eclRange2.MatrixSize * iSZ);

                if (imageSize > 170) imageSize = 170;
                var imgBytes2 = getCodeByteArray(BarcodeFormat.QR_CODE,
                    encodedData2,
                    imageSize, imageSize,
                    ImageFormat.Bmp, clOut, out sizeTmp2);
                res.Add(imgBytes2);
                size2 = sizeTmp2;
            }
            return res;
        }

        /// <summary>
        /// Возвращает QrCodeInfo - информацию об объекте, которые хранился
        /// в AztecQRCode
        /// </summary>
        /// <param name="data1">Данные из первого QRCode</param>
        /// <param name="data2">Данные из второго QRCode</param>
        /// <returns>Распакованные данные</returns>
        private QrCodeInfo parseLowerQrCodes(string data1, string data2)
        {
            // Both missing is an error; at least one code must have been read.
            if (string.IsNullOrEmpty(data1) && string.IsNullOrEmpty(data2))
            {
                throw new ArgumentException("Оба аргумента не могут иметь значение null");
            }
            QrCodePrefix prefix;
            // Only the first present: it is accepted only when its prefix says part 1 of 1, which
            // is the case where getLowerQrCodes printed two copies of one code.
            if (!string.IsNullOrEmpty(data1) && string.IsNullOrEmpty(data2))
            {
                prefix = QrCodePrefix.Parse(data1);
                if (!prefix.IsComapibleWithCurrVersion)
                {
                    throw new InvalidOperationException(NO_COMPATIBLE_VERSION_STRING);
                }
                if (prefix.Number == prefix.Count && prefix.Number == 1)
                {
                    return prefix.UnzipNoPrefixData();
                }
                throw new InvalidOperationException("Отсутствует часть информации, необходимая для распаковки данных");
            }
            // Only the second present: the same 1-of-1 rule applies.
            if (string.IsNullOrEmpty(data1) && !string.IsNullOrEmpty(data2))
            {
                prefix = QrCodePrefix.Parse(data2);
                if (!prefix.IsComapibleWithCurrVersion)
                {
                    throw new InvalidOperationException(NO_COMPATIBLE_VERSION_STRING);
                }
                if (prefix.Number == prefix.Count && prefix.Number == 1)
                {
                    return prefix.UnzipNoPrefixData();
                }
                throw new InvalidOperationException("Отсутствует часть информации, необходимая для распаковки данных");
            }
            else
            {
                // Both present: if the first is already 1 of 1, the second is its copy and is not
                // read. Otherwise both parts are parsed and joined by UnzipMany.
                prefix = QrCodePrefix.Parse(data1);
                if (!prefix.IsComapibleWithCurrVersion)
                {
                    throw new InvalidOperationException(NO_COMPATIBLE_VERSION_STRING);
                }
                if (prefix.Number == prefix.Count && prefix.Number == 1)
                {
                    return prefix.UnzipNoPrefixData();
                }
                var toDecoded = QrCodePrefix.Parse(data2);
                return QrCodePrefix.UnzipMany(prefix, toDecoded);
            }
        }

        /// <summary>
        /// Возвращает квадратную матрицу с необходимым размером контейнера QrCode
        /// </summary>
        /// <param name="qrCodeData">Объект с данными для генерации QR_Кодов</param>
        /// <returns>byte[sz, sz] осдержимое изображения</returns>
        private byte[] getUpperQrCode(QrCodeInfo qrCodeData)
        {
            byte matrixSizeOut = 0;
            ErrorCorrectionLevelExternal clOut = ErrorCorrectionLevelExternal.L;
            string encodedData;
            // Data is compressed and then replaced by the complete code text with prefix 1 of 1,
            // which is what the size check measures.
            var zipType = getBestArc(qrCodeData.Data, out encodedData);
            qrCodeData.Data = encodedData;
            encodedData = addPrefixToQrData(qrCodeData, zipType, encodedData, 1, 1);
            qrCodeData.Data = encodedData;
            // Throws when no level fits the text into a matrix of at most 69.
            if (!isInsizeUpperQrCode(qrCodeData, out matrixSizeOut, out clOut)) throw new InvalidOperationException($"Размерность матрицы превышает {QrUtils.MATRIX_SIZE_69} единиц");

            // The chosen level's table is searched again for the range of the final text length.
            // That range's matrix size gives whole pixels per module within 138, e.g. 49 modules
            // give 2 per module and a 98-pixel image.
            var eclRange = __eclRanges.Single(a=>a.ErrCorrLevel == clOut);
            var len = encodedData.Length;
            var bytesSz = eclRange.RangeList.Single(a => a.BytesFrom <= len 
                                                         && a.BytesTo >= len);
            var qrSize = 138;
            var iSZ = qrSize / bytesSz.MatrixSize;
            var imageSize = bytesSz.MatrixSize * iSZ;

            if (imageSize > 138) imageSize = 138;

            return getCodeByteArray(BarcodeFormat.QR_CODE, encodedData, 
                    imageSize, imageSize, 
                    ImageFormat.Bmp, eclRange.ErrCorrLevel);

        }

        /// <summary>
        /// Возвращает ИСТИНУ в случае, если в QRCode поместятся переданные данные,
        /// и true - по ссылке на перечисление QRCode.ErrorCorrectionLevel, который можно 
        /// использовать для кодирования строки.
        /// </summary>
        /// <param name="qrCodeData">Объект-контейнер для пакетирования данных в  
        /// QR-Коды</param>
        /// <param name="matrixSizeOut">размер матрицы имиджа</param>
        /// <param name="clOut">Выходной - Уровень коррекции ошибок</param>
        /// <returns>Если объект qrCodeData упакуется в QrCode 
        /// возвращает true, и по ссылке перечисление QRCode.ErrorCorrectionLevel, которое
        /// можно использовать для кодирования строки. В случае если
        /// строку не удасться упаковать - возвращает false</returns>
        private bool isInsizeUpperQrCode(
            QrCodeInfo qrCodeData, out byte matrixSizeOut, out ErrorCorrectionLevelExternal clOut)
        {
            matrixSizeOut = 0;
            clOut = ErrorCorrectionLevelExternal.L;
            // Tries H to L and returns the first level whose table has a range containing the full
            // text length with matrix size at most 69. On failure clOut stays L and matrixSizeOut
            // 0; SingleOrDefault throws if two such ranges match.
            foreach (var eclRanges in __eclRanges)
            {
                var len = qrCodeData.Data.Length;

                var bytesSz = eclRanges.RangeList.SingleOrDefault(a=>a.BytesFrom <= len 
                                                             && a.BytesTo >= len 
                                                             && a.MatrixSize<=MATRIX_SIZE_69);
                if (bytesSz != null)
                {
                    clOut = eclRanges.ErrCorrLevel;
                    matrixSizeOut = bytesSz.MatrixSize;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Возвращает информацию о передаваемых в виде строки данных отобразимых QR-Кодом.
        /// </summary>
        /// <param name="data">Строка с префиксом. Единственная строка QR-Кода</param>
        /// <returns>Распакованные данные</returns>
        private QrCodeInfo parseUpperQrCode(string data)
        {
            // Expects the full code text. Its prefix is parsed and checked for compatibility, then
            // the data after it is unpacked.
            var prefix = QrCodePrefix.Parse(data);
            if (!prefix.IsComapibleWithCurrVersion)
            {
                throw new InvalidOperationException(NO_COMPATIBLE_VERSION_STRING);
            }
            return prefix.UnzipNoPrefixData();
        }

        private string addPrefixToQrData(QrCodeInfo qrCodeData, ZipType zipType, 
            string encodedData, byte num, byte cnt)
        {
            // Callers pass a 1-based part number and the total number of parts; the prefix is
            // built from qrCodeData and zipType as given.
            QrCodePrefix prefix =
                new QrCodePrefix(
                    qrCodeData,
                    zipType,
                    num,
                    cnt
                );
            // The code text is the prefix followed directly by the data slice.
            return $"{prefix.ToString()}{encodedData}";
        }

        private ZipType getBestArc(string data, out string encodedData)
        {
            // The full string is written to the trace listeners before and after encoding.
            System.Diagnostics.Trace.Write($"QrUtils.getBestArc():String (len={data.Length}) before encode:\r\n{data}");
            encodedData = data;
            var len1 = encodedData.Length;
            string contentEncoded = encodedData;
            ZipType optEncoding = ZipType.No;
            // Every ArcDict archiver is run on the original data. One wins only if strictly
            // shorter than the best so far, so ties keep the one seen first. If none beats the
            // input length, the input is returned unchanged with ZipType.No.
            foreach (var arc in ArcDict)
            {
                // One archiver reporting forbidden symbols stops the whole selection with an
                // exception, even if another archiver would accept the data.
                if (arc.Value.IsContainsWrongSymbols(data))
                {
                    throw new InvalidOperationException("Строка содержит символы, которые являются управляющими для кодирования строки");
                }

                encodedData = arc.Value.ZipString(data);
                if (encodedData.Length < len1)
                {
                    len1 = encodedData.Length;
                    contentEncoded = encodedData;
                    optEncoding = arc.Key;
                }
            }

            System.Diagnostics.Trace.Write($"QrUtils.getBestArc(): EncodeMethod:{optEncoding}\r\nString (len={contentEncoded.Length}) after encode:\r\n{contentEncoded}");
            encodedData = contentEncoded;



            return optEncoding;
        }

        private Encoder.EncodeHelper getEncodeHelper()
        {
            return new Encoder.EncodeHelper();
        }

        /// <summary>
        /// Возвращает байтовый массив - изображение QRCode для
        /// переданных в параметр data данных
        /// </summary>
        /// <param name="format">QR_Code</param>
        /// <param name="data">Данные для кодирования в QR-код</param>
        /// <param name="outImgWidth">Ширина генерируемого изображения</param>
        /// <param name="outImgHeight">Длинна генерируемого изображения</param>
        /// <param name="outImageFormat">Формат возвращаемого изображения</param>
        /// <param name="errCorrLevel">Уровень коррекции ошибок генерируемого изображения</param>
        /// <returns>Байтовый массив - изображение QRCode для переданных в параметр 
        /// data данных.</returns>
        private byte[] getCodeByteArray(
            BarcodeFormat format, string data,
            int outImgWidth, int outImgHeight, ImageFormat outImageFormat,
            ErrorCorrectionLevelExternal errCorrLevel)
        {
            // Holds the shared lock so only one thread renders at a time.
            lock (__getQRCodeLocker)
            {
                // Margin 0 leaves no quiet zone around the code; width and height are the
                // requested pixel size.
                EncodingOptions options = new EncodingOptions
                {
                    Width = outImgWidth,
                    Height = outImgHeight,
                    Margin = 0
                };

                // The character set and error correction level reach ZXing through the Hints
                // dictionary.
                options.Hints[EncodeHintType.CHARACTER_SET] =
                    CharacterSetECI.getCharacterSetECIByValue(22).EncodingName;
                options.Hints[EncodeHintType.ERROR_CORRECTION] = __errQrCodeLevel[errCorrLevel];

                var writer = new BarcodeWriter
                {
                    Format = format,
                    Options = options
                };
                var img = writer.Write(data);
                byte[] imgBytes;
                // The bitmap is saved in the requested format and returned as a byte array.
                using (var imageMemoryStream = new MemoryStream())
                {
                    img.Save(imageMemoryStream, outImageFormat);

                    imageMemoryStream.Position = 0;
                    imgBytes = imageMemoryStream.ToArray();
                }
                return imgBytes;
            }
        }

        /// <summary>
        /// Возвращает байтовый массив - изображение QRCode для
        /// переданных в параметр data данных
        /// </summary>
        /// <param name="format">QR_Code</param>
        /// <param name="data">Данные для кодирования в QR-код</param>
        /// <param name="outImgWidth">Ширина генерируемого изображения</param>
        /// <param name="outImgHeight">Длинна генерируемого изображения</param>
        /// <param name="outImageFormat">Формат возвращаемого изображения</param>
        /// <param name="errCorrLevel">Уровень коррекции ошибок генерируемого изображения</param>
        /// <param name="matrixSize">размер матрицы имиджа</param>
        /// <returns>Байтовый массив - изображение QRCode для переданных в параметр 
        /// data данных.</returns>
        private byte[] getCodeByteArray(BarcodeFormat format, string data,
            int outImgWidth, int outImgHeight,
            ImageFormat outImageFormat, ErrorCorrectionLevelExternal errCorrLevel, out byte matrixSize)
        {
            lock (__getQRCodeLocker)
            {
                matrixSize = 0;
                EncodingOptions options = new EncodingOptions
                {
                    Width = outImgWidth,
                    Height = outImgHeight,
                    Margin = 0
                };

                options.Hints[EncodeHintType.CHARACTER_SET] =
                    CharacterSetECI.getCharacterSetECIByValue(22).EncodingName;
                options.Hints[EncodeHintType.ERROR_CORRECTION] = __errQrCodeLevel[errCorrLevel];

                var writer = new BarcodeWriter()
                {
                    Format = format,
                    Options = options
                };
                // The data is encoded twice. ZXing's QR encoder runs directly, with the same level
                // and hints as the writer, to expose the matrix; BarcodeWriter then draws the
                // image.
                QRCode qrCode =
                    ZXing.QrCode.Internal.Encoder.encode(
                        data,
                        __errQrCodeLevel[errCorrLevel],
                        options.Hints
                    );
                // The first dimension of the matrix is its side in modules; QR matrices are at
                // most 177 per side, so the byte cast holds.
                matrixSize = (byte) (qrCode.Matrix.Array.GetUpperBound(0) + 1);
                var img = writer.Write(data);
                byte[] imgBytes;
                using (var imageMemoryStream = new MemoryStream())
                {
                    img.Save(imageMemoryStream, outImageFormat);
                    imageMemoryStream.Position = 0;
                    imgBytes = imageMemoryStream.ToArray();
                }
                return imgBytes;
            }
        }
        #endregion
    }
}
