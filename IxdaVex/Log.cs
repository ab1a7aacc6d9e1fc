using System;
using System.Windows.Forms;
using System.Threading;

namespace IxdaVex
{
    /// <summary>
    /// Information of error which is occurred in an application.
    /// </summary>
    public class ErrorOccurredEventArgs : EventArgs
    {
        /// <summary>
        /// The date time that error is occurred.
        /// </summary>
        public readonly DateTime When;

        /// <summary>
        /// Error text.
        /// </summary>
        public readonly string Error;

        /// <summary>
        /// A constructor of the <see cref="ErrorOccurredEventArgs"/>.
        /// </summary>
        /// <param name="when">The date time that error is occurred.</param>
        /// <param name="error">Error text.</param>
        internal ErrorOccurredEventArgs(DateTime when, string error)
        {
            // Fields are readonly so listeners cannot change the details after the event is
            // raised.
            this.When = when;
            this.Error = error;
        }
    }

    /// <summary>
    /// A log controller.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Captured in the constructor, so the Log must be created on the UI thread for Send to run
        /// list and timer updates there.
        /// </summary>
        private readonly SynchronizationContext m_SynchronizationContext;
        private readonly ListBox m_List;
        private readonly System.Windows.Forms.Timer m_TimerImportFailed;

        /// <summary>
        /// The event handler raised when error is occurred.
        /// </summary>
        /// <param name="sender">The class issue the event.</param>
        /// <param name="e">Information of error.</param>
        public delegate void ErrorOccurredEventHandler(object sender, ErrorOccurredEventArgs e);

        /// <summary>
        /// The event raised when error is occurred.
        /// </summary>
        public event ErrorOccurredEventHandler ErrorOccurred;

        /// <summary>
        /// Initialize new instance of the <see cref="Log"/>.
        /// </summary>
        /// <param name="list">The <see cref="ListBox"/> the log is shown.</param>
        /// <param name="timerImportFailed">The <see cref="Timer"/> to notify failed timer.</param>
        public Log(ListBox list, System.Windows.Forms.Timer timerImportFailed)
        {
            // Every later list or timer update goes through this context, whichever thread calls
            // Write.
            this.m_SynchronizationContext = SynchronizationContext.Current;
            this.m_List = list;
            this.m_TimerImportFailed = timerImportFailed;
        }

        /// <summary>
        /// Writes error log.
        /// </summary>
        /// <param name="text">Error text</param>
        public void WriteError(string text)
        {
            // The time comes from Write, so listeners get the same time shown in the list, even if
            // a repeated text was not added.
            var when = this.WriteErrorNoLog(text);
            this.OnErrorOccurred(this, new ErrorOccurredEventArgs(when, text));
        }

        /// <summary>
        /// Writes error log.
        /// </summary>
        /// <param name="text">Error text</param>
        public DateTime WriteErrorNoLog(string text)
        {
            // Uses the same "? " marker as WriteError but does not raise ErrorOccurred.
            return this.Write("? ", text);
        }

        /// <summary>
        /// Writes error log and notifies failed import.
        /// </summary>
        /// <param name="text">Error text</param>
        public void WriteImportError(string text)
        {
            var when = this.Write("? ", text);

            // A null timer is allowed; the error is then only logged and reported.
            if (this.m_TimerImportFailed != null)
            {
                // Send blocks until the UI thread has started the timer, so the timer is running
                // before listeners are told.
                this.m_SynchronizationContext.Send(
                    e =>
                    {
                        this.m_TimerImportFailed.Start();
                    }, null);
            }

            this.OnErrorOccurred(this, new ErrorOccurredEventArgs(when, text));
        }


        /// <summary>
        /// Raisees the <see cref="ErrorOccurred"/> event.
        /// </summary>
        /// <param name="sender">The instance of this class</param>
        /// <param name="e">The paremeters</param>
        protected void OnErrorOccurred(object sender, ErrorOccurredEventArgs e)
        {
            // Handlers run on the calling thread, not through the synchronization context.
            if (this.ErrorOccurred != null)
            {
                this.ErrorOccurred(sender, e);
            }
        }

        /// <summary>
        /// Writes command log.
        /// </summary>
        /// <param name="text">Command text</param>
        public void WriteCommand(string text)
        {
            this.Write("> ", text);
        }

        /// <summary>
        /// Writes setting log.
        /// </summary>
        /// <param name="text">Setting text</param>
        public void WriteSetting(string text)
        {
            this.Write("( ", text + " )");
        }

        /// <summary>
        /// Writes log.
        /// </summary>
        /// <param name="indent"></param>
        /// <param name="text">text</param>
        public void WriteLine(int indent, string text)
        {
            // Three spaces plus five per indent level; indent 2 gives 3 + 10 = 13 spaces before
            // the text.
            this.Write("   " + string.Format("{0," + (indent * 5) + "}", ""), text);
        }

        /// <summary>
        /// Holds the text of the last line added, so the same text sent twice in a row appears only
        /// once.
        /// </summary>
        private string m_LastLog;

        /// <summary>
        /// Writes log.
        /// </summary>
        /// <param name="indent"></param>
        /// <param name="text">text</param>
        /// <returns>Log date time.</returns>
        private DateTime Write(string indent, string text)
        {
            // Taken before the duplicate check, so callers always get a time, even when nothing is
            // added.
            var now = DateTime.Now;

            // Only the text is compared, not the marker, so the same text under a different marker
            // is also skipped.
            if (this.m_LastLog != text)
            {
                this.m_LastLog = text;
                // Multi-line text becomes one list item per line, and only the first item has the
                // timestamp and marker; "a\r\nb" gives "[..] > a" and "b".
                var statusText = string.Format(
                    "[{0}] {1}{2}",
                    now.ToString("yyyy/MM/dd HH:mm:ss"), indent, text)
                    .Replace("\r", "").Split('\n');

                this.m_SynchronizationContext.Send(
                    e =>
                    {
                        // item add and count check
                        this.m_List.Items.AddRange(statusText);
                        // Trimming starts only above 600 items and removes the 500 oldest; 601
                        // items leaves 101.
                        if (this.m_List.Items.Count > 600)
                        {
                            // remove 500 first items
                            for (int i = 0; i < 500; i++)
                            {
                                this.m_List.Items.RemoveAt(0);
                            }
                        }

                        // selected item is lastest
                        this.m_List.SelectedIndex = this.m_List.Items.Count - 1;

                        // list view update
                        this.m_List.Update();
                    }, null);
            }
            return now;
        }
    }
}
