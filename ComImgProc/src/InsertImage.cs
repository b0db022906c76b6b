/*
 * Holds the watermark-image settings and places the watermark through ImageProcess.InsertImage,
 * which draws onto the source image in place and returns it. In absolute mode XPosition and
 * YPosition are the watermark's top-left corner. In relative mode one of nine anchor points on a
 * 3×3 grid is first computed from the source size and the watermark size, and XPosition and
 * YPosition are then added to it as offsets. The image drawn is DestImage; DestImagePath is only
 * stored, and nothing in this class reads it. Failures of any kind come back as null.
 */
using System;
using System.Drawing;

namespace ComImgProc
{
    /// <summary>
    /// 添加图片水印的任务类
    /// </summary>
    public class InsertImage : Task
    {
        /// <summary>
        /// In relative mode this is an offset added to the anchor, not an absolute coordinate.
        /// </summary>
        private float xPosition;
        private float yPosition;
        /// <summary>
        /// The watermark is scaled to this width. It is also used to work out the middle and right
        /// anchors.
        /// </summary>
        private float destWidth;
        private float destHeight;
        /// <summary>
        /// Only ABSOLUTE and RELATIVE produce an image; any other value makes AddImage return null.
        /// </summary>
        private PositionType posType;
        /// <summary>
        /// The watermark that gets drawn. When it is null, InsertImage leaves the source untouched.
        /// </summary>
        private Image destImage;
        private string destImagePath = "";
        /// <summary>
        /// The anchor used when the caller sets none.
        /// </summary>
        private NinePosition relativePos = NinePosition.CENTER;

        /// <summary>
        /// InsertImage默认构造函数
        /// </summary>
        public InsertImage()
        {
            // 基类成员的设置
            Name = "添加图片水印";
            Type = TaskType.ADD_IMAGE;
            Priority = PrioriyOne;
        }

        ///<summary>
        /// 图像添加水印x位置
        ///</summary> 
        public float XPosition
        {
            get { return xPosition; }
            set { xPosition = value; }
        }
        /// <summary>
        /// 图像添加水印y位置
        /// </summary>
        public float YPosition
        {
            get { return yPosition; }
            set { yPosition = value; }
        }

        /// <summary>
        /// 水印大小（目标水印图片的宽度）
        /// </summary>
        public float DestWidth
        {
            get { return destWidth; }
            set { destWidth = value; }
        }
        /// <summary>
        /// 水印大小（目标水印图片的高度）
        /// </summary>
        public float DestHeight
        {
            get { return destHeight; }
            set { destHeight = value; }
        }
        /// <summary>
        /// 水印位置坐标类型（绝对坐标或相对坐标）
        /// </summary>
        public PositionType PosType
        {
            get { return posType; }
            set { posType = value; }
        }
        /// <summary>
        /// 相对定位下的相对位置（九宫格）
        /// </summary>
        public NinePosition RelativePos
        {
            get { return relativePos; }
            set { relativePos = value; }
        }
        /// <summary>
        /// 添水印的图片
        /// </summary>
        public Image DestImage
        {
            get { return destImage; }
            set { destImage = value; }
        }
        /// <summary>
        /// 目标水印图片的路径
        /// </summary>
        public string DestImagePath
        {
            get { return destImagePath; }
            set { destImagePath = value; }
        }

        /// <summary>
        /// 增加图片水印
        /// </summary>
        /// <param name="srcImage">原始图像</param>
        /// <returns>添加水印后的图像，失败返回null</returns>
        public Image AddImage(Image srcImage)
        {
            Image markedImage = null;
            try
            {
                // 添加水印，判断位置类型
                switch (posType)
                {
                    case PositionType.ABSOLUTE:
                        // 绝对坐标添加
                        markedImage = ImageProcess.InsertImage(srcImage, destImage, xPosition, yPosition, destWidth, destHeight);
                        break;
                    case PositionType.RELATIVE:
                        // 相对坐标添加
                        float absoluteX = 0;
                        float absoluteY = 0;
                        switch (relativePos)
                        {
                            case NinePosition.TOP_LEFT:
                                absoluteX = 0;
                                absoluteY = 0;
                                break;
                            case NinePosition.TOP_MIDDLE:
                                // Centring horizontally: source width 800 and destWidth 200 give
                                // (800 - 200) / 2 = 300.
                                absoluteX = (srcImage.Width - destWidth) / 2;
                                absoluteY = 0;
                                break;
                            case NinePosition.TOP_RIGHT:
                                // The right edge is flush: 800 - 200 = 600, so the watermark
                                // covers 600..800. A watermark wider than the source gets a
                                // negative X and is clipped on the left.
                                absoluteX = srcImage.Width - destWidth;
                                absoluteY = 0;
                                break;
                            case NinePosition.MIDDLE_LEFT:
                                absoluteX = 0;
                                // Vertical centring follows the same pattern, using the heights.
                                absoluteY = (srcImage.Height - destHeight) / 2;
                                break;
                            case NinePosition.CENTER:
                                absoluteX = (srcImage.Width - destWidth) / 2;
                                absoluteY = (srcImage.Height - destHeight) / 2;
                                break;
                            case NinePosition.MIDDLE_RIGHT:
                                absoluteX = srcImage.Width - destWidth;
                                absoluteY = (srcImage.Height - destHeight) / 2;
                                break;
                            case NinePosition.BOTTOM_LEFT:
                                absoluteX = 0;
                                // The bottom edge is flush: source height minus destHeight.
                                absoluteY = srcImage.Height - destHeight;
                                break;
                            case NinePosition.BOTTOM_MIDDLE:
                                absoluteX = (srcImage.Width - destWidth) / 2;
                                absoluteY = srcImage.Height - destHeight;
                                break;
                            case NinePosition.BOTTOM_RIGHT:
                                absoluteX = srcImage.Width - destWidth;
                                absoluteY = srcImage.Height - destHeight;
                                break;
                            default:
                                break;
                        }
                        // The offsets move the watermark away from the anchor. Example:
                        // BOTTOM_RIGHT on 800×600 with a 200×100 watermark gives (600, 500), and
                        // offsets of -10 each give (590, 490), 10 pixels in from both edges.
                        markedImage = ImageProcess.InsertImage(srcImage, destImage, absoluteX + xPosition, absoluteY + yPosition, destWidth, destHeight);
                        break;
                    // An unrecognised position type leaves markedImage null and draws nothing.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // A null srcImage in relative mode throws on Width and ends here. In absolute mode
                // InsertImage returns null itself, so both modes give the same outcome.
                markedImage = null;
            }
            return markedImage;
        }

    }
}
