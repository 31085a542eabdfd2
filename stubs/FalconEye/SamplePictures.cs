// Stand-in helper for the camera: makes the NV21 preview frame a camera would give when pointed at a
// sample card picture (binary PGM, P5, maxval 255, as in cards/). The picture is scaled to fill the
// whole frame (nearest pixel: frame x,y takes picture x*pw/width, y*ph/height); the luminance plane is
// those pixels and the interleaved chroma (width*height/2 bytes) is all 128.
using System.IO;
using System.Text;

namespace FalconEye
{
    public static class SamplePictures
    {
        public static byte[] ToNv21(string pgmPath, int width, int height)
        {
            byte[] file = File.ReadAllBytes(pgmPath);
            int pos = 0;
            var fields = new int[3];
            string magic = Token(file, ref pos);
            if (magic != "P5")
                throw new InvalidDataException(pgmPath + " is not a binary PGM");
            for (int i = 0; i < 3; i++)
                fields[i] = int.Parse(Token(file, ref pos));
            int pw = fields[0], ph = fields[1], start = pos + 1;
            var frame = new byte[width * height * 3 / 2];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    frame[y * width + x] = file[start + (y * ph / height) * pw + x * pw / width];
            for (int i = width * height; i < frame.Length; i++)
                frame[i] = 128;
            return frame;
        }

        static string Token(byte[] file, ref int pos)
        {
            while (true)
            {
                while (char.IsWhiteSpace((char)file[pos])) pos++;
                if (file[pos] != '#') break;
                while (file[pos] != '\n') pos++;
            }
            var sb = new StringBuilder();
            while (!char.IsWhiteSpace((char)file[pos])) sb.Append((char)file[pos++]);
            return sb.ToString();
        }
    }
}
