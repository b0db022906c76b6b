/*
 * Makes test pictures in unique temp folders and compares their pixels. Draw paints the fill
 * colour with an 8×8 Mark block in the top-left corner, and Save writes that picture in a given
 * format. Solid makes plain 24-bit canvases or watermarks. Near compares colours channel by
 * channel within a tolerance, and Pixel reads a pixel through Bitmap.GetPixel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Tests
{
    /// <summary>
    /// 测试用图片：一种底色，左上角8×8的标记块
    /// </summary>
    static class TestImages
    {
        public static readonly Color Fill = Color.FromArgb(200, 50, 10);
        public static readonly Color Mark = Color.FromArgb(0, 0, 255);

        public static string NewDir()
        {
            // The GUID in "N" form gives each call its own folder, so tests do not share files.
            string dir = Path.Combine(Path.GetTempPath(), "imgtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Bitmap Draw(int width, int height)
        {
            // The default pixel format of new Bitmap(width, height) is 32-bit ARGB.
            Bitmap bm = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.Clear(Fill);
                // The block is clipped on smaller pictures; for example, a 41×5 picture gets an
                // 8×5 marker.
                g.FillRectangle(new SolidBrush(Mark), 0, 0, 8, 8);
            }
            return bm;
        }

        /// <summary>
        /// 单色图片（画布或水印）
        /// </summary>
        public static Image Solid(int width, int height, Color color)
        {
            Bitmap bm = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bm))
            {
                g.Clear(color);
            }
            return bm;
        }

        public static string Save(string dir, string name, ImageFormat format, int width = 40, int height = 20)
        {
            string path = Path.Combine(dir, name);
            using (Bitmap bm = Draw(width, height))
            {
                bm.Save(path, format);
            }
            return path;
        }

        /// <summary>
        /// 颜色是否相近（JPEG有损，需要容差）
        /// </summary>
        public static bool Near(Color a, Color b, int tolerance = 40)
        {
            // Only red, green and blue are compared, each within the tolerance; alpha is ignored.
            return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
        }

        public static Color Pixel(Image img, int x, int y)
        {
            // The cast requires the Image to be a Bitmap.
            return ((Bitmap)img).GetPixel(x, y);
        }
    }
}
