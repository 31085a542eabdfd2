// Stands in for the phone (Mono.Android): colours, typefaces, bitmaps (ARGB pixels), canvas, shaders and drawables.
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(byte r, byte g, byte b, byte a) { argb = a << 24 | r << 16 | g << 8 | b; }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static int Rgb(int red, int green, int blue) => unchecked((int)0xFF000000) | (red & 255) << 16 | (green & 255) << 8 | (blue & 255);

        /// <summary>"#RRGGBB" or "#AARRGGBB"; anything else is rejected as Android does.</summary>
        public static Color ParseColor(string colorString)
        {
            // Colour names such as "red" or "gray" throw here, while Android's parseColor accepts
            // a fixed set of names besides the hex forms.
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, null, out var v))
                return new Color(unchecked((int)(colorString.Length == 7 ? v | 0xFF000000 : v)));
            throw new ArgumentException("Unknown color: " + colorString);
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public string Name { get; private set; }

        /// <summary>Throws when the app has no such asset.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            mgr.Open(path);
            return new Typeface { Name = System.IO.Path.GetFileNameWithoutExtension(path) };
        }
    }

    public enum Format { Opaque = -1, Unknown = 0, Rgba8888 = 1 }
    public enum ImageFormatType { Unknown = 0, Nv21 = 17, Jpeg = 256 }

    public static class ImageFormat
    {
        public static int GetBitsPerPixel(ImageFormatType format) => format switch { ImageFormatType.Nv21 => 12, _ => -1 };
    }

    public class Bitmap : Java.Lang.Object
    {
        internal int[] Pixels;
        Config config;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Config GetConfig() => config;

        /// <summary>
        /// A width or height of zero gives an empty bitmap here, while Android throws
        /// IllegalArgumentException for any size that is not above zero.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap { Width = width, Height = height, config = config, Pixels = new int[width * height] };

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    /// <summary>Reads an image's size from its PNG or JPEG header; the pixels are left blank.</summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// Only PNG and baseline JPEG headers are read, and the result has a null config; other
        /// formats such as GIF, WebP or BMP give null here, while Android decodes them.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var b = new ReadOnlySpan<byte>(data, offset, length);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return Bitmap.CreateBitmap(BigEndian(b.Slice(16)), BigEndian(b.Slice(20)), null);
            for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length; i += 2 + (b[i + 2] << 8 | b[i + 3]))
                if (b[i] == 0xFF && b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                    return Bitmap.CreateBitmap(b[i + 7] << 8 | b[i + 8], b[i + 5] << 8 | b[i + 6], null);
            return null;
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var bytes = File.ReadAllBytes(Android.Content.Res.Resources.FileOf("drawable", id));
            return DecodeByteArray(bytes, 0, bytes.Length);
        }

        static int BigEndian(ReadOnlySpan<byte> b) => b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Dx, Dy;
        public void SetTranslate(float dx, float dy) { Dx = dx; Dy = dy; }
    }

    public class Shader : Java.Lang.Object
    {
        internal Matrix LocalMatrix = new Matrix();
        public void SetLocalMatrix(Matrix localM) { LocalMatrix = localM; }
        public enum TileMode { Clamp = 0, Repeat = 1, Mirror = 2 }
    }

    public class BitmapShader : Shader
    {
        internal readonly Bitmap Bitmap;
        /// <summary>
        /// The tile modes are ignored, and DrawRect always clamps at the edges, while Android
        /// repeats or mirrors the bitmap for Repeat and Mirror.
        /// </summary>
        public BitmapShader(Bitmap bitmap, TileMode tileX, TileMode tileY) { Bitmap = bitmap; }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile) { Colors = colors; Positions = positions; }
        public int[] Colors { get; }
        public float[] Positions { get; }
    }

    public class Paint : Java.Lang.Object
    {
        internal Shader Shader;
        public bool AntiAlias { get; set; }
        public Shader SetShader(Shader shader) => Shader = shader;
    }

    public class Rect : Java.Lang.Object { public int Left, Top, Right, Bottom; }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap target;
        public Canvas(Bitmap bitmap) { target = bitmap; }

        /// <summary>Fills the rectangle; a bitmap shader copies its bitmap's pixels (edges clamped) through its translation.</summary>
        public void DrawRect(RectF rect, Paint paint)
        {
            var source = (paint.Shader as BitmapShader)?.Bitmap;
            for (int y = Math.Max(0, (int)rect.Top); y < Math.Min(target.Height, (int)rect.Bottom); y++)
                for (int x = Math.Max(0, (int)rect.Left); x < Math.Min(target.Width, (int)rect.Right); x++)
                {
                    // Without a bitmap shader nothing is drawn here, while Android fills the
                    // rectangle with the paint's colour or gradient.
                    if (source == null || source.Width == 0 || source.Height == 0) continue;
                    int sx = Math.Clamp((int)(x - paint.Shader.LocalMatrix.Dx), 0, source.Width - 1);
                    int sy = Math.Clamp((int)(y - paint.Shader.LocalMatrix.Dy), 0, source.Height - 1);
                    target.Pixels[y * target.Width + x] = source.Pixels[sy * source.Width + sx];
                }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect();
        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect { Left = left, Top = top, Right = right, Bottom = bottom };
            // OnBoundsChange runs on every call here, even when the bounds are unchanged; Android
            // calls onBoundsChange only when they change.
            OnBoundsChange(Bounds);
        }
        protected virtual void OnBoundsChange(Rect bounds) { }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class ShapeDrawable : Drawable
    {
        ShaderFactory factory;
        public float CornerRadius { get; private set; }
        public Shader Shader { get; private set; }

        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetShaderFactory(ShaderFactory fact) => factory = fact;

        protected override void OnBoundsChange(Rect bounds)
        {
            if (factory != null) Shader = factory.Resize(bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
        }

        public abstract class ShaderFactory : Java.Lang.Object
        {
            public abstract Shader Resize(int width, int height);
        }
    }

    public class PaintDrawable : ShapeDrawable
    {
        public PaintDrawable() { }
        public PaintDrawable(int color) { Color = new Color(color); }
        public Color Color { get; }
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public void SetColor(Color argb) => Color = argb;
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
    }
}
