/*
 * Перечисление методов упаковки данных; QrUtils.ArcEnum хранит их порядковые номера в префиксе.
 */
namespace Contracts
{
    /// <summary>
    /// Метод упаковки данных
    /// </summary>
    public enum ZipType
    {
        GZip,

        Zip,

        No,

        EncoderGZip
    }
}
