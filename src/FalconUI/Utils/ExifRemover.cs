using System.IO;
using System.Text;

namespace FalconUI.Utils
{
    /// <summary>
    /// Strips the EXIF (APP1 "Exif") segments from a JPEG so that photos are uploaded without
    /// their camera and location data.
    /// </summary>
    public static class ExifRemover
    {
        public static bool StreamIsJpeg(Stream stream)
        {
            var head = new byte[3];
            int read = stream.Read(head, 0, 3);
            if (stream.CanSeek)
                stream.Position -= read;
            return read == 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF;
        }

        /// <summary>
        /// Copies the JPEG in input to output, leaving out every EXIF segment before the image
        /// data; input that is not a JPEG is copied unchanged.
        /// </summary>
        public static MemoryStream PatchAwayExif(Stream input, MemoryStream output)
        {
            var marker = new byte[4];
            int read = ReadFully(input, marker, 2);
            if (read == 2 && marker[0] == 0xFF && marker[1] == 0xD8)
            {
                output.Write(marker, 0, 2);
                while ((read = ReadFully(input, marker, 4)) == 4 && marker[0] == 0xFF && marker[1] != 0xDA)
                {
                    var body = new byte[System.Math.Max(0, ((marker[2] << 8) | marker[3]) - 2)];
                    int bodyRead = ReadFully(input, body, body.Length);
                    if (marker[1] != 0xE1 || bodyRead < 6 || Encoding.ASCII.GetString(body, 0, 6) != "Exif\0\0")
                    {
                        output.Write(marker, 0, 4);
                        output.Write(body, 0, bodyRead);
                    }
                }
            }
            output.Write(marker, 0, read);
            input.CopyTo(output);
            return output;
        }

        static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0, read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
                total += read;
            return total;
        }
    }
}
