// Plain stand-in for the Android device's graphics (Android.Graphics, .Drawables, Android.Media's
// ThumbnailUtils): colours and drawables are plain values; Bitmap and BitmapFactory hand on to
// SkiaSharp for real decoding, scaling, rotation and JPEG compression.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Transparent = new Color(0);
        public static readonly Color Black = new Color(unchecked((int)0xFF000000));
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));
        public static readonly Color DarkGray = new Color(unchecked((int)0xFFA9A9A9));
        public static readonly Color LightGray = new Color(unchecked((int)0xFFD3D3D3));

        public Color(int argb)
        {
            Argb = argb;
        }

        public Color(int r, int g, int b, int a) : this((a << 24) | (r << 16) | (g << 8) | b)
        {
        }

        public int Argb { get; }
    }

    public class Rect : Java.Lang.Object
    {
        public int Bottom { get; set; }

        /// <summary>
        /// Always false here, whatever the point; Android's Rect.Contains is true when the point
        /// lies inside the rectangle.
        /// </summary>
        public bool Contains(int x, int y) => false;
    }

    public class Typeface : Java.Lang.Object
    {
        public static readonly Typeface DefaultBold = new Typeface();
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(SKBitmap skia)
        {
            Skia = skia;
        }

        public enum CompressFormat
        {
            Jpeg,
        }

        public int Width => Skia.Width;

        public int Height => Skia.Height;

        public bool IsRecycled { get; private set; }

        internal SKBitmap Skia { get; }

        /// <summary>The part (x, y, width, height) of the source, transformed by the matrix.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Value.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Value);
                // The filter argument is ignored and the default sampling is always used; on
                // Android, filter asks for bilinear filtering when the matrix does more than
                // translate.
                canvas.DrawBitmap(source.Skia, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), SKSamplingOptions.Default);
            }

            return new Bitmap(result);
        }

        /// <summary>
        /// The format argument is ignored, the output is always JPEG and the result is always true;
        /// on Android, Compress gives false when encoding fails.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = Skia.Encode(SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(stream);
            }

            return true;
        }

        public void Recycle()
        {
            IsRecycled = true;
            Skia.Dispose();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; set; }

            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        /// <summary>Null when the file is missing or is no image, as on Android.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts) =>
            File.Exists(pathName) ? DecodeByteArray(File.ReadAllBytes(pathName), 0, (int)new FileInfo(pathName).Length, opts) : null;

        /// <summary>
        /// With InJustDecodeBounds only OutWidth and OutHeight are set; an InSampleSize of n decodes
        /// at 1/n of the size.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            using (var codec = SKCodec.Create(new SKMemoryStream(new ReadOnlySpan<byte>(data, offset, length).ToArray())))
            {
                if (codec == null)
                {
                    return null;
                }

                // Any sample size is used as it is, so 3 decodes a 300-pixel-wide image at 100
                // pixels; Android rounds the value down to a power of two and would decode it at
                // 150.
                var sample = Math.Max(1, opts?.InSampleSize ?? 1);
                var info = codec.Info.WithSize(codec.Info.Width / sample, codec.Info.Height / sample);
                if (opts != null)
                {
                    opts.OutWidth = info.Width;
                    opts.OutHeight = info.Height;
                    if (opts.InJustDecodeBounds)
                    {
                        return null;
                    }
                }

                using (var full = SKBitmap.Decode(codec))
                {
                    return new Bitmap(full.Resize(info, SKSamplingOptions.Default));
                }
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
        }
    }
}

namespace Android.Media
{
    using Android.Graphics;

    public enum ThumnailExtractOptions
    {
        None = 0,
        RecycleInput = 2,
    }

    public static class ThumbnailUtils
    {
        public static Bitmap ExtractThumbnail(Bitmap source, int width, int height) =>
            ExtractThumbnail(source, width, height, ThumnailExtractOptions.None);

        /// <summary>The source scaled to cover width by height, then cut to it around its centre.</summary>
        public static Bitmap ExtractThumbnail(Bitmap source, int width, int height, ThumnailExtractOptions options)
        {
            var scale = Math.Max((float)width / source.Width, (float)height / source.Height);
            var w = source.Width * scale;
            var h = source.Height * scale;
            var result = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(result))
            {
                canvas.DrawBitmap(source.Skia, SKRect.Create(0, 0, source.Width, source.Height), SKRect.Create((width - w) / 2, (height - h) / 2, w, h), SKSamplingOptions.Default);
            }

            if (options == ThumnailExtractOptions.RecycleInput)
            {
                source.Recycle();
            }

            return new Bitmap(result);
        }
    }
}
