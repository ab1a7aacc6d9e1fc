/*
 * Reads a parameter file named on the command line and converts the PDF it names to JPEG pages. It
 * writes the page count to count.txt in the output folder; on any failure it sets exit code 1 and
 * prints the exception.
 */
using System;
using System.IO;

namespace VelreLia
{
    internal class Program
    {
        #region exit code
        private enum ExitCode
        {
            Success = 0,
            Failed = 1
        }
        #endregion

        private static void Main()
        {
            try
            {
                Environment.ExitCode = (int)ExitCode.Success;//assume everything goes fine

                var s = Environment.CommandLine;
                // A quoted program path is skipped up to its closing quote plus one space: for
                // "a.exe" p.txt the inner IndexOf returns 5, so Substring(8) leaves p.txt.
                if('"' == s[0])
                    s = s.Substring(3 + s.Substring(1).IndexOf('"'));
                else
                {
                    var i = s.IndexOf(' ');
                    if (-1 != i)
                        s = s.Substring(i + 1);
                }
                var lines = File.ReadAllLines(s);

                Convert.ToInt32(lines[0].Substring(4));//an unused param
                var dpi = Convert.ToInt32(lines[1].Substring(4));
                var fileName = lines[2].Substring(4);
                var jpgFolder = lines[3].Substring(4);

                var pageCount = Pdf.ToJpg(fileName, dpi, jpgFolder);

                File.WriteAllText(Path.Combine(jpgFolder, "count.txt"), Convert.ToString(pageCount));
            }
            catch (Exception ex)
            {
                Environment.ExitCode = (int)ExitCode.Failed;

                Console.WriteLine(ex);
            }
        }
    }
}
