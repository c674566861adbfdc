/*
 * Упаковщик GZip в кодировке EncodeHelper без base64.
 */
namespace Encoder
{
    /// <summary>
    /// Упаковка GZip в кодировке EncodeHelper
    /// </summary>
    public class EncoderGZip : GZip.GZipArc
    {
        public EncoderGZip()
            : base(EncodeHelper.GetEncoding(), false)
        {
        }
    }
}
