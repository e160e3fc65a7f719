/*
 * Starts a program directly without the shell, in the given working directory, and returns at
 * once, releasing the Process handle without waiting for the program to exit.
 */
using System.Diagnostics;

namespace wp8svc
{
    internal static class Interop
    {
        //启动程序，不等待其结束
        public static void CreateProcess(string app, string workingDirectory)
        {
            ProcessStartInfo info = new ProcessStartInfo(app);
            info.UseShellExecute = false;
            info.WorkingDirectory = workingDirectory;
            Process.Start(info).Dispose();
        }
    }
}
