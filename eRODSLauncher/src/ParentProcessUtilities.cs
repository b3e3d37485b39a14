/*
 * Finds the process that started the current one. On Linux it reads /proc/self/stat. Elsewhere it
 * asks ntdll's NtQueryInformationProcess for the process's basic information and opens the process
 * whose id that gives as the parent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace eRODSLauncher
{
    /// <summary>
    /// Finds the process that started this one.
    /// </summary>
    public static class ParentProcessUtilities
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

        public static Process GetParentProcess()
        {
            if (File.Exists("/proc/self/stat"))
            {
                // Linux: the fourth field of /proc/self/stat, after the command name in parentheses.
                string stat = File.ReadAllText("/proc/self/stat");
                // For a stat of "1234 (my app) S 1200 ...", the text after the last ')' and its
                // following space is "S 1200 ...", and its second space-separated field, 1200, is
                // the parent id; searching for the last ')' keeps a command name that holds ')'
                // from shifting the fields.
                return Process.GetProcessById(int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]));
            }
            var info = new ProcessBasicInformation();
            int status = NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref info, Marshal.SizeOf(info), out _);
            if (status != 0)
                throw new InvalidOperationException($"NtQueryInformationProcess failed with status {status}");
            return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
        }
    }
}
