/*
 * Unit tests for helpers in Common. They check CRC16 values for the nine ASCII digits under
 * several variant numbers, the range of GenRandom.GetRandomStr, and RoundFormPainter on a real
 * borderless form shown on screen.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Common;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        [Fact]
        public void CrcCcittCheckValues()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0x31C3, (ushort)CRC16.CRC_CCITT(1, data));
            Assert.Equal(0x29B1, (ushort)CRC16.CRC_CCITT(2, data));
            Assert.Equal(0xE5CC, (ushort)CRC16.CRC_CCITT(3, data));
            // Variant 0 gives the same value as variant 1.
            Assert.Equal(0x31C3, (ushort)CRC16.CRC_CCITT(0, data));
        }

        [Fact]
        public void RandomStrIsTicksPlusOffset()
        {
            long before = DateTime.Now.Ticks;
            long value = long.Parse(GenRandom.GetRandomStr());
            long after = DateTime.Now.Ticks;
            // The bounds expect the current tick count plus an offset of 10010 to 29980, measured
            // against the times before and after the call.
            Assert.InRange(value, before + 10010, after + 29980);
        }

        [Fact]
        public void RoundFormCutsCornersAndDrawsBorder()
        {
            using (Form form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(20, 20), Size = new Size(200, 100), BackColor = Color.White })
            {
                form.Show();
                // DoEvents lets the shown form process pending messages before its region is
                // changed and the screen is read.
                Application.DoEvents();
                RoundFormPainter.PaintRoundForm(form, 10);
                // With radius 10, the corner pixels fall outside the region, while (10,0) on the
                // top edge and the centre stay inside.
                Assert.False(form.Region.IsVisible(0, 0));
                Assert.False(form.Region.IsVisible(199, 99));
                Assert.True(form.Region.IsVisible(10, 0));
                Assert.True(form.Region.IsVisible(100, 50));

                RoundFormPainter.PaintRoundBorder(form, 10);
                using (Bitmap screen = new Bitmap(200, 100))
                {
                    using (Graphics g = Graphics.FromImage(screen))
                    {
                        // This reads real screen pixels, so the form must be visible and uncovered
                        // for the colour checks to pass.
                        g.CopyFromScreen(form.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                    }
                    Assert.Equal(Color.DimGray.ToArgb(), screen.GetPixel(100, 0).ToArgb());
                    Assert.Equal(Color.DimGray.ToArgb(), screen.GetPixel(0, 50).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), screen.GetPixel(100, 50).ToArgb());
                }
            }
        }
    }
}
