/*
 * Tests the Log against a real ListBox and WinForms Timer on one shared UI thread. Each test is
 * marshalled there with Invoke, its Log is built there, and any Task it returns is waited on from
 * the calling thread. Each item carries a 19-character stamp starting at index 1, and its text
 * starts at index 22.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IxdaVex;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace Tests
{
    public class LogTests
    {
        /// <summary>
        /// The UI thread, as in the example: a form's message loop. Mono's WinForms serves one UI
        /// thread a process, so every test shares it.
        /// </summary>
        private static readonly Form UiForm = StartUiThread();

        /// <summary>
        /// The form runs its loop on a background STA thread, and the caller blocks until Load
        /// fires, so Invoke on the returned form has a running loop to post to; being background,
        /// the thread does not keep the test host alive.
        /// </summary>
        private static Form StartUiThread()
        {
            Form form = null;
            var loaded = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                form = new Form();
                form.Load += (sender, e) => loaded.Set();
                Application.Run(form);
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            loaded.Wait();
            return form;
        }

        /// <summary>
        /// Runs the test on the UI thread with a real ListBox and Timer, the Log created there.
        /// </summary>
        private static void OnUiThread(Func<Log, ListBox, Timer, Task> test, bool withTimer = true)
        {
            Task running = null;
            UiForm.Invoke((Action)(() =>
            {
                // Not shown: the Log works on the items alone, and drawing them only adds Mono's
                // font work to the test host.
                var list = new ListBox();
                var timer = withTimer ? new Timer { Interval = 60000 } : null;
                running = test(new Log(list, timer), list, timer);
            }));
            // Invoke returns at the test's first await, and the rest resumes through the UI
            // thread's context, so the Task is waited on here: waiting inside Invoke would block
            // the loop that the continuation needs.
            running.GetAwaiter().GetResult();
        }

        private static string[] Items(ListBox list)
        {
            return list.Items.Cast<string>().ToArray();
        }

        private static DateTime Stamp(string item)
        {
            return DateTime.ParseExact(item.Substring(1, 19), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        [Fact]
        public void WritesTimestampedMarkedLinesAndSelectsTheLast()
        {
            OnUiThread((log, list, timer) =>
            {
                // One second back, because the stamp drops fractions of a second and can read
                // earlier than a finer-grained Now taken in the same second.
                var before = DateTime.Now.AddSeconds(-1);
                log.WriteCommand("import");
                log.WriteSetting("dpi = 300");
                log.WriteLine(2, "row");
                log.WriteErrorNoLog("bad row");

                var items = Items(list);
                // Past index 22, each line shows its mark: '>' for a command, parentheses for a
                // setting, 13 spaces for WriteLine at level 2, and '?' for an error.
                Assert.Equal(new[] { "> import", "( dpi = 300 )", new string(' ', 13) + "row", "? bad row" },
                    items.Select(item => item.Substring(22)));
                Assert.All(items, item => Assert.InRange(Stamp(item), before, DateTime.Now));
                Assert.Equal(3, list.SelectedIndex);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void AddsARepeatedTextOnceAndMultiLineTextAsSeveralItems()
        {
            OnUiThread((log, list, timer) =>
            {
                log.WriteCommand("same");
                log.WriteErrorNoLog("same");
                log.WriteCommand("first\r\nsecond");

                var items = Items(list);
                // The repeated text adds nothing even as an error, and the second line of
                // multi-line text comes with no stamp or mark.
                Assert.Equal(3, items.Length);
                Assert.EndsWith("> same", items[0]);
                Assert.EndsWith("> first", items[1]);
                Assert.Equal("second", items[2]);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void DropsTheOldest500ItemsAbove600()
        {
            OnUiThread((log, list, timer) =>
            {
                for (var i = 1; i <= 600; i++)
                    log.WriteLine(0, "line " + i);
                Assert.Equal(600, list.Items.Count);

                log.WriteLine(0, "line 601");

                Assert.Equal(101, list.Items.Count);
                Assert.EndsWith(" line 501", Items(list)[0]);
                Assert.Equal(100, list.SelectedIndex);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void WriteErrorRaisesErrorOccurredWithTheLoggedTimeAndWriteErrorNoLogDoesNot()
        {
            OnUiThread((log, list, timer) =>
            {
                var raised = new List<ErrorOccurredEventArgs>();
                log.ErrorOccurred += (sender, e) => raised.Add(e);

                log.WriteErrorNoLog("quiet");
                Assert.Empty(raised);

                log.WriteError("loud");
                var error = Assert.Single(raised);
                Assert.Equal("loud", error.Error);
                // When, formatted like the stamp, must match the last item's stamp, and WriteError
                // leaves the timer stopped.
                Assert.Equal(Items(list).Last().Substring(1, 19), error.When.ToString("yyyy/MM/dd HH:mm:ss"));
                Assert.False(timer.Enabled);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void WriteImportErrorFromAnotherThreadStartsTheTimerOnTheUiThreadThenRaisesErrorOccurred()
        {
            OnUiThread(async (log, list, timer) =>
            {
                var timerStarted = false;
                // Enabled is read at the moment the event fires, so the assertion shows the timer
                // was started before ErrorOccurred was raised, even though the call comes from a
                // pool thread.
                log.ErrorOccurred += (sender, e) => timerStarted = timer.Enabled;

                await Task.Run(() => log.WriteImportError("import failed"));

                Assert.True(timerStarted);
                Assert.EndsWith("? import failed", Items(list).Single());
                timer.Stop();
            });

            OnUiThread(async (log, list, timer) =>
            {
                var raised = 0;
                log.ErrorOccurred += (sender, e) => raised++;

                await Task.Run(() => log.WriteImportError("no timer"));

                // With no timer, WriteImportError still raises ErrorOccurred exactly once.
                Assert.Equal(1, raised);
            }, withTimer: false);
        }
    }
}
