// Stand-in for Android.Graphics and Android.Media.ExifInterface: a working replacement whose
// bitmap work is handed to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        internal readonly SKBitmap Native;

        internal Bitmap(SKBitmap native)
        {
            Native = native;
        }

        public int Width
        {
            get { return Native.Width; }
        }

        public int Height
        {
            get { return Native.Height; }
        }

        public enum CompressFormat
        {
            Jpeg,
            Png
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var image = SKImage.FromBitmap(Native))
            using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
            {
                data.SaveTo(stream);
            }
            // Always true here; Android's compress returns false when the bitmap cannot be
            // encoded.
            return true;
        }

        /// <summary>
        /// The region (x, y, width, height) of source, transformed by m about its centre.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new ArgumentException("The region lies outside the bitmap.");

            var matrix = m == null ? SKMatrix.CreateIdentity() : m.Native;
            var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.High : SKFilterQuality.None })
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(ref matrix);
                canvas.DrawBitmap(source.Native, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
            }
            // Always a new bitmap here; Android returns source itself when it is immutable, the
            // region covers all of it and m is null or identity.
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap source, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(source.Native.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.High : SKFilterQuality.None));
        }
    }

    public static class BitmapFactory
    {
        public class Options
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            using (var codec = SKCodec.Create(buffer))
            {
                if (codec == null)
                    return null;
                if (opts != null)
                {
                    // These stay the full source size even when InSampleSize shrinks the decoded
                    // bitmap, whereas Android reports the output size after scaling unless
                    // InJustDecodeBounds is set.
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var bitmap = SKBitmap.Decode(codec);
                // The sample size is used as given, so 3 gives a third; Android rounds it down to
                // a power of two.
                var sample = opts == null ? 1 : Math.Max(1, opts.InSampleSize);
                if (sample > 1)
                    bitmap = bitmap.Resize(new SKImageInfo(bitmap.Width / sample, bitmap.Height / sample), SKFilterQuality.Medium);
                return new Bitmap(bitmap);
            }
        }
    }

    public class Matrix
    {
        internal SKMatrix Native = SKMatrix.CreateIdentity();

        public void SetRotate(float degrees, float px, float py)
        {
            Native = SKMatrix.CreateRotationDegrees(degrees, px, py);
        }
    }

    public class Rect
    {
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
    }

    public struct Color
    {
        public static readonly Color Red = new Color { Argb = 0xFFFF0000 };

        public uint Argb { get; private set; }
    }

    public class Paint
    {
        public enum Style
        {
            Fill,
            Stroke
        }

        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        public Style PaintStyle { get; private set; }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }
    }

    /// <summary>
    /// Records what is drawn on it; the screen stand-in draws nothing.
    /// </summary>
    public class Canvas
    {
        public RectF LastRect { get; private set; }

        public void DrawRect(RectF rect, Paint paint)
        {
            LastRect = rect;
        }
    }

    public class Typeface
    {
    }
}

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    /// <summary>
    /// Reads the orientation tag of a JPEG file's EXIF block.
    /// </summary>
    public class ExifInterface
    {
        public const string TagOrientation = "Orientation";

        readonly SKEncodedOrigin _origin;

        public ExifInterface(string path)
        {
            using (var codec = SKCodec.Create(path))
                _origin = codec == null ? 0 : codec.EncodedOrigin;
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Only the orientation tag is read here; Android's ExifInterface returns the stored
            // value of any integer tag.
            if (tag != TagOrientation || _origin == 0)
                return defaultValue;
            return (int)_origin;
        }
    }
}
