/*
 * Appends one semicolon-separated task line to a file whose path comes from configuration,
 * retrying failed writes, and logs each attempt through a serialized logger.
 */
using System;
using System.IO;
using System.Threading;

using Services.MODEL;
using Services.PUBLIC;

namespace Services.DAL.Common
{
    [ClassFirstLoad(true)]
    public class Others
    {

        private static object objLock = new object();

        /// <summary>
        /// Every message gets the bracketed tag prepended, and the shared lock keeps concurrent
        /// callers from logging at once.
        /// </summary>
        private static Action<string> log = new Action<string>(txt =>
        {
            lock (objLock)
            {
                LogMethod.Log("[LorsaRexUploadFiles]" + txt);
            }
        });

        public static string LorsaRexUploadFiles(string Payer, string lstWb, string lstRt, string uType)
        {


            string uploadFile = CommonClass.GetConfigValue("LorsaRexUploadFile");

            FileStream fs = null;
            StreamWriter sw = null;
            string err = "";
            int x = 0;
            // The loop allows at most 10 attempts, waiting 3 seconds after each failure; success
            // sets x to 10 to stop it.
            while (x < 10)
            {
                try
                {
                    // Append mode creates a missing file, and FileShare.Read blocks other writers,
                    // so a concurrent writer fails here and retries.
                    fs = new FileStream(uploadFile, FileMode.Append, FileAccess.Write, FileShare.Read);
                    sw = new StreamWriter(fs);
                    // Arguments "A", "1", "2", "U" produce the line "A;1;2;U".
                    sw.WriteLine(Payer + ";" + lstWb + ";" + lstRt + ";" + uType);
                    log("写入任务：" + Payer + ";" + lstWb + ";" + lstRt + ";" + uType);
                    sw.Flush();
                    fs.Flush();
                    x = 10;
                    err = "";
                }
                catch (Exception ex)
                {
                    log("写入文件时发生错误：" + uploadFile + "  " + ex.Message);
                    err = ex.Message;
                    x++;
                    Thread.Sleep(3000);
                }
                finally
                {
                    // Closing on every attempt frees the file so the next retry can reopen it.
                    if (null != sw)
                    {
                        sw.Close();
                    }

                    if (null != fs)
                    {
                        fs.Close();
                    }
                }
            }
            // Returns an empty string once the line is written, else the last attempt's error.
            return err;
        }

        /// <summary>
        /// Blocks the calling thread for one second, then returns the local time.
        /// </summary>
        public DateTime DelayOneSecond()
        {
            Thread.Sleep(1000);
            return DateTime.Now;
        }
    }
}
