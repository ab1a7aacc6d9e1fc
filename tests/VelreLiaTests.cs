/*
 * Runs the built VelreLia as a separate process, with a parameter file of num, dpi, pdf and out
 * lines. Each test then checks the exit code and the output folder: one JPEG per page, named by a
 * five-digit index, and count.txt holding the page count.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Tests
{
    public class VelreLiaTests
    {
        /// <summary>
        /// Each call writes its parameter file to a new folder but runs from the test folder, so
        /// the PDF path is given absolute. Stdout is read to the end before WaitForExit, so a full
        /// pipe cannot stall the child.
        /// </summary>
        private static int Run(string dpi, string pdf, string output)
        {
            var parameters = Path.Combine(Built.NewFolder(), "parameters.txt");
            File.WriteAllLines(parameters, new[] { "num=1", "dpi=" + dpi, "pdf=" + pdf, "out=" + output });
            var velreLia = Built.Start("VelreLia.exe", parameters, Built.Folder);
            velreLia.StandardOutput.ReadToEnd();
            velreLia.WaitForExit();
            return velreLia.ExitCode;
        }

        [Fact]
        public void WritesOneJpegPerPageAtTheDpiAndTheCount()
        {
            var output = Path.Combine(Built.NewFolder(), "jpg");

            Assert.Equal(0, Run("100", Path.Combine(Built.Folder, "two-pages.pdf"), output));

            Assert.Equal("2", File.ReadAllText(Path.Combine(output, "count.txt")));
            // Both pages are 144 x 72 pt with a black square in their top-left corner; the second
            // is turned a quarter clockwise, which takes the square to its top-right corner.
            using (var page = new Bitmap(Path.Combine(output, "00000.jpg")))
            {
                // At 100 dpi, a 144 x 72 pt page gives 144 / 72 * 100 = 200 by 72 / 72 * 100 = 100
                // pixels; the turned page swaps them to 100 by 200.
                Assert.Equal(new Size(200, 100), page.Size);
                // Brightness below 0.2 counts as the black square and above 0.8 as the white page,
                // because JPEG compression does not keep exact colours.
                Assert.True(page.GetPixel(10, 10).GetBrightness() < 0.2);
                Assert.True(page.GetPixel(190, 10).GetBrightness() > 0.8);
            }
            using (var rotated = new Bitmap(Path.Combine(output, "00001.jpg")))
            {
                Assert.Equal(new Size(100, 200), rotated.Size);
                Assert.True(rotated.GetPixel(90, 10).GetBrightness() < 0.2);
                Assert.True(rotated.GetPixel(10, 10).GetBrightness() > 0.8);
            }
        }

        [Fact]
        public void ReadsARelativeParameterFileWhenItsOwnPathIsQuoted()
        {
            // A program path that holds a space comes quoted on the command line.
            var folder = Directory.CreateDirectory(Path.Combine(Built.NewFolder(), "Velre Lia")).FullName;
            File.Copy(Path.Combine(Built.Folder, "VelreLia.exe"), Path.Combine(folder, "VelreLia.exe"));
            // The .so file goes beside the copied exe, as it sits in the test folder.
            File.Copy(Path.Combine(Built.Folder, "libPDFXCoreAPI.x86.so"), Path.Combine(folder, "libPDFXCoreAPI.x86.so"));
            File.WriteAllLines(Path.Combine(folder, "parameters.txt"),
                new[] { "num=1", "dpi=100", "pdf=" + Path.Combine(Built.Folder, "two-pages.pdf"), "out=jpg" });

            var velreLia = Built.Start(Path.Combine(folder, "VelreLia.exe"), "parameters.txt", folder);
            velreLia.StandardOutput.ReadToEnd();
            velreLia.WaitForExit();

            Assert.Equal(0, velreLia.ExitCode);
            // out=jpg is relative, so the output lands under the working folder given to Start.
            Assert.Equal("2", File.ReadAllText(Path.Combine(folder, "jpg", "count.txt")));
        }

        [Fact]
        public void FailsWithExitCodeOneOnANonNumericDpi()
        {
            var output = Path.Combine(Built.NewFolder(), "jpg");

            Assert.Equal(1, Run("high", Path.Combine(Built.Folder, "two-pages.pdf"), output));

            // A non-numeric dpi must fail with exit code 1 before count.txt is written.
            Assert.False(File.Exists(Path.Combine(output, "count.txt")));
        }

        [Fact]
        public void AnEmptyPdfPathCountsNoPages()
        {
            var output = Path.Combine(Built.NewFolder(), "jpg");

            Assert.Equal(0, Run("100", "", output));

            Assert.Equal("0", File.ReadAllText(Path.Combine(output, "count.txt")));
            // An empty pdf path still succeeds, writing a count of 0 and no JPEG files.
            Assert.Empty(Directory.GetFiles(output, "*.jpg"));
        }
    }
}
