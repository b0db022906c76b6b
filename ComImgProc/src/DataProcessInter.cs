/*
 * Describes the image files, progress events, user choices and task settings for a batch image
 * tool, and implements the image-editing steps as subclasses of Task. Each subclass sets the
 * inherited Name, Type and Priority in its constructor, keeps its own options as properties, and
 * hands the pixel work to static ImageProcess methods. TransFormat, Rotate and InsertText first
 * turn their settings into concrete arguments: an icon size, a library rotate/flip value, or text
 * coordinates. ChangeGray and ChangeNor pass the image straight through. ProcessParam and the
 * event argument classes carry image lists, counts and per-image results between the processing
 * code and its caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;         
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;


namespace ComImgProc
{
    /// <summary>
    /// 单一图片信息
    /// </summary>
    public class ImageFile: IEquatable<ImageFile>
    {
        // 文件名
        public String FileName { get; set; }
        // 文件路径
        public String FullName { get; set; }
        // 图片类型：JPG；PNG；BMP；GIF 
        public String FileType { get; set; }
        // 文件大小：KB
        public String FileSize { get; set; }
        // 文件分辨率
        public String Resolution { get; set; }

        /// <summary>
        /// Two entries are equal when their FullName strings match exactly (ordinal,
        /// case-sensitive), whatever their other fields hold. List&lt;ImageFile&gt;.Contains and
        /// IndexOf use this through IEquatable, so the same path counts as a duplicate. The
        /// argument is dereferenced without a check, so callers must pass a non-null entry.
        /// </summary>
        public bool Equals(ImageFile obj)
        {
            bool ret = false;
            if(obj.FullName == this.FullName)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }
    }
    
    /// <summary>
    /// 事件（处理开始，返回图片总数）
    /// </summary>
    public class CountEventArgs: EventArgs
    {
        /// <summary>
        /// Holds the number of images a run will handle, so listeners can size progress displays
        /// before any per-image events arrive.
        /// </summary>
        private int total;

        /// <summary>
        /// Set once here; the class has no setter, so handlers can read the count but not change
        /// it.
        /// </summary>
        public CountEventArgs(int total)
        {
            this.total = total;
        }

        public int Total
        {
            get { return total; }
        }
    }
    /// <summary>
    /// 事件（单一图像处理完成后，返回图像状态）
    /// </summary>
    public class ProcessEventArgs : EventArgs
    {
        /// <summary>
        /// Reports whether one image succeeded, with Msg as the accompanying text; both are
        /// read-only once built.
        /// </summary>
        private bool isOk;
        private string msg;

        public ProcessEventArgs(bool isOk, string msg)
        {
            this.isOk = isOk;
            this.msg = msg;
        }

        public bool IsOk
        {
            get { return isOk; }
        }
        public string Msg
        {
            get { return msg; }
        }
       
    }
    /// <summary>
    /// 用户选择类型
    /// </summary>
    public enum ProcessMethod
    {
        /// <summary>
        /// NO_ACTION is the first member and so the enum's default value, meaning no choice has
        /// been made yet. The "ALL" members apply a decision to every remaining name clash; the
        /// "CURRENT" members apply it to this clash only.
        /// </summary>
        NO_ACTION//用户未确定是否全部
        , YES_TO_ALL//针对全部是
        , YES_TO_CURRENT//针对当前
        , NO_TO_CURRENT//针对当前
        , NO_TO_ALL//全部不是
    }
    /// <summary>
    /// 事件（如果有相同的文件名则需要用户决断只针对当前问题还是全部）
    /// </summary>
    public class HowToProcessEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike the other event argument classes, Method and Msg have setters, so an event
        /// handler can write the user's decision back into the same object it received.
        /// </summary>
        private ProcessMethod method;
        private string msg;

        public HowToProcessEventArgs(ProcessMethod method, string msg)
        {
            this.method = method;
            this.msg = msg;
        }

        public ProcessMethod Method
        {
            get { return method; }
            set { method = value; }
        }
        public string Msg
        {
            get { return msg; }
            set { msg = value; }
        }


    }
    /// <summary>
    /// 多线程图像处理多个线程之间传递的参数
    /// </summary>
    public class ProcessParam
    {
        /// <summary>
        /// The lists are stored by reference, so every ProcessParam built from the same lists
        /// shares one image list and one task list rather than copies. ImgStart and ImgCount are
        /// stored as given, with no range check against ImgList.
        /// </summary>
        public ProcessParam(List<ImageFile> imgList, List<Task> taskList, int imgStart, int imgCount)
        {
            ImgList = imgList;
            TaskList = taskList;
            ImgStart = imgStart;
            ImgCount = imgCount;
        }
        public List<ImageFile> ImgList
        {
            set;
            get;
        }
        public List<Task> TaskList
        {
            set;
            get;
        }
        public int ImgStart
        {
            set;
            get;
        }
        public int ImgCount
        {
            set;
            get;
        }
    }

    /// <summary>
    /// 定义任务的类型
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// The order here does not set execution order; each task subclass records its own member
        /// in the inherited Type property.
        /// </summary>
        CHANGE_FILE_NAME//修改文件名
        , CHANGE_FILE_TYPE//修改文件格式
        , CHANGE_SIZE//修改图像大小
        , ADD_TEXT//添加文字
        , ADD_IMAGE//添加图像
        , ROTATE_FLIP//旋转/翻转
        , CHANGE_GRAY//灰度化
        , CHANGE_NOR//反相
    }

    /// <summary>
    /// 自动追加序号的样式
    /// </summary>
    public enum AutoTailType
    {
        /// <summary>
        /// Chooses how an appended sequence number is written, bare or inside brackets.
        /// </summary>
        NUM_WITH_NO_BRACKET//序号不带括号
        , NUM_WITH_BRACKET//序号带括号
    }

    /// <summary>
    /// 定义任务类型的名称
    /// </summary>
    public class TaskName
    {
        /// <summary>
        /// Display labels, one per TaskType member with a matching name; each task constructor
        /// copies its label into Name.
        /// </summary>
        public const string CHANGE_FILE_NAME = "修改文件名";
        public const string CHANGE_FILE_TYPE = "转换格式";
        public const string CHANGE_SIZE = "修改大小";
        public const string ADD_TEXT = "添加文字水印";
        public const string ADD_IMAGE = "添加图片水印";
        public const string ROTATE_FLIP = "旋转/翻转";
        public const string CHANGE_GRAY = "灰度/去色";
        public const string CHANGE_NOR = "反相/底片效果";
    }
    /// <summary>
    /// 定义任务类型的提示消息
    /// </summary>
    public class TaskToolTip
    {
        /// <summary>
        /// Tooltip texts, keyed by the same member names as TaskName and TaskType.
        /// </summary>
        public const string CHANGE_FILE_NAME = "修改图片的文件名";
        public const string CHANGE_FILE_TYPE = "转换图片的存储格式，JPG格式可压缩大小";
        public const string CHANGE_SIZE = "修改图片的尺寸，像素为单位";
        public const string ADD_TEXT = "在图片指定位置添加文字水印";
        public const string ADD_IMAGE = "在图片指定位置添加图像水印";
        public const string ROTATE_FLIP = "旋转或翻转图片";
        public const string CHANGE_GRAY = "将图片灰度化";
        public const string CHANGE_NOR = "将图片反相，类似底片效果";
    }
    
    /// <summary>
    /// 转换图片的格式
    /// </summary>
    public class TransFormat : Task
    {
        /// <summary>
        /// The JPEG encoder is looked up once per instance when the field is initialised. Only the
        /// Image-returning FormatImage overload passes it on.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo jpgCodec = ImageProcess.GetEncoder(ImageFormat.Jpeg);
        /// <summary>
        /// Starts at 100. The value is passed to ImageProcess unchanged; neither the property nor
        /// this class checks its range.
        /// </summary>
        private int jpgQuality = 100;
     
        public TransFormat()
        {
            this.Name = TaskName.CHANGE_FILE_TYPE;
            this.Type = TaskType.CHANGE_FILE_TYPE;
            this.Priority = PrioriyOne;
        }

        /// <summary>
        /// Target format name, passed through unchanged to ImageProcess.TransImageFormat.
        /// </summary>
        public String FileFormat           
        {
            get;set;
        }
        /// <summary>
        /// Expected to be one of the listed "N*N" strings. Any other value, including null, gives a
        /// 0×0 icon size.
        /// </summary>
        public String IcoSize
        {
            get;set;
        }
        public int JpgQuality
        {
            get { return jpgQuality; }
            set { jpgQuality = value; }
        }
        //图像处理
        public bool FormatImage(Image srcImg, string destFile)
        {
            // Turns IcoSize into a square pixel size, for example "48*48" gives 48×48. A C# switch
            // on a null string falls to default, so an unset IcoSize also yields 0×0.
            Size iconSize = new Size();          
            switch (IcoSize)
            {
                case "16*16":
                    iconSize.Width = 16;
                    iconSize.Height = 16;
                    break;
                case "32*32":
                    iconSize.Width = 32;
                    iconSize.Height = 32;
                    break;
                case "48*48":
                    iconSize.Width = 48;
                    iconSize.Height = 48;
                    break;
                case "64*64":
                    iconSize.Width = 64;
                    iconSize.Height = 64;
                    break;
                case "128*128":
                    iconSize.Width = 128;
                    iconSize.Height = 128;
                    break;
                default:
                    iconSize.Width = 0;
                    iconSize.Height = 0;
                    break;
            }
            // This overload writes the result to destFile and returns success as a bool. It passes
            // no encoder or JpgQuality, so any JPEG settings are left to ImageProcess.
            return ImageProcess.TransImageFormat(srcImg, destFile, FileFormat, iconSize.Width, iconSize.Height);
        }
        //直接处理
        public Image FormatImage(Image srcImg)
        {
            // The same IcoSize mapping as the file-writing overload. Both switches must list the
            // same sizes, or the two paths would convert the same setting differently.
            Size iconSize = new Size();
            switch (IcoSize)
            {
                case "16*16":
                    iconSize.Width = 16;
                    iconSize.Height = 16;
                    break;
                case "32*32":
                    iconSize.Width = 32;
                    iconSize.Height = 32;
                    break;
                case "48*48":
                    iconSize.Width = 48;
                    iconSize.Height = 48;
                    break;
                case "64*64":
                    iconSize.Width = 64;
                    iconSize.Height = 64;
                    break;
                case "128*128":
                    iconSize.Width = 128;
                    iconSize.Height = 128;
                    break;
                default:
                    iconSize.Width = 0;
                    iconSize.Height = 0;
                    break;
            }
            // Returns the converted image in memory instead of saving it, and supplies the cached
            // JPEG encoder and the current quality.
            return ImageProcess.TransImageFormat(srcImg, FileFormat, iconSize.Width, iconSize.Height, jpgCodec, jpgQuality);
        }            
    }

    /// <summary>
    /// 灰度化图像
    /// </summary>
    public class ChangeGray : Task
    {
        public ChangeGray()
        {
            this.Name = TaskName.CHANGE_GRAY;
            this.Type = TaskType.CHANGE_GRAY;
            this.Priority = PrioriyOne;
        }
        /// <summary>
        /// Returns whatever ImageProcess.SetGrayscaleUnsafe produces for the given image; this
        /// class adds no settings of its own.
        /// </summary>
        public Image SetGray(Image srcImage)
        {
            return ImageProcess.SetGrayscaleUnsafe(srcImage);
        }
    }
    /// <summary>
    /// 定义图像旋转类型：旋转
    /// </summary>
    public enum RotateType
    {
        /// <summary>
        /// Gives the UI sixteen separate choices. System.Drawing.RotateFlipType has only eight
        /// distinct values, because its Y and XY names alias X and None combinations. So a
        /// RotateType cannot be cast to it by number and must go through GetRotateFlipType.
        /// </summary>
        RotateNoneFlipNone//图像旋转0度，并水平或垂直翻转0次
        , Rotate90FlipNone //图像旋转90度，并水平或垂直翻转0次
        , Rotate180FlipNone //图像旋转180度，并水平或垂直翻转0次
        , Rotate270FlipNone //图像旋转270度，并水平或垂直翻转0次
        , RotateNoneFlipX //图像旋转0度，并绕 X 轴翻转1次
        , Rotate90FlipX //图像旋转90度，并绕 X 轴翻转1次
        , Rotate180FlipX //图像旋转180度，并绕 X 轴翻转1次
        , Rotate270FlipX //图像旋转270度，并绕 X 轴翻转1次
        , RotateNoneFlipY //图像旋转0度，并绕 Y 轴翻转1次
        , Rotate90FlipY //图像旋转90度，并绕 Y 轴翻转1次
        , Rotate180FlipY //图像旋转180度，并绕 Y 轴翻转1次
        , Rotate270FlipY //图像旋转270度，并绕 Y 轴翻转1次
        , RotateNoneFlipXY //图像旋转0度，并绕 X 轴和 Y 轴各翻转1次
        , Rotate90FlipXY //图像旋转90度，并绕 X 轴和 Y 轴各翻转1次
        , Rotate180FlipXY //图像旋转180度，并绕 X 轴和 Y 轴各翻转1次
        , Rotate270FlipXY//图像旋转270度，并绕 X 轴和 Y 轴各翻转1次
    }
    /// <summary>
    /// 旋转图像
    /// </summary>
    public class Rotate : Task
    {
        /// <summary>
        /// A new Rotate turns the image 90 degrees with no flip until RotateStyle is set.
        /// </summary>
        private RotateType rotateFlipType = RotateType.Rotate90FlipNone;
        public Rotate()
        {
            this.Name = TaskName.ROTATE_FLIP;
            this.Type = TaskType.ROTATE_FLIP;
            this.Priority = PrioriyOne;
        }
        public RotateType RotateStyle
        {
            get { return rotateFlipType; }
            set { rotateFlipType = value; }
        }
        /// <summary>
        /// Maps each of the sixteen choices to a library value with the same geometric result.
        /// Flipping about Y equals turning a further 180 degrees and flipping about X; flipping
        /// about both axes equals a 180-degree turn. For example, Rotate90FlipY becomes
        /// Rotate270FlipX, and Rotate180FlipXY becomes RotateNoneFlipNone, leaving the image
        /// unchanged.
        /// </summary>
        public static RotateFlipType GetRotateFlipType(RotateType rotateType)
        {
            System.Drawing.RotateFlipType rotateFlipType = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            try
            {
                switch (rotateType)
                {
                    case RotateType.RotateNoneFlipNone: rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                        break;                                                                             //图像旋转0度，并水平或垂直翻转0次
                    case RotateType.Rotate90FlipNone: rotateFlipType = RotateFlipType.Rotate90FlipNone;
                        break;
                    case RotateType.Rotate180FlipNone: rotateFlipType = RotateFlipType.Rotate180FlipNone;
                        break;
                    case RotateType.Rotate270FlipNone: rotateFlipType = RotateFlipType.Rotate270FlipNone;
                        break;
                    case RotateType.RotateNoneFlipX: rotateFlipType = RotateFlipType.RotateNoneFlipX;
                        break;
                    case RotateType.Rotate90FlipX: rotateFlipType = RotateFlipType.Rotate90FlipX;
                        break;
                    case RotateType.Rotate180FlipX: rotateFlipType = RotateFlipType.Rotate180FlipX;
                        break;
                    case RotateType.Rotate270FlipX: rotateFlipType = RotateFlipType.Rotate270FlipX;
                        break;
                    // From here on the targets differ from the case names on purpose. Each Y or XY
                    // choice is written as its equivalent rotation plus an X flip or no flip.
                    case RotateType.RotateNoneFlipY: rotateFlipType = RotateFlipType.Rotate180FlipX;
                           break;                                                                  //图像旋转0度，并绕 Y 轴翻转1次
                    case RotateType.Rotate90FlipY: rotateFlipType = RotateFlipType.Rotate270FlipX;
                        break;
                    case RotateType.Rotate180FlipY: rotateFlipType = RotateFlipType.RotateNoneFlipX;
                        break;
                    case RotateType.Rotate270FlipY: rotateFlipType = RotateFlipType.Rotate90FlipX;
                        break;
                    case RotateType.RotateNoneFlipXY: rotateFlipType = RotateFlipType.Rotate180FlipNone;
                        break;
                    case RotateType.Rotate90FlipXY: rotateFlipType = RotateFlipType.Rotate270FlipNone;
                        break;
                    case RotateType.Rotate180FlipXY: rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                        break;                                                                             //图像旋转0度，并绕 X 轴和 Y 轴各翻转1次
                    case RotateType.Rotate270FlipXY: rotateFlipType = RotateFlipType.Rotate90FlipNone;
                        break;
                    // Catches integers cast into RotateType that match no member, leaving the
                    // image unrotated.
                    default: rotateFlipType = RotateFlipType.RotateNoneFlipNone;
                        break;
                }
            }
            catch (Exception ex)
            {
                rotateFlipType = System.Drawing.RotateFlipType.RotateNoneFlipNone;
            }
            return rotateFlipType;
        }
        public Image RotateFlip(Image srcImage)
        {
            // Converts the stored style on every call, so changing RotateStyle between images
            // takes effect immediately.
            return ImageProcess.RotateFlip(srcImage, GetRotateFlipType(this.rotateFlipType));
        }
    }

    /// <summary>
    /// 文本添加位置的类型:绝对-相对
    /// </summary>
    public enum PositionType
    {
        ABSOLUTE//绝对坐标
        , RELATIVE//相对坐标
    }
    /// <summary>
    /// 相对位置的九宫格定位
    /// </summary>
    public enum NinePosition
    {
        TOP_LEFT // ┌
        , TOP_MIDDLE //┬
        , TOP_RIGHT //┐
        , MIDDLE_LEFT //├
        , CENTER //┼
        , MIDDLE_RIGHT //┤
        , BOTTOM_LEFT //└
        , BOTTOM_MIDDLE //┴
        , BOTTOM_RIGHT //┘ 
    }
    /// <summary>
    /// 采用文本来添图像加水印类
    /// </summary>
    public class InsertText : Task
    {
        /// <summary>
        /// In ABSOLUTE mode these are the text coordinates. In RELATIVE mode they are offsets added
        /// to the computed anchor point.
        /// </summary>
        private float xPosition;
        private float yPosition;
        /// <summary>
        /// Defaults to ABSOLUTE, the enum's first member, until set.
        /// </summary>
        private PositionType posType;
        private string text = "";
        private string fontName = "Times New Roman";
        private float fontSize = 10;
        /// <summary>
        /// Matched case-insensitively in AddText against bold, italic, underline and strikeout. Any
        /// other non-empty text gives a regular font.
        /// </summary>
        private String fontStyle = "";
        /// <summary>
        /// Start and end colours are both passed to ImageProcess.InsertText; both default to black.
        /// </summary>
        private Color colorBegin = Color.FromKnownColor(KnownColor.Black);
        private Color colorEnd = Color.FromKnownColor(KnownColor.Black);
        private NinePosition relativePos = NinePosition.CENTER;
        public InsertText()
        {
            this.Name = TaskName.ADD_TEXT;
            this.Type = TaskType.ADD_TEXT;
            this.Priority = PrioriyOne;
        }
        public String Text
        {
            get { return text; }
            set { text = value; }
        }
        public float XPosition
        {
            get { return xPosition; }
            set { xPosition = value; }
        }
        public float YPosition
        {
            get { return yPosition; }
            set { yPosition = value; }
        }
        // 字体和颜色
        public string FontName
        {
            get { return fontName; }
            set { fontName = value; }
        }
        public float FontSize
        {
            get { return fontSize; }
            set { fontSize = value; }
        }
        public String FontStyle
        {
            get { return fontStyle; }
            set { fontStyle = value; }
        }
        public Color ColorBegin
        {
            get { return colorBegin; }
            set { colorBegin = value; }
        }
        public Color ColorEnd
        {
            get { return colorEnd; }
            set { colorEnd = value; }
        }
        // 定位
        public PositionType PosType
        {
            get { return posType; }
            set { posType = value; }
        }
        public NinePosition RelativePos
        {
            get { return relativePos; }
            set { relativePos = value; }
        }
        // 返回值是水印后的图片
        public Image AddText(Image srcImage)
        {
            // Returns the marked image, or null if the position type is unknown or any step
            // throws. Callers must check for null.
            Image markedImage = null;
            try
            {
                switch (this.posType)
                {
                    case PositionType.ABSOLUTE:
                        // ABSOLUTE mode sends the stored coordinates and font settings to
                        // ImageProcess unchanged, without the fallbacks the RELATIVE branch
                        // applies.
                        markedImage = ImageProcess.InsertText(srcImage, text, xPosition, yPosition,
                            fontName, fontSize, fontStyle, colorBegin, colorEnd);
                        break;
                    case PositionType.RELATIVE:
                        float xpos = 0;
                        float ypos = 0;
                        SizeF dimension;
                        // The Graphics is opened on the source image only to measure the text, and
                        // is disposed before drawing. The actual drawing happens inside
                        // ImageProcess.InsertText.
                        Graphics g = Graphics.FromImage(srcImage);
                        // These fallbacks assign the fields themselves, so an empty font name or
                        // non-positive size stays replaced on later calls. They also change what
                        // ABSOLUTE mode will later pass on.
                        if (string.IsNullOrEmpty(fontName))
                        {
                            fontName = "Times New Roman";
                        }
                        if (fontSize <= 0)
                        {
                            fontSize = 10.0f;
                        }
                        Font myFont = new Font(fontName, fontSize); //绘制文本的字体对象
                        if (!string.IsNullOrEmpty(fontStyle))
                        {
                            // Only one style is applied; the match is against the whole string, so
                            // a combined value gives Regular. The first Font is disposed and
                            // rebuilt with that style.
                            System.Drawing.FontStyle TempstyleType = System.Drawing.FontStyle.Regular;
                            switch (fontStyle.ToLower())
                            {
                                case "bold":
                                    TempstyleType = System.Drawing.FontStyle.Bold;
                                    break;
                                case "italic":
                                    TempstyleType = System.Drawing.FontStyle.Italic;
                                    break;
                                case "underline":
                                    TempstyleType = System.Drawing.FontStyle.Underline;
                                    break;
                                case "strikeout":
                                    TempstyleType = System.Drawing.FontStyle.Strikeout;
                                    break;
                            }
                            myFont.Dispose();
                            myFont = new Font(fontName, fontSize, TempstyleType); //绘制文本的字体对象
                        }
                        g.TextRenderingHint = TextRenderingHint.AntiAlias;//高质量,抗锯齿
                        // Pixel units make the measured size comparable with srcImage.Width and
                        // Height, which the anchor maths subtracts it from.
                        g.PageUnit = GraphicsUnit.Pixel;
                        StringFormat sf = StringFormat.GenericTypographic;
                        // Trailing spaces are counted, so text ending in spaces is measured wider
                        // and right- or centre-anchored text shifts left accordingly.
                        sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;//测量后面的空格
                        dimension = g.MeasureString(text, myFont, PointF.Empty, sf);
                        myFont.Dispose();
                        g.Dispose();
                        // Anchors the text's top-left corner so its measured box touches the
                        // chosen edge or centre. Example: an 800×600 image with text measuring
                        // 200×40 gives (600, 560) for BOTTOM_RIGHT and (300, 280) for CENTER. Text
                        // larger than the image yields negative coordinates.
                        switch (relativePos)
                        {
                            case NinePosition.TOP_LEFT:
                                xpos = 0;
                                ypos = 0;
                                break;
                            case NinePosition.TOP_MIDDLE:
                                xpos = (srcImage.Width - dimension.Width) / 2;
                                ypos = 0;
                                break;
                            case NinePosition.TOP_RIGHT:
                                xpos = srcImage.Width - dimension.Width;
                                ypos = 0;
                                break;
                            case NinePosition.MIDDLE_LEFT:
                                xpos = 0;
                                ypos = (srcImage.Height - dimension.Height) / 2;
                                break;
                            case NinePosition.CENTER:
                                xpos = (srcImage.Width - dimension.Width) / 2;
                                ypos = (srcImage.Height - dimension.Height) / 2;
                                break;
                            case NinePosition.MIDDLE_RIGHT:
                                xpos = srcImage.Width - dimension.Width;
                                ypos = (srcImage.Height - dimension.Height) / 2;
                                break;
                            case NinePosition.BOTTOM_LEFT:
                                xpos = 0;
                                ypos = srcImage.Height - dimension.Height;
                                break;
                            case NinePosition.BOTTOM_MIDDLE:
                                xpos = (srcImage.Width - dimension.Width) / 2;
                                ypos = srcImage.Height - dimension.Height;
                                break;
                            case NinePosition.BOTTOM_RIGHT:
                                xpos = srcImage.Width - dimension.Width;
                                ypos = srcImage.Height - dimension.Height;
                                break;
                        }
                        // Adds the user offsets to the anchor. With BOTTOM_RIGHT and XPosition =
                        // -10, YPosition = -10, the 800×600 example draws at (590, 550).
                        markedImage = ImageProcess.InsertText(srcImage, text, xpos + xPosition, ypos + yPosition,
                            fontName, fontSize, fontStyle, colorBegin, colorEnd);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from font creation, measuring or drawing, is swallowed and
                // reported only as a null result.
                markedImage = null;
            }

            return markedImage;
        }
       
     
    }
    /// <summary>
    /// 反相图像
    /// </summary>
    public class ChangeNor : Task
    {
        public ChangeNor()
        {
            this.Name = TaskName.CHANGE_NOR;
            this.Type = TaskType.CHANGE_NOR;
            this.Priority = PrioriyOne;
        }
        /// <summary>
        /// Returns whatever ImageProcess.SetInvertUnsafe produces; like ChangeGray, this task has
        /// no options.
        /// </summary>
        public Image SetNor(Image srcImage)
        {
            return ImageProcess.SetInvertUnsafe(srcImage);
        }
        
    }
}
