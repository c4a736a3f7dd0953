// Stand-in for the console's Thread.SetProcessorAffinity, which pins a thread to one of its
// hardware threads. Here the operating system's scheduler places threads, so the call does
// nothing.
namespace System.Threading
{
    public static class ThreadAffinity
    {
        public static void SetProcessorAffinity(this Thread thread, int[] hardwareThreads)
        {
        }
    }
}
