/*
 * Exercises the ComImgProc image operations on small generated pictures. Most tests write a 40×20
 * fill-coloured image with an 8×8 marker in the top-left corner to a new temp folder, load it back
 * through ImageProcess.FromFile, run one task object (resize, format change, text or image
 * watermark, rotation, grayscale, invert), then check the size, format and chosen pixels. Pixel
 * checks use TestImages.Near, whose default tolerance of 40 absorbs JPEG loss and resampling; the
 * all-ways comparisons pass a tolerance of 2. Each check loads its own image, so no picture is
 * shared between steps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ComImgProc;
using Xunit;

namespace Tests
{
    public class ImageProcessTests
    {
        /// <summary>
        /// Writes a new marked picture in the requested format and returns it reloaded from disk,
        /// so the test sees what the encoder kept, such as JPEG loss or a GIF palette.
        /// </summary>
        static Image Load(string name, ImageFormat format, int width = 40, int height = 20)
        {
            return ImageProcess.FromFile(TestImages.Save(TestImages.NewDir(), name, format, width, height));
        }

        static bool IsGreen(Color c)
        {
            // Lime is (0,255,0); with tolerance 40, the white canvas (255,255,255) fails on red
            // and blue, so only watermark pixels pass.
            return TestImages.Near(Color.Lime, c);
        }

        [Fact]
        public void ResizeAbsolutePercentAndAspectRatio()
        {
            // 40×20 stretched to 10×30 turns the 8×8 marker into a block about 2 wide and 12 tall,
            // so (0,5) should still lie inside it.
            Image img = new ChangeSize { Width = 10, Height = 30 }.ResizeImage(Load("a.png", ImageFormat.Png));
            Assert.Equal(new Size(10, 30), img.Size);
            Assert.True(TestImages.Near(TestImages.Mark, TestImages.Pixel(img, 0, 5)));

            // The percentages multiply the source size: 40×0.5 = 20 wide and 20×2 = 40 high.
            img = new ChangeSize { IsUsePercent = true, WidthPercent = 0.5f, HeightPercent = 2f }.ResizeImage(Load("a.png", ImageFormat.Png));
            Assert.Equal(new Size(20, 40), img.Size);

            // 等比例：40×20放进20×20，按较小的比例0.5缩放
            Assert.Equal(new Size(20, 10), ImageProcess.ResizeImage(Load("a.png", ImageFormat.Png), new Size(20, 20), true).Size);
            // Without keeping the aspect ratio, the target box is used as given, so the picture is
            // distorted to 20×20.
            Assert.Equal(new Size(20, 20), ImageProcess.ResizeImage(Load("a.png", ImageFormat.Png), new Size(20, 20), false).Size);
            // 80×40 doubles the picture, so the marker grows to about 16×16 and (8,8) falls well
            // inside it; the format check expects JPEG input to stay JPEG.
            img = ImageProcess.ResizeImage(Load("a.jpg", ImageFormat.Jpeg), new Size(80, 40));
            Assert.Equal(ImageFormat.Jpeg, img.RawFormat);
            Assert.True(TestImages.Near(TestImages.Mark, TestImages.Pixel(img, 8, 8)));
            // gif读入为带调色板的格式
            img = ImageProcess.ResizeImage(Load("a.gif", ImageFormat.Gif), new Size(20, 10));
            // 20×10 halves the picture, so the marker shrinks to about 4×4 and (2,2) stays inside
            // it.
            Assert.Equal(ImageFormat.Gif, img.RawFormat);
            Assert.True(TestImages.Near(TestImages.Mark, TestImages.Pixel(img, 2, 2)));
        }

        [Theory]
        [InlineData("jpg")]
        [InlineData("bmp")]
        [InlineData("png")]
        [InlineData("gif")]
        [InlineData("tiff")]
        [InlineData("ico")]
        public void TransFormatInMemoryAndToFile(string format)
        {
            // jpg and ico do not match ImageFormat property names; the other extensions are
            // capitalised and read by reflection, e.g. "tiff" → ImageFormat.Tiff.
            ImageFormat expected = format == "jpg" ? ImageFormat.Jpeg : format == "ico" ? ImageFormat.Icon
                : (ImageFormat)typeof(ImageFormat).GetProperty(char.ToUpper(format[0]) + format.Substring(1)).GetValue(null);
            // IcoSize only affects ico output, which is the only format expected to change size
            // (to 32×32); JpgQuality only affects jpg.
            TransFormat task = new TransFormat { FileFormat = format, IcoSize = "32*32", JpgQuality = 90 };

            Image img = task.FormatImage(Load("a.png", ImageFormat.Png));
            Assert.Equal(expected, img.RawFormat);
            Assert.Equal(format == "ico" ? new Size(32, 32) : new Size(40, 20), img.Size);

            string dest = Path.Combine(TestImages.NewDir(), "out." + format);
            // The file overload reports success as a bool; reloading the written file confirms
            // that the format on disk matches.
            Assert.True(task.FormatImage(Load("a.png", ImageFormat.Png), dest));
            Assert.Equal(expected, ImageProcess.FromFile(dest).RawFormat);
        }

        [Fact]
        public void TransFormatUnknownFormatFails()
        {
            TransFormat task = new TransFormat { FileFormat = "xyz" };
            // For an unknown extension the in-memory overload returns null, while the file
            // overload returns false and must not leave a file behind.
            Assert.Null(task.FormatImage(Load("a.png", ImageFormat.Png)));
            string dest = Path.Combine(TestImages.NewDir(), "out.xyz");
            Assert.False(task.FormatImage(Load("a.png", ImageFormat.Png), dest));
            Assert.False(File.Exists(dest));
        }

        /// <summary>
        /// 图中红色像素的外接矩形与个数
        /// </summary>
        static Rectangle RedBounds(Image img, out int count)
        {
            // Starting min at int.MaxValue and max at -1 lets the first red pixel set both; the +1
            // in FromLTRB makes the box include the last red row and column.
            int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
            count = 0;
            for (int x = 0; x < img.Width; x++)
                for (int y = 0; y < img.Height; y++)
                {
                    Color c = TestImages.Pixel(img, x, y);
                    // Strong red with weak green and blue also catches most antialiased text
                    // edges, while white (G and B at 255) is excluded.
                    if (c.R > 150 && c.G < 120 && c.B < 120)
                    {
                        count++;
                        minX = Math.Min(minX, x); minY = Math.Min(minY, y);
                        maxX = Math.Max(maxX, x); maxY = Math.Max(maxY, y);
                    }
                }
            // With no red pixels the result is Rectangle.Empty and count is 0.
            return count == 0 ? Rectangle.Empty : Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1);
        }

        [Theory]
        [InlineData(NinePosition.TOP_LEFT)]
        [InlineData(NinePosition.TOP_MIDDLE)]
        [InlineData(NinePosition.TOP_RIGHT)]
        [InlineData(NinePosition.MIDDLE_LEFT)]
        [InlineData(NinePosition.CENTER)]
        [InlineData(NinePosition.MIDDLE_RIGHT)]
        [InlineData(NinePosition.BOTTOM_LEFT)]
        [InlineData(NinePosition.BOTTOM_MIDDLE)]
        [InlineData(NinePosition.BOTTOM_RIGHT)]
        public void InsertTextAtRelativePosition(NinePosition pos)
        {
            // The 150×90 canvas splits into 3×3 cells of 50×30. The test maps the position's
            // numeric value v to column v%3 and row v/3; for example, v = 5 is column 2, row 1, a
            // cell spanning x 100–149 and y 30–59.
            InsertText task = new InsertText { Text = "MM", FontSize = 12, ColorBegin = Color.Red, ColorEnd = Color.Red, PosType = PositionType.RELATIVE, RelativePos = pos };
            int count;
            Rectangle box = RedBounds(task.AddText(TestImages.Solid(150, 90, Color.White)), out count);

            Assert.True(count > 0);
            // The centre of the red box must fall in the expected cell, which tolerates
            // differences in glyph shape and font size between machines.
            Point center = new Point(box.X + box.Width / 2, box.Y + box.Height / 2);
            Assert.Equal((int)pos % 3, center.X / 50);
            Assert.Equal((int)pos / 3, center.Y / 30);
        }

        [Fact]
        public void InsertTextAbsoluteWithStyle()
        {
            // No PosType is set here, so the test expects XPosition and YPosition to place the
            // text.
            InsertText task = new InsertText { Text = "MM", FontSize = 12, ColorBegin = Color.Red, ColorEnd = Color.Red, XPosition = 50, YPosition = 40 };
            int regular, bold;
            Rectangle box = RedBounds(task.AddText(TestImages.Solid(150, 90, Color.White)), out regular);
            // The red box may begin up to 10 px right of and 15 px below (50,40), which leaves
            // room for font side bearing and line spacing.
            Assert.InRange(box.X, 50, 60);
            Assert.InRange(box.Y, 40, 55);

            task.FontStyle = "bold";
            RedBounds(task.AddText(TestImages.Solid(150, 90, Color.White)), out bold);
            // Bold strokes are thicker, so the same text should produce more red pixels.
            Assert.True(bold > regular);
        }

        [Fact]
        public void InsertImageAbsoluteAndNinePositions()
        {
            Image mark = TestImages.Solid(10, 10, Color.Lime);
            // The 10×10 mark placed at (3,4) covers x 3–12 and y 4–13.
            InsertImage task = new InsertImage { DestImage = mark, DestWidth = 10, DestHeight = 10, XPosition = 3, YPosition = 4 };

            Image img = task.AddImage(TestImages.Solid(90, 60, Color.White));
            // Both inner corners of that area must be green, and the pixels just outside it
            // diagonally must not be.
            Assert.True(IsGreen(TestImages.Pixel(img, 3, 4)) && IsGreen(TestImages.Pixel(img, 12, 13)));
            Assert.False(IsGreen(TestImages.Pixel(img, 2, 3)) || IsGreen(TestImages.Pixel(img, 13, 14)));

            task.PosType = PositionType.RELATIVE;
            task.XPosition = task.YPosition = 0;
            foreach (NinePosition pos in Enum.GetValues(typeof(NinePosition)))
            {
                task.RelativePos = pos;
                img = task.AddImage(TestImages.Solid(90, 60, Color.White));
                // On a 90×60 canvas, a 10×10 mark starts at x 0, 40 = (90−10)/2 or 80 = 90−10, and
                // at y 0, 25 or 50.
                int x = (int)pos % 3 * 40, y = (int)pos / 3 * 25;
                Assert.True(IsGreen(TestImages.Pixel(img, x, y)) && IsGreen(TestImages.Pixel(img, x + 9, y + 9)), pos.ToString());
                // (45,30) lies inside only the CENTER placement (x 40–49, y 25–34), so for CENTER
                // the probe moves to (45,10), which no placement covers.
                Assert.False(IsGreen(TestImages.Pixel(img, 45, 30 - (pos == NinePosition.CENTER ? 20 : 0))), pos.ToString());
            }
        }

        [Theory]
        [InlineData("a.jpg")]
        [InlineData("a.bmp")]
        [InlineData("a.gif")]
        public void RotateBy90MovesMarkedCorner(string name)
        {
            // The extension picks the saved format, so the rotation is checked on JPEG, BMP and
            // GIF input.
            Image img = new Rotate { RotateStyle = RotateType.Rotate90FlipNone }.RotateFlip(Load(name, name.EndsWith("jpg") ? ImageFormat.Jpeg : name.EndsWith("gif") ? ImageFormat.Gif : ImageFormat.Bmp));

            // A clockwise quarter turn of 40×20 gives 20×40, and the marker moves to x 12–19, y
            // 0–7. So (16,3) is marker and (3,3) is fill.
            Assert.Equal(new Size(20, 40), img.Size);
            // 顺时针90度：左上角的标记到了右上角
            Assert.True(TestImages.Near(TestImages.Mark, TestImages.Pixel(img, 16, 3)));
            Assert.True(TestImages.Near(TestImages.Fill, TestImages.Pixel(img, 3, 3)));
        }

        [Fact]
        public void RotateEveryTypeOfPng()
        {
            foreach (RotateType type in Enum.GetValues(typeof(RotateType)))
            {
                // 由名称算出标记角的去向：先顺时针旋转，X翻转为左右镜像，Y翻转为上下镜像
                string name = type.ToString();
                // A name such as "Rotate90FlipX" splits after the six-letter "Rotate" into turn
                // "90" and flip "X"; a turn of "None" means no rotation.
                string turn = name.Substring(6, name.IndexOf("Flip") - 6), flip = name.Substring(name.IndexOf("Flip") + 4);
                int quarter = turn == "None" ? 0 : int.Parse(turn) / 90;
                int cx = 0, cy = 0;
                // (cx,cy) is the marker corner on a unit square. Each clockwise quarter turn maps
                // (x,y) to (1−y,x), so top-left (0,0) becomes (1,0), then (1,1), then (0,1).
                for (int i = 0; i < quarter; i++) { int t = cx; cx = 1 - cy; cy = t; }
                if (flip.Contains("X")) cx = 1 - cx;
                if (flip.Contains("Y")) cy = 1 - cy;

                Image img = new Rotate { RotateStyle = type }.RotateFlip(Load("a.png", ImageFormat.Png));
                // An odd number of quarter turns swaps width and height.
                Assert.Equal(quarter % 2 == 1 ? new Size(20, 40) : new Size(40, 20), img.Size);
                // PNG is lossless, so exact ARGB equality is required. The unit corner is scaled
                // to the last pixel in each direction.
                Assert.Equal(TestImages.Mark.ToArgb(), TestImages.Pixel(img, cx * (img.Width - 1), cy * (img.Height - 1)).ToArgb());
                // The opposite corner on the same row must still be plain fill, which rules out a
                // wrong mirror.
                Assert.Equal(TestImages.Fill.ToArgb(), TestImages.Pixel(img, (1 - cx) * (img.Width - 1), cy * (img.Height - 1)).ToArgb());
            }
        }

        /// <summary>
        /// 每种方法都得到期望像素：以Unsafe版本为准，其他版本逐像素一致（容差2）
        /// </summary>
        static void AssertAllWaysAgree(Color fill, Color mark, params Func<Image, Image>[] ways)
        {
            // The picture is 41×5, so its width is odd. Pixel (0,0) is in the marker and (40,4) is
            // in the fill; the height of 5 clips the marker to 8×5.
            string src = TestImages.Save(TestImages.NewDir(), "odd.bmp", ImageFormat.Bmp, 41, 5);
            // The first method is the reference. Every method gets a newly loaded image, so a
            // change made in place by one cannot affect the next.
            Image expected = ways[0](ImageProcess.FromFile(src));
            Assert.True(TestImages.Near(fill, TestImages.Pixel(expected, 40, 4), 2));
            Assert.True(TestImages.Near(mark, TestImages.Pixel(expected, 0, 0), 2));
            // The loop also runs ways[0] again, which checks that it gives the same result twice.
            foreach (Func<Image, Image> way in ways)
            {
                Image actual = way(ImageProcess.FromFile(src));
                Assert.Equal(expected.Size, actual.Size);
                for (int x = 0; x < expected.Width; x++)
                    for (int y = 0; y < expected.Height; y++)
                        Assert.True(TestImages.Near(TestImages.Pixel(expected, x, y), TestImages.Pixel(actual, x, y), 2), x + "," + y);
            }
        }

        [Fact]
        public void GrayscaleAllWaysOnOddWidth()
        {
            // 200,50,10 → 0.3*200+0.59*50+0.11*10 ≈ 90；0,0,255 → 28
            AssertAllWaysAgree(Color.FromArgb(90, 90, 90), Color.FromArgb(28, 28, 28),
                ImageProcess.SetGrayscaleUnsafe, ImageProcess.SetGrayscaleUseBlock, ImageProcess.SetGrayscale, new ChangeGray().SetGray);
            // A GIF loads with a palette, and for it the test only requires that SetGray returns
            // an image.
            Assert.NotNull(new ChangeGray().SetGray(Load("a.gif", ImageFormat.Gif)));
        }

        [Fact]
        public void InvertAllWaysOnOddWidth()
        {
            // Inversion is 255 minus each channel: fill (200,50,10) → (55,205,245) and marker
            // (0,0,255) → (255,255,0).
            AssertAllWaysAgree(Color.FromArgb(55, 205, 245), Color.FromArgb(255, 255, 0),
                ImageProcess.SetInvertUnsafe, ImageProcess.SetInvertUseBlock, ImageProcess.SetInvert, new ChangeNor().SetNor);
            Assert.NotNull(new ChangeNor().SetNor(Load("a.gif", ImageFormat.Gif)));
        }

        [Fact]
        public void NextNewNameCloneAndRename()
        {
            // The name is built as prefix + SplitChar + the counter, padded to BitNum digits and
            // wrapped in brackets for NUM_WITH_BRACKET, giving "img_(007)" from FirstNum 7. Each
            // call advances the counter.
            ChangeFileName task = new ChangeFileName { Prefix = "img", SplitChar = "_", AutoTail = AutoTailType.NUM_WITH_BRACKET, BitNum = 3, FirstNum = 7 };
            Assert.Equal("img_(007)", task.GetNextNewName());
            Assert.Equal("img_(008)", task.GetNextNewName());
            // The clone yields 007 even though the original has already produced 008, and the
            // original then goes on to 009, so the two counters advance separately.
            ChangeFileName clone = task.Clone();
            Assert.Equal("img_(007)", clone.GetNextNewName());
            Assert.Equal("img_(009)", task.GetNextNewName());
            clone.AutoTail = AutoTailType.NUM_WITH_NO_BRACKET;
            clone.BitNum = 1;
            // Without brackets and with one digit, the clone's next value 8 becomes "img_8".
            Assert.Equal("img_8", clone.GetNextNewName());

            string dir = TestImages.NewDir();
            string src = Path.Combine(dir, "a.txt");
            File.WriteAllText(src, "data");
            // With true the source is kept: the second copy to b.txt fails because b.txt exists,
            // and false moves the file, so the source disappears and a later rename of it fails.
            Assert.True(task.Rename(src, Path.Combine(dir, "b.txt"), true));
            Assert.False(task.Rename(src, Path.Combine(dir, "b.txt"), true));
            Assert.True(task.Rename(src, Path.Combine(dir, "c.txt"), false));
            Assert.False(File.Exists(src));
            Assert.Equal("data", File.ReadAllText(Path.Combine(dir, "c.txt")));
            Assert.False(task.Rename(src, Path.Combine(dir, "d.txt"), true));
        }

        [Fact]
        public void GetImageFileAndFromFile()
        {
            string dir = TestImages.NewDir();
            string bmp = TestImages.Save(dir, "big.bmp", ImageFormat.Bmp, 100, 100);
            // 100×100 makes the BMP big enough for a non-zero size. FileSize is the byte length
            // divided by 1024 in integer arithmetic, plus " KB", and Resolution is width×height.
            ImageFile info = ImageProcess.GetImageFile(bmp);
            Assert.Equal("big.bmp", info.FileName);
            Assert.Equal(bmp, info.FullName);
            Assert.Equal("BMP 图像", info.FileType);
            Assert.Equal(new FileInfo(bmp).Length / 1024 + " KB", info.FileSize);
            Assert.NotEqual("0 KB", info.FileSize);
            Assert.Equal("100×100", info.Resolution);
            // The type label follows the file kind, so a .jpeg file is reported as "JPEG 图像".
            Assert.Equal("JPEG 图像", ImageProcess.GetImageFile(TestImages.Save(dir, "a.jpeg", ImageFormat.Jpeg)).FileType);

            string text = Path.Combine(dir, "no.png");
            // A text file with an image extension yields null from both GetImageFile and FromFile,
            // and so does a path that does not exist.
            File.WriteAllText(text, "no image");
            Assert.Null(ImageProcess.GetImageFile(text));
            Assert.Null(ImageProcess.FromFile(text));
            Assert.Null(ImageProcess.FromFile(Path.Combine(dir, "missing.png")));
            Assert.Equal(new Size(100, 100), ImageProcess.FromFile(bmp).Size);
        }
    }
}
