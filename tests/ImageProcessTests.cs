using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ComImgProc;
using Xunit;

namespace Tests
{
    public class ImageProcessTests
    {
        [Theory]
        [InlineData("a.jpg")]
        [InlineData("a.bmp")]
        public void RotateBy90MovesMarkedCorner(string name)
        {
            string src = TestImages.Save(TestImages.NewDir(), name, name.EndsWith("jpg") ? ImageFormat.Jpeg : ImageFormat.Bmp);
            Image img = new Rotate { RotateStyle = RotateType.Rotate90FlipNone }.RotateFlip(ImageProcess.FromFile(src));

            Assert.Equal(new Size(20, 40), img.Size);
            // 顺时针90度：左上角的标记到了右上角
            Assert.True(TestImages.Near(TestImages.Mark, TestImages.Pixel(img, 16, 3)));
            Assert.True(TestImages.Near(TestImages.Fill, TestImages.Pixel(img, 3, 3)));
        }

        [Fact]
        public void FlipXMirrorsPng()
        {
            string src = TestImages.Save(TestImages.NewDir(), "a.png", ImageFormat.Png);
            Image img = new Rotate { RotateStyle = RotateType.RotateNoneFlipX }.RotateFlip(ImageProcess.FromFile(src));

            Assert.Equal(new Size(40, 20), img.Size);
            Assert.Equal(TestImages.Mark.ToArgb(), TestImages.Pixel(img, 36, 3).ToArgb());
            Assert.Equal(TestImages.Fill.ToArgb(), TestImages.Pixel(img, 3, 3).ToArgb());
        }

        [Fact]
        public void UseBlockMatchesUnsafeOnOddWidth()
        {
            string src = TestImages.Save(TestImages.NewDir(), "odd.bmp", ImageFormat.Bmp, 41, 5);
            AssertSamePixels(ImageProcess.SetGrayscaleUnsafe(ImageProcess.FromFile(src)), ImageProcess.SetGrayscaleUseBlock(ImageProcess.FromFile(src)));
            AssertSamePixels(ImageProcess.SetInvertUnsafe(ImageProcess.FromFile(src)), ImageProcess.SetInvertUseBlock(ImageProcess.FromFile(src)));
        }

        static void AssertSamePixels(Image expected, Image actual)
        {
            Assert.Equal(expected.Size, actual.Size);
            for (int x = 0; x < expected.Width; x++)
                for (int y = 0; y < expected.Height; y++)
                    Assert.Equal(TestImages.Pixel(expected, x, y).ToArgb(), TestImages.Pixel(actual, x, y).ToArgb());
        }
    }
}
