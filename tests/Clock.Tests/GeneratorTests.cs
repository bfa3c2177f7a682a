/*
 * Runs each Generator command end to end against the real file system. Every test gets a fresh
 * folder under the temp path and its own Generator, and Dispose terminates the Generator before
 * deleting the folder. GenerateTime is driven with the comma-separated line from Fields. Output
 * captures console text so the printed messages can be checked, and SizeOf reads image sizes back.
 * Parallel runs are switched off for the assembly because Output swaps the process-wide
 * Console.Out and TestTime writes into the shared base directory.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRITAVIK.Gadget.Clock.Tests
{
    /// <summary>
    /// The program's commands as Program and Generator run them, each test in its own temporary
    /// folder, with the console captured where a message is read.
    /// </summary>
    public class GeneratorTests : IDisposable
    {
        /// <summary>
        /// The thirteen files a successful GenerateTime writes: two backdrops, the digits 0 to 9,
        /// and 10.png, which the size checks expect to be narrower.
        /// </summary>
        private static readonly string[] Images = { "bg-a.png", "bg-b.png", "0.png", "1.png", "2.png", "3.png", "4.png", "5.png", "6.png", "7.png", "8.png", "9.png", "10.png" };

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder
        /// and never sees another test's files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "clock-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Generator generator = new Generator();

        public void Dispose()
        {
            generator.Terminate();
            // Some tests never create the folder, such as the refused 28-field call, so the delete
            // is guarded.
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Field 0 is the output folder and field 2 the font size. count cuts the list short to
        /// exercise the field-count check; for example, count 28 drops the last field.
        /// </summary>
        private static string Fields(string outputFolder, string fontSize = "96", int count = 29)
        {
            string[] fields = {
                outputFolder, "DejaVu Sans", fontSize, "#ffcc00", "100", "#ffffff", "1", "0",
                "#000000", "3", "60", "3", "#0000ff", "3", "25",
                "5", "0", "0", "0", "10", "0", "0", "0",
                "1", "#ffffff", "2", "33", "0", "1" };
            return string.Join(",", fields, 0, count);
        }

        private static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally, so a throwing action does not leave the console redirected
                // for later tests.
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        private static Size SizeOf(string file)
        {
            // Disposing the bitmap releases its hold on the file, which Dispose needs before it
            // can delete the folder.
            using (Bitmap bitmap = new Bitmap(file))
            {
                return bitmap.Size;
            }
        }

        [Fact]
        public void GetFontListGivesOneOptionForEachInstalledFamily()
        {
            FontFamily[] families = new InstalledFontCollection().Families;
            string list = generator.GetFontList();

            Assert.StartsWith("<select>", list);
            Assert.EndsWith("</select>", list);
            // Splitting on "<option " yields one more piece than there are options, so the count
            // must equal the number of installed families exactly.
            Assert.Equal(families.Length, list.Split(new[] { "<option " }, StringSplitOptions.None).Length - 1);
            foreach (FontFamily family in families)
            {
                Assert.Contains(string.Format("<option value=\"{0}\">{0}</option>", family.Name), list);
            }
        }

        [Fact]
        public void GenerateTimeWritesTheThirteenImagesIntoFieldZero()
        {
            string output = Output(() => generator.GenerateTime(Fields(folder)));

            Assert.DoesNotContain("错误", output);
            Size digit = SizeOf(Path.Combine(folder, "0.png"));
            foreach (string image in Images)
            {
                Assert.True(File.Exists(Path.Combine(folder, image)), image);
                Assert.Contains("已生成：" + image, output);
            }
            // All ten digits and both backdrops must share the size of 0.png, while 10.png keeps
            // that height but is narrower.
            for (int i = 1; i <= 9; i++)
            {
                Assert.Equal(digit, SizeOf(Path.Combine(folder, i + ".png")));
            }
            Assert.Equal(digit, SizeOf(Path.Combine(folder, "bg-a.png")));
            Assert.Equal(digit, SizeOf(Path.Combine(folder, "bg-b.png")));
            Size colon = SizeOf(Path.Combine(folder, "10.png"));
            Assert.Equal(digit.Height, colon.Height);
            Assert.True(colon.Width < digit.Width);

            using (Bitmap eight = new Bitmap(Path.Combine(folder, "8.png")))
            {
                bool opaque = false;
                // At least one pixel in the 7x7 square around the centre of 8.png must be fully
                // opaque.
                for (int y = eight.Height / 2 - 3; y <= eight.Height / 2 + 3; y++)
                {
                    for (int x = eight.Width / 2 - 3; x <= eight.Width / 2 + 3; x++)
                    {
                        opaque |= eight.GetPixel(x, y).A == 255;
                    }
                }
                Assert.True(opaque);
            }
        }

        [Fact]
        public void GenerateTimeRejectsAWrongFieldCountOrANonNumberAndWritesNothing()
        {
            // A 28-field line is refused with the format message before any folder is made.
            Assert.Contains("参数不符合指定格式。", Output(() => generator.GenerateTime(Fields(folder, count: 28))));
            Assert.False(Directory.Exists(folder));

            // A non-number font size passes the field count, so the folder is created, but the
            // error message comes before any image is written. GetFiles would throw if the folder
            // were missing.
            Assert.Contains("错误：", Output(() => generator.GenerateTime(Fields(folder, "abc"))));
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void TestTimeWritesTheThirteenImagesIntoTheBaseDirectory()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                // TestTime takes no arguments and writes into the application base directory. The
                // finally block removes the images there even when an assertion fails, and
                // File.Delete does not throw for a missing file.
                Output(generator.TestTime);
                foreach (string image in Images)
                {
                    Assert.True(File.Exists(Path.Combine(baseDirectory, image)), image);
                }
            }
            finally
            {
                foreach (string image in Images)
                {
                    File.Delete(Path.Combine(baseDirectory, image));
                }
            }
        }

        [Fact]
        public void DeployCopiesTheImagesIntoAFolderItCreates()
        {
            string images = Path.Combine(folder, "images");
            string deployed = Path.Combine(folder, "deployed");
            Output(() => generator.GenerateTime(Fields(images)));

            // Deploy takes the source and destination joined by a comma, and the destination does
            // not exist beforehand.
            generator.Deploy(images + "," + deployed);

            foreach (string image in Images)
            {
                // Each copy must be byte for byte equal to the generated file.
                Assert.Equal(File.ReadAllBytes(Path.Combine(images, image)), File.ReadAllBytes(Path.Combine(deployed, image)));
            }
            // A single path with no comma is refused with the format message.
            Assert.Contains("参数不符合指定格式。", Output(() => generator.Deploy(images)));
        }

        [Fact]
        public void CreateImageLaysTheDigitsOutInAStrip()
        {
            string images = Path.Combine(folder, "images");
            string preview = Path.Combine(folder, "preview");
            Output(() => generator.GenerateTime(Fields(images)));

            // Going through Program.Main also covers its four-argument check and its creation of
            // the preview folder.
            Program.Main(new[] { "CreateImage", "1230", images, preview });

            int width = 0;
            int height = 0;
            foreach (char c in "1230")
            {
                Size size = SizeOf(Path.Combine(images, c + ".png"));
                width += size.Width;
                height = Math.Max(height, size.Height);
            }
            // The strip places the digits side by side: its width is the sum of the widths of 1,
            // 2, 3 and 0, and its height is the tallest of them.
            Assert.Equal(new Size(width, height), SizeOf(Path.Combine(preview, "1230.png")));
        }

        [Fact]
        public void AnUnknownCommandPrintsTheFormatMessage()
        {
            // Main prints the format message for any command it does not know and still terminates
            // its Generator.
            Assert.Contains("参数不符合指定格式。", Output(() => Program.Main(new[] { "Unknown" })));
        }
    }
}
