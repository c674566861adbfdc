/*
 * Splits a received byte packet into a document GUID from the first 36 bytes, a two-digit packet
 * number, a two-digit total and the payload after byte 40.
 */
using System;

using Encoder;

namespace QRLib.Data
{
    /// <summary>
    /// Инстанциируется при отправке файла 
    /// </summary>
    public class ZipPacketResponced
    {
        public byte[] Data { get; private set; }

        /// <summary>
        /// Номер пакета данных
        /// </summary>
        public byte PacketNum { get; private set; }

        /// <summary>
        /// Количество пакетов данного документа 
        /// </summary>
        public byte TotalPacket { get; private set; }

        public Guid DocId { get; private set; }

        public string Key { get { return string.Format("{0}{1}{2}", DocId, PacketNum, TotalPacket); } }

        public ZipPacketResponced(byte[] data)
        {
            byte[] guidBytes = new byte[36];
            // 36 bytes hold the GUID as hyphenated text, which the Guid string constructor
            // accepts.
            Array.Copy(data, guidBytes, 36);
            var encoding = EncodeHelper.GetEncoding();
            string docId = encoding.GetString(guidBytes);
            DocId = new Guid(docId);

            // The whole packet is decoded only to read chars 36 to 39, which match bytes 36 to 39
            // only with a single-byte encoding.
            string zipNumber = encoding.GetString(data);

            // Two digit chars form the number, so "0" and "3" give 3.
            PacketNum = byte.Parse(string.Format("{0}{1}", zipNumber[36], zipNumber[37]));
            TotalPacket = byte.Parse(string.Format("{0}{1}", zipNumber[38], zipNumber[39]));

            // The payload is everything after byte 40; a packet shorter than 40 bytes throws here.
            Data = new byte[data.Length - 40];
            Array.Copy(data, 40, Data, 0, Data.Length);
        }
    }
}
