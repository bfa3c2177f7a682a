/*
 * Renders a clock's image set with System.Drawing and copies it between folders, reporting
 * progress and errors on the console instead of throwing. GenerateTime parses a 29-field
 * comma-separated string into style objects and hands them to GenerateTimeImages.
 * GenerateTimeImages asks GenerateHelper for sizes and writes bg-a.png, bg-b.png, 0.png to 9.png
 * for the digits and 10.png for the colon. Deploy expects those same thirteen files in its first
 * folder and copies them to its second. GetFontList caches an HTML select of installed font
 * families in fontList, which Dispose clears.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;
using System.IO;

namespace PRITAVIK.Gadget.Clock
{
    public class Generator : IDisposable
    {
        /// <summary>
        /// Holds the cached markup: empty means it has not been built yet, and it is null after
        /// Dispose, which IsNullOrEmpty also treats as not built.
        /// </summary>
        private string fontList = string.Empty;
        private bool disposed;
        /// <summary>
        /// Set true while Deploy or GenerateTime does its work and reset in their finally blocks,
        /// so it ends false even after an error.
        /// </summary>
        private bool working;

        public string GetFontList()
        {            
            // Installed fonts are enumerated only on the first call; later calls return the cached
            // string until Dispose nulls it, after which the next call rebuilds it.
            if (string.IsNullOrEmpty(fontList))
            {
                InstalledFontCollection ifc = new InstalledFontCollection();
                FontFamily[] familys = ifc.Families;
                StringBuilder sbFonts = new StringBuilder();
                sbFonts.Append("<select>");
                for (int i = 0; i < familys.Length; i++)
                {
                    // Each family name fills both the option value and its visible text.
                    sbFonts.AppendFormat("<option value=\"{0}\">{0}</option>", familys[i].Name);
                }
                sbFonts.Append("</select>");
                ifc.Dispose();
                fontList = sbFonts.ToString();
            }
            return fontList;
        }

        public void Deploy(string argStr)
        {
            // Expects exactly "source,destination"; any other number of comma-separated parts
            // prints a message and copies nothing.
            string[] args = argStr.Split(',');
            if (args.Length != 2)
            {
                Console.WriteLine("参数不符合指定格式。");
                return;
            }
            string tempFolder = args[0];
            string outputFolder = args[1];
            if (!Directory.Exists(outputFolder))
            {
                try
                {
                    // A failed create is ignored here; the copies below then fail and report
                    // through the catch.
                    Directory.CreateDirectory(outputFolder);
                }
                catch
                { }
            }
            working = true;

            try
            {
                // Copies 0.png through 10.png, the ten digits plus the colon image, overwriting
                // existing files; the first missing file skips every remaining copy, including
                // both backgrounds.
                for (int i = 0; i <= 10; i++)
                {
                    File.Copy(Path.Combine(tempFolder, i.ToString() + ".png"), Path.Combine(outputFolder,  i.ToString() + ".png"), true);
                }
                File.Copy(Path.Combine(tempFolder, "bg-a.png"), Path.Combine(outputFolder, "bg-a.png"), true);
                File.Copy(Path.Combine(tempFolder, "bg-b.png"), Path.Combine(outputFolder, "bg-b.png"), true);
            }
            catch (Exception e)
            {
                Console.WriteLine( "错误：" + e.Message);
            }
            finally
            {
                working = false;
            }
        }

        public void GenerateTime(string argStr)
        {
            string[] args = argStr.Split(',');
            // Field order: 0 output folder, 1-7 font, 8-11 shadow, 12-14 glow, 15-18 digit revise,
            // 19-22 colon revise, 23-27 shading, 28 glow flag.
            if (args.Length != 29)
            {
                Console.WriteLine("参数不符合指定格式。");
                return;
            }
            string outputFolder = args[0];
            string tempFolder = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(outputFolder))
                {
                    // An empty first field makes the images go into the application's base
                    // directory.
                    outputFolder = AppDomain.CurrentDomain.BaseDirectory;
                }
                // Both folders are the same path, so every image lands in one directory.
                tempFolder = outputFolder;
                if (!Directory.Exists(outputFolder))
                {
                    Directory.CreateDirectory(outputFolder);
                }
                if (!Directory.Exists(tempFolder))
                {
                    Directory.CreateDirectory(tempFolder);
                }
                working = true;
                Console.WriteLine("正在生成，请稍候。。。" + Environment.NewLine);

                FontStyle fontStyle = new FontStyle();
                fontStyle.FontFamily = new FontFamily(args[1]);
                // All fields are parsed before any image is drawn, so a bad number or colour
                // throws into the catch below and nothing is generated.
                fontStyle.FontSize = int.Parse(args[2]);
                fontStyle.FillColor = ColorTranslator.FromHtml(args[3]);
                fontStyle.Opacity = int.Parse(args[4]);
                fontStyle.EdgeColor = ColorTranslator.FromHtml(args[5]);
                fontStyle.EdgeWidth = int.Parse(args[6]);
                fontStyle.Blur = int.Parse(args[7]);
                ShadowStyle shadowStyle = new ShadowStyle();
                shadowStyle.Color = ColorTranslator.FromHtml(args[8]);
                shadowStyle.Radius = int.Parse(args[9]);
                shadowStyle.Opacity = int.Parse(args[10]);
                shadowStyle.DeltaX = int.Parse(args[11]);
                shadowStyle.DeltaY = int.Parse(args[11]);
                GlowStyle glowStyle = new GlowStyle();
                glowStyle.Color = ColorTranslator.FromHtml(args[12]);
                glowStyle.Radius = int.Parse(args[13]);
                glowStyle.Opacity = int.Parse(args[14]);
                Revise numRevise = new Revise();
                numRevise.Width = int.Parse(args[15]);
                numRevise.Height = int.Parse(args[16]);
                numRevise.OffsetX = int.Parse(args[17]);
                numRevise.OffsetY = int.Parse(args[18]);
                Revise colonRevise = new Revise();
                colonRevise.Width = int.Parse(args[19]);
                colonRevise.Height = int.Parse(args[20]);
                colonRevise.OffsetX = int.Parse(args[21]);
                colonRevise.OffsetY = int.Parse(args[22]);
                ShadingStyle shadingStyle = new ShadingStyle();
                shadingStyle.Type = int.Parse(args[23]);
                shadingStyle.Color = ColorTranslator.FromHtml(args[24]);
                shadingStyle.Radius = int.Parse(args[25]);
                shadingStyle.Opacity = int.Parse(args[26]);
                shadingStyle.Blur = int.Parse(args[27]);
                // Any value other than 1 turns glow off.
                bool glow = int.Parse(args[28]) == 1;
                GenerateTimeImages(fontStyle, shadowStyle, glowStyle, numRevise, colonRevise, shadingStyle, glow, outputFolder, tempFolder);
                fontStyle.FontFamily.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine("错误：" + e.Message);
            }
            finally
            {
                working = false;
            }
        }

        private void GenerateTimeImages(FontStyle fontStyle, ShadowStyle shadowStyle, GlowStyle glowStyle, Revise numRevise, Revise colonRevise, ShadingStyle shadingStyle, bool glow, string outputFolder, string tempFolder)
        {            
            //阴影区域矩形大小
            Size sz = GenerateHelper.ComputeSize(fontStyle);
            sz.Width += numRevise.Width;
            sz.Height += numRevise.Height;
            // The anchor is the centre of the enlarged box plus the revise offsets; if ComputeSize
            // returned 70x110 with TestTime's revise values 5, 0, 0, 12, sz becomes 75x110 and
            // offset (37, 67).
            Point offset = new Point(sz.Width / 2 + numRevise.OffsetX, sz.Height / 2 + numRevise.OffsetY);

            string[] shadows_a;
            string[] shadows_b;
            // Type 1 and any unlisted value choose the same four strings per background; type 2
            // uses the single string "8" for both backgrounds.
            switch (shadingStyle.Type)
            {
                case 1:
                    shadows_a = new string[] { "1", "0", "6", "8" };
                    shadows_b = new string[] { "0", "1", "7", "8" };
                    break;
                case 2:
                    shadows_a = new string[] { "8" };
                    shadows_b = new string[] { "8" };
                    break;
                default:
                    shadows_a = new string[] { "1", "0", "6", "8" };
                    shadows_b = new string[] { "0", "1", "7", "8" };
                    break;
            }
            GenerateHelper.GenerateShading(Path.Combine(tempFolder, "bg-a.png"), shadows_a, fontStyle, shadingStyle, sz, offset);
            Console.WriteLine("已生成：bg-a.png" + Environment.NewLine);
            GenerateHelper.GenerateShading(Path.Combine(tempFolder, "bg-b.png"), shadows_b, fontStyle, shadingStyle, sz, offset);
            Console.WriteLine("已生成：bg-b.png" + Environment.NewLine);

            //主要区域
            for (int i = 0; i <= 9; i++)
            {
                GenerateHelper.GenerateText(Path.Combine(tempFolder, i.ToString() + ".png"), i.ToString(), fontStyle, shadowStyle, glowStyle, glow, sz, offset);
                Console.WriteLine("已生成：" + i.ToString() + ".png" + Environment.NewLine);
            }
            
            // With TestTime's colon revise 10, 0, 0, -4 and a computed colon width of 20, szColon
            // becomes 30 wide and offsetColon is (15, 51) for a digit height of 110.
            Size szColon = GenerateHelper.ComputeColonSize(fontStyle);
            szColon.Width += colonRevise.Width;
            // The colon's height is forced to the digit height, so all eleven glyph images share
            // one height.
            szColon.Height = sz.Height;
            Point offsetColon = new Point(szColon.Width / 2 + colonRevise.OffsetX, szColon.Height / 2 + colonRevise.OffsetY);

            // Written to outputFolder rather than tempFolder, which GenerateTime sets to the same
            // path.
            GenerateHelper.GenerateText(Path.Combine(outputFolder, "10.png"), ":", fontStyle, shadowStyle, glowStyle, glow, szColon, offsetColon);
            Console.WriteLine("已生成：10.png" + Environment.NewLine);

            Console.WriteLine("所有操作结束，正在退出。。。" + Environment.NewLine);
        }       

        public void TestTime()
        {
            // The 29 fields GenerateTime requires, ending with the glow flag 0 (glow off).
            string[] args = new string[] {
                AppDomain.CurrentDomain.BaseDirectory, "浪漫雅圆", "96", "#ffffff", "100", "#ffffff", "1", 
                "2", "#000000", "3", "60", 
                "3", "#000000", "3", "25", 
                 "5", "0", "0", "12", "10", "0", "0","-4",
                "1", "#ffffff", "2", "33","0", "0" };

            // Joining with commas yields the single string GenerateTime splits; a field containing
            // a comma would shift every later field.
            this.GenerateTime(string.Join(",", args));
        }

        public void Dispose()
        {
            // The disposed flag makes repeated calls, including calls through Terminate, do
            // nothing.
            if (!disposed)
            {
                fontList = null;
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        public void Terminate()
        { 
            Dispose();            
        }
    }
}
