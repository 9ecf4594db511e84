// Stand-in for FFImageLoading's decoder: reads the pixel size from a PNG, GIF or JPEG header
// (the stand-in draws nothing, so the size is all a load produces).
namespace FFImageLoading
{
    public static class ImageHeader
    {
        /// <summary>False when the bytes are not a PNG, GIF or JPEG with a readable size.</summary>
        public static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null) return false;
            int n = data.Length;
            // PNG: 8-byte signature, then the IHDR chunk: width and height big-endian at 16 and 20.
            if (n >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G'
                && data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
            }
            // GIF: "GIF87a"/"GIF89a", then the logical screen size, little-endian.
            else if (n >= 10 && data[0] == 'G' && data[1] == 'I' && data[2] == 'F' && data[3] == '8')
            {
                width = data[6] | data[7] << 8;
                height = data[8] | data[9] << 8;
            }
            // JPEG: walk the marker segments to the first start-of-frame (SOF0..SOF15 but DHT, JPG, DAC).
            else if (n >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 3 < n)
                {
                    if (data[i] != 0xFF) return false;
                    byte marker = data[i + 1];
                    if (marker == 0xFF) { i++; continue; }                       // fill byte
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    if (marker == 0xD9 || marker == 0xDA) return false;          // end / scan before any frame
                    int len = BigEndian(data, i + 2, 2);
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        if (i + 8 >= n) return false;
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        break;
                    }
                    i += 2 + len;
                }
            }
            return width > 0 && height > 0;
        }

        private static int BigEndian(byte[] d, int at, int count)
        {
            int v = 0;
            for (int k = 0; k < count; k++) v = v << 8 | d[at + k];
            return v;
        }
    }
}
