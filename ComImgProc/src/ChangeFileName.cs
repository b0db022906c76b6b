/*
 * Builds a sequence of file names from a prefix, a separator and a zero-padded counter, and
 * renames or copies files on disk. GetNextNewName forms each name from firstNum + usedCount and
 * advances usedCount only when it actually produces a name. ResetUsedCount restarts the sequence
 * on the same instance, and Clone copies every setting into a fresh instance whose counter starts
 * at zero, so copies number independently. Rename does the file operation itself and reports the
 * outcome as a bool rather than throwing.
 */
using System;

namespace ComImgProc
{
    /// <summary>
    /// 修改文件名的任务类
    /// </summary>
    public class ChangeFileName : Task
    {
        /// <summary>
        /// Count of names handed out since the last reset; it is added to firstNum to give the
        /// number for the next name.
        /// </summary>
        private int usedCount;
        private int firstNum = 0;
        private int totalCount;
        /// <summary>
        /// Minimum digit count used in the "d" format string; 1 means no zero padding, and numbers
        /// longer than this are never truncated.
        /// </summary>
        private int bitNum = 1;

        /// <summary>
        /// ChangeFileName默认构造函数
        /// </summary>
        public ChangeFileName()
        {
            // 基类成员的设置
            Name = "修改文件名";
            Type = TaskType.CHANGE_FILE_NAME;
            Priority = PrioriyTwo;
        }

        /// <summary>
        /// 修改文件名后，文件名末尾的数字（起步数字）
        /// </summary>
        public int FirstNum
        {
            get { return firstNum; }
            set { firstNum = value; }
        }
        /// <summary>
        /// 文件总数
        /// </summary>
        public int TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                totalCount = value;
            }
        }
        /// <summary>
        /// 更改文件名，文件名末尾数字的位数
        /// </summary>
        public int BitNum
        {
            get
            {
                return bitNum;
            }
            set
            {
                bitNum = value;
            }
        }
        /// <summary>
        /// 更改文件名前缀
        /// </summary>
        public string Prefix { get; set; }
        /// <summary>
        /// 分隔符
        /// </summary>
        public string SplitChar { get; set; }

        /// <summary>
        /// 文件名自动修改的方式（括号方式、非方式）
        /// </summary>
        public AutoTailType AutoTail { get; set; }

        /// <summary>
        /// 重置已命名的数量
        /// </summary>
        public void ResetUsedCount()
        {
            this.usedCount = 0;
        }
        /// <summary>
        /// 格式化下一个文件名
        /// </summary>
        /// <returns>文件名</returns>
        public string GetNextNewName()
        {
            string name = null;
            try
            {
                switch (AutoTail)
                {
                    case AutoTailType.NUM_WITH_BRACKET:
                        // Example: Prefix "img", SplitChar "_", firstNum 5, usedCount 2, bitNum 3
                        // gives "img_(007)". A null Prefix or SplitChar simply contributes nothing
                        // to the concatenation.
                        name = Prefix + SplitChar + "(" + (firstNum + usedCount).ToString("d" + bitNum) + ")";
                        // The counter moves only after formatting succeeds, so a failed format
                        // does not skip a number.
                        usedCount++;
                        break;
                    case AutoTailType.NUM_WITH_NO_BRACKET:
                        name = Prefix + SplitChar + (firstNum + usedCount).ToString("d" + bitNum);
                        usedCount++;
                        break;
                    // Any other AutoTail value yields null and leaves the counter where it was.
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // A format string the framework rejects (for example from a negative bitNum) lands
                // here, and the caller gets null.
                name = null;
            }
            return name;
        }

        /// <summary>
        /// 深拷贝，确保操作是对象独立的
        /// </summary>
        /// <returns>task,深拷贝的对象</returns>
        public ChangeFileName Clone()
        {
            ChangeFileName task = null;
            try
            {
                task = new ChangeFileName();
                task.Prefix = this.Prefix;
                task.SplitChar = this.SplitChar;
                task.AutoTail = this.AutoTail;
                task.FirstNum = this.FirstNum;
                task.TotalCount = this.TotalCount;
                task.BitNum = this.BitNum;
                // The copy starts numbering at FirstNum no matter how many names this instance has
                // already produced.
                task.ResetUsedCount();
            }
            catch (Exception ex)
            {
                task = null;
            }
            return task;
        }

        /// <summary>
        /// 文件重命名方法
        /// </summary>
        /// <param name="srcFile">原始的文件名</param>
        /// <param name="destFile">目标文件名</param>
        /// <param name="isCopy">是否复制</param>
        /// <returns>返回成功还是失败</returns>
        public bool Rename(string srcFile, string destFile, bool isCopy)
        {
            bool result = false;
            try
            {
                // A missing source gives false without touching destFile.
                if (System.IO.File.Exists(srcFile))
                {
                    if (isCopy)
                    {
                        // The two-argument File.Copy does not overwrite, so an existing destFile
                        // throws and the method returns false.
                        System.IO.File.Copy(srcFile, destFile);
                    }
                    else
                    {
                        System.IO.File.Move(srcFile, destFile);
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Every IO failure (existing target, access denied, bad path) collapses into
                // false, with no detail kept.
                result = false;
            }
            return result;
        }
    }
}
