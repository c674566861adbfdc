/*
 * Packs a version into a ushort at 4 bits per part and back, and copies streams.
 */
using System;
using System.IO;

namespace Common
{
    /// <summary>
    /// Общие вспомогательные методы
    /// </summary>
    public static class CommonUtils
    {
        /// <summary>
        /// Major, Minor, Build и Revision - по 4 бита, начиная со старших
        /// </summary>
        public static ushort ConvertVersionToUShort(Version version)
        {
            return (ushort)(((version.Major & 0xF) << 12) | ((version.Minor & 0xF) << 8)
                | ((version.Build & 0xF) << 4) | (version.Revision & 0xF));
        }

        public static Version ConvertUShortToVersion(ushort value)
        {
            return new Version(value >> 12, (value >> 8) & 0xF, (value >> 4) & 0xF, value & 0xF);
        }

        /// <summary>
        /// Копирует поток from с текущей позиции до конца в поток to
        /// </summary>
        public static void CopyStream(Stream from, Stream to)
        {
            from.CopyTo(to);
        }
    }
}
