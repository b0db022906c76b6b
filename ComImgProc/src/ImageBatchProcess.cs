/*
 * Runs a list of image tasks over a list of image files on background threads, writes each result
 * into a destination folder and reports through events. Start hands off to TryToProcessImage on a
 * new thread, which raises Started, sorts the task list and launches a single worker that runs
 * ProcessImageList over the whole file list. For each file the worker picks an output name,
 * applies the tasks in sorted order to the loaded image, then saves it, or copies the source file
 * unchanged when renaming is the only task. An output file that already exists raises
 * HowToProcess, and the answer is kept in one shared object for later files of the same run. When
 * the worker ends, or the run cannot begin, stopEvent is set and Stoped is raised; Stop only asks
 * the worker to quit before its next file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;         
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace ComImgProc
{  
    /// <summary>
    /// 图片批处理
    /// 主要功能是：将一个图像文件列表按给定的任务列表在后台线程中依次处理
    /// </summary>
    public class ImageBatchProcess
    {   
        #region 必要参数

        /// <summary>
        /// 定义源文件列表
        /// </summary>
        private List<ImageFile> srcImgList;
        /// <summary>
        /// 定义任务队列
        /// </summary>
        private List<Task> srcTaskList;
        /// <summary>
        /// 处理后输出的目的文件夹
        /// </summary>
        private String destDir;

        #endregion

        #region 控制器

        /// <summary>
        /// 是否停止线程
        /// </summary>
        private bool isStop = false;
       
        #endregion

        #region 事件

        /// <summary>
        /// 处理开始，抛出图像总数
        /// </summary>
        public event EventHandler<CountEventArgs> Started;
        /// <summary>
        /// 处理结束，抛出空参数
        /// </summary>
        public event EventHandler Stoped;
        /// <summary>
        /// 处理一张图片后，就抛出事件，主要是发送图片的状态信息
        /// </summary>
        public event EventHandler<ProcessEventArgs> ProgressUpdated;
        /// <summary>
        /// 有副本存在时产生的询问事件
        /// </summary>
        public event EventHandler<HowToProcessEventArgs> HowToProcess;

        #endregion
 
        #region 属性

        /// <summary>
        /// 用户对同名文件的处理方式
        /// </summary>
        private HowToProcessEventArgs howToProcess = new HowToProcessEventArgs(ProcessMethod.NO_ACTION, "");
        /// <summary>
        /// 同名文件处理的同步锁
        /// </summary>
        private Object pMethodLock = new Object();
        /// <summary>
        /// 停止事件状态对象
        /// </summary>
        private System.Threading.ManualResetEvent stopEvent = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// 处理的线程数目，默认单线程处理
        /// </summary>
        private int pThreadCount = 1;
        /// <summary>
        /// 线程计数的同步锁
        /// </summary>
        private Object pThreadCountLock = new Object();


        /// <summary>
        /// 源文件列表
        /// </summary>
        public List<ImageFile> SrcImgList
        {
            // Held by reference and read on the worker thread during a run. A null list makes
            // TryToProcessImage fail before Started, so the caller gets only Stoped.
            set { srcImgList = value; }
            get { return srcImgList; }
        }
        /// <summary>
        /// 任务队列
        /// </summary>
        public List<Task> TaskList
        {
            // Held by reference, and a run sorts this same list in place, so the caller's list is
            // left in sorted order. A null list means no image is processed, but Stoped is still
            // raised from the worker's final block.
            set { srcTaskList = value; }
            get { return srcTaskList; }
        }
        /// <summary>
        /// 目的文件夹
        /// </summary>
        public String DestDir
        {
            // Output paths are built with Path.Combine(destDir, name), and the folder is not
            // created here. If it does not exist, each image's save or copy throws, and that image
            // is reported as a failed ProgressUpdated.
            set { destDir = value; }
            get { return destDir; }
        }

        /// <summary>
        /// The handler is copied to a local before the null check, so a handler removed on another
        /// thread between the check and the call cannot cause a NullReferenceException; the three
        /// methods below do the same. They are called from the batch's own threads, so subscribers
        /// run there, not on the thread that called Start.
        /// </summary>
        protected virtual void OnStarted(CountEventArgs e)
        {
            EventHandler<CountEventArgs> handler = Started;
            if (handler != null) handler(this, e);
        }
        protected virtual void OnStoped()
        {
            EventHandler handler = Stoped;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        protected virtual void OnProgressUpdated(ProcessEventArgs e)
        {
            EventHandler<ProcessEventArgs> handler = ProgressUpdated;
            if (handler != null) handler(this, e);
        }
        protected virtual void OnHowToProcess(HowToProcessEventArgs e)
        {
            EventHandler<HowToProcessEventArgs> handler = HowToProcess;
            if (handler != null) handler(this, e);
        }
        #endregion 

        #region 开始与结束
      
        /// <summary>
        /// 定义(后台)处理过程
        /// </summary>
        public void Start()
        {            
            // Method is reset to NO_ACTION so that a YES_TO_ALL or NO_TO_ALL answer from an
            // earlier run is not reused and the first conflict is asked again. Start returns at
            // once, and the thread is a background thread, which does not keep the process alive.
            try
            {
                //启动线程，异步开始处理图像
                howToProcess.Method = ProcessMethod.NO_ACTION;
                System.Threading.Thread subThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.TryToProcessImage));
                subThread.IsBackground = true;
                subThread.Start();
            }
            catch (Exception)
            {
            }
        }
        public void Stop()
        {
            try
            {
                // Only sets the flag. ProcessImageList checks it before each image, so the image
                // in progress is still finished and reported, and Stoped follows when the worker
                // leaves its loop.
                isStop = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 开始执行处理（确定任务队列，以单线程处理整个源文件列表，
        /// 启动线程开始处理图像）
        /// </summary>
        private void TryToProcessImage()
        {
            try
            {
                // stopEvent stays reset from here until the worker's final block, or the catch
                // below, sets it again.
                isStop = false;
                stopEvent.Reset();
                // Reading Count on a null list throws into the catch below, so Started is not
                // raised but Stoped is.
                OnStarted(new CountEventArgs(srcImgList.Count));
                // List.Sort uses Task's default comparison, and that order alone decides the order
                // in which tasks are applied to every image. A sort that throws is swallowed and
                // leaves the list as given.
                PreProcessTaskList(ref srcTaskList);
                // The count must equal the number of workers started, because the worker that
                // brings it to zero sets stopEvent and raises Stoped. Here one worker covers the
                // range 0 to srcImgList.Count.
                pThreadCount = 1;
                {
                    //启动当前线程
                    System.Threading.Thread subThread0 = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(this.StartSingleProcess));
                    subThread0.IsBackground = true;
                    subThread0.Start(new ProcessParam(srcImgList, srcTaskList, 0, srcImgList.Count));    
                }
            }
            catch (Exception)
            {
                //未能开始处理（如未设置源文件列表），也告知处理结束
                stopEvent.Set();
                // This also covers a failure to create or start the worker, so a caller waiting
                // for Stoped still receives it.
                OnStoped();
            }
        }
        /// <summary>
        /// try to stop the sub thread and tell main thread the sub thread is stoped
        /// </summary>
        private void TryToStop()
        {
            try
            {
                isStop = true;
                stopEvent.WaitOne(1 * 60 * 1000,false);
                OnStoped();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 其他操作

        /// <summary>
        /// 任务队列预处理：
        /// * 参与排序；
        /// </summary>
        /// <param name="taskList">源任务列表</param>
        private void PreProcessTaskList(ref List<Task> taskList)
        {
            try
            {
                taskList.Sort(); //根据Task的优先级进行排序
            }
            catch (Exception)
            {
            }
        }           
        /// <summary>
        /// 单线程处理时，启动线程的方法（id是0）
        /// </summary>
        private void StartSingleProcess(Object obj)
        {
            try
            {
                // Unpacks the ProcessParam built in TryToProcessImage and runs the worker loop on
                // this thread.
                ProcessParam p = (ProcessParam)obj;
                ProcessImageList(p.ImgList, p.TaskList, p.ImgStart, p.ImgCount);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 获得目的图像的文件名
        /// </summary>
        /// <param name="srcFileName">源文件名（不含路径）</param>
        /// <param name="fileType">目的文件类型</param>
        /// <param name="task">是否需要改变名称的任务</param>
        /// <returns></returns>
        private string GetDestFileName(string srcFileName, string fileType, ChangeFileName task)
        {
            string destName = null;
            string fileNameNoExt = "";
            string fileExt = "";
            try
            {
                //获取srcFileName的文件名和后缀名
                int pos = srcFileName.LastIndexOf('.');
                // The name is split at the last dot, so "a.b.jpg" gives the base "a.b" and the
                // extension "jpg". A name without a dot keeps the whole name and an empty
                // extension.
                if (pos != -1)
                {
                    fileNameNoExt = srcFileName.Substring(0, pos);
                    fileExt = srcFileName.Substring(pos + 1);
                }
                else
                {
                    fileNameNoExt = srcFileName;
                    fileExt = "";
                }
                //命名
                if (fileType == null && task != null)
                {
                    // This branch handles renaming only: the task's next name keeps the source
                    // extension. For example, Prefix "x", SplitChar "-" and BitNum 2 turn
                    // "pic0.jpg" into "x-01.jpg". The method is called once per image.
                    destName = task.GetNextNewName() + "." + fileExt;
                }
                else if (fileType != null && task == null)
                {
                    // This branch handles a format change only: the source base name gets the new
                    // extension, so "pic0.jpg" with "png" becomes "pic0.png".
                    destName = fileNameNoExt + "." + fileType;
                }
                else if (fileType != null && task != null)
                {
                    // With both a rename and a format change, the new name gets the target
                    // extension, for example "new_(1).png".
                    destName = task.GetNextNewName() + "." + fileType;
                }
                else
                {
                    // With neither task, the output keeps the source file name.
                    destName = srcFileName;
                }
            }
            catch (Exception)
            {
                // A null name makes Path.Combine in ProcessImageList throw, so the image is
                // reported as a failed ProgressUpdated.
                destName = null;
            }
            return destName;
        }
        /// <summary>
        /// 顺序处理给定范围内的图片（循环进行具体任务的操作）
        /// </summary>
        /// <param name="imgList">图片列表</param>
        /// <param name="taskList">任务列表</param>
        /// <param name="imgStart">起始图片位置</param>
        /// <param name="imgCount">需要处理的图片数量</param>
        private void ProcessImageList(List<ImageFile> imgList, List<Task> taskList, int imgStart, int imgCount)
        {
            // Both images are declared outside the loops so that the per-image finally, and the
            // outer finally, can dispose whichever one is still held when an exception leaves the
            // loop.
            Image  srcImage = null;//原始图像
            Image destImage = null;//输出图像
            try
            {
                Task task = null;
                string destFile = "";
                ChangeFileName changeFileName = null;
                String fileNewType = null;
                bool onlyCopy = false;
                // With either list null, no image is touched, but the final block still decrements
                // the thread count and raises Stoped.
                if (imgList != null && taskList != null)
                {
                    //预处理：修改文件名
                    for (int i = 0; i <taskList.Count; i++)
                    {
                        // If several rename tasks are listed, the last one found wins; the same
                        // holds for format tasks below.
                        if (taskList[i].Type == TaskType.CHANGE_FILE_NAME)
                        {
                            //同一线程实例的所有图像修改后的序号是连续的
                            changeFileName = ((ChangeFileName)taskList[i]).Clone();
                            // FirstNum is set on the clone, not on the task in the list, so
                            // numbering starts at imgStart + 1 on every run; with imgStart 0, the
                            // first image gets number 1.
                            changeFileName.FirstNum = imgStart + 1;
                        }
                        //修改文件名需要判断类型来设置目的文件名,必须得要放在任务之前
                        if (taskList[i].Type == TaskType.CHANGE_FILE_TYPE)
                        {                                
                            // Only the extension is taken here. The conversion of the image itself
                            // happens when this task's turn comes in the task loop.
                            fileNewType = ((TransFormat)taskList[i]).FileFormat;
                        }
                    }
                    try
                    {
                        // With renaming as the sole task, the source file is copied byte for byte
                        // instead of being re-encoded. The image is still loaded and copied into a
                        // Bitmap below, but only the file copy is written.
                        if (taskList.Count == 1 && taskList[0].Type == TaskType.CHANGE_FILE_NAME)
                        {
                            onlyCopy = true;
                        }
                        else
                        {
                            onlyCopy = false;
                        }
                    }
                    catch (Exception)
                    {
                        onlyCopy = false;
                    }

                    //批量处理图像
                    for (int s = 0; s < imgList.Count; s++)
                    {
                        // The flag is checked once per image, so Stop takes effect before the next
                        // file. Images left out this way get no ProgressUpdated.
                        if (isStop == true) break;
                        try
                        {
                            //获得图像的路径
                            srcImage = ImageProcess.FromFile(imgList[s].FullName);
                            // The output name is fixed before any task runs, so an image that
                            // fails during its tasks has already used its number.
                            destFile = Path.Combine(destDir, GetDestFileName(imgList[s].FileName, fileNewType, changeFileName));

                            //循环进行具体任务
                            for (int index = 0; index < taskList.Count; index++)
                            {
                                task = taskList[index];
                                // Each task receives the image returned by the previous one, so
                                // the sorted order matters. A halving resize before a 10×10
                                // watermark leaves the mark at full size on the smaller image.
                                switch (task.Type)
                                {
                                    case TaskType.CHANGE_FILE_NAME://修改文件名已经结束
                                        break;
                                    case TaskType.CHANGE_SIZE://修改大小
                                        ChangeSize changeSize = (ChangeSize)task;
                                        srcImage = changeSize.ResizeImage(srcImage);
                                        break;
                                    case TaskType.CHANGE_FILE_TYPE://转换格式
                                        TransFormat transTo = (TransFormat)task;
                                        srcImage = transTo.FormatImage(srcImage);
                                        break;
                                    case TaskType.ADD_IMAGE://添加图像水印
                                        InsertImage insertImg = (InsertImage)task;
                                        srcImage = insertImg.AddImage(srcImage);
                                        break;
                                    case TaskType.ADD_TEXT://添加文字
                                        InsertText insertText = (InsertText)task;
                                        srcImage = insertText.AddText(srcImage);
                                        break;
                                    case TaskType.CHANGE_GRAY://灰度
                                        ChangeGray setGray = (ChangeGray)task;
                                        srcImage = setGray.SetGray(srcImage);
                                        break;
                                    case TaskType.CHANGE_NOR: //反相
                                        ChangeNor setNor = (ChangeNor)task;
                                        srcImage = setNor.SetNor(srcImage);
                                        break;
                                    case TaskType.ROTATE_FLIP://旋转
                                        Rotate rotateImg = (Rotate)task;
                                        srcImage = rotateImg.RotateFlip(srcImage);
                                        break;
                                    // Task types not listed here leave the image as it is.
                                    default:
                                        break;
                                }

                            }
                            
                            // The copy is what gets saved, while the format is read from
                            // srcImage.RawFormat, because a Bitmap built from another image
                            // reports MemoryBmp as its own raw format. After a TransFormat task,
                            // it is the format of the image that task returned.
                            destImage = new Bitmap(srcImage); 
                            
                            //保存图像
                            if (File.Exists(destFile) == true)
                            {
                                // The lock and the shared howToProcess object keep conflict
                                // questions one at a time and carry one answer forward through the
                                // run. YES_TO_ALL and NO_TO_ALL are the only answers that stop
                                // further questions.
                                lock (pMethodLock)
                                {
                                    //提醒用户同名冲突
                                    howToProcess.Msg = "文件已存在，是否覆盖？\r\n" + destFile;
                                    // The question is asked again after NO_ACTION or an answer for
                                    // the current file only. The handler is expected to set
                                    // Method; if it leaves Method at NO_ACTION, or no handler is
                                    // attached, the file is not overwritten.
                                    switch (howToProcess.Method)
                                    {
                                        case ProcessMethod.NO_ACTION://用户未确定是否全部
                                            OnHowToProcess(howToProcess);
                                            break;
                                        case ProcessMethod.NO_TO_CURRENT://针对当前
                                            OnHowToProcess(howToProcess);
                                            break;
                                        case ProcessMethod.YES_TO_CURRENT://针对当前
                                            OnHowToProcess(howToProcess);
                                            break;
                                        case ProcessMethod.NO_TO_ALL://全部不是
                                            break;
                                    }
                                    // Example: with two existing files, answering YES_TO_CURRENT
                                    // asks twice and overwrites both, while YES_TO_ALL asks once
                                    // and overwrites the second file without asking.
                                    switch (howToProcess.Method)
                                    {
                                        case ProcessMethod.YES_TO_ALL:
                                        case ProcessMethod.YES_TO_CURRENT:
                                            if (onlyCopy == true)
                                            {
                                                // Copying a file onto itself is skipped, yet the
                                                // image is still reported as done.
                                                if (imgList[s].FullName != destFile)
                                                {
                                                    File.Copy(imgList[s].FullName, destFile, true);
                                                }
                                            }
                                            else
                                            {
                                                destImage.Save(destFile, srcImage.RawFormat);
                                            }
                                            OnProgressUpdated(new ProcessEventArgs(true, ""));
                                            break;
                                        case ProcessMethod.NO_ACTION:
                                        case ProcessMethod.NO_TO_CURRENT:
                                        case ProcessMethod.NO_TO_ALL:
                                            // A skipped file is reported as a failure, with the
                                            // existing path in the message.
                                            OnProgressUpdated(new ProcessEventArgs(false, "文件已存在，未覆盖：" + destFile));
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // No conflict, so the file is written the same way as a confirmed
                                // overwrite, without asking.
                                if (onlyCopy == true)
                                {
                                    if (imgList[s].FullName != destFile)
                                    {
                                        File.Copy(imgList[s].FullName, destFile, true);
                                    }
                                }
                                else
                                {
                                    destImage.Save(destFile, srcImage.RawFormat);
                                }
                                OnProgressUpdated(new ProcessEventArgs(true, ""));

                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in one image, such as a task that throws or a failed save
                            // or copy, becomes a failed ProgressUpdated with the exception
                            // message, and the loop goes on to the next image.
                            OnProgressUpdated(new ProcessEventArgs(false, e.Message));
                        }
                        finally
                        {
                            //每张图片处理后即释放，不等整批结束
                            if (srcImage != null) srcImage.Dispose();
                            if (destImage != null) destImage.Dispose();
                            // Clearing both references keeps the outer finally from disposing them
                            // a second time.
                            srcImage = destImage = null;
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // This disposes an image still held only when an exception escaped the loop;
                // normally both are already null here.
                if (srcImage != null)
                {
                    srcImage.Dispose();
                }
                srcImage = null;
                if (destImage != null)
                {
                    destImage.Dispose();
                }
                destImage = null;
                //END 一个线程处理完成（出错时也算）,统计多线程是否处理结束
                lock (pThreadCountLock)
                {
                    // This runs even when the worker failed. With the single worker, the count
                    // goes from 1 to 0, so Stoped is raised once per run, on this worker thread,
                    // right after stopEvent is set.
                    pThreadCount--;
                    if (pThreadCount == 0)
                    {
                        //所有线程结束
                        stopEvent.Set();
                        OnStoped();
                    }
                } 
            }
        }
        #endregion
    }
}
