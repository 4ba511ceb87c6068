/*
 * Tests check a program that crops images to circles and places them on a square group avatar. One
 * test calls Program.CropImageToCircle directly; the others start the built program as a child
 * process in a fresh temp folder filled with solid red PNGs. They then inspect the console text,
 * the crop folder and the group-avatar PNG and JPG.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace avatar.Tests
{
    public class ProgramTests
    {
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Creating images/sub also creates images, so even the empty-folder test has an images
            // directory.
            Directory.CreateDirectory(Path.Combine(dir, "images", "sub"));
            return dir;
        }

        static void MakeImage(string path, int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(Color.Red);
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Asserts that the exit code is zero, that a crop folder exists and that group-avatar.jpg
        /// is a side-by-side square, then returns the child's console output.
        /// </summary>
        static string Run(string dir, int side)
        {
            ProcessStartInfo info = new ProcessStartInfo(typeof(Program).Assembly.Location)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            string output;
            using (Process process = Process.Start(info))
            {
                // Closing input gives the child end of stream at once, so any read of standard
                // input cannot block the test.
                process.StandardInput.Close();
                // Output is read to the end before WaitForExit so a full output pipe cannot stall
                // both processes.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            Assert.True(Directory.Exists(Path.Combine(dir, "crop")));
            using (Image jpg = Image.FromFile(Path.Combine(dir, "group-avatar.jpg")))
                Assert.Equal(new Size(side, side), jpg.Size);
            return output;
        }

        [Fact]
        public void CropKeepsTheCentreAndClearsTheCorner()
        {
            string dir = NewFolder();
            MakeImage(Path.Combine(dir, "src.png"), 40, 20);

            Program.CropImageToCircle(Path.Combine(dir, "src.png"), Color.BlueViolet, Path.Combine(dir, "dst.png"));

            using (Bitmap crop = new Bitmap(Path.Combine(dir, "dst.png")))
            {
                Assert.Equal(new Size(40, 20), crop.Size);
                // (20, 10) is the centre of the 40 by 20 image, which must stay red.
                Assert.Equal(Color.Red.ToArgb(), crop.GetPixel(20, 10).ToArgb());
                // Only requires the corner to differ from red, without fixing its new colour.
                Assert.NotEqual(Color.Red.ToArgb(), crop.GetPixel(0, 0).ToArgb());
            }
        }

        [Fact]
        public void SixteenAvatarsFillTwoRings()
        {
            string dir = NewFolder();
            string[] names = new string[16];
            // Fourteen flat files, one in a subfolder and one with an upper-case extension check
            // that the search recurses and that note.txt is left out.
            for (int i = 0; i < 14; i++)
                names[i] = "images/a" + i + ".png";
            names[14] = "images/sub/b.png";
            names[15] = "images/C.PNG";
            foreach (string name in names)
                MakeImage(Path.Combine(dir, name), 30, 30);
            File.WriteAllText(Path.Combine(dir, "images", "note.txt"), "x");

            string output = Run(dir, 582);

            foreach (string name in names)
                Assert.Contains(name, output);
            Assert.DoesNotContain("note.txt", output);
            for (int i = 0; i < 16; i++)
                Assert.True(File.Exists(Path.Combine(dir, "crop", "crop-" + i + ".png")));
            using (Bitmap png = new Bitmap(Path.Combine(dir, "group-avatar.png")))
            {
                Assert.Equal(new Size(582, 582), png.Size);
                // x = 291 is half of 582, so this centre-column pixel must be covered by an
                // avatar.
                Assert.Equal(Color.Red.ToArgb(), png.GetPixel(291, 66).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), png.GetPixel(354, 75).ToArgb());
            }
        }

        [Fact]
        public void NoAvatarsDrawsNothing()
        {
            string dir = NewFolder();

            Run(dir, 318);

            using (Bitmap png = new Bitmap(Path.Combine(dir, "group-avatar.png")))
            {
                Assert.Equal(new Size(318, 318), png.Size);
                // With no avatars, every pixel of the 318 square must have alpha zero.
                for (int x = 0; x < 318; x++)
                    for (int y = 0; y < 318; y++)
                        Assert.Equal(0, png.GetPixel(x, y).A);
            }
        }
    }
}
