/*
 * Collects every .jpg and .png under images/ and lays them out on concentric rings in one square
 * picture, saved as group-avatar.jpg and group-avatar.png. Main first sizes the canvas from the
 * file count, then walks the rings. For each file it calls CropImageToCircle, which writes a round
 * PNG into crop/. Main then loads that PNG back and draws it at an evenly spaced point on the
 * current ring.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace avatar
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("请将头像文件放在images文件夹下");

            // The search includes subfolders, and the extension check ignores case, so ".JPG" also
            // matches.
            string[] avatarFiles = Directory.GetFiles("images/", "*.*",
                                 SearchOption.AllDirectories).Where(file =>
                                 Path.GetExtension(file).ToLower() == ".jpg" ||
                                 Path.GetExtension(file).ToLower() == ".png").ToArray();
            Console.WriteLine("头像个数：" + avatarFiles.Length);

            if (!Directory.Exists("crop"))
                Directory.CreateDirectory("crop");

            // Ring k holds 15+7k slots, so n rings hold (7n²+23n)/2; this solves for the smallest
            // n that fits every file. For example, 20 files give sqrt(1649)≈40.6,
            // (40.6-23)/14≈1.26, rounded up to 2 rings.
            int n = (int)Math.Ceiling(((-23 + Math.Sqrt(529 + 56 * avatarFiles.Length)) / 14));
            // Half of d is 66(n+1)+93, so the radius loop below stops after exactly n rings and
            // leaves a 33-pixel margin outside the outer ring.
            int d = (1 + n) * 66 * 2 + 186;
            int d2 = (1 + n) * 66 * 2 + 186;
            Bitmap bitmap = new Bitmap(d, d2);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                int w = d / 2;
                int h = d2 / 2;
                int c = 15;
                int avatarIndex = 0;
                // Radii step by 66, the avatar size, so neighbouring rings touch without
                // overlapping.
                for (int r = 159; r < d / 2; r += 66)
                {
                    for (int i = 0; i < c; i++)
                    {
                        // This index stays in range only because the ring count above covers every
                        // file.
                        string avatarFile = avatarFiles[avatarIndex];
                        Console.WriteLine(avatarFile);

                        string cropImage = string.Format("crop/crop-{0}.png", avatarIndex);
                        CropImageToCircle(avatarFile, Color.BlueViolet, cropImage);

                        using (Image avatar = Image.FromFile(cropImage))
                        {
                            // 在圆周上面获取等分点坐标
                            double x = w + r * Math.Cos(2d / c * i * Math.PI - Math.PI / 2);
                            double y = h + r * Math.Sin(2d / c * i * Math.PI - Math.PI / 2);
                            // Slot angles start at -π/2, the top of the ring, and go clockwise on
                            // screen; each 66×66 avatar is centred on the rounded point.
                            g.DrawImage(avatar, (int)(x + 0.5) - 33, (int)(y + 0.5) - 33, 66, 66);
                            g.DrawEllipse(Pens.White, (int)(x + 0.5) - 32, (int)(y + 0.5) - 32, 64, 64);
                        }

                        if (++avatarIndex >= avatarFiles.Length)
                            break;
                    }
                    // Each outer ring gets seven more slots than the ring inside it.
                    c += 7;
                }
            }

            bitmap.Save("group-avatar.jpg", ImageFormat.Jpeg);
            bitmap.Save("group-avatar.png", ImageFormat.Png);

            Console.WriteLine("\n");
            Console.WriteLine("输出的群头像全家福文件：group-avatar.jpg");
            Console.WriteLine("输出的群头像全家福文件：group-avatar.png");
            Console.WriteLine("程序说明： http://author-site.example/avatar");
            Console.WriteLine("按任意键退出本程序...");
            Console.ReadKey();
        }

        public static void CropImageToCircle(string src, Color backColor, string dst)
        {
            using (Image img = Image.FromFile(src))
            {
                int width = img.Width;
                int height = img.Height;
                using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        // 清空画布并以透明背景色填充
                        g.Clear(backColor);
                        // 在画布上画圆
                        using (System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath())
                        {
                            // The clip is the ellipse inscribed in the whole image, so a
                            // non-square source gives an oval.
                            gp.AddEllipse(0, 0, width, height);
                            g.SetClip(gp);
                        }
                        // 在圆圈中画图
                        g.DrawImage(img, 0, 0, width, height);
                    }
                    // 把透明背景色设为真正的透明
                    bitmap.MakeTransparent(backColor);
                    // After MakeTransparent, the background colour outside the clip is transparent
                    // in the saved PNG.
                    bitmap.Save(dst, ImageFormat.Png);
                }
            }
        }
    }
}
