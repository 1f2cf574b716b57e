using System.Threading;

namespace Services.PUBLIC
{
    public static class ThreadMethod
    {
        public static void ThreadStart(ThreadStart start, bool isBackground)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = isBackground;
            thread.Start();
        }
    }
}
