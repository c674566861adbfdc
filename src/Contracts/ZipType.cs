/*
 * Lists the data packing methods; QrUtils.ArcEnum stores their ordinal numbers in the prefix.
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
