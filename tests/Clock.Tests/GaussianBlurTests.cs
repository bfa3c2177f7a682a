/*
 * Checks GaussianBlur on a single opaque pixel, where the expected alphas can be worked out by
 * hand from the kernel.
 */
using System.Drawing;
using System.Drawing.Imaging;
using PRITAVIK.Gadget.Clock.Effects;
using Xunit;

namespace PRITAVIK.Gadget.Clock.Tests
{
    /// <summary>
    /// GaussianBlur on one opaque black pixel in the middle of a transparent (white, alpha 0)
    /// 9x9 bitmap.
    /// </summary>
    public class GaussianBlurTests
    {
        private static Bitmap Dot()
        {
            Bitmap bitmap = new Bitmap(9, 9, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
            }
            bitmap.SetPixel(4, 4, Color.Black);
            return bitmap;
        }

        [Fact]
        public void RadiusZeroKeepsThePixels()
        {
            // Radius 0 returns the source untouched, so every pixel must match a freshly made dot.
            Bitmap blurred = new GaussianBlur(0).Apply(Dot());
            Bitmap dot = Dot();
            for (int y = 0; y < 9; y++)
            {
                for (int x = 0; x < 9; x++)
                {
                    Assert.Equal(dot.GetPixel(x, y), blurred.GetPixel(x, y));
                }
            }
        }

        [Fact]
        public void RadiusTwoSpreadsBlackWithFallingAlphaUpToTheRadius()
        {
            Bitmap blurred = new GaussianBlur(2).Apply(Dot());

            Assert.Equal(new Size(9, 9), blurred.Size);
            int[] across = new int[5];
            for (int d = 0; d <= 4; d++)
            {
                across[d] = blurred.GetPixel(4 + d, 4).A;
                // The across pass and the down pass use the same kernel, so the alpha d steps to
                // the right must equal the alpha d steps up.
                Assert.Equal(across[d], blurred.GetPixel(4, 4 - d).A);
            }
            // With radius 2 the kernel is about 0.403, 0.244 and 0.054. The centre-row alphas are
            // therefore round(255 × 0.403 × weight): 41, 25 and 6 at distances 0, 1 and 2. At
            // distance 3, just past the kernel's reach, the alpha is 0.
            Assert.True(across[0] > across[1] && across[1] > across[2] && across[2] > 0);
            Assert.Equal(0, across[3]);
            // The diagonal corner of the kernel square gets 255 × 0.054 × 0.054, about 0.76, which
            // rounds up to 1.
            Assert.True(blurred.GetPixel(6, 6).A > 0);
            for (int y = 0; y < 9; y++)
            {
                for (int x = 0; x < 9; x++)
                {
                    Color c = blurred.GetPixel(x, y);
                    if (c.A > 0)
                    {
                        // The transparent pixels are white with alpha 0, but they weigh nothing
                        // once premultiplied, so every visible pixel stays pure black.
                        Assert.Equal(Color.Black.ToArgb() & 0xffffff, c.ToArgb() & 0xffffff);
                    }
                }
            }
        }
    }
}
