/*
 * Holds one matrix size with the first and last message length in bytes it covers, read from one
 * line of text.
 */
using System;

using Encoder;

namespace QRLib.Data
{
    /// <summary>
    /// Диапазон длинны сообщений для матрицы
    /// </summary>
    public class EclRange
    {
        /// <summary>
        /// Размерность матрицы
        /// </summary>
        public byte MatrixSize { get; set; }

        /// <summary>
        /// Байт  с
        /// </summary>
        public int BytesFrom { get; set; }

        /// <summary>
        /// Байт по
        /// </summary>
        public int BytesTo { get; set; }

        /// <summary>
        /// Used only by Clone, which sets all three fields through the initializer.
        /// </summary>
        private EclRange()
        {

        }

        public EclRange(string data)
        {
            // Fields are tab separated and empty entries are dropped, so doubled tabs are
            // tolerated; fewer than three fields throws IndexOutOfRangeException.
            string[] dataArr = data.Split(new[] { "\t" }, StringSplitOptions.RemoveEmptyEntries);

            // byte.Parse throws OverflowException for a size above 255 and FormatException for
            // non-numeric text.
            MatrixSize = byte.Parse(dataArr[0]);
            BytesFrom = int.Parse(dataArr[1]);
            BytesTo = int.Parse(dataArr[2]);
        }

        /// <summary>
        /// Клонировать объект
        /// </summary>
        /// <returns></returns>
        public EclRange Clone()
        {
            return new EclRange { BytesFrom = BytesFrom, BytesTo = BytesTo, MatrixSize = MatrixSize };
        }
    }
}
