using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.IO;

namespace IxdaVex
{
    /// <summary>
    /// General utilities.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Waits for the specified process idle.
        /// </summary>
        /// <param name="processName">Process name</param>
        /// <param name="idleLevel">Idle level in percent (%)</param>
        /// <param name="delayIdle">Sample rate in milliseconds</param>
        /// <param name="timeout">Timeout in milliseconds</param>
        /// <returns>Waited the specified process idle in time</returns>
        public static bool WaitForProcessIdle(string processName, int idleLevel, int delayIdle, int timeout)
        {
            return WaitForProcessIdle(processName, idleLevel, delayIdle, timeout, null);
        }

        /// <summary>
        /// Waits for the specified process idle.
        /// </summary>
        /// <param name="processName">Process name</param>
        /// <param name="idleLevel">Idle level in percent (%)</param>
        /// <param name="delayIdle">Sample rate in milliseconds</param>
        /// <param name="timeout">Timeout in milliseconds</param>
        /// <param name="fileName">wait for the file deleted of the completion</param>
        /// <returns>Waited the specified process idle in time</returns>
        public static bool WaitForProcessIdle(string processName, int idleLevel, int delayIdle, int timeout, string fileName)
        {
            // Deadline for both finding the process and reaching idle.
            var end = DateTime.Now + new TimeSpan(0, 0, 0, 0, timeout);

            // Throws instead of returning false when no process with the name shows up before the
            // deadline.
            while (Process.GetProcessesByName(processName).Length == 0)
            {
                Thread.Sleep(200);
                if (end < DateTime.Now)
                {
                    throw new TimeoutException("Cannot find " + processName);
                }
            }

            do
            {
                // When a file name is given, its deletion counts as completion, whatever the
                // processor use.
                if (!string.IsNullOrEmpty(fileName) && !File.Exists(fileName))
                {
                    return true;
                }

                // Sums processor time over all processes with the name, so several instances count
                // together.
                var cpu1 = ProcessorTime(processName);
                Thread.Sleep(500);
                var cpu2 = ProcessorTime(processName);

                // Using 500 msec time, comparing idle level
                if (idleLevel >= (cpu2 - cpu1).TotalMilliseconds / Environment.ProcessorCount * 100 / 500)
                {
                    // Waits out the rest of delayIdle so the second check covers the whole
                    // delayIdle interval.
                    if (500 < delayIdle)
                    {
                        // wait for until
                        Thread.Sleep(delayIdle - 500);
                        cpu2 = ProcessorTime(processName);
                    }

                    // Using delay-idle time (500 msec when shorter), comparing idle level
                    if (idleLevel >= (cpu2 - cpu1).TotalMilliseconds / Environment.ProcessorCount * 100 / Math.Max(500, delayIdle))
                    {
                        return true;
                    }
                }
            } while (end >= DateTime.Now);

            return false;
        }

        /// <summary>
        /// Get the amount of CPU time that the processes that has the specified process name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static TimeSpan ProcessorTime(string name)
        {
            return Process.GetProcessesByName(name).Aggregate(
                new TimeSpan(), (current, process) =>
                {
                    using (process)
                        return current + process.TotalProcessorTime;
                });
        }
    }
}
