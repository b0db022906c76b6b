using System;
using System.Collections.Generic;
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
        static List<ProcessEventArgs> RunBatch(ImageBatchProcess batch, Action<ImageBatchProcess> afterStart = null)
        {
            List<ProcessEventArgs> results = new List<ProcessEventArgs>();
            ManualResetEvent stoped = new ManualResetEvent(false);
            batch.ProgressUpdated += (s, e) => { lock (results) results.Add(e); };
            batch.Stoped += (s, e) => stoped.Set();
            batch.Start();
            if (afterStart != null) afterStart(batch);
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
            Assert.Equal(new[] { "pic_(001).jpg", "pic_(002).jpg", "pic_(003).jpg" }, Array.ConvertAll(Directory.GetFiles(dest), Path.GetFileName).OrderBy(n => n));
        }
    }
}
