/*
 * Crops images loaded through FFImageLoading by fractions of their size, measured from each edge.
 * The four fractions are set as properties and folded into Key, so each combination is cached
 * separately, then applied in Transform via the static ToCropped. That method copies the kept
 * rectangle into a new bitmap by drawing a shifted bitmap shader. It falls back to the source
 * bitmap when the fractions leave less than a pixel.
 */
using System;
using Android.Graphics;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using NLog;
using Garsania.UI.Platform;
using Garsania.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Garsania.Android.Platform.CropPercentTransformation))]
namespace Garsania.Android.Platform
{
    public class CropPercentTransformation : TransformationBase, ICropPercentTransformation
    {
        public static NLog.Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Fractions of the width or height removed from the named edge; 0.1 trims a tenth.
        /// </summary>
        public Double LeftPercent { get; set; }
        public Double TopPercent { get; set; }
        public Double RightPercent { get; set; }
        public Double BottomPercent { get; set; }

        public override string Key => $"{nameof(CropPercentTransformation)},{LeftPercent},{TopPercent},{RightPercent},{BottomPercent}";

        public CropPercentTransformation() : base()
        {
        }

        protected override Bitmap Transform(Bitmap sourceBitmap,
            string path, ImageSource source, bool isPlaceholder, string key)
        {
            return ToCropped(sourceBitmap, LeftPercent, TopPercent, RightPercent, BottomPercent);
        }

        /// <summary>
        /// Returns a new Bitmap that is cropped by percents.
        /// </summary>
        public static Bitmap ToCropped(Bitmap source,
            Double leftPercent, Double topPercent, Double rightPercent, Double bottomPercent)
        {
            Double sourceWidth = source.Width;
            Double sourceHeight = source.Height;

            // Example: a 200 by 100 bitmap with left 0.1, right 0.2, top 0 and bottom 0.5 keeps
            // 200 - 20 - 40 = 140 by 100 - 0 - 50 = 50 pixels.
            Double targetWidth = sourceWidth - (leftPercent * sourceWidth) - (rightPercent * sourceWidth);
            Double targetHeight = sourceHeight - (topPercent * sourceHeight) - (bottomPercent * sourceHeight);

            // Logs and returns the uncropped source when the edges meet or overlap, or leave less
            // than a pixel, so the image still shows.
            if ((int)targetWidth < 1 || (int)targetHeight < 1)
            {
                Logging.ReportError(Log, new ArgumentException((int)targetWidth < 1 ? "targetWidth" : "targetHeight"),
                                    $"Cannot crop: Percentages leave less than one pixel: {leftPercent},{topPercent},{rightPercent},{bottomPercent}");
                return source; //Hm... argument exception is obnoxious, when we simply want to show something.
            }

            Double targetXShift = leftPercent * sourceWidth;
            Double targetYShift = topPercent * sourceHeight;

            // GetConfig can return null for some bitmaps, so the crop then falls back to 32-bit
            // ARGB.
            Bitmap.Config sourceConfig = source.GetConfig();
            if (sourceConfig == null)
            {
                sourceConfig = Bitmap.Config.Argb8888;
            }

            Bitmap croppedBitmap = Bitmap.CreateBitmap((int)targetWidth, (int)targetHeight, sourceConfig);

            using (Canvas canvas = new Canvas(croppedBitmap))
            {
                using (Paint paint = new Paint())
                {
                    using (BitmapShader shader = new BitmapShader(source, Shader.TileMode.Clamp, Shader.TileMode.Clamp))
                    {
                        using (Matrix matrix = new Matrix())
                        {
                            if (targetXShift > 0 || targetYShift > 0)
                            {
                                // Shifting the shader left and up makes the crop's origin sample
                                // the source at the trimmed offset; in the example above, pixel
                                // 0,0 of the result reads source pixel 20,0.
                                matrix.SetTranslate(-(float)targetXShift, -(float)targetYShift);
                                shader.SetLocalMatrix(matrix);
                            }

                            paint.SetShader(shader);
                            paint.AntiAlias = false;
                            // The rectangle fills the whole target bitmap, so every output pixel
                            // is drawn from the shifted source.
                            RectF rectF = new RectF(0, 0, (int)targetWidth, (int)targetHeight);
                            canvas.DrawRect(rectF, paint);
                            return croppedBitmap;
                        }
                    }
                }
            }
        }
    }
}
