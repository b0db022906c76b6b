/*
 * Writes error messages to a text log beside the running program (SysError.log in the
 * application's base folder), one line per message: the time, then the message. Its callers are
 * catch blocks, so it never throws.
 */
using System;
using System.IO;

namespace Common
{
    public class SysError
    {
        /// <summary>
        /// 写错误日志
        /// </summary>
        /// <param name="time">出错时间</param>
        /// <param name="msg">错误信息</param>
        public static void WriteErrorMsg(DateTime time, string msg)
        {
            try
            {
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SysError.log");
                lock (typeof(SysError))
                {
                    File.AppendAllText(file, time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
