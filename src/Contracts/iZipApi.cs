/*
 * The packer interface: a string to a packed string and back, unpacking from a stream, and a check
 * for characters the encoding cannot carry.
 */
using System.IO;

namespace Contracts
{
    /// <summary>
    /// Интерфейс упаковки и распаковки строк
    /// </summary>
    public interface iZipApi
    {
        /// <summary>
        /// Упаковать строку
        /// </summary>
        string ZipString(string data);

        /// <summary>
        /// Распаковать строку
        /// </summary>
        string UnzipString(string data);

        /// <summary>
        /// Распаковать байты упакованной строки, читая поток с его начала
        /// </summary>
        string UnzipStream(Stream stream);

        /// <summary>
        /// ИСТИНА, если в строке есть символы, которые не переживут кодирование
        /// </summary>
        bool IsContainsWrongSymbols(string data);
    }
}
