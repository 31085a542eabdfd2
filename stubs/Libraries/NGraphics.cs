// Stands in for NGraphics (no registry serves it here): the colours, geometry, pens, brushes, path
// operations and canvas that src/ draws with, plus a canvas that records what is drawn.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NGraphics
{
    public struct Color
    {
        public double R, G, B, A;
        public Color(double r, double g, double b, double a = 1.0) { R = r; G = g; B = b; A = a; }
        /// <summary>"#RRGGBB".</summary>
        public Color(string hex) : this(Convert.ToInt32(hex.TrimStart('#'), 16))
        {
        }
        Color(int rgb) : this((rgb >> 16 & 255) / 255.0, (rgb >> 8 & 255) / 255.0, (rgb & 255) / 255.0) { }
        public static Color FromRGB(double r, double g, double b, double a = 1.0) => new Color(r, g, b, a);
        public Color WithAlpha(double a) => new Color(R, G, B, a);
        public override string ToString() => $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
    }

    public static class Colors
    {
        public static readonly Color Black = new Color("#000000");
        public static readonly Color White = new Color("#FFFFFF");
        public static readonly Color Blue = new Color("#0000FF");
        public static readonly Color Green = new Color("#008000");
        public static readonly Color DarkGray = new Color("#A9A9A9");
    }

    public struct Point
    {
        public double X, Y;
        public Point(double x, double y) { X = x; Y = y; }
        public static readonly Point Zero = new Point(0, 0);
        public static readonly Point OneY = new Point(0, 1);
        public override string ToString() => $"{X:0.##},{Y:0.##}";
    }

    public struct Size
    {
        public double Width, Height;
        public Size(double width, double height) { Width = width; Height = height; }
    }

    public struct Rect
    {
        public double X, Y, Width, Height;
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        /// <summary>Grows the rect in place by padding on every side (shrinks it when negative).</summary>
        public void Inflate(Size padding)
        {
            X -= padding.Width; Y -= padding.Height;
            Width += 2 * padding.Width; Height += 2 * padding.Height;
        }
        public override string ToString() => $"{X:0.##},{Y:0.##} {Width:0.##}x{Height:0.##}";
    }

    public class Pen
    {
        public Color Color;
        public double Width;
        public IList<float> DashPattern { get; set; }
        public Pen(Color color, double width = 1.0) { Color = color; Width = width; }
        public override string ToString() => $"pen {Color} {Width:0.##}" + (DashPattern == null ? "" : " dash " + string.Join("/", DashPattern));
    }

    public abstract class Brush { }

    public class SolidBrush : Brush
    {
        public Color Color;
        public SolidBrush(Color color) { Color = color; }
        public override string ToString() => $"solid {Color}";
    }

    public class GradientStop
    {
        public double Offset;
        public Color Color;
        public GradientStop(double offset, Color color) { Offset = offset; Color = color; }
    }

    public class LinearGradientBrush : Brush
    {
        public Point Start, End;
        public List<GradientStop> Stops;
        public LinearGradientBrush(Point start, Point end, params GradientStop[] stops) { Start = start; End = end; Stops = stops.ToList(); }
        public override string ToString() => $"gradient {Start}-{End} " + string.Join(" ", Stops.Select(s => $"{s.Offset}:{s.Color}"));
    }

    public abstract class PathOp { }

    public class MoveTo : PathOp
    {
        public Point Point;
        public MoveTo(double x, double y) { Point = new Point(x, y); }
        public override string ToString() => $"M{Point}";
    }

    public class LineTo : PathOp
    {
        public Point Point;
        public LineTo(double x, double y) { Point = new Point(x, y); }
        public override string ToString() => $"L{Point}";
    }

    public class CurveTo : PathOp
    {
        public Point Control1, Control2, Point;
        public CurveTo(Point control1, Point control2, Point point) { Control1 = control1; Control2 = control2; Point = point; }
        public override string ToString() => $"C{Control1} {Control2} {Point}";
    }

    public class ClosePath : PathOp
    {
        public override string ToString() => "Z";
    }

    public interface IImage
    {
        Size Size { get; }
    }

    public interface ICanvas
    {
        void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
        void DrawLine(double x1, double y1, double x2, double y2, Color color, double width = 1.0);
        void FillRectangle(Rect frame, Color color);
        void FillRectangle(Rect frame, Brush brush);
        void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null);
        void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
        void DrawImage(IImage image, Rect frame, double alpha = 1.0);
    }

    /// <summary>Keeps one line of text per drawing call, in order.</summary>
    public class RecordingCanvas : ICanvas
    {
        public readonly List<string> Ops = new List<string>();
        public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null) => Ops.Add($"path {string.Join(" ", ops)} {pen} {brush}");
        public void DrawLine(double x1, double y1, double x2, double y2, Color color, double width = 1.0) => Ops.Add($"line {new Point(x1, y1)}-{new Point(x2, y2)} {color} {width:0.##}");
        public void FillRectangle(Rect frame, Color color) => Ops.Add($"fill {frame} {color}");
        public void FillRectangle(Rect frame, Brush brush) => Ops.Add($"fill {frame} {brush}");
        public void DrawRectangle(Rect frame, Pen pen = null, Brush brush = null) => Ops.Add($"rect {frame} {pen} {brush}");
        public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null) => Ops.Add($"ellipse {frame} {pen} {brush}");
        public void DrawImage(IImage image, Rect frame, double alpha = 1.0) => Ops.Add($"image {image.Size.Width}x{image.Size.Height} in {frame} alpha {alpha}");
    }

    public class Platform
    {
        record PngImage(Size Size) : IImage;

        /// <summary>Reads a PNG's size from its header.</summary>
        public IImage LoadImage(Stream stream)
        {
            var header = new byte[24];
            stream.ReadExactly(header);
            if (header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                throw new NotSupportedException("Only PNG images can be loaded");
            // Only the width and height are read from the PNG header, at bytes 16 and 20, and no
            // pixels are decoded; NGraphics decodes the whole image through the platform.
            return new PngImage(new Size(BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20))));
        }
    }

    public static class Platforms
    {
        public static Platform Current { get; } = new Platform();
    }
}
