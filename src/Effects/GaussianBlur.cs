/*
 * Blurs a 32bpp ARGB bitmap. The constructor builds the normalised kernel once, and Apply and
 * Convolve only read it, so one instance can blur any number of bitmaps. Apply copies the pixels
 * out row by row, splits them into alpha and alpha-premultiplied colour channels, and convolves
 * them across and then down. It then divides by alpha again and writes the result into a new
 * bitmap. A radius of 0 or less leaves the kernel null and turns Apply into a pass-through.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PRITAVIK.Gadget.Clock.Effects
{
    /// <summary>
    /// Blurs a 32bpp ARGB bitmap with a normalised Gaussian kernel reaching Radius pixels on each
    /// side, across and then down. Colours are weighted by alpha, so transparent pixels do not
    /// tint the result; pixels outside the bitmap count as transparent.
    /// </summary>
    public class GaussianBlur
    {
        private readonly int radius;
        private readonly double[] kernel;

        public GaussianBlur(int radius)
        {
            this.radius = radius;
            if (radius <= 0)
            {
                return;
            }
            // The kernel edge sits at two standard deviations.
            double sigma = radius / 2.0;
            double sum = 0;
            // Worked for radius 2: sigma is 1, so the raw weights exp(-k²/2) are 1, 0.607 and
            // 0.135 for |k| = 0, 1 and 2. They sum to about 2.484, which gives a normalised kernel
            // of about 0.403, 0.244 and 0.054 on each side.
            kernel = new double[2 * radius + 1];
            for (int k = -radius; k <= radius; k++)
            {
                kernel[k + radius] = Math.Exp(-k * k / (2 * sigma * sigma));
                sum += kernel[k + radius];
            }
            // With a sum of 1, a flat opaque area keeps its value. Near the edges some taps are
            // skipped, so the weights no longer add up to 1 and alpha falls off.
            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] /= sum;
            }
        }

        /// <summary>
        /// Returns a new blurred bitmap of the same size; a radius of 0 or less returns the source
        /// as it is.
        /// </summary>
        public Bitmap Apply(Bitmap source)
        {
            // Returns the same instance, not a copy, so disposing the result also disposes the
            // source.
            if (radius <= 0)
            {
                return source;
            }
            int width = source.Width;
            int height = source.Height;
            int[] pixels = new int[width * height];
            Rectangle rect = new Rectangle(0, 0, width, height);
            // Rows are copied one at a time because Stride can be wider than width * 4 bytes,
            // while the pixels array is packed with no padding.
            BitmapData data = source.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width, width);
            }
            source.UnlockBits(data);

            // Channels 0 to 3: alpha, then red, green and blue each multiplied by alpha.
            double[][] channels = new double[4][];
            for (int c = 0; c < 4; c++)
            {
                channels[c] = new double[pixels.Length];
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                Color color = Color.FromArgb(pixels[i]);
                channels[0][i] = color.A;
                channels[1][i] = color.R * color.A;
                channels[2][i] = color.G * color.A;
                channels[3][i] = color.B * color.A;
            }
            // The blur is separable. The pass with stepX 1 spreads along rows and the pass with
            // stepY 1 along columns, which together equal one 2D Gaussian at far lower cost.
            channels = Convolve(Convolve(channels, width, height, 1, 0), width, height, 0, 1);

            for (int i = 0; i < pixels.Length; i++)
            {
                double a = channels[0][i];
                // Dividing by the blurred alpha undoes the premultiplication. A pixel whose alpha
                // ended at zero becomes 0, which is transparent black.
                pixels[i] = a <= 0 ? 0 : Color.FromArgb(ToByte(a), ToByte(channels[1][i] / a), ToByte(channels[2][i] / a), ToByte(channels[3][i] / a)).ToArgb();
            }

            Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            data = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
            }
            result.UnlockBits(data);
            return result;
        }

        /// <summary>
        /// Weighs each pixel's neighbours from -radius to radius along one axis. Taps that fall off
        /// the bitmap are skipped, so outside pixels count as zero in every channel. Results go
        /// into fresh arrays, so the input is never changed while it is being read.
        /// </summary>
        private double[][] Convolve(double[][] channels, int width, int height, int stepX, int stepY)
        {
            double[][] result = new double[4][];
            for (int c = 0; c < 4; c++)
            {
                result[c] = new double[channels[c].Length];
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int k = -radius; k <= radius; k++)
                    {
                        int sx = x + k * stepX;
                        int sy = y + k * stepY;
                        if (sx < 0 || sx >= width || sy < 0 || sy >= height)
                        {
                            continue;
                        }
                        double w = kernel[k + radius];
                        for (int c = 0; c < 4; c++)
                        {
                            result[c][y * width + x] += w * channels[c][sy * width + sx];
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rounds to the nearest integer and clamps into 0..255, the range Color.FromArgb accepts.
        /// </summary>
        private static int ToByte(double value)
        {
            return (int)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
