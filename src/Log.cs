/*
 * Appends one line of text to a daily file under Program.PATH\Log, named by the current date in
 * yyyyMMdd form followed by Log or Error and .txt, so WriteLog and WriteError write to separate
 * files. The directory is created when absent, and any failure is swallowed and reported as false.
 */
using System;
using System.IO;
namespace TCPUDP {
    /// <summary>
    /// 用于保存Log和错误记录，包括无法处理的异常
    /// </summary>
    internal class Log {
        /// <summary>
        /// 写入log
        /// </summary>
        /// <param name="log"></param>
        /// <returns></returns>
        internal static bool WriteLog(string log) {
            return write(log, "Log");
        }

        /// <summary>
        /// 写入Error
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal static bool WriteError(string error) {
            return write(error, "Error");
        }

        /// <summary>
        /// 写入log
        /// </summary>
        /// <param name="text">要写入的文本</param>
        /// <param name="writeType">Log|Error</param>
        /// <returns></returns>
        private static bool write(string text, string writeType) {
            StreamWriter sw = null;
            try {
                string path = Program.PATH + @"\Log";
                if (!Directory.Exists(path)) {
                    Directory.CreateDirectory(path);
                }
                // E.g. writeType "Error" gives eight date digits followed by "Error.txt".
                path = path + @"\" + DateTime.Now.ToString("yyyyMMdd") + writeType + ".txt";
                if (File.Exists(path)) {
                    sw = File.AppendText(path);
                }
                else {
                    sw = File.CreateText(path);
                }
                sw.WriteLine(text);
                return true;
            }
            catch {
                return false;
            }
            finally {
                // The writer is closed even after a failed WriteLine; when opening failed, sw is
                // still null.
                if (sw != null) {
                    sw.Close();
                }
            }
        }
    }
}
