using System;
using System.Diagnostics;

namespace Services.PUBLIC
{
    public static class LogMethod
    {
        /// <summary>
        /// 写日志到 Trace 的监听器（在 App.config 的 system.diagnostics 中配置）
        /// </summary>
        public static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString(DateTimeMethod.LongFormat) + " " + message);
        }
    }
}
