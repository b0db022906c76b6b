/*
 * xUnit tests that run ImageBatchProcess end to end on small generated JPEG files in fresh
 * folders, then check the files written and the events raised. RunBatch attaches to
 * ProgressUpdated and Stoped, starts the batch and waits up to 30 seconds, so each test sees the
 * outcome of one finished run. MakeImages writes the files through TestImages and wraps each with
 * ImageProcess.GetImageFile.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using ComImgProc;
using Xunit;

namespace Tests
{
    public class BatchTests
    {
        /// <summary>
        /// 运行一次批处理，等待Stoped，返回每张图片的结果
        /// </summary>
        static List<ProcessEventArgs> RunBatch(ImageBatchProcess batch)
        {
            List<ProcessEventArgs> results = new List<ProcessEventArgs>();
            ManualResetEvent stoped = new ManualResetEvent(false);
            // Progress arrives on the batch's worker thread, hence the lock. Stoped follows the
            // last progress event, so results is complete once the wait returns.
            batch.ProgressUpdated += (s, e) => { lock (results) results.Add(e); };
            batch.Stoped += (s, e) => stoped.Set();
            batch.Start();
            Assert.True(stoped.WaitOne(30000), "Stoped was not raised");
            return results;
        }

        static List<ImageFile> MakeImages(string dir, int count)
        {
            List<ImageFile> list = new List<ImageFile>();
            for (int i = 0; i < count; i++)
            {
                list.Add(ImageProcess.GetImageFile(TestImages.Save(dir, "pic" + i + ".jpg", ImageFormat.Jpeg)));
            }
            return list;
        }

        [Fact]
        public void OutputLandsInsideDestDir()
        {
            string dest = TestImages.NewDir();
            ImageBatchProcess batch = new ImageBatchProcess
            {
                SrcImgList = MakeImages(TestImages.NewDir(), 3),
                TaskList = new List<Task> { new ChangeGray(), new ChangeFileName { Prefix = "pic_", AutoTail = AutoTailType.NUM_WITH_BRACKET, BitNum = 3 } },
                DestDir = dest
            };
            List<ProcessEventArgs> results = RunBatch(batch);

            Assert.Equal(3, results.FindAll(r => r.IsOk).Count);
            // Numbers run 1 to 3, padded to three digits by BitNum 3. The extension stays .jpg
            // because no format task is given.
            Assert.Equal(new[] { "pic_(001).jpg", "pic_(002).jpg", "pic_(003).jpg" }, Directory.GetFiles(dest).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void TasksRunInPriorityOrderAndNonImageFails()
        {
            string srcDir = TestImages.NewDir(), dest = TestImages.NewDir();
            List<ImageFile> images = MakeImages(srcDir, 2);
            string bad = Path.Combine(srcDir, "bad.jpg");
            File.WriteAllText(bad, "no image");
            // The non-image goes in the middle, so the expected results read success, failure,
            // success.
            images.Insert(1, new ImageFile { FileName = "bad.jpg", FullName = bad });
            Image mark = TestImages.Solid(10, 10, Color.Lime);
            // 按优先级倒序给出：先缩小一半，再在左上角加10×10的水印，转成png，最后改名
            ImageBatchProcess batch = new ImageBatchProcess
            {
                SrcImgList = images,
                TaskList = new List<Task>
                {
                    new ChangeFileName { Prefix = "new", SplitChar = "_", AutoTail = AutoTailType.NUM_WITH_BRACKET },
                    new TransFormat { FileFormat = "png" },
                    new InsertImage { DestImage = mark, DestWidth = 10, DestHeight = 10 },
                    new ChangeSize { IsUsePercent = true, WidthPercent = 0.5f, HeightPercent = 0.5f },
                },
                DestDir = dest
            };
            int total = 0;
            batch.Started += (s, e) => total = e.Total;
            List<ProcessEventArgs> results = RunBatch(batch);

            // Started counts all three files, the bad one included.
            Assert.Equal(3, total);
            Assert.Equal(new[] { true, false, true }, results.Select(r => r.IsOk));
            Assert.NotEmpty(results[1].Msg);
            // The failed middle image still used number 2, because the output name is chosen
            // before the tasks run.
            Assert.Equal(new[] { "new_(1).png", "new_(3).png" }, Directory.GetFiles(dest).Select(Path.GetFileName).OrderBy(n => n));
            Image img = ImageProcess.FromFile(Path.Combine(dest, "new_(1).png"));
            // The file is really encoded as PNG, not only given a .png name.
            Assert.Equal(ImageFormat.Png, img.RawFormat);
            // The resize runs first, halving the source to 20×10, and the 10×10 mark then covers
            // its top-left corner. So pixel (9,9) is the mark, while (15,5) is still the fill
            // colour.
            Assert.Equal(new Size(20, 10), img.Size);
            Assert.True(TestImages.Near(Color.Lime, TestImages.Pixel(img, 9, 9)));
            Assert.True(TestImages.Near(TestImages.Fill, TestImages.Pixel(img, 15, 5)));
        }

        [Fact]
        public void RenameOnlyCopiesFileAsItIs()
        {
            string dest = TestImages.NewDir();
            List<ImageFile> images = MakeImages(TestImages.NewDir(), 1);
            ImageBatchProcess batch = new ImageBatchProcess
            {
                SrcImgList = images,
                TaskList = new List<Task> { new ChangeFileName { Prefix = "x", SplitChar = "-", BitNum = 2 } },
                DestDir = dest
            };
            Assert.True(RunBatch(batch).Single().IsOk);
            // With renaming alone, the file is copied byte for byte. BitNum 2 with the default
            // AutoTail gives the name x-01.jpg.
            Assert.Equal(File.ReadAllBytes(images[0].FullName), File.ReadAllBytes(Path.Combine(dest, "x-01.jpg")));
        }

        [Theory]
        [InlineData(ProcessMethod.YES_TO_CURRENT, 2, true)]
        [InlineData(ProcessMethod.YES_TO_ALL, 1, true)]
        [InlineData(ProcessMethod.NO_TO_CURRENT, 2, false)]
        [InlineData(ProcessMethod.NO_TO_ALL, 1, false)]
        public void ExistingFileAsksHowToProcess(ProcessMethod answer, int asks, bool overwritten)
        {
            string dest = TestImages.NewDir();
            // Both output names exist in advance because ChangeNor alone keeps the source names.
            File.WriteAllText(Path.Combine(dest, "pic0.jpg"), "old");
            File.WriteAllText(Path.Combine(dest, "pic1.jpg"), "old");
            ImageBatchProcess batch = new ImageBatchProcess { SrcImgList = MakeImages(TestImages.NewDir(), 2), TaskList = new List<Task> { new ChangeNor() }, DestDir = dest };
            int asked = 0;
            // Questions come in image order, so the first names pic0.jpg and the second names
            // pic1.jpg.
            batch.HowToProcess += (s, e) => { asked++; Assert.Contains("pic" + (asked - 1) + ".jpg", e.Msg); e.Method = answer; };
            List<ProcessEventArgs> results = RunBatch(batch);

            // Answers for the current file are asked once per file; answers for all files are
            // asked once and reused for the second file.
            Assert.Equal(asks, asked);
            Assert.Equal(overwritten ? 2 : 0, results.Count(r => r.IsOk));
            foreach (string file in Directory.GetFiles(dest))
            {
                // Each output either still holds "old" or was replaced by an image, depending on
                // the answer.
                Assert.Equal(overwritten, File.ReadAllText(file) != "old");
            }
        }

        [Fact]
        public void StopEndsBatchEarly()
        {
            ImageBatchProcess batch = new ImageBatchProcess { SrcImgList = MakeImages(TestImages.NewDir(), 5), TaskList = new List<Task> { new ChangeGray() }, DestDir = TestImages.NewDir() };
            // Stop from the first progress event is seen before the second image, so exactly one
            // image is processed and one file written.
            batch.ProgressUpdated += (s, e) => batch.Stop();
            Assert.Single(RunBatch(batch));
            Assert.Single(Directory.GetFiles(batch.DestDir));
        }
    }
}
