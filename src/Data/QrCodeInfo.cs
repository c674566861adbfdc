/*
 * Carries a document's data with its section and page counters, passport number, optional other
 * document number, signature flag and timestamp, and turns that metadata into a compact string and
 * back. ToString writes the four counters as one char each, the timestamp as eight chars, a '1' or
 * '0' flag, the ten-char passport number and any other document number; Parse reads the same
 * layout by fixed offsets. Data is left out of that string and is filled in separately. The
 * property setters check both numbers, so the constructor, Clone and Parse all go through those
 * checks.
 */
using System;
using System.Text;

using Common;
using Encoder;

namespace QRLib.Data
{
    public class QrCodeInfo
    {
        /// <summary>
        /// Shared by every Parse call, so parsing is serialized across threads.
        /// </summary>
        private static object __parseLocker = new object();

        private string _passportNumber;
        private string _otherDocumentNumber;

        public string Data { get; set; }

        public byte SectionNumber { get; set; }

        public byte PageNumberInSection { get; set; }

        public byte PageCountInSection { get; set; }

        public byte PageCountInDocument { get; set; }

        public string PassportNumber
        {
            get
            {
                return _passportNumber;
            }
            set
            {
                // Null or empty throws; this runs in the public constructor, Clone and Parse
                // alike.
                if (string.IsNullOrEmpty(value))
                {
                    throw new InvalidOperationException("Номер паспорта должен быть значимым");
                }
                // Exactly ten chars are required because Parse takes the passport number from the
                // fixed offsets 13 to 22; for example "1234" throws.
                if (value.Length != 10)
                {
                    throw new InvalidOperationException("Номер паспорта должен должен быть 10 символов");
                }
                _passportNumber = value;
            }
        }

        public string OtherDocumentNumber
        {
            get
            {
                return _otherDocumentNumber;
            }
            set
            {
                // Null is allowed; up to 20 chars, since it is appended with no length marker and
                // Parse takes everything after offset 23.
                if (value != null && value.Length > 20)
                {
                    throw new InvalidOperationException("Номер документа должен не может быть более чем 20 символов");
                }
                _otherDocumentNumber = value;
            }
        }

        /// <summary>
        /// Признак ЭП
        /// </summary>
        public bool IsSpecific { get; set; }

        /// <summary>
        /// Временная метка
        /// </summary>
        public DateTime TimeMark { get; set; }

        private QrCodeInfo()
        {
            // Default used until Parse or an initializer sets the real timestamp.
            TimeMark = new DateTime(1900, 1, 1);
        }

        public QrCodeInfo(string data, byte sectionNumber, byte pageNumberInSection, byte pageCountInSection, byte pageCountInDocument, string passportNumber
                        , string otherDocumentNumber, bool isSpecific, DateTime timeMark)
        {
            Data = data;
            SectionNumber = sectionNumber;
            PageNumberInSection = pageNumberInSection;
            PageCountInSection = pageCountInSection;
            PageCountInDocument = pageCountInDocument;
            PassportNumber = passportNumber;
            OtherDocumentNumber = otherDocumentNumber;
            IsSpecific = isSpecific;
            TimeMark = timeMark;
        }

        /// <summary>
        /// Клонировать объект
        /// </summary>
        public QrCodeInfo Clone()
        {
            // String.Clone returns the same instance, so Data is shared; a null Data stays null.
            return new QrCodeInfo
            {
                Data = Data?.Clone() as string,
                PageCountInDocument = PageCountInDocument,
                PageCountInSection = PageCountInSection,
                PageNumberInSection = PageNumberInSection,
                SectionNumber = SectionNumber,
                TimeMark = TimeMark,
                PassportNumber = PassportNumber,
                OtherDocumentNumber = OtherDocumentNumber,
                IsSpecific = IsSpecific
            };
        }

        public override string ToString()
        {
            // ToBinary packs ticks and DateTimeKind into one long; the cast keeps all 64 bits and
            // Parse reverses it with FromBinary.
            char[] chTimeMark = EncodeHelper.GetCharArrayFromULongValue((ulong)TimeMark.ToBinary(), 8);

            StringBuilder res = new StringBuilder();
            foreach (char ch in chTimeMark)
            {
                res.Append(ch);
            }

            string isSpecific = (IsSpecific) ? "1" : "0";

            StringBuilder sb = new StringBuilder();
            // Each counter takes exactly one char, which is why Parse reads them from positions 0
            // to 3.
            sb.Append(EncodeHelper.GetChar(SectionNumber));
            sb.Append(EncodeHelper.GetChar(PageNumberInSection));
            sb.Append(EncodeHelper.GetChar(PageCountInSection));
            sb.Append(EncodeHelper.GetChar(PageCountInDocument));
            sb.Append(res.ToString());
            sb.Append(isSpecific);
            sb.Append(PassportNumber);

            // An empty number adds nothing, so Parse later leaves it null, and the round trip
            // turns "" into null.
            if (!string.IsNullOrEmpty(OtherDocumentNumber))
            {
                sb.Append(OtherDocumentNumber);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Разобрать данные из строки
        /// </summary>
        public static QrCodeInfo Parse(string data)
        {
            lock (__parseLocker)
            {
                QrCodeInfo res = new QrCodeInfo();

                // Layout: 0-3 counters, 4-11 timestamp, 12 flag, 13-22 passport, 23 on other
                // number; a 30-char string gives a 7-char other number.
                res.SectionNumber = EncodeHelper.GetByte(data[0]);
                res.PageNumberInSection = EncodeHelper.GetByte(data[1]);
                res.PageCountInSection = EncodeHelper.GetByte(data[2]);
                res.PageCountInDocument = EncodeHelper.GetByte(data[3]);
                string strTimeMark = data.Substring(4, 8);
                res.TimeMark = DateTime.FromBinary((long)EncodeHelper.GetULongValueFromCharArray(strTimeMark.ToCharArray()));
                string isSpecific = data.Substring(12, 1);
                // Any char other than '1' reads as false.
                res.IsSpecific = isSpecific == "1";
                res.PassportNumber = data.Substring(13, 10);

                if (data.Length > (13 + 10))
                {
                    // Trim drops surrounding spaces, so a padded number comes back shorter than it
                    // was written.
                    res.OtherDocumentNumber = data.Substring(13 + 10, data.Length - 23).Trim();
                }

                return res;
            }
        }

        public override bool Equals(object obj)
        {
            QrCodeInfo item = obj as QrCodeInfo;

            // Compares every field including Data, so two parsed headers match only once both have
            // the same Data.
            return item != null
                    && item.IsSpecific == this.IsSpecific
                    && item.Data == this.Data
                    && item.OtherDocumentNumber == this.OtherDocumentNumber
                    && item.PageCountInDocument == this.PageCountInDocument
                    && item.PageCountInSection == this.PageCountInSection
                    && item.PageNumberInSection == this.PageNumberInSection
                    && item.PassportNumber == this.PassportNumber
                    && item.SectionNumber == this.SectionNumber
                    && item.TimeMark == this.TimeMark;
        }
    }
}
