/*
 * Adds ToUShort to Version by calling CommonUtils, which the prefix uses to write versions as two
 * chars.
 */
using System;

using Common;

namespace QRLib.Extension
{
    /// <summary>
    /// Системные расширения для Version
    /// </summary>
    public static class VersionExtension
    {
        public static ushort ToUShort(this Version v)
        {
            return CommonUtils.ConvertVersionToUShort(v);
        }
    }
}
