/*
 * Packs and unpacks text with SharpCompress's LZMA stream, and DecompressStringLZMA reads back
 * exactly the layout that CompressStringLZMA writes.
 */
using SharpCompress.Compressors.LZMA;
using System;
using System.IO;
using System.Text;

namespace FiyatPanosu.Data.SevenZip
{
    /// <summary>
    /// LZMA packing of the service's larger fields: UTF-8 text packed, then its 5 property bytes, the
    /// 8-byte unpacked length and the packed data, the whole as Base64.
    /// </summary>
    static class SevenZip
    {
        public static string CompressStringLZMA(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            MemoryStream packed = new MemoryStream();
            byte[] properties;
            // The encoder is disposed before packed is read at the ToArray call below, so that its
            // final bytes are already written into packed.
            using (LzmaStream lzma = LzmaStream.Create(new LzmaEncoderProperties(), false, packed))
            {
                lzma.Write(data, 0, data.Length);
                properties = lzma.Properties;
            }
            MemoryStream all = new MemoryStream();
            all.Write(properties, 0, 5);
            // The length goes in as 8 bytes in the machine's byte order, and DecompressStringLZMA
            // reads it back at offset 5; for example, "abc" stores 3.
            all.Write(BitConverter.GetBytes((long)data.Length), 0, 8);
            byte[] body = packed.ToArray();
            all.Write(body, 0, body.Length);
            return Convert.ToBase64String(all.ToArray());
        }

        public static string DecompressStringLZMA(string text)
        {
            byte[] all = Convert.FromBase64String(text);
            byte[] properties = new byte[5];
            Array.Copy(all, properties, 5);
            MemoryStream unpacked = new MemoryStream();
            // Offset 13 is the 5 property bytes plus the 8 length bytes, and the stored length
            // tells the decoder how many unpacked bytes to produce.
            using (LzmaStream lzma = LzmaStream.Create(properties, new MemoryStream(all, 13, all.Length - 13), all.Length - 13, BitConverter.ToInt64(all, 5)))
            {
                lzma.CopyTo(unpacked);
            }
            return Encoding.UTF8.GetString(unpacked.ToArray());
        }
    }
}
