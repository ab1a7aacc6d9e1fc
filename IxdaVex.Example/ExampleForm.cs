using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IxdaVex.Example
{
    /// <summary>
    /// Shows the library working: a <see cref="Log"/> in a ListBox, its ErrorOccurred event and
    /// import-failed timer in the title, and <see cref="Utils.WaitForProcessIdle(string, int, int, int)"/>
    /// for the process named on the command line.
    /// </summary>
    internal class ExampleForm : Form
    {
        private readonly ListBox m_List = new ListBox { Dock = DockStyle.Fill };
        private readonly Timer m_TimerImportFailed = new Timer { Interval = 1000 };
        private readonly string m_ProcessName;

        private ExampleForm(string processName)
        {
            this.m_ProcessName = processName;
            this.Text = "IxdaVex example";
            this.Width = 640;
            this.Height = 320;
            this.Controls.Add(this.m_List);
            this.m_TimerImportFailed.Tick += (sender, e) =>
            {
                this.m_TimerImportFailed.Stop();
                this.Text += " | import-failed timer ticked";
            };
            this.Shown += this.OnShown;
        }

        private void OnShown(object sender, EventArgs e)
        {
            // Created on the UI thread, so the Log captures its synchronization context.
            var log = new Log(this.m_List, this.m_TimerImportFailed);
            log.ErrorOccurred += (s, error) => this.Text += " | error at " + error.When.ToString("HH:mm:ss");

            log.WriteCommand("import orders.csv");
            log.WriteSetting("dpi = 300");
            log.WriteLine(1, "reading rows");
            log.WriteLine(2, "row 12 has no date");
            log.WriteError("row 12 skipped\r\nrow 13 skipped");
            log.WriteImportError("import failed");

            if (string.IsNullOrEmpty(this.m_ProcessName))
                return;

            // Off the UI thread: the Log hands the line back to the UI thread.
            Task.Run(() =>
            {
                try
                {
                    var idle = Utils.WaitForProcessIdle(this.m_ProcessName, 5, 1000, 10000);
                    log.WriteLine(0, this.m_ProcessName + (idle ? " is idle" : " stayed busy"));
                }
                catch (TimeoutException ex)
                {
                    log.WriteErrorNoLog(ex.Message);
                }
            });
        }

        [STAThread]
        private static void Main(string[] args)
        {
            Application.Run(new ExampleForm(args.Length > 0 ? args[0] : null));
        }
    }
}
