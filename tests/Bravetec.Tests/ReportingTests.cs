/*
 * Tests the reporting library with an OperationInProgress subclass and a listener that records
 * each event as text. Run raises an init, a progression, a warning and a debug message. The tests
 * check that a forwarded inner operation's events reach the outer one's observers with the inner
 * one as sender, until forwarding stops. They also check that an observer that throws is written
 * to log.txt while Run still completes, that TimeProbe sums and averages its measures, and that
 * ConsoleManager writes newest line first, from any thread, showing debug lines only when asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Bravetec.Commons.Reporting;
using Bravetec.Commons.Reporting.View;
using Xunit;

namespace Bravetec.Tests
{
    public class ReportingTests
    {
        /// <summary>
        /// An operation that reports through the protected helpers and forwards an inner one.
        /// </summary>
        private class Operation : OperationInProgress
        {
            public void Run(string message)
            {
                // Each Run raises exactly these four events in this order, and the expected lists
                // below rely on it.
                initProgression(10);
                progression(4);
                sendInProgressWarningMessage(message);
                sendInProgressDebugMessage("debug " + message);
            }

            /// <summary>
            /// Once forwarded, the inner operation's events are raised again by this one, with the
            /// inner operation kept as sender.
            /// </summary>
            public void Forward(Operation inner) { setObjectToForward(inner); }

            public void StopForwarding(Operation inner) { removeObjectToForward(inner); }
        }

        private class Listener : OperationInProgressListener
        {
            public readonly List<string> Events = new List<string>();

            public Listener(OperationInProgress listened) { setObjectToListen(listened); }

            protected override void OnInitProgression(object sender, ProgressionValueEventArgs e) { Events.Add("init " + e.ProgressionValue); }

            protected override void OnProgression(object sender, ProgressionValueEventArgs e) { Events.Add("at " + e.ProgressionValue); }

            protected override void OnInProgressMessage(object sender, InProgressMessageEventArgs e) { Events.Add(e.Criticity + " " + e.Message); }
        }

        [Fact]
        public void EventsReachListenersAndAreForwardedWithTheirSender()
        {
            Operation outer = new Operation(), inner = new Operation();
            Listener listener = new Listener(outer);
            List<object> senders = new List<object>();
            outer.InProgressMessage += (sender, e) => senders.Add(sender);

            outer.Forward(inner);
            inner.Run("inner");
            outer.Run("outer");
            outer.StopForwarding(inner);
            // After StopForwarding this run reaches nobody, so neither list grows.
            inner.Run("not forwarded");

            Assert.Equal(new[] { "init 10", "at 4", "Warning inner", "Debug debug inner", "init 10", "at 4", "Warning outer", "Debug debug outer" }, listener.Events);
            // Only messages are counted here, two per Run (warning and debug): two from inner,
            // then two from outer.
            Assert.Equal(new object[] { inner, inner, outer, outer }, senders);
        }

        [Fact]
        public void AFailingObserverIsLoggedAndTheOperationGoesOn()
        {
            string folder = TestFolder.Create();
            string current = Environment.CurrentDirectory;
            // The failure log is written as log.txt relative to the current directory, so the test
            // points it at an empty folder and restores it in the finally block.
            Environment.CurrentDirectory = folder;
            try
            {
                Operation operation = new Operation();
                List<string> seen = new List<string>();
                operation.InProgressMessage += (sender, e) => { throw new InvalidOperationException("observer broke"); };
                operation.Progression += (sender, e) => seen.Add("at " + e.ProgressionValue);
                operation.Run("message");
                // Getting here shows that Run did not throw although the observer failed on both
                // messages.
                Assert.Equal(new[] { "at 4" }, seen);
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            string log = File.ReadAllText(Path.Combine(folder, "log.txt"));
            // The log holds the failing method, the exception type and the message on consecutive
            // lines; CRLF is normalised so either line ending passes.
            Assert.Contains("sendInProgressMessage\nSystem.InvalidOperationException\nobserver broke\n", log.Replace("\r\n", "\n"));
        }

        [Fact]
        public void TimeProbeAveragesItsMeasures()
        {
            TimeProbe probe = new TimeProbe(true);
            Assert.True(double.IsNaN(probe.Average));
            for (int i = 0; i < 2; i++)
            {
                probe.Start();
                Thread.Sleep(30);
                probe.End();
            }
            // Two sleeps of 30 give about 60 in total, and the range leaves room for timer
            // granularity.
            Assert.InRange(probe.Total, 50, 1000);
            Assert.Equal(probe.Total / 2, probe.Average, 6);
            Assert.Equal(Math.Round(probe.Total), probe.GetTotal(0));
            Assert.Equal(Math.Round(probe.Average, 1), probe.GetAverage(1));
        }

        [Fact]
        public void ConsoleManagerShowsMessagesNewestFirstAndDebugOnlyWhenAsked()
        {
            using (Form form = new Form())
            {
                RichTextBox box = new RichTextBox();
                form.Controls.Add(box);
                // Showing the form gives it a message loop, and the worker thread's line only
                // appears once WaitFor pumps that loop.
                form.Show();
#pragma warning disable 618
                // Warning 618, use of an obsolete member, is silenced for this constructor only.
                ConsoleManager console = new ConsoleManager(box, form);
#pragma warning restore 618
                Operation operation = new Operation();
                console.addOperationInProgress(operation);
                // Its debug message stays hidden while Debug is off, so only three lines appear
                // below.
                operation.Run("first");
                console.LogConsoleMessage("second", MessageCriticity.Error);
                Thread worker = new Thread(() => operation.Run("from a thread"));
                worker.Start();
                worker.Join();
                TestFolder.WaitFor(() => box.Text.Contains("from a thread"), 5);

                string[] lines = box.Text.TrimEnd('\n').Split('\n');
                Assert.Equal(3, lines.Length);
                Assert.EndsWith(" >> WARN >> from a thread", lines[0]);
                Assert.EndsWith(" !! ERROR ! second", lines[1]);
                Assert.EndsWith(" >> WARN >> first", lines[2]);

                console.Debug = true;
                operation.Run("third");
                // The first 12 characters are taken from the box itself, so only the text after
                // the line's prefix is compared and the debug line must now be on top.
                Assert.StartsWith(box.Text.Substring(0, 12) + " ** DEBUG * debug third", box.Text);
                console.removeOperationInProgress(operation);
                operation.Run("gone");
                Assert.DoesNotContain("gone", box.Text);
            }
        }
    }
}
