// Stand-in for the app's backend (App.BASE_URL): the placeholder media it serves, made in code -
// a 5-second 440 Hz tone (8 kHz mono 16-bit WAV) and a blank grey baseline JPEG.
using System;
using System.Collections.Generic;
using System.IO;

namespace Server
{
    public static class Media
    {
        public static readonly byte[] Tone = Wav(), Image = Jpeg(160, 90);

        /// <summary>The bytes a content file of this extension is served as ("wav" or else the image).</summary>
        public static byte[] For(string extension) => extension == "wav" ? Tone : Image;
        public static string Type(string extension) => extension == "wav" ? "audio/wav" : "image/jpeg";

        static byte[] Wav()
        {
            const int rate = 8000, n = rate * 5;
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write("RIFF"u8); w.Write(36 + n * 2); w.Write("WAVEfmt "u8);
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2);
            w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(n * 2);
            for (int i = 0; i < n; i++)
                w.Write((short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
            w.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// A greyscale baseline JPEG of mid grey: every 8x8 block has DC difference 0 and only an
        /// end-of-block, so with one-symbol Huffman tables (code "0") each block is two 0 bits.
        /// </summary>
        static byte[] Jpeg(int w, int h)
        {
            var b = new List<byte> { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 };
            b.AddRange(new byte[] { 0xFF, 0xDB, 0, 67, 0 });
            for (int i = 0; i < 64; i++) b.Add(1);
            b.AddRange(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0 });
            foreach (byte tc in new byte[] { 0x00, 0x10 })
            {
                b.AddRange(new byte[] { 0xFF, 0xC4, 0, 20, tc, 1 });
                b.AddRange(new byte[16]); // 15 more counts of 0, then the one symbol 0x00
            }
            b.AddRange(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 });
            int bits = ((w + 7) / 8) * ((h + 7) / 8) * 2;
            for (int i = 0; i < bits / 8; i++) b.Add(0);
            if (bits % 8 != 0) b.Add((byte)(0xFF >> (bits % 8)));
            b.AddRange(new byte[] { 0xFF, 0xD9 });
            return b.ToArray();
        }
    }
}
