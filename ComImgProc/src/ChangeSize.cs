/*
 * Holds resize settings and turns them into a target size for ImageProcess.ResizeImage: either
 * fixed Width and Height, or the source dimensions multiplied by WidthPercent and HeightPercent.
 * The helper disposes the image it is given, so after ResizeImage returns, the caller must use
 * only the returned image and not srcImage.
 */
using System;
using System.Drawing;

namespace ComImgProc
{
    /// <summary>
    /// 修改图片大小的任务类
    /// </summary>
    public class ChangeSize : Task
    {
        /// <summary>
        /// Chooses between the two branches of ResizeImage; false (the default) uses Width and
        /// Height.
        /// </summary>
        private bool isUsePercent;

        /// <summary>
        /// ChangeSize默认构造函数
        /// </summary>
        public ChangeSize()
        {
            // 基类成员的设置
            Name = "修改大小";
            Type = TaskType.CHANGE_SIZE;
            Priority = PrioriyZero;
        }

        /// <summary>
        /// 图片的绝对宽度
        /// </summary>
        public int Width { get; set; }
        /// <summary>
        /// 图片的绝对高度
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// 图片修改大小的方式，是绝对大小还是使用百分比
        /// </summary>
        public bool IsUsePercent
        {
            get { return isUsePercent; }
            set { isUsePercent = value; }
        }
        /// <summary>
        /// 图片修改大小使用百分比的宽度
        /// </summary>
        public float WidthPercent { get; set; }
        /// <summary>
        ///  图片修改大小使用百分比的高度
        /// </summary>
        public float HeightPercent { get; set; }

        /// <summary>
        /// 修改图片大小
        /// </summary>
        /// <param name="srcImage">原始图像</param>
        /// <returns>修改大小后的图像</returns>
        public Image ResizeImage(Image srcImage)
        {
            if (isUsePercent)
            {
                // The percentages are factors, not values out of 100. For example, 0.5 on an
                // 800×600 image gives 400×300. Convert.ToInt32 rounds to the nearest integer
                // rather than truncating.
                return ImageProcess.ResizeImage(srcImage, new Size(Convert.ToInt32(srcImage.Width * WidthPercent), Convert.ToInt32(srcImage.Height * HeightPercent)));
            }
            else
            {
                // Width and Height are used exactly as set, with no check. A size the Bitmap
                // constructor rejects surfaces here as an exception, because this method has no
                // catch.
                return ImageProcess.ResizeImage(srcImage, new Size(Width, Height));
            }
        }

    }
}
