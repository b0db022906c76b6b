/*
 * 示例：用ComImgProc批处理一个文件夹里的图片
 * mono ImgBatch.exe SRC_DIR DEST_DIR
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using ComImgProc;

namespace ImgBatch
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("usage: mono ImgBatch.exe SRC_DIR DEST_DIR");
                return 1;
            }

            // 源文件列表：不是图片的文件跳过
            List<ImageFile> images = new List<ImageFile>();
            foreach (string file in Directory.GetFiles(args[0]))
            {
                // GetImageFile returns null for files it cannot treat as images; those are printed
                // and left out of the batch.
                ImageFile img = ImageProcess.GetImageFile(file);
                if (img == null)
                {
                    Console.WriteLine("skipped, not an image: " + file);
                }
                else
                {
                    images.Add(img);
                }
            }
            // The output folder is created before the run because the batch writes into it without
            // creating it.
            Directory.CreateDirectory(args[1]);

            // The tasks may be listed in any order, since Start sorts them by Task's ordering.
            // With Prefix "img", SplitChar "_" and three-digit bracketed numbers, outputs are
            // named like img_(001) and keep the source extension.
            ImageBatchProcess batch = new ImageBatchProcess
            {
                SrcImgList = images,
                TaskList = new List<Task>
                {
                    new ChangeSize { IsUsePercent = true, WidthPercent = 0.5f, HeightPercent = 0.5f },
                    new InsertText { Text = "ImgBatch", FontSize = 12, ColorBegin = Color.White, ColorEnd = Color.Yellow, PosType = PositionType.RELATIVE, RelativePos = NinePosition.BOTTOM_RIGHT },
                    new ChangeGray(),
                    new ChangeFileName { Prefix = "img", SplitChar = "_", AutoTail = AutoTailType.NUM_WITH_BRACKET, BitNum = 3 },
                },
                DestDir = args[1]
            };

            int succeeded = 0;
            ManualResetEvent stoped = new ManualResetEvent(false);
            batch.Started += (s, e) => Console.WriteLine("images: " + e.Total);
            batch.ProgressUpdated += (s, e) =>
            {
                // Runs on the batch's worker thread. The counter is read only after Stoped, which
                // the same worker raises after its last progress event.
                if (e.IsOk) succeeded++;
                Console.WriteLine(e.IsOk ? "ok" : "failed: " + e.Msg);
            };
            // 同名文件：y 覆盖这一个，a 全部覆盖，n 跳过这一个，其他 全部跳过
            batch.HowToProcess += (s, e) =>
            {
                // Also runs on the worker thread, which waits here for the typed answer while
                // holding the batch's conflict lock.
                Console.Write(e.Msg.Replace("\r\n", " ") + " [y/a/n/other: skip all] ");
                switch (Console.ReadLine())
                {
                    case "y": e.Method = ProcessMethod.YES_TO_CURRENT; break;
                    case "a": e.Method = ProcessMethod.YES_TO_ALL; break;
                    case "n": e.Method = ProcessMethod.NO_TO_CURRENT; break;
                    default: e.Method = ProcessMethod.NO_TO_ALL; break;
                }
            };
            batch.Stoped += (s, e) => stoped.Set();

            batch.Start();
            // Start returns at once and the batch uses background threads, so Main must wait for
            // Stoped or the process could exit mid-batch.
            stoped.WaitOne();
            Console.WriteLine("succeeded: " + succeeded);
            return 0;
        }
    }
}
