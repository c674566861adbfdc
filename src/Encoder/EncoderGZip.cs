/*
 * The GZip packer in the EncodeHelper encoding, without base64.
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
