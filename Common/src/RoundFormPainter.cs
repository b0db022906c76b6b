/*
 * Gives a window or control rounded corners. PaintRoundForm clips the control to a rounded shape
 * by setting its Region, and PaintRoundBorder draws a one-pixel grey outline along that shape.
 * Both read the control's current Width and Height, so after a resize they have to be called again
 * to match the new size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Common
{
    public static class RoundFormPainter
    {      
        /// <summary>
        /// 设置窗体边框为圆角
        /// </summary>
        /// <param name="form">窗体指针</param>
        /// <param name="round">圆角半径</param>
        public static void PaintRoundForm(Control form, int round)
        {
            try
            {
                if (form != null)
                {
                    GraphicsPath gp = new GraphicsPath();
                    int dia = round * 2;
                    //左上角
                    gp.AddPie(new Rectangle(0, 0, dia, dia), 180, 90);
                    //右上角
                    gp.AddPie(new Rectangle(form.Width - dia, 0, dia, dia), 270, 90);
                    //右下角
                    gp.AddPie(new Rectangle(form.Width - dia, form.Height - dia, dia, dia), 0, 90);
                    //左下角
                    gp.AddPie(new Rectangle(0, form.Height - dia, dia, dia), 90, 90);
                    //上
                    gp.AddRectangle(new Rectangle(round, 0, form.Width - dia, round));
                    gp.AddRectangle(new Rectangle(0, round, form.Width, form.Height - dia));
                    gp.AddRectangle(new Rectangle(round, form.Height - round, form.Width - dia, round));
                    form.Region = new Region(gp);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///  对边沿再进行一次矩形绘制，解决边沿无法达到90度的问题
        /// </summary>
        /// <param name="form"></param>
        /// <param name="round"></param>
        public static void PaintRoundBorder(Control form, int round)
        {
            try
            {
                float dia = round * 2f;
                Graphics g = form.CreateGraphics();
                SolidBrush brush = new SolidBrush(Color.DimGray);
                Pen p = new Pen(brush, 1);
                // The half-pixel offset puts the 1-pixel pen on pixel centres, so the outline
                // stays inside the control's edge; width and height shrink by one to match.
                float offset = 0.5f;
                float width = form.Width - offset * 2;
                float height = form.Height - offset * 2;
                RectangleF lef = new RectangleF(offset, offset, dia, dia);
                // With width 200 and round 10, width here is 199 and this rectangle starts at x
                // 179.5, so the arc ends on the right edge line at x 199.5.
                RectangleF rig = new RectangleF(width - dia + offset, offset, dia, dia);
                RectangleF lefB = new RectangleF(offset, height - dia + offset, dia, dia);
                RectangleF rigB = new RectangleF(width - dia + offset, height - dia + offset, dia, dia);

                g.DrawArc(p, lef, 180, 90);
                g.DrawArc(p, rig, 270, 90);
                g.DrawArc(p, lefB, 90, 90);
                g.DrawArc(p, rigB, 0, 90);
                // Straight edges start and end round pixels in from each corner, where the arcs
                // end, so the outline joins without gaps.
                g.DrawLine(p, round + offset, offset, width - round + offset, offset);
                g.DrawLine(p, width + offset, round + offset, width + offset, height - round + offset);
                g.DrawLine(p, round + offset, height + offset, width - round + offset, height + offset);
                g.DrawLine(p, offset, round + offset, offset, height - round + offset);
                p.Dispose();
                brush.Dispose();
                g.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }
}
