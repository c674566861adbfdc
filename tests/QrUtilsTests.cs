/*
 * Tests of QrUtils: the images are read back with ZXing, as a scanner would read them,
 * and the read texts are passed to the parsing methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

using Contracts;
using QRLib;
using QRLib.Data;
using QRLib.Properties;
using Xunit;
using ZXing;

namespace QRLib.Tests
{
    /// <summary>
    /// Each test builds codes with QrUtils, turns the images back into text through the shared
    /// ZXing reader, and checks that parsing returns the source or that bad input is refused. The
    /// helpers form a fixed chain: decode reads one image, decodeAll maps it over a sequence, and
    /// payloads turns the texts into windows-1251 bytes for the free-form unpacker. Metadata is
    /// fixed by info and text is seeded, so every run sees the same input. The last tests reach
    /// past QrUtils to QrCodePrefix, EclRanges and the size tables directly.
    /// </summary>
    public class QrUtilsTests
    {
        /// <summary>
        /// One reader is shared by all decoding helpers and tests.
        /// </summary>
        private static BarcodeReader __reader = new BarcodeReader();

        private static Encoding __encoding = Encoder.EncodeHelper.GetEncoding();

        private static string decode(byte[] image)
        {
            // The image bytes are wrapped in a stream so no file is written, unlike the example
            // program.
            using (Bitmap bitmap = new Bitmap(new MemoryStream(image)))
            {
                return __reader.Decode(bitmap).Text;
            }
        }

        private static string[] decodeAll(IEnumerable<byte[]> images)
        {
            return images.Select(decode).ToArray();
        }

        /// <summary>
        /// Байты прочитанных текстов в кодировке библиотеки, как их принимает UnzipQrCodes
        /// </summary>
        private static byte[][] payloads(IEnumerable<byte[]> images)
        {
            // The encoding has one byte per character, so packed binary data read back as text
            // turns into the same bytes.
            return decodeAll(images).Select(a => __encoding.GetBytes(a)).ToArray();
        }

        private static QrCodeInfo info(string data)
        {
            // Every field is fixed, so two infos built from the same data compare equal after a
            // round trip.
            return new QrCodeInfo(data, 2, 3, 4, 5, "1234567890", "ДОК-7", true, new DateTime(2026, 12, 24, 10, 30, 0));
        }

        /// <summary>
        /// Плохо сжимаемый текст из русских и латинских букв
        /// </summary>
        private static string text(int length)
        {
            const string letters = "абвгдеёжзийклмнопрстуфхцчшщъыьэюяABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 ";
            // Seeding with the length makes each length give the same text on every run; random
            // picks from two alphabets keep compression from shrinking it much.
            Random random = new Random(length);
            return new string(Enumerable.Range(0, length).Select(a => letters[random.Next(letters.Length)]).ToArray());
        }

        [Fact]
        public void UpperCode_RoundTripsDataAndMetadata()
        {
            QrCodeInfo source = info("Верхний код, Upper code");
            byte[] image = new QrUtils().GetUpperQrCode(source);

            using (Bitmap bitmap = new Bitmap(new MemoryStream(image)))
            {
                // Besides the round trip, the upper image must be at most 138 pixels wide.
                Assert.True(bitmap.Width <= 138);
            }
            Assert.Equal(source, new QrUtils().ParseUpperQrCode(decode(image)));
        }

        [Fact]
        public void UpperCode_DataOver69_IsRefused()
        {
            QrCodeInfo source = info(text(600));

            // A 600-character text is too big for the upper code: the size check says no and the
            // generator throws rather than drawing it.
            Assert.False(new QrUtils().IsInsizeUpperQrCode(source, out _, out _, out _, out _));
            Assert.Throws<InvalidOperationException>(() => new QrUtils().GetUpperQrCode(source));
        }

        [Fact]
        public void LowerCodes_OneCode_IsDrawnTwiceAndEitherTextParses()
        {
            QrCodeInfo source = info("Нижний код");
            QrUtils utils = new QrUtils();
            // Short data fits in one code, so both lower images are the same picture with the same
            // matrix size.
            byte[][] images = utils.GetLowerQrCodes(source, out byte size1, out byte size2, out _, out _).ToArray();
            string[] texts = decodeAll(images);

            Assert.Equal(images[0], images[1]);
            Assert.Equal(size1, size2);
            Assert.Equal(source, utils.ParseLowerQrCodes(texts[0], null));
            Assert.Equal(source, utils.ParseLowerQrCodes(null, texts[1]));
        }

        [Fact]
        public void LowerCodes_TwoCodes_JoinInEitherOrder()
        {
            // 500 characters need both lower codes, each at most the 85 matrix.
            QrCodeInfo source = info(text(500));
            QrUtils utils = new QrUtils();
            Assert.True(utils.IsInsizeLowerQrCodes(source, out _, out _, out _));
            string[] texts = decodeAll(utils.GetLowerQrCodes(source, out byte size1, out byte size2, out _, out _));

            Assert.True(size1 <= QrUtils.MATRIX_SIZE_85 && size2 <= QrUtils.MATRIX_SIZE_85);
            Assert.NotEqual(texts[0], texts[1]);
            Assert.Equal(source.Data, utils.ParseLowerQrCodes(texts[0], texts[1]).Data);
            Assert.Equal(source.Data, utils.ParseLowerQrCodes(texts[1], texts[0]).Data);
            // With two distinct codes one text alone is not enough and is refused, while two nulls
            // are an argument error.
            Assert.Throws<InvalidOperationException>(() => utils.ParseLowerQrCodes(texts[0], null));
            Assert.Throws<ArgumentException>(() => utils.ParseLowerQrCodes(null, null));
        }

        [Theory]
        [InlineData(30, 1)]
        [InlineData(250, 2)]
        [InlineData(600, 3)]
        public void FirstPageCodes_ComeBackWhole(int length, int codes)
        {
            QrCodeInfo source = info(text(length));
            QrUtils utils = new QrUtils();
            Assert.True(utils.IsInSizeFirstPageQrCodes(source, out _, out _, out _, out _, out _, out _));
            // Only the second and third matrix sizes are kept; they tell how many of the three
            // images carry data.
            byte[][] images = utils.GetFirstPageQrCodes(source, out _, out _, out byte size2, out byte size3, out _, out _).ToArray();
            List<string> texts = decodeAll(images).ToList();
            // A null is put in as the second entry, so the parser gets four texts with a gap and
            // must still rebuild the data.
            texts.Insert(1, null);

            Assert.Equal(3, images.Length);
            // A size of 0 marks an unused code; for 250 characters size2 is above 0 and size3 is
            // 0, giving 1 + 1 + 0 = 2.
            Assert.Equal(codes, 1 + (size2 > 0 ? 1 : 0) + (size3 > 0 ? 1 : 0));
            Assert.Equal(source.Data, utils.ParseFirstPageQrCodes(texts.ToArray()).Data);
            // A null first text is refused even when another text is given.
            Assert.Throws<ArgumentNullException>(() => utils.ParseFirstPageQrCodes(null, ""));
        }

        [Theory]
        [InlineData(ZipType.GZip, false)]
        [InlineData(ZipType.GZip, true)]
        [InlineData(ZipType.Zip, false)]
        [InlineData(ZipType.Zip, true)]
        [InlineData(ZipType.EncoderGZip, false)]
        [InlineData(ZipType.No, false)]
        public void ZipCompressedCodes_RoundTripPaddedToCount(ZipType zipType, bool isUseBase64Encoding)
        {
            string data = text(700);
            Guid docId = Guid.NewGuid();
            QrUtils utils = new QrUtils(isUseBase64Encoding);
            // The count predicted before drawing must match the count the generator reports.
            int expected = utils.GetZipCompressedQrCodesUniqCount(data, docId, 8, out _, out _, zipType: zipType);
            byte[][] images = utils.GetZipCompressedQrCodes(data, docId, 8, out _, out int uniqCount, out _, zipType: zipType).ToArray();

            Assert.Equal(expected, uniqCount);
            Assert.True(uniqCount > 1);
            // The result is always padded to the asked 8 images; with 3 unique images, images[3]
            // repeats images[0].
            Assert.Equal(8, images.Length);
            Assert.Equal(images[0], images[uniqCount]);
            // Reversing the packets shows that unpacking does not depend on the order of the
            // scans.
            Assert.Equal(data, utils.UnzipQrCodes(payloads(images).Reverse(), zipType));
        }

        [Fact]
        public void ZipCompressedCodes_RefusesTooSmallCountOtherDocumentAndMissingPacket()
        {
            QrUtils utils = new QrUtils();
            string data = text(700);
            // 2000 characters cannot fit one code; ToArray enumerates inside the lambda so the
            // exception is caught whether raised on the call or on enumeration.
            Assert.Throws<InvalidOperationException>(() => utils.GetZipCompressedQrCodes(text(2000), Guid.NewGuid(), 1, out _, out _, out _).ToArray());
            byte[][] first = payloads(utils.GetZipCompressedQrCodes(data, Guid.NewGuid(), 3, out _, out _, out _));
            byte[][] second = payloads(utils.GetZipCompressedQrCodes(data, Guid.NewGuid(), 3, out _, out _, out _));

            // Both sets hold the same data but under different document ids, so mixing their
            // packets is refused.
            Assert.Throws<InvalidOperationException>(() => utils.UnzipQrCodes(first.Skip(1).Concat(second.Take(1))));
            // Dropping the first packet leaves an incomplete set, which is refused.
            Assert.Throws<InvalidOperationException>(() => utils.UnzipQrCodes(first.Skip(1)));
        }

        [Fact]
        public void QRCodeByteArray_IsDecodableAndGivesMatrixSize()
        {
            byte[] image = new QrUtils().GetQRCodeByteArray("Код", 100, 100, ImageFormat.Png, ErrorCorrectionLevelExternal.M, out byte matrixSize);

            Assert.Equal("Код", decode(image));
            // Three Cyrillic characters at level M fit the smallest matrix, 21 modules.
            Assert.Equal(21, matrixSize);
        }

        /// <summary>
        /// Данные таблиц размеров: BytesTo символов ещё помещаются в матрицу, на один больше - уже
        /// в следующую
        /// </summary>
        [Theory]
        [InlineData(ErrorCorrectionLevelExternal.H, 69)]
        [InlineData(ErrorCorrectionLevelExternal.Q, 69)]
        [InlineData(ErrorCorrectionLevelExternal.M, 69)]
        [InlineData(ErrorCorrectionLevelExternal.L, 69)]
        [InlineData(ErrorCorrectionLevelExternal.H, 85)]
        [InlineData(ErrorCorrectionLevelExternal.Q, 85)]
        [InlineData(ErrorCorrectionLevelExternal.M, 85)]
        [InlineData(ErrorCorrectionLevelExternal.L, 85)]
        public void SizeRanges_BytesToIsTheLastLengthOfTheMatrix(ErrorCorrectionLevelExternal level, int matrix)
        {
            // Each correction level has its own range table in the resources.
            Dictionary<ErrorCorrectionLevelExternal, string> tables = new Dictionary<ErrorCorrectionLevelExternal, string>
            {
                { ErrorCorrectionLevelExternal.H, Resources.QrCodeRanges30 },
                { ErrorCorrectionLevelExternal.Q, Resources.QrCodeRanges25 },
                { ErrorCorrectionLevelExternal.M, Resources.QrCodeRanges15 },
                { ErrorCorrectionLevelExternal.L, Resources.QrCodeRanges7 }
            };
            // The range for the given matrix gives the largest byte length that still fits it.
            int bytesTo = new EclRanges(level, tables[level]).RangeList.Single(a => a.MatrixSize == matrix).BytesTo;

            // 'ж' is one byte in windows-1251, so the string length equals the byte count.
            new QrUtils().GetQRCodeByteArray(new string('ж', bytesTo), 200, 200, ImageFormat.Bmp, level, out byte size);
            Assert.Equal(matrix, size);
            new QrUtils().GetQRCodeByteArray(new string('ж', bytesTo + 1), 200, 200, ImageFormat.Bmp, level, out size);
            // One byte more moves to the next QR version, which adds 4 modules per side.
            Assert.Equal(matrix + 4, size);
        }

        [Fact]
        public void Prefix_OfVersion1000_IsAcceptedAndOfOtherVersion_Refused()
        {
            QrCodeInfo source = info("Версия");
            string old = new QrCodePrefix(source, ZipType.No, 1, 1, new Version(1, 0, 0, 0)).ToString() + source.Data;
            string other = new QrCodePrefix(source, ZipType.No, 1, 1, new Version(2, 0, 0, 0)).ToString() + source.Data;

            Assert.Equal(source, new QrUtils().ParseUpperQrCode(old));
            // Any other version is refused with the library's own message.
            InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() => new QrUtils().ParseUpperQrCode(other));
            Assert.Equal(QrUtils.NO_COMPATIBLE_VERSION_STRING, ex.Message);
        }

        [Fact]
        public void UnzipMany_RefusesMixedPackingAndMissingNumber()
        {
            QrCodeInfo source = info("Части");
            // The two parts belong to one document but claim different packing methods.
            QrCodePrefix part1 = QrCodePrefix.Parse(new QrCodePrefix(source, ZipType.No, 1, 2).ToString() + "Ча");
            QrCodePrefix part2 = QrCodePrefix.Parse(new QrCodePrefix(source, ZipType.EncoderGZip, 2, 2).ToString() + "сти");

            // Parts with mixed packing cannot be joined.
            Assert.Throws<InvalidOperationException>(() => QrCodePrefix.UnzipMany(part1, part2));
            // Part 1 of 2 alone lacks a number and is refused.
            Assert.Throws<InvalidOperationException>(() => QrCodePrefix.UnzipMany(part1));
        }

        [Fact]
        public void Data_OutsideWindows1251_IsRefused()
        {
            // Characters outside windows-1251 would not survive encoding, so generation fails
            // before drawing.
            InvalidOperationException ex = Assert.Throws<InvalidOperationException>(() => new QrUtils().GetUpperQrCode(info("漢字")));
            Assert.StartsWith("Строка содержит символы", ex.Message);
        }

        [Fact]
        public void QrCodeInfo_RefusesWrongPassportAndLongOtherNumber()
        {
            // A 3-character passport number is refused where the usual info uses 10, and a
            // 21-character sixth argument is too long.
            Assert.Throws<InvalidOperationException>(() => new QrCodeInfo("", 1, 1, 1, 1, "123", null, false, DateTime.Now));
            Assert.Throws<InvalidOperationException>(() => new QrCodeInfo("", 1, 1, 1, 1, "1234567890", new string('1', 21), false, DateTime.Now));
        }
    }
}
