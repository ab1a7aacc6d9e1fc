using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ElraTra_Restart
{
    class Program
    {
        public delegate bool WndEnumProc(IntPtr hWnd, IntPtr lParam);
        [DllImport("user32.dll")] static extern bool EnumWindows(WndEnumProc lpEnumFunc, IntPtr lParam);

        static void Main(string[] args)
        {
            Console.Write("Waiting for ElraTra to close .");
            while (true)
            {
                if(!IsElraTra())
                {
                    System.Threading.Thread.Sleep(1000);
                    break;
                }
                System.Threading.Thread.Sleep(1000);
                Console.Write(".");
            }
            Console.WriteLine();
            Console.WriteLine("Launching ElraTra");
            // Arguments are rejoined with single spaces; one that contains spaces is quoted so it
            // reaches the new process as one argument.
            var arguments = string.Join(" ", Array.ConvertAll(args, a => a.Contains(" ") ? "\"" + a + "\"" : a));
            // The executable path is resolved against the current working directory, not this
            // helper's own folder.
            var proc = new Process
            {
                StartInfo = new ProcessStartInfo(".\\ElraTra.exe", arguments)
                {
                    WindowStyle = ProcessWindowStyle.Normal
                }
            };
            proc.Start();
        }

        static bool IsElraTra()
        {
            WndEnumProc callback = null;
            bool found = false;
            foreach (var process in Process.GetProcessesByName("ElraTra"))
            {
                if (callback == null)
                {
                    // The callback marks found for every top-level window and ignores which
                    // process owns it, so the result is true whenever any process named ElraTra
                    // exists.
                    callback = (hWnd, lParam) =>
                    {
                        found = true;
                        return true;
                    };
                }
                EnumWindows(callback, IntPtr.Zero);
            }
            return found;
        }
    }
}
