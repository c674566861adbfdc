/*
 * Builds the list of length ranges for one error correction level from multi-line text. The
 * constructor stores the level, creates an empty list and hands it to loadRange. loadRange turns
 * each text line into one EclRange, so any line the EclRange constructor rejects aborts
 * construction.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

using Encoder;

namespace QRLib.Data
{
    /// <summary>
    /// Хранение всего списка диапазонов длинны сообщения для каждой матрицы
    /// </summary>
    public class EclRanges
    {
        /// <summary>
        /// Уровень коррекции ошибок
        /// </summary>
        public ErrorCorrectionLevelExternal ErrCorrLevel { get; set; }

        /// <summary>
        /// Список диапазонов для указанного уровня коррекции ошибок
        /// </summary>
        public List<EclRange> RangeList { get; set; }

        public EclRanges(ErrorCorrectionLevelExternal errCorrLevel, string data)
        {
            ErrCorrLevel = errCorrLevel;
            RangeList = new List<EclRange>();
            loadRange(RangeList, data);
        }

        /// <summary>
        /// Загрузка диапазонов по указанному уровню коррекции ошибок
        /// </summary>
        private void loadRange(List<EclRange> lst, string data)
        {
            // The text is turned into bytes with the helper's encoding, then read back line by
            // line through a StreamReader.
            Encoding enc = EncodeHelper.GetEncoding();

            using (MemoryStream stream = new MemoryStream(enc.GetBytes(data)))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // A final line break adds no empty entry, because EndOfStream is already true
                    // after the last full line.
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();

                        // A blank line in the middle splits into no fields, and the EclRange
                        // constructor throws on it.
                        lst.Add(new EclRange(line));
                    }
                }
            }
        }
    }
}
