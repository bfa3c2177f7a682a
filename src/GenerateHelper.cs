/*
 * Renders clock text and digit images with GDI+ and writes them as PNGs. The full GenerateText and
 * GenerateShading overloads each build a transparent ARGB canvas and ask the four-argument
 * GenerateText for single fill/outline layers, giving each layer a derived FontStyle. They stack
 * the layers in a fixed order and pass the finished canvas through GaussianBlur. ComputeSize
 * measures a glyph path to size those canvases. CreateImage joins per-character PNGs into one
 * strip over alternating background images.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Imaging;
using PRITAVIK.Gadget.Clock.Effects;

namespace PRITAVIK.Gadget.Clock
{
    public static class GenerateHelper
    {
        /// <summary>
        /// Wrapper that renders to a bitmap, saves it as PNG and disposes it, so the caller gets
        /// only the file.
        /// </summary>
        public static void GenerateShading(string outputFile, string[] textArray, FontStyle fontStyle, ShadingStyle shadingStyle, Size imageSize, Point centerPoint)
        {
            using (Bitmap bitmap = GenerateShading(textArray, fontStyle, shadingStyle, imageSize, centerPoint))
            {
                bitmap.Save(outputFile, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Each string in textArray becomes an outline-only layer drawn at the same centerPoint, so
        /// the layers overlap. The combined canvas is blurred once by shadingStyle.Blur. The caller
        /// owns the returned bitmap.
        /// </summary>
        public static Bitmap GenerateShading(string[] textArray, FontStyle fontStyle, ShadingStyle shadingStyle, Size imageSize, Point centerPoint)
        {
            Bitmap bitmap = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;

                g.Clear(Color.Transparent);

                for (int i = 0; i < textArray.Length; i++)
                {
                    string text = textArray[i];

                    {
                        // FillColor is Transparent, so the layer renderer skips the fill and
                        // strokes only the outline. The outline is the shading radius wide, at
                        // four less than the font size (FontSize 40 gives 36). The layer renderer
                        // never reads Blur.
                        FontStyle fs = new FontStyle
                        {
                            EdgeWidth = shadingStyle.Radius,
                            EdgeColor = shadingStyle.Color,
                            FillColor = Color.Transparent,
                            Opacity = shadingStyle.Opacity,
                            FontFamily = fontStyle.FontFamily,
                            FontSize = fontStyle.FontSize - 4,
                            Blur = shadingStyle.Blur
                        };
                        using (Bitmap layer = GenerateText(text, fs, imageSize, centerPoint))
                        {
                            // Layers are full-canvas size and already centred, so they are placed
                            // at the origin.
                            g.DrawImage(layer, new Point(0, 0));
                        }
                    }

                }
            }


            GaussianBlur gaussianBlur = new GaussianBlur(shadingStyle.Blur);
            Bitmap result = gaussianBlur.Apply(bitmap);
            // Apply hands back the same bitmap when there is nothing to blur.
            if (result != bitmap)
            {
                // Disposing the original unconditionally would also dispose the bitmap being
                // returned when Apply passed it straight through.
                bitmap.Dispose();
            }
            return result;
        }


        public static void GenerateText(string outputFile, string text, FontStyle fontStyle, ShadowStyle shadowStyle, GlowStyle glowStyle, bool glow, Size imageSize, Point centerPoint)
        {
            using (Bitmap bitmap = GenerateText(text, fontStyle, shadowStyle, glowStyle, glow, imageSize, centerPoint))
            {
                bitmap.Save(outputFile, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Drawing order matters: blurred shadow, blurred glow, clearing of the glyph interior,
        /// text body, gradient fill, fixed extra glow, then a final blur of the whole canvas.
        /// </summary>
        public static Bitmap GenerateText(string text, FontStyle fontStyle, ShadowStyle shadowStyle, GlowStyle glowStyle, bool glow, Size imageSize, Point centerPoint)
        {
            Bitmap bitmap = new Bitmap(imageSize.Width, imageSize.Height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.Clear(Color.Transparent);


                // This path is used only for the clip region and the gradient fill. The body layer
                // builds its own path with the same arguments, so both line up.
                GraphicsPath gp = new GraphicsPath();

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                // The custom FontStyle carries no weight, so glyphs are always laid out as
                // Regular, centred both ways on centerPoint.
                gp.AddString(text, fontStyle.FontFamily, (int)System.Drawing.FontStyle.Regular, fontStyle.FontSize, centerPoint, sf);

                // Define the clipping areas
                Region glyphRegion = new Region(gp);
                // Full-canvas region used to undo the glyph clip after clearing.
                Region canvasRegion = new Region(new Rectangle(0, 0, bitmap.Width, bitmap.Height));

                #region Shadow Drawing
                // The shadow fills its glyphs only when the main text is filled, so outline-only
                // text casts an outline-only shadow. It is blurred by Radius and offset by
                // DeltaX/DeltaY.
                if (shadowStyle != null && shadowStyle.Opacity != 0)
                {
                    FontStyle fs = new FontStyle
                    {
                        EdgeWidth = fontStyle.EdgeWidth,
                        EdgeColor = shadowStyle.Color,
                        FillColor = fontStyle.FillColor == Color.Transparent ? Color.Transparent : shadowStyle.Color,
                        Opacity = shadowStyle.Opacity,
                        FontFamily = fontStyle.FontFamily,
                        FontSize = fontStyle.FontSize,
                        Blur = fontStyle.Blur
                    };
                    GaussianBlur gaussianBlur = new GaussianBlur(shadowStyle.Radius);
                    using (Bitmap bmp = GenerateText(text, fs, imageSize, centerPoint))
                    using (Bitmap blurred = gaussianBlur.Apply(bmp))
                    {
                        g.DrawImage(blurred, new Point(shadowStyle.DeltaX, shadowStyle.DeltaY));
                    }
                }
                #endregion

                #region Glow Drawing
                if (glowStyle != null && glowStyle.Radius != 0 && glowStyle.Opacity != 0)
                {
                    // The outline is one unit wider than the text's own edge, so the blurred glow
                    // spreads past it. Unlike the shadow, the glow is drawn unshifted.
                    FontStyle fs = new FontStyle
                    {
                        EdgeWidth = fontStyle.EdgeWidth + 1f,
                        EdgeColor = glowStyle.Color,
                        FillColor = fontStyle.FillColor == Color.Transparent ? Color.Transparent : glowStyle.Color,
                        Opacity = glowStyle.Opacity,
                        FontFamily = fontStyle.FontFamily,
                        FontSize = fontStyle.FontSize,
                        Blur = fontStyle.Blur
                    };
                    GaussianBlur gaussianBlur = new GaussianBlur(glowStyle.Radius);
                    using (Bitmap bmp = GenerateText(text, fs, imageSize, centerPoint))
                    using (Bitmap blurred = gaussianBlur.Apply(bmp))
                    {
                        g.DrawImage(blurred, new Point(0, 0));
                    }
                }
                #endregion


                // For translucent text, shadow and glow pixels inside the glyph are erased so they
                // do not show through the body. The clip is then reset so the later draws cover
                // the whole canvas.
                if (fontStyle.Opacity != 100)
                {
                    g.Clip = glyphRegion;
                    g.Clear(Color.Transparent);
                    g.Clip = canvasRegion;
                }

                if (fontStyle.Opacity != 0)
                {
                    // Draws the text body with the caller's own style over the shadow and glow.
                    using (Bitmap bmp = GenerateText(text, fontStyle, imageSize, centerPoint))
                    {
                        g.DrawImage(bmp, new Point(0, 0));
                    }
                }


                #region fill
                if (fontStyle.Opacity != 0)
                {
                    // The brush centre gets the text opacity as alpha and the path boundary gets
                    // Transparent, so the fill fades outward. Opacity 80 gives 80*255/100 = 204.
                    PathGradientBrush fillBrush = new PathGradientBrush(gp);
                    fillBrush.CenterColor = Color.FromArgb(fontStyle.Opacity * 255 / 100, fontStyle.FillColor);
                    fillBrush.SurroundColors = new Color[] { Color.Transparent };

                    g.FillPath(fillBrush, gp);
                    fillBrush.Dispose();
                }
                #endregion

                #region Additional glow
                // Fixed extra glow: an aqua outline 3 wider than the edge, opacity 75 and blur 6,
                // drawn last so it sits over the fill.
                if (glow)
                {
                    g.CompositingQuality = CompositingQuality.Default;
                    FontStyle fs = new FontStyle
                    {
                        EdgeWidth = fontStyle.EdgeWidth + 3f,
                        EdgeColor = Color.Aqua,
                        FillColor = Color.Transparent,
                        Opacity = 75,
                        FontFamily = fontStyle.FontFamily,
                        FontSize = fontStyle.FontSize,
                        Blur = 6
                    };
                    GaussianBlur gaussianBlur = new GaussianBlur(fs.Blur);
                    using (Bitmap bmp = GenerateText(text, fs, imageSize, centerPoint))
                    using (Bitmap blurred = gaussianBlur.Apply(bmp))
                    {
                        g.DrawImage(blurred, new Point(0, 0));
                    }
                }
                #endregion

                // Path resources are released here, before the Graphics is disposed and the final
                // blur runs.
                sf.Dispose();
                glyphRegion.Dispose();
                canvasRegion.Dispose();
                gp.Dispose();
            }


            // This blur covers everything already drawn, including the shadow and glow that were
            // blurred once before.
            GaussianBlur finalBlur = new GaussianBlur(fontStyle.Blur);
            Bitmap result = finalBlur.Apply(bitmap);
            // Apply hands back the same bitmap when there is nothing to blur.
            if (result != bitmap)
            {
                bitmap.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Draws one flat layer on a transparent canvas the size of size: an optional solid fill,
        /// then an optional outline stroked on top. The caller owns the bitmap.
        /// </summary>
        public static Bitmap GenerateText(string text, FontStyle style, Size size, Point centerPoint)
        {
            Bitmap bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.Clear(Color.Transparent);
                GraphicsPath gp = new GraphicsPath();

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                gp.AddString(text, style.FontFamily, (int)System.Drawing.FontStyle.Regular, style.FontSize, centerPoint, sf);



                // Opacity is a percentage in integer math: 100 gives 255 and 40 gives 102. Opacity
                // above 100 would push the fill alpha past 255, which Color.FromArgb rejects.
                int alpha = style.Opacity * 255 / 100;
                // This compares Color values, so only a colour equal to Color.Transparent skips
                // the fill.
                if (style.FillColor != Color.Transparent)
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, style.FillColor)))
                    {
                        g.FillPath(brush, gp);
                    }
                }
                if (style.EdgeWidth > 0 && style.EdgeColor != Color.Transparent)
                {
                    // The outline is 50 alpha more opaque than the fill, capped at 255. Opacity 90
                    // gives 229 + 50 = 279, which becomes 255.
                    alpha += 50;
                    if (alpha > 255) alpha = 255;
                    using (Pen p = new Pen(Color.FromArgb(alpha, style.EdgeColor), style.EdgeWidth))
                    {
                        // The pen is centred on the path, so half the edge width falls inside the
                        // glyph over the fill.
                        g.DrawPath(p, gp);
                    }
                }

                sf.Dispose();
                gp.Dispose();
            }
            return bitmap;
        }



        /// <summary>
        /// Measures baseText laid out at the origin and pads the bounds. The FontSize-square bitmap
        /// is only a drawing surface, and FontSize below 1 makes it zero-sized, which the Bitmap
        /// constructor rejects.
        /// </summary>
        public static Size ComputeSize(FontStyle fontStyle, string baseText)
        {
            using (Bitmap bitmap = new Bitmap((int)fontStyle.FontSize, (int)fontStyle.FontSize, PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit; //开启抗锯齿
                GraphicsPath gp = new GraphicsPath();

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;
                gp.AddString(baseText, fontStyle.FontFamily, (int)System.Drawing.FontStyle.Regular, fontStyle.FontSize, new Point(0, 0), sf);


                Pen p = new Pen(Color.Black, fontStyle.EdgeWidth);
                using (SolidBrush brush = new SolidBrush(Color.Black))
                {
                    g.FillPath(brush, gp);
                }
                g.DrawPath(p, gp);

                // GetBounds is called without a pen, so the edge width is not counted, and the
                // fill and stroke above do not change the result.
                int width = (int)gp.GetBounds().Width;
                int height = (int)gp.GetBounds().Height;

                p.Dispose();
                sf.Dispose();
                gp.Dispose();
                // Padding is truncated: bounds of 50×70 give 55×84.
                width = (int)(width * 1.1);
                height = (int)(height * 1.2);
                return new Size(width, height);

            }
        }

        public static Size ComputeSize(FontStyle fontStyle)
        {
            // Uses the digit 8 as the glyph to measure.
            return ComputeSize(fontStyle, "8");
        }

        public static Size ComputeColonSize(FontStyle fontStyle)
        {
            // Uses the colon as the glyph to measure.
            return ComputeSize(fontStyle, ":");
        }


        /// <summary>
        /// Loads "&lt;char&gt;.png" for each character of text from imageFolder, lays the images
        /// left to right over alternating backgrounds, and writes "&lt;text&gt;.png" to outputFolder.
        /// </summary>
        public static void CreateImage(string text, string imageFolder, string outputFolder)
        {
            // The canvas is as wide as all the glyphs together and as tall as the tallest, with
            // every image top-aligned at y 0. Empty text makes a zero-sized canvas, which the
            // Bitmap constructor rejects.
            int count = text.Length;
            int totalWidth = 0;
            int maxHeight = 0;
            int lastWidth = 0;
            Bitmap[] numBitmap = new Bitmap[count];
            for (int i = 0; i < count; i++)
            {
                // Each glyph file is named after its character, so a missing file throws here,
                // before any drawing.
                numBitmap[i] = new Bitmap(System.IO.Path.Combine(imageFolder, text[i] + ".png"));
                totalWidth += numBitmap[i].Width;

                if (numBitmap[i].Height > maxHeight)
                {
                    maxHeight = numBitmap[i].Height;
                }
            }

            Bitmap totalBitmap = new Bitmap(totalWidth, maxHeight, PixelFormat.Format32bppArgb);

            Graphics g = Graphics.FromImage(totalBitmap);
            try
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.CompositingQuality = CompositingQuality.Default;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.Clear(Color.Transparent);

                for (int i = 0; i < count; i++)
                {
                    // Even positions get bg-a and odd positions get bg-b.
                    // Backgrounds advance by their own width, not the glyph width.
                    string m = i % 2 == 0 ? "a" : "b";
                    using (Bitmap bgBitmap = new Bitmap(System.IO.Path.Combine(imageFolder, "bg-" + m + ".png")))
                    {
                        g.DrawImage(bgBitmap, new Point(lastWidth, 0));
                        lastWidth += bgBitmap.Width;
                    }
                }

                // Glyphs restart at the left edge and are drawn over the backgrounds already
                // placed.
                lastWidth = 0;

                for (int i = 0; i < count; i++)
                {
                    g.DrawImage(numBitmap[i], new Point(lastWidth, 0));
                    lastWidth += numBitmap[i].Width;
                }
            }
            finally
            {
                // The glyph bitmaps and Graphics are released before saving, while totalBitmap
                // stays alive for the save below.
                g.Dispose();
                foreach (Bitmap bmp in numBitmap)
                {
                    bmp.Dispose();
                }

            }

            // The output file is named after the whole text string.
            totalBitmap.Save(System.IO.Path.Combine(outputFolder, text + ".png"), ImageFormat.Png);
            totalBitmap.Dispose();

        }


    }
}
