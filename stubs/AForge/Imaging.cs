// Stand-in for AForge.Imaging.Filters (not served): the filters SelfUI uses, doing the pixel work
// on 24 and 32 bpp bitmaps. Apply returns a new bitmap, ApplyInPlace changes the given one.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace AForge.Imaging.Filters
{
    public abstract class BaseFilter
    {
        public Bitmap Apply(Bitmap image)
        {
            // Apply here always returns a 32 bpp ARGB copy, whatever the source format. AForge's
            // Apply returns the format the filter maps the source to; for example, a 24 bpp source
            // stays 24 bpp.
            var copy = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(copy)) g.DrawImage(image, 0, 0, image.Width, image.Height);
            ApplyInPlace(copy);
            return copy;
        }

        public void ApplyInPlace(Bitmap image)
        {
            // Any format other than 24 bpp is locked as 32 bpp ARGB and filtered, whereas AForge
            // throws UnsupportedImageFormatException for formats a filter does not accept.
            PixelFormat format = image.PixelFormat == PixelFormat.Format24bppRgb ? image.PixelFormat : PixelFormat.Format32bppArgb;
            var rect = new Rectangle(0, 0, image.Width, image.Height);
            BitmapData data = image.LockBits(rect, ImageLockMode.ReadWrite, format);
            try
            {
                var pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                Process(pixels, data.Stride, data.Width, data.Height, format == PixelFormat.Format24bppRgb ? 3 : 4);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            }
            finally { image.UnlockBits(data); }
        }

        /// <summary>Works on the pixels in place; each pixel is B, G, R (and A) bytes.</summary>
        protected abstract void Process(byte[] px, int stride, int width, int height, int bpp);

        protected static byte Clamp(double v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : Math.Round(v));
    }

    /// <summary>A filter that maps each pixel's colour on its own.</summary>
    public abstract class PointFilter : BaseFilter
    {
        protected override void Process(byte[] px, int stride, int width, int height, int bpp)
        {
            for (int y = 0; y < height; y++)
                for (int x = 0, i = y * stride; x < width; x++, i += bpp)
                {
                    double r = px[i + 2], g = px[i + 1], b = px[i];
                    Map(ref r, ref g, ref b);
                    px[i + 2] = Clamp(r); px[i + 1] = Clamp(g); px[i] = Clamp(b);
                }
        }

        protected abstract void Map(ref double r, ref double g, ref double b);
    }

    /// <summary>A 3x3 convolution over the colour channels; edge pixels use their nearest neighbours.</summary>
    public abstract class ConvolutionFilter : BaseFilter
    {
        private readonly int[,] kernel;
        private readonly int divisor;

        protected ConvolutionFilter(int[,] kernel, int divisor) { this.kernel = kernel; this.divisor = divisor; }

        protected override void Process(byte[] px, int stride, int width, int height, int bpp)
        {
            var src = (byte[])px.Clone();
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        int sum = 0;
                        for (int ky = -1; ky <= 1; ky++)
                            for (int kx = -1; kx <= 1; kx++)
                            {
                                int sx = Math.Min(width - 1, Math.Max(0, x + kx)), sy = Math.Min(height - 1, Math.Max(0, y + ky));
                                sum += kernel[ky + 1, kx + 1] * src[sy * stride + sx * bpp + c];
                            }
                        px[y * stride + x * bpp + c] = Clamp((double)sum / divisor);
                    }
        }
    }

    public class Sharpen : ConvolutionFilter
    {
        public Sharpen() : base(new[,] { { 0, -1, 0 }, { -1, 5, -1 }, { 0, -1, 0 } }, 1) { }
    }

    public class Blur : ConvolutionFilter
    {
        public Blur() : base(new[,] { { 1, 2, 1 }, { 2, 4, 2 }, { 1, 2, 1 } }, 16) { }
    }

    /// <summary>
    /// Writes the grey value into all three colour channels of the same bitmap. AForge's Grayscale
    /// instead produces a new 8 bpp grayscale image and has no in-place form.
    /// </summary>
    public class Grayscale : PointFilter
    {
        private readonly double cr, cg, cb;
        public Grayscale(double cr, double cg, double cb) { this.cr = cr; this.cg = cg; this.cb = cb; }
        protected override void Map(ref double r, ref double g, ref double b) { r = g = b = cr * r + cg * g + cb * b; }
    }

    public class Sepia : PointFilter
    {
        protected override void Map(ref double r, ref double g, ref double b)
        {
            double nr = 0.393 * r + 0.769 * g + 0.189 * b, ng = 0.349 * r + 0.686 * g + 0.168 * b, nb = 0.272 * r + 0.534 * g + 0.131 * b;
            r = nr; g = ng; b = nb;
        }
    }

    public class ContrastCorrection : PointFilter
    {
        private readonly double factor;
        public ContrastCorrection(int factor) { this.factor = 259.0 * (factor + 255) / (255.0 * (259 - factor)); }
        protected override void Map(ref double r, ref double g, ref double b)
        {
            r = factor * (r - 128) + 128; g = factor * (g - 128) + 128; b = factor * (b - 128) + 128;
        }
    }

    public class BrightnessCorrection : PointFilter
    {
        private readonly int adjust;
        public BrightnessCorrection(int adjustValue) { adjust = adjustValue; }
        protected override void Map(ref double r, ref double g, ref double b) { r += adjust; g += adjust; b += adjust; }
    }

    public class GammaCorrection : PointFilter
    {
        private readonly double exponent;
        public GammaCorrection(double gamma) { exponent = 1.0 / gamma; }
        protected override void Map(ref double r, ref double g, ref double b)
        {
            r = 255 * Math.Pow(r / 255, exponent); g = 255 * Math.Pow(g / 255, exponent); b = 255 * Math.Pow(b / 255, exponent);
        }
    }

    /// <summary>Gives every pixel the same hue (degrees), keeping its saturation and luminance.</summary>
    public class HueModifier : PointFilter
    {
        private readonly double hue;
        public HueModifier(int hue) { this.hue = hue / 360.0; }

        protected override void Map(ref double r, ref double g, ref double b)
        {
            double rf = r / 255, gf = g / 255, bf = b / 255;
            double max = Math.Max(rf, Math.Max(gf, bf)), min = Math.Min(rf, Math.Min(gf, bf)), l = (max + min) / 2;
            if (max == min) return;
            double d = max - min, s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
            r = 255 * HueToRgb(p, q, hue + 1.0 / 3); g = 255 * HueToRgb(p, q, hue); b = 255 * HueToRgb(p, q, hue - 1.0 / 3);
        }

        private static double HueToRgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }
    }
}
