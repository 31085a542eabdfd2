/*
 * Builds small JPEG byte arrays by hand to check ExifRemover: a JPEG holding an EXIF APP1 segment,
 * a JFIF APP0 and an XMP APP1 must come out with only the EXIF segment removed, while input that
 * does not start as a JPEG is copied unchanged, and a bare two-byte start marker is not taken as a
 * JPEG.
 */
using System.IO;
using System.Linq;
using FalconUI.Utils;
using Xunit;

namespace FalconTests
{
    public class FalconUITests
    {
        /// <summary>
        /// A segment is 0xFF, the marker, then a two-byte big-endian length counting itself and the
        /// text: "JFIF\0" gives 5 + 2 = 7; only the low byte is set.
        /// </summary>
        static byte[] Segment(byte marker, string text) =>
            new byte[] { 0xFF, marker, 0, (byte)(text.Length + 2) }.Concat(text.Select(c => (byte)c)).ToArray();

        [Fact]
        public void ExifSegmentsAreRemovedAndTheRestOfTheJpegKept()
        {
            // The 0xFF 0xE1 inside the scan data must be kept, showing that bytes after the scan
            // marker are not read as segments.
            byte[] start = { 0xFF, 0xD8 }, scan = { 0xFF, 0xDA, 0, 4, 1, 2, 0xFF, 0xE1, 0xFF, 0xD9 };
            var app0 = Segment(0xE0, "JFIF\0");
            var xmp = Segment(0xE1, "http://ns.adobe.com/xap/1.0/\0");
            var jpeg = start.Concat(Segment(0xE1, "Exif\0\0GPS")).Concat(app0).Concat(xmp).Concat(scan).ToArray();

            var stream = new MemoryStream(jpeg);
            Assert.True(ExifRemover.StreamIsJpeg(stream));
            // Checking the header leaves the stream at position 0, so PatchAwayExif reads it from
            // the start.
            Assert.Equal(0, stream.Position);
            var output = ExifRemover.PatchAwayExif(stream, new MemoryStream());
            // Only the EXIF segment goes; the image data after the scan marker is copied as it is.
            Assert.Equal(start.Concat(app0).Concat(xmp).Concat(scan), output.ToArray());
        }

        [Fact]
        public void AnythingButAJpegIsCopiedUnchanged()
        {
            var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0xFF, 0xE1 };
            Assert.False(ExifRemover.StreamIsJpeg(new MemoryStream(png)));
            Assert.Equal(png, ExifRemover.PatchAwayExif(new MemoryStream(png), new MemoryStream()).ToArray());
            Assert.False(ExifRemover.StreamIsJpeg(new MemoryStream(new byte[] { 0xFF, 0xD8 })));
        }
    }
}
