/*
 * Static GDI+ helpers for loading, resizing, format conversion, grayscale, inversion, rotation and
 * watermarking. Most transforms share one pattern: redraw the source into a new Bitmap whose pixel
 * format can be drawn on, edit it, encode it into a MemoryStream in the source's RawFormat,
 * dispose both the source and the working bitmap, and decode a new Image from that stream. The
 * input image is therefore consumed, and the returned image depends on a stream that is never
 * closed. InsertText and InsertImage instead draw onto the source and return that same object. The
 * two ResizeImage overloads and BitmapToIcon let exceptions propagate, while most other methods
 * catch everything and return null or false.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing.Drawing2D;

namespace ComImgProc
{// 图像处理类，封装图像处理相关功能 
    /// <summary>
    /// All members are static and hold no state, so calls are independent of one another.
    /// </summary>
    public class ImageProcess
    {
        /// <summary>
        /// 用文件流读取图像
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <returns>Image</returns>
        public static Image FromFile(string fileName)
        {
            Image img = null;
            try
            {
                // The file is opened read-only, so a file that is only readable still loads.
                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                MemoryStream ms = new MemoryStream(); // 图像须一直保留其流，故读入内存流，文件随即关闭
                fs.CopyTo(ms);
                fs.Close();
                img = Image.FromStream(ms);
            }
            catch (Exception e)
            {
                // A nonexistent file, unreadable data or an undecodable format all come back as
                // null, never as an exception.
                img = null;
            }
            return img;
        }

        /// <summary>
        /// 绘制用的像素格式：带调色板的格式不能创建Graphics，改用32位ARGB
        /// </summary>
        /// <param name="img">原始图像</param>
        /// <returns>像素格式</returns>
        private static PixelFormat GetDrawFormat(Image img)
        {
            // Example: a Format8bppIndexed image carries the Indexed flag and becomes
            // Format32bppArgb, while a Format24bppRgb image keeps its own format.
            return (img.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : img.PixelFormat;
        }

        /// <summary>
        /// 修改图像大小（绝对大小）
        /// </summary>
        /// <param name="imgToResize">原始图像</param>
        /// <param name="size">目标大小</param>
        /// <returns>图像</returns>
        public static Image ResizeImage(Image imgToResize, Size size)
        {
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            // The requested size is used as is, so the aspect ratio is not kept; 800×600 resized
            // to 400×400 is stretched.
            int destWidth = size.Width;
            int destHeight = size.Height;
            //声明Bitmap对象
            Bitmap b = new Bitmap(destWidth, destHeight, GetDrawFormat(imgToResize));//重点注意format参数

            //声明Graphics对象
            Graphics g = Graphics.FromImage(b);

            //给DrawImage方法传递四个参数：要绘制的图片对象，目标图片左上顶点X坐标，目标图片左上顶点Y坐标，目标图片宽度，目标图片高度
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            // The Graphics is disposed before saving so the drawing is finished before the bitmap
            // is encoded.
            g.Dispose();
            MemoryStream ms = new MemoryStream();
            // RawFormat is read here, before the source is disposed on the next line; the result
            // keeps the source's encoding, so a JPEG stays a JPEG.
            b.Save(ms, imgToResize.RawFormat);
            // The caller's image is disposed here, so the caller must use only the returned image
            // from now on.
            imgToResize.Dispose();
            b.Dispose();
            // The stream stays open because the decoded image reads from it for its whole
            // lifetime.
            Image img = Image.FromStream(ms);
            return img;
        }

        /// <summary>
        /// 修改图像大小，等比例
        /// </summary>
        /// <param name="imgToResize">原始图像</param>
        /// <param name="size">目标大小</param>
        /// <returns>图像</returns>
        public static Image ResizeImage(Image imgToResize, Size size, bool isUsePercent)
        {
            // 得到图片原始的宽度和高度
            int sourceWidth = imgToResize.Width;
            int sourceHeight = imgToResize.Height;

            // 设置按什么比例来改变图片
            float percent = 0.0f;
            // The two ratios say how far each side must scale to reach the target. Example: source
            // 800×600 and target 400×400 give percent_w 0.5 and percent_h about 0.667.
            float percent_w = (float)size.Width / sourceWidth;
            float percent_h = (float)size.Height / sourceHeight;
            // Taking the smaller ratio makes the result fit inside the target box. In the example,
            // 0.5 is chosen, giving 400×300.
            if (percent_h < percent_w)
                percent = percent_h;
            else
                percent = percent_w;

            // 得到缩放后的宽度和高度
            int destWidth;
            int destHeight;
            // With isUsePercent true the aspect ratio is kept through the fitted factor; with
            // false, percent is ignored and the image is stretched to size exactly like the
            // two-argument overload.
            if (isUsePercent)
            {
                // 使用百分比
                destWidth = (int)(sourceWidth * percent);
                // The (int) cast truncates, so 333.9 becomes 333. A very small factor can give 0,
                // which the Bitmap constructor rejects with an exception.
                destHeight = (int)(sourceHeight * percent);
            }
            else
            {
                // 使用绝对大小
                destWidth = size.Width;
                destHeight = size.Height;
            }

            //声明Bitmap对象
            Bitmap b = new Bitmap(destWidth, destHeight, GetDrawFormat(imgToResize));//重点注意format参数

            //声明Graphics对象
            Graphics g = Graphics.FromImage(b);

            //给DrawImage方法传递四个参数：要绘制的图片对象，目标图片左上顶点X坐标，目标图片左上顶点Y坐标，目标图片宽度，目标图片高度
            g.DrawImage(imgToResize, 0, 0, destWidth, destHeight);
            g.Dispose();
            MemoryStream ms = new MemoryStream();
            // This follows the same order as the other overload: the format is read before the
            // source is disposed, and the stream is left open for the returned image.
            b.Save(ms, imgToResize.RawFormat);
            imgToResize.Dispose();
            b.Dispose();
            Image img = Image.FromStream(ms);
            return img;
        }

        /// <summary>
        /// 图片转换格式
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <param name="destFile">目标文件</param>
        /// <param name="format">要转换的格式，存为xxx.xxx</param>
        /// <param name="width">转成ico的宽度</param>
        /// <param name="height">转成ico的高度</param>
        /// <returns>是否成功</returns>
        public static bool TransImageFormat(Image srcImg, string destFile, string format, int width, int height)
        {
            // The format string is matched case-sensitively in this overload, so "JPG" falls to
            // the default branch and returns false.
            bool result = false;
            try
            {
                Stream ms;
                Stream ms1;
                Icon ico;
                Bitmap bm;

                // 注意，调用BitmapToIcon方法时，ico图标的宽度要不大于256
                switch (format)
                {
                    // Both spellings use the default JPEG encoder settings; quality control exists
                    // only in the stream-returning overload.
                    case "jpg":
                    case "jpeg":
                        srcImg.Save(destFile, ImageFormat.Jpeg);
                        break;
                    case "bmp":
                        srcImg.Save(destFile, ImageFormat.Bmp);
                        break;
                    case "png":
                        srcImg.Save(destFile, ImageFormat.Png);
                        break;
                    case "emf":
                        srcImg.Save(destFile, ImageFormat.Emf);
                        break;
                    case "gif":
                        srcImg.Save(destFile, ImageFormat.Gif);
                        break;
                    case "wmf":
                        srcImg.Save(destFile, ImageFormat.Wmf);
                        break;
                    case "exif":
                        srcImg.Save(destFile, ImageFormat.Exif);
                        break;
                    case "tiff":
                        // File.Create truncates an existing file, so the old contents are replaced
                        // even if encoding then fails.
                        ms = File.Create(destFile);
                        srcImg.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                        ms.Close();
                        break;
                    case "ico":
                        using (ms1 = File.Create(destFile)) // 图标生成失败时也关闭文件
                        {
                            // The copy gives BitmapToIcon the Bitmap it needs. Because preserve is
                            // false, the icon is stretched to width×height.
                            bm = new Bitmap(srcImg);
                            // BitmapToIcon returns null above 256 pixels, and ico.Save then
                            // throws. The catch turns this into false, and the using block still
                            // closes the file, which stays empty.
                            ico = BitmapToIcon(bm, false, width, height);
                            ico.Save(ms1);
                        }
                        break;
                    default:
                        // An unknown format returns false before anything is written. This
                        // overload never disposes srcImg, so the caller still owns it.
                        return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 改变图像格式
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <param name="format">要转换的格式</param>
        /// <param name="width">转成ico的宽度</param>
        /// <param name="height">转成ico的高度</param>
        /// <param name="codeInfo">jpeg编码器</param>
        /// <param name="quality">jpeg质量</param>
        /// <returns>转换后的图像，失败返回null</returns>
        public static Image TransImageFormat(Image srcImg, string format, int width, int height, ImageCodecInfo codeInfo, int quality)
        {
            Image img = null;
            try
            {
                MemoryStream ms = new MemoryStream();
                // The pixels are copied before srcImg is disposed, and every encode below reads
                // from this copy.
                Bitmap bm = new Bitmap(srcImg);
                // The input is consumed at this point, so even the failure paths that return null
                // leave the caller's image disposed.
                srcImg.Dispose();
                // The parameterless EncoderParameters holds exactly one slot, which is filled with
                // the quality setting.
                EncoderParameters encode = new EncoderParameters();
                EncoderParameter encodeParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                // The quality parameter reaches only the JPEG branch; every other format is saved
                // with its default encoder settings.
                encode.Param[0] = encodeParam;

                // 注意，调用BitmapToIcon方法时，ico图标的宽度要不大于256
                switch (format.ToLower())
                {
                    case "jpg":
                    case "jpeg":
                        // codeInfo selects the JPEG encoder, for instance one found with
                        // GetEncoder(ImageFormat.Jpeg).
                        bm.Save(ms, codeInfo, encode);
                        break;
                    case "bmp":
                        bm.Save(ms, ImageFormat.Bmp);
                        break;
                    case "png":
                        bm.Save(ms, ImageFormat.Png);
                        break;
                    case "emf":
                        bm.Save(ms, ImageFormat.Emf);
                        break;
                    case "gif":
                        bm.Save(ms, ImageFormat.Gif);
                        break;
                    case "wmf":
                        bm.Save(ms, ImageFormat.Wmf);
                        break;
                    case "exif":
                        bm.Save(ms, ImageFormat.Exif);
                        break;
                    case "tiff":
                        bm.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                        break;
                    case "ico":
                        System.Drawing.Icon ico = BitmapToIcon(bm, false, width, height);
                        ico.Save(ms);
                        break;
                    default:
                        // Nothing is written to ms on this path, so Image.FromStream on the empty
                        // stream throws and the catch returns null.
                        img = null;
                        break;
                }
                // Decoding the encoded bytes means the returned image carries the target format as
                // its RawFormat. ms stays open because the image keeps reading from it.
                img = Image.FromStream(ms);
                bm.Dispose();
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// 获取指定图像格式的编码解码器
        /// </summary>
        /// <param name="format">imageFormat图像格式</param>
        /// <returns>返回ImageCodecInfo</returns>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            // This does a linear search by FormatID, and the first codec that matches wins.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            // Null means no codec matched, so callers must check the result before passing it to a
            // JPEG save.
            return null;
        }

        /// <summary>
        /// 位图转换为ico格式
        /// </summary>
        /// <param name="obm">要转换的位图对象</param>
        /// <param name="preserve">是否保留原有尺寸</param>
        /// <returns>icon类型对象</returns>
        public static System.Drawing.Icon BitmapToIcon(System.Drawing.Bitmap obm, bool preserve, int width, int height)
        {
            int h = 64;
            int w = 64;
            // Sizes above 256 give null instead of an exception, so callers must check the result
            // before using the icon.
            if (height > 256 || width > 256)
            {
                return null;
            }
            h = height;
            w = width;
            System.Drawing.Bitmap nbm;
            if (!preserve)//不使用原图片大小
            {
                // Without preserve, the bitmap is stretched to w×h and its aspect ratio is lost.
                nbm = new System.Drawing.Bitmap(obm, w, h);
            }
            else
            {
                System.Drawing.Rectangle cutr = new System.Drawing.Rectangle(0, 0, w, h);
                if (obm.Width >= obm.Height)
                {
                    // For a landscape source the height is scaled to h and the width scales with
                    // it. Example: 400×200 with w = h = 64 gives 128×64. The multiplication comes
                    // before the integer division, so the truncation happens only once.
                    nbm = new System.Drawing.Bitmap(obm, h * obm.Width / obm.Height, h);
                    // Continuing the example, X = (128 - 64) / 2 = 32, so the middle 64×64 is cut
                    // out.
                    cutr.X = (nbm.Width - w) / 2;//选择中间
                    if (cutr.X < 0)
                    {
                        cutr.X = 0;
                    }
                }
                else
                {
                    // For a portrait source the mirrored case applies: the width is fixed to w and
                    // the crop is centred vertically.
                    nbm = new System.Drawing.Bitmap(obm, w, w * obm.Height / obm.Width);
                    cutr.Y = (nbm.Height - h) / 2;//选择中间
                    if (cutr.Y < 0)
                    {
                        cutr.Y = 0;
                    }
                }
                System.Drawing.Bitmap scaled = nbm;
                // The crop is cloned into its own bitmap, so the intermediate scaled bitmap can be
                // disposed right after.
                nbm = scaled.Clone(cutr, scaled.PixelFormat);
                scaled.Dispose();
            }
            // GetHicon creates a separate icon handle, which is why nbm can be disposed on the
            // next line without affecting the icon.
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(nbm.GetHicon());
            nbm.Dispose();
            return icon;
        }

        /// <summary>
        /// 获取图像的信息（图片名称，大小，格式，分辨率）
        /// </summary>
        /// <param name="fileName">图像绝对路径名</param>
        /// <returns>ImageFile对象</returns>
        public static ImageFile GetImageFile(string fileName)
        {
            ImageFile imgFile = null;
            try
            {
                // The object is filled step by step, but any failure below discards it, so callers
                // see either a complete ImageFile or null.
                imgFile = new ImageFile();
                FileInfo fileInfo = new FileInfo(fileName);
                imgFile.FileName = fileInfo.Name;
                imgFile.FullName = fileName;
                // Integer division truncates: 1500 bytes shows as 1 KB, and anything under 1024
                // bytes shows as 0 KB. "N0" adds group separators for the current culture, for
                // example 12,345.
                long size = fileInfo.Length / 1024;
                imgFile.FileSize = size.ToString("N0") + " KB";
                // The extension is compared in lowercase. Spellings not listed, such as ".tif",
                // fall to the default label.
                switch (fileInfo.Extension.ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                        imgFile.FileType = "JPEG 图像";
                        break;
                    case ".bmp":
                        imgFile.FileType = "BMP 图像";
                        break;
                    case ".png":
                        imgFile.FileType = "PNG 图像";
                        break;
                    case ".emf":
                        imgFile.FileType = "EMF 图像";
                        break;
                    case ".gif":
                        imgFile.FileType = "GIF 图像";
                        break;
                    case ".wmf":
                        imgFile.FileType = "WMF 图像";
                        break;
                    case ".exif":
                        imgFile.FileType = "EXIF 图像";
                        break;
                    case ".tiff":
                        imgFile.FileType = "TIFF 图像";
                        break;
                    case ".ico":
                        imgFile.FileType = "ICO 图标";
                        break;
                    default:
                        imgFile.FileType = "未知";
                        break;
                }
                // FromFile returns null for undecodable files, and the next line then throws, so
                // the whole method returns null for non-images.
                Image img = FromFile(fileName);
                // Resolution here means pixel dimensions, for example "1920×1080", not DPI.
                imgFile.Resolution = img.Width + "×" + img.Height;
                img.Dispose();
            }
            catch (Exception ex)
            {
                imgFile = null;
            }
            return imgFile;
        }

        /// <summary>
        /// 设置图像为灰度图
        /// </summary>
        /// <param name="srcImg">源图像</param>
        /// <returns>图像对象</returns>
        public static Image SetGrayscale(Image srcImg)
        {
            Image img = null;
            try
            {
                // The image is redrawn into a drawable format first because SetPixel does not work
                // on indexed pixel formats.
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();

                // 生成灰度图片
                // 当灰度值计算出来是浮点数时，就要把浮点先换成byte类型toByte，这样才能用Color.FromArgb的重载方法
                Color pixel;
                // Each pixel goes through GetPixel and SetPixel, which is simple but slow on large
                // images; the block variants do the same work on a byte array.
                for (int i = 0; i < bm.Width; i++)
                {
                    for (int j = 0; j < bm.Height; j++)
                    {
                        pixel = bm.GetPixel(i, j);
                        // These are the 0.299/0.587/0.114 luma weights. Example: R=200, G=100,
                        // B=50 gives 59.8 + 58.7 + 5.7 = 124.5, which the byte cast truncates to
                        // 124.
                        byte gray = (byte)(0.299 * pixel.R + 0.587 * pixel.G + 0.114 * pixel.B);
                        // The three-argument Color.FromArgb sets alpha to 255, so any transparency
                        // in the source is dropped.
                        bm.SetPixel(i, j, Color.FromArgb(gray, gray, gray));
                    }
                }
                MemoryStream ms = new MemoryStream();
                // The format is read before srcImg is disposed, so the result is encoded like the
                // source.
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// 设置图像为灰度图,使用块
        /// </summary>
        /// <param name="srcImg">源图像</param>
        /// <returns>图像对象</returns>
        public static Image SetGrayscaleUseBlock(Image srcImg)
        {
            Image img = null;
            try
            {
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();

                // 生成灰度图片,操作Bitmap
                int width = bm.Width;
                int height = bm.Height;
                // Locking as Format24bppRgb makes every pixel exactly 3 bytes in B, G, R order,
                // whatever format bm actually has. The conversion back happens on UnlockBits.
                BitmapData srcData = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                int stride = srcData.Stride;
                int size = height * stride; // 每行按Stride对齐，行末可能有偏移量
                // Example: a width of 5 needs 15 bytes per row, which is padded to a stride of 16,
                // so the buffer has 1 spare byte per row.
                byte[] imageBytes = new byte[size];
                IntPtr srcPtr = srcData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(srcPtr, imageBytes, 0, size);
                double colorTemp = 0;
                for (int row = 0; row < height; row++) // 逐行操作，跳过每行末尾的偏移量
                {
                    // Only the first width*3 bytes of each row are visited, so the padding bytes
                    // are never touched.
                    for (int i = row * stride; i < row * stride + width * 3; i += 3)
                    {
                        // Index i+2 is red and i is blue. These weights (0.3/0.59/0.11) differ
                        // slightly from SetGrayscale's, so the two methods can differ by one
                        // level. Example: B=50, G=100, R=200 gives 5.5 + 59 + 60 = 124.5, which
                        // becomes 124.
                        colorTemp = (imageBytes[i + 2] * 0.3 + imageBytes[i + 1] * 0.59 + imageBytes[i] * 0.11);
                        imageBytes[i + 2] = imageBytes[i + 1] = imageBytes[i] = (byte)colorTemp;
                    }
                }
                // The bytes must be copied back before UnlockBits, because after unlocking srcPtr
                // no longer points at valid pixel data.
                System.Runtime.InteropServices.Marshal.Copy(imageBytes, 0, srcPtr, size);
                bm.UnlockBits(srcData);
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        #region 指针访问无法避免unsafe关键字，不能满足项目的要求
        /// <summary>
        /// 设置图像为灰度图,使用unsafe上下文对图像块直接操作
        /// </summary>
        /// <param name="srcImg">图像对象</param>
        /// <returns>图像对象</returns>
        public static Image SetGrayscaleUnsafe(Image srcImg)
        {
            Image img = null;
            try
            {
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();

                // 生成灰度图片,操作Bitmap,开辟了额外的存储空间
                int width = bm.Width;
                int height = bm.Height;
                int size = height * 3 * width;
                byte[] imageBytes = new byte[size];
                BitmapData srcData = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                IntPtr srcPtr = srcData.Scan0;
                int stride = srcData.Stride;
                System.Runtime.InteropServices.Marshal.Copy(srcPtr, imageBytes, 0, size);
                unsafe
                {
                    // The pointer walks the locked pixel buffer in place. This block only builds
                    // when unsafe code is enabled for the project.
                    byte* ptr = (byte*)(void*)srcPtr; // 把像素点的首地址强制类型转换为byte指针(void*)srcPtr表现位址的数值;
                    // Example: width 5 and stride 16 give an offset of 1, the padding byte skipped
                    // at the end of each row.
                    int offset = stride - width * 3; // Bitmap字节数据每行末尾的偏移量
                    double colorTemp = 0;
                    for (int i = 0; i < height; i++) // 高度上逐像素操作
                    {
                        for (int j = 0; j < width; j++) // 宽度上逐像素操作
                        {
                            // The weights are the same as in SetGrayscaleUseBlock, so both methods
                            // produce the same pixels.
                            colorTemp = 0.3 * ptr[2] + 0.59 * ptr[1] + 0.11 * ptr[0];
                            ptr[2] = ptr[1] = ptr[0] = (byte)colorTemp;
                            ptr = ptr + 3;
                        }
                        ptr += offset;
                    }
                }
                // UnlockBits comes only after the pointer loop ends, because the pointer is
                // invalid once the bits are unlocked.
                bm.UnlockBits(srcData);
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception ex)
            {
                img = null;
            }
            return img;
        }
        #endregion

        /// <summary>
        /// 设置图像负片（补色）
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <returns>图像对象</returns>
        public static Image SetInvert(Image srcImg)
        {
            Image img = null;
            try
            {
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();

                // 生成负片（补色）,操作Bitmap
                Color pixel;
                for (int i = 0; i < bm.Width; i++) // 宽度上逐像素操作，直接设置Bitmap的颜色，开辟了额外的存储空间
                {
                    for (int j = 0; j < bm.Height; j++) // 高度上逐像素操作
                    {
                        pixel = bm.GetPixel(i, j);
                        // Each channel becomes 255 minus its value, so (200, 100, 50) turns into
                        // (55, 155, 205). Alpha is reset to 255.
                        bm.SetPixel(i, j, Color.FromArgb(255 - pixel.R, 255 - pixel.G, 255 - pixel.B));
                    }
                }
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// 设置图像负片（补色）,使用块
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <returns>图像对象</returns>
        public static Image SetInvertUseBlock(Image srcImg)
        {
            Image img = null;
            try
            {
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();

                // 生成负片（补色）,操作Bitmap
                int width = bm.Width;
                int height = bm.Height;
                BitmapData srcData = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                int stride = srcData.Stride;
                int size = height * stride; // 每行按Stride对齐，行末可能有偏移量
                byte[] imageBytes = new byte[size];
                IntPtr srcPtr = srcData.Scan0;
                System.Runtime.InteropServices.Marshal.Copy(srcPtr, imageBytes, 0, size); // Copy the BGR value to the array
                for (int row = 0; row < height; row++) // 高度上逐行操作，跳过每行末尾的偏移量
                {
                    for (int i = row * stride; i < row * stride + width * 3; i += 3) // 宽度上逐块操作
                    {
                        // The subtraction is done in int and cast back to byte. Inputs are always
                        // 0..255, so the result stays in range and never wraps.
                        imageBytes[i + 2] = (byte)(255 - imageBytes[i + 2]);
                        imageBytes[i + 1] = (byte)(255 - imageBytes[i + 1]);
                        imageBytes[i] = (byte)(255 - imageBytes[i]);
                    }
                }
                System.Runtime.InteropServices.Marshal.Copy(imageBytes, 0, srcPtr, size);
                bm.UnlockBits(srcData);
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        #region 指针访问无法避免unsafe关键字，不能满足项目的要求
        /// <summary>
        /// 设置图像负片（补色）,使用unsafe上下文对图像块直接操作
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <returns>图像对象</returns>
        public static Image SetInvertUnsafe(Image srcImg)
        {
            Image img = null;
            try
            {
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();

                // 生成负片（补色）,操作Bitmap,开辟了额外的存储空间
                int width = bm.Width;
                int height = bm.Height;
                int size = height * 3 * width;
                byte[] imageBytes = new byte[size];
                BitmapData srcData = bm.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                IntPtr srcPtr = srcData.Scan0;
                int stride = srcData.Stride;
                System.Runtime.InteropServices.Marshal.Copy(srcPtr, imageBytes, 0, size);
                unsafe
                {
                    byte* ptr = (byte*)(void*)srcPtr; // 把像素点的首地址强制类型转换为byte指针(void*)srcPtr表现位址的数值;
                    int offset = stride - width * 3; // Bitmap字节数据每行末尾的偏移量
                    for (int i = 0; i < height; i++) // 高度上逐像素操作
                    {
                        for (int j = 0; j < width; j++) // 宽度上逐像素操作
                        {
                            // The same inversion runs through the pointer: B, G and R of the
                            // current pixel, then a 3-byte step to the next one.
                            ptr[2] = (byte)(255 - ptr[2]);
                            ptr[1] = (byte)(255 - ptr[1]);
                            ptr[0] = (byte)(255 - ptr[0]);
                            ptr = ptr + 3;
                        }
                        ptr += offset;
                    }
                }
                bm.UnlockBits(srcData);
                MemoryStream ms = new MemoryStream();
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception ex)
            {
                img = null;
            }
            return img;
        }
        #endregion

        /// <summary>
        /// 旋转翻转
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <param name="rotateFlipType">旋转翻转类型</param>
        /// <returns>图像对象</returns>
        public static Image RotateFlip(Image srcImg, RotateFlipType rotateFlipType)
        {
            Image img = null;
            try
            {
                Bitmap bm = new Bitmap(srcImg.Width, srcImg.Height, GetDrawFormat(srcImg));
                Graphics g = Graphics.FromImage(bm);
                g.DrawImage(srcImg, 0, 0);
                g.Dispose();
                Bitmap drawn = bm;
                bm = (Bitmap)drawn.Clone(); // libgdiplus下对画过的位图直接RotateFlip会崩溃或漏掉翻转，故旋转其副本
                drawn.Dispose();
                // For 90° and 270° rotations bm swaps its width and height, so the returned image
                // has transposed dimensions.
                bm.RotateFlip(rotateFlipType);
                MemoryStream ms = new MemoryStream();
                // The result is encoded in the source's format, just like the other transforms.
                bm.Save(ms, srcImg.RawFormat);
                srcImg.Dispose();
                bm.Dispose();
                img = Image.FromStream(ms);
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// 添加文字水印
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <param name="text">水印文字</param>
        /// <returns>image</returns>
        public static Image InsertText(Image srcImg,
                                                 string text,
                                                 float xPosition,
                                                 float yPosition,
                                                 string fontName,
                                                 float fontSize,
                                                 string fontStyle,
                                                 Color color1,
                                                 Color color2)
        {
            Image img = null;
            try
            {
                // The text is drawn directly onto the caller's image. Graphics.FromImage throws
                // for indexed-format images, and in that case the method returns null.
                Graphics g = Graphics.FromImage(srcImg);
                if (string.IsNullOrEmpty(fontName))
                {
                    // A missing font name falls back to Times New Roman.
                    fontName = "Times New Roman";
                }
                // A zero or negative size falls back to 10.
                if (fontSize <= 0)
                {
                    fontSize = 10;
                }
                // 默认样式
                Font f = new Font(fontName, fontSize);
                // Only one style applies at a time. An unrecognised string such as "bold italic"
                // keeps the Regular style.
                if (!string.IsNullOrEmpty(fontStyle))
                {
                    // 确定样式
                    FontStyle fs = FontStyle.Regular;
                    switch (fontStyle.ToLower())
                    {
                        case "bold":
                            fs = FontStyle.Bold;
                            break;
                        case "italic":
                            fs = FontStyle.Italic;
                            break;
                        case "underline":
                            fs = FontStyle.Underline;
                            break;
                        case "strikeout":
                            fs = FontStyle.Strikeout;
                            break;
                        default:
                            break;
                    }
                    // The default font is disposed before it is replaced, so only the styled font
                    // stays alive.
                    f.Dispose();
                    f = new Font(fontName, fontSize, fs);
                }
                // 设置文本所占用的区域，区域的大小直接影响到文字的渐变，如果rect比text占用的区域小，那么文本与区域之间就是横跨的位置
                int width = (int)(text.Length * fontSize);
                // Empty text gives 0, which is replaced by 10 so the brush rectangle is never zero
                // wide.
                width = (width == 0) ? 10 : width;
                // The gradient runs top to bottom from color1 to color2 over fontSize pixels,
                // anchored at (0,0) rather than at the text position. With the brush's default
                // tiling it repeats every fontSize pixels, so the colours on the text depend on
                // yPosition.
                LinearGradientBrush brush1 = new LinearGradientBrush(new Rectangle(0, 0, width, (int)fontSize), color1, color2, LinearGradientMode.Vertical);
                g.DrawString(text, f, brush1, xPosition, yPosition);
                brush1.Dispose();
                f.Dispose();
                g.Dispose();
                // The method returns the same object that was passed in, so no copy is made and
                // nothing is disposed.
                img = srcImg;
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }

        /// <summary>
        /// 添加图片水印
        /// </summary>
        /// <param name="srcImg">原始图像</param>
        /// <param name="insertImg">水印图像</param>
        /// <param name="xPosition">水印图像在原始图像上的槽点的X坐标</param>
        /// <param name="yPosition">水印图像在原始图像上的槽点的y坐标</param>
        /// <param name="destWidth">水印图像目标具体的宽度</param>
        /// <param name="destHeight">水印图像目标具体的高度</param>
        /// <returns>image对象</returns>
        public static Image InsertImage(Image srcImg, Image insertImg, float xPosition, float yPosition, float destWidth, float destHeight)
        {
            Image img = null;
            try
            {
                // As in InsertText, this draws on the caller's image in place and fails with null
                // for indexed pixel formats.
                Graphics g = Graphics.FromImage(srcImg);
                // A null watermark returns the source unchanged rather than failing.
                if (insertImg != null)
                {
                    // The watermark is scaled to exactly destWidth×destHeight at the given
                    // position, without keeping its aspect ratio.
                    RectangleF destRect = new RectangleF(xPosition, yPosition, destWidth, destHeight);
                    g.DrawImage(insertImg, destRect);
                }
                g.Dispose();
                img = srcImg;
            }
            catch (Exception e)
            {
                img = null;
            }
            return img;
        }
    }
}
