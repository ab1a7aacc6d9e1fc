using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The built programs and stand-ins, copied beside the tests.
    /// </summary>
    internal static class Built
    {
        internal static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        internal static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// Starts a built exe as its users do, <c>mono EXE ARGS</c>, in the given folder.
        /// </summary>
        internal static Process Start(string exe, string arguments, string folder)
        {
            return Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = folder
            });
        }
    }
}
