/*
 * Tests the snapshot dataset tools. These build datasets of XML snapshot files from a route CSV
 * and open them in the main window. Edits are saved under a new name and lag, the selected
 * snapshot is served over HTTP with a running clock, and snapshots are played at their lags.
 * Sessions are extracted from rotated exchange logs, and SharedDatabase's file-name, lag-string
 * and merge helpers are checked. Each test works in a fresh folder from TestFolder.Create. Window
 * tests call Application.DoEvents after a change so that its events run before the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Bravetec.PriveBex.Data;
using Bravetec.PriveBex.Engine;
using Bravetec.PriveBex.View;
using Xunit;

namespace Bravetec.Tests
{
    public class PriveBexTests
    {
        /// <summary>
        /// A route of five stops starting 13/12/2026 08:00:00: the third is a planned deviation, the
        /// fourth a transfer shown after lag 200; one message from lag 0 to 100, one never shown.
        /// </summary>
        private static string writeRouteCsv(string folder)
        {
            string path = Path.Combine(folder, "route12.csv");
            // The file holds three sections: a route header and row, a message table with its own
            // header, and a stop table. The first message text holds a comma, so it is quoted, and
            // the stop statuses mark the deviation and the transfer.
            File.WriteAllLines(path, new[] {
                "Line,StopsList,Way,MeanBetween,MeanArriving,MeanAt,HLPBefore,HLPAfter,Start,DeviationLag,Messages",
                "12,34,A,60,20,15,0,0,13/12/2026 08:00:00,200,2",
                "Start,End,Text",
                "0,100,\"Works, on the line\"",
                "150,,Never shown",
                "Number,Name,Status",
                "1,Gare,",
                "2,Mairie,",
                "3,Ecole,DEV PROG",
                "4,Stade,REPORT",
                "5,Port," });
            return path;
        }

        private static SharedDatabase load(string folder, string name)
        {
            // Matches on "-name.xml", and Single fails unless exactly one file has that name.
            return SharedDatabase.LoadFromXMLFile(Directory.GetFiles(folder, "*-" + name + ".xml").Single());
        }

        private static FormMain showFormMain(string folder)
        {
            FormMain form = new FormMain(folder);
            form.Show();
            // Lets the load and show events run before the caller inspects the form.
            Application.DoEvents();
            return form;
        }

        private static string freePrefix()
        {
            // Binding port 0 makes the system pick a free port, which is read back and released to
            // build the prefix.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://localhost:" + port + "/";
        }

        private static HttpStatusCode get(string url, out string body)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    body = client.DownloadString(url);
                    return HttpStatusCode.OK;
                }
            }
            catch (WebException e)
            {
                body = null;
                // An HTTP error status is returned in place of OK, with body set to null.
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        [Fact]
        public void OpenDatasetListsSnapshotsInLagOrderAndShowsTheSelectedFields()
        {
            string folder = TestFolder.Create();
            // Saved out of lag order, so the window's sorting by lag can be seen.
            foreach (int lag in new[] { 125, 5, 60 })
            {
                SharedDatabase snapshot = SharedDatabase.CreateDefault();
                snapshot.Lag = lag;
                snapshot.Name = "at " + lag;
                // Each file is named with the lag in five digits, then a dash and the name, for
                // example "00125-at 125.xml".
                snapshot.SaveToFile(folder);
            }
            // Renamed without a lag prefix, this snapshot loads with lag 0 and the name "zz-late".
            File.Move(Path.Combine(folder, "00125-at 125.xml"), Path.Combine(folder, "zz-late.xml"));
            // The old name now holds a bare document with only a Date field.
            File.WriteAllText(Path.Combine(folder, "00125-at 125.xml"), "<?xml version=\"1.0\"?><info><Date>\"01/02/2026\"</Date></info>");

            using (FormMain form = showFormMain(folder))
            {
                // Lags are shown as hh:mm:ss, so 125 s is 00:02:05, and "zz-late" at lag 0 comes
                // first.
                Assert.Equal(new[] { "00:00:00", "00:00:05", "00:01:00", "00:02:05" }, form.listViewSnapshots.Items.Cast<ListViewItem>().Select(i => i.Text));
                // The replaced file keeps the name "at 125", which is taken from its file name.
                Assert.Equal(new[] { "zz-late", "at 5", "at 60", "at 125" }, form.listViewSnapshots.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));

                form.listViewSnapshots.Items[3].Selected = true;
                Application.DoEvents();
                Assert.Equal("at 125", form.textBoxName.Text);
                Assert.Equal("00:02:05", form.textBoxLag.Text);
                // The grid is bound to the selected SharedDatabase itself; the bare file gives one
                // row, with the surrounding quotes removed from its value.
                Assert.Same(form.SelectedSnapshot, form.dataGridViewFields.DataSource);
                Assert.Equal(1, form.dataGridViewFields.RowCount);
                Assert.Equal("01/02/2026", form.dataGridViewFields.Rows[0].Cells["Value"].Value);
            }
        }

        [Fact]
        public void ProgramRefusesMissingFolderAndFileAndBadArguments()
        {
            // Each bad argument set makes the program print its own message: a missing folder for
            // -d, a missing file for -f, an argument without a leading dash, and an option with no
            // value.
            Assert.Contains("No directory [/no/such/folder]", ProgramOutput.Run(typeof(FormMain).Assembly, "-d", "/no/such/folder"));
            Assert.Contains("No file [/no/such/route.csv]", ProgramOutput.Run(typeof(FormMain).Assembly, "-f", "/no/such/route.csv"));
            Assert.Contains("Arguments should start by -.", ProgramOutput.Run(typeof(FormMain).Assembly, "d", "folder"));
            Assert.Contains("Not enough arguments.", ProgramOutput.Run(typeof(FormMain).Assembly, "-d"));
        }

        [Fact]
        public void GenerateDatasetBesideTheCsvOrInTheTempFolder()
        {
            string folder = TestFolder.Create();
            string csv = writeRouteCsv(folder);

            string dataset = new SimulationGenerator().GenerateDataset(csv, false);
            // Without the temp flag, the dataset folder sits beside the CSV and is named after it
            // without its extension.
            Assert.Equal(Path.Combine(folder, "route12"), dataset);
            // This route gives 10 snapshots.
            Assert.Equal(10, Directory.GetFiles(dataset, "*.xml").Length);

            string tempDataset = new SimulationGenerator().GenerateDataset(csv, true);
            // With the temp flag, the dataset goes under the system temp folder.
            Assert.StartsWith(Path.GetTempPath(), tempDataset);
            Assert.Equal(10, Directory.GetFiles(tempDataset, "*.xml").Length);

            using (FormMain form = showFormMain(dataset))
            {
                Assert.Equal(10, form.listViewSnapshots.Items.Count);
                // The first snapshot is selected when the dataset opens.
                Assert.Equal("At departure 'Gare' (1)", form.textBoxName.Text);
            }
        }

        [Fact]
        public void GenerateFromTheWindowIntoANewFolderThenAppendedAfterTheLagGap()
        {
            string folder = TestFolder.Create();
            string csv = writeRouteCsv(folder);
            string target = TestFolder.Create();
            using (FormMain form = showFormMain(null))
            {
                // Writes the dataset into a subfolder of the target and opens it in the window.
                form.GenerateDataset(csv, target);
                string dataset = Path.Combine(target, "route12");
                Assert.Equal(10, form.listViewSnapshots.Items.Count);
                int maxLag = SharedDatabase.GetDatasetMaxLag(dataset);

                form.checkBoxAppend.Checked = true;
                form.numericUpDownLagGap.Value = 1000;
                // In append mode with a null target, the second run adds its snapshots to the open
                // dataset.
                form.GenerateDataset(csv, null);

                Assert.Equal(20, form.listViewSnapshots.Items.Count);
                // Every appended lag is beyond the old maximum, so the first appended snapshot
                // sorts right after the first 10.
                SharedDatabase firstAppended = (SharedDatabase)form.listViewSnapshots.Items[10].Tag;
                // Appended lags are shifted by the dataset's highest lag plus the gap, so the
                // departure at lag 0 lands at maxLag + 1000.
                Assert.Equal(maxLag + 1000, firstAppended.Lag);
                Assert.Equal("At departure 'Gare' (1)", firstAppended.Name);
            }
        }

        [Fact]
        public void SimulationFollowsDeviationTransferAndMessages()
        {
            string dataset = new SimulationGenerator().GenerateDataset(writeRouteCsv(TestFolder.Create()), false);

            SharedDatabase departure = load(dataset, "At departure 'Gare' (1)");
            Assert.Equal(0, departure.Lag);
            // Date and time come from the route's Start column.
            Assert.Equal("13/12/2026", departure.GetValue(SharedDatabase.Date_FIELD));
            Assert.Equal("08:00:00", departure.GetValue(SharedDatabase.Heure_FIELD));
            // At departure the stop list holds the deviation stop but not the transfer stop.
            Assert.Contains("Ecole,", departure.GetValue(SharedDatabase.InfoArretsCourse_FIELD));
            Assert.DoesNotContain("Stade,", departure.GetValue(SharedDatabase.InfoArretsCourse_FIELD));
            // The first message runs from lag 0 to 100, so it is active at departure.
            Assert.Equal("Works, on the line", departure.GetValue(SharedDatabase.MsgPerturbationValides_FIELD));
            Assert.Equal("1", departure.GetValue(SharedDatabase.NbMsgPerturbationValides_FIELD));
            // The first and last stop names, then the stops list value from the route row.
            Assert.Equal("Gare-Port,34", departure.GetValue(SharedDatabase.ChainageEnCours_FIELD));

            // The deviating stop has only its "before" snapshot, the deviation's end is marked,
            // and the transfer stop is reached as a planned deviation.
            Assert.Empty(Directory.GetFiles(dataset, "*Approaching 'Ecole'*"));
            Assert.Empty(Directory.GetFiles(dataset, "*At 'Ecole'*"));
            Assert.Empty(Directory.GetFiles(dataset, "*Before 'Stade'*"));
            SharedDatabase deviationEnd = load(dataset, "DEV PROG");
            // The end of the deviation is placed 10 s after the snapshot before the deviating
            // stop.
            Assert.Equal(load(dataset, "Before 'Ecole' (3)").Lag + 10, deviationEnd.Lag);
            SharedDatabase atTransfer = load(dataset, "At 'Stade' (4)");
            Assert.Equal("DEV PROG", atTransfer.GetValue(SharedDatabase.EtatLocalisation_FIELD));
            // At the transfer stop the state is DEV PROG and the vehicle is stopped.
            Assert.Equal("oui", atTransfer.GetValue(SharedDatabase.VitesseNulle_FIELD));

            SharedDatabase terminus = load(dataset, "At terminus 'Port' (5)");
            // After lag 200 the stop list shows the transfer stop and no longer the deviation
            // stop.
            Assert.True(terminus.Lag > 200);
            Assert.Contains("Stade,", terminus.GetValue(SharedDatabase.InfoArretsCourse_FIELD));
            Assert.DoesNotContain("Ecole,", terminus.GetValue(SharedDatabase.InfoArretsCourse_FIELD));
            // By the terminus the message's end at 100 has passed, so none is active.
            Assert.Equal("", terminus.GetValue(SharedDatabase.MsgPerturbationValides_FIELD));
            Assert.Equal("0", terminus.GetValue(SharedDatabase.NbMsgPerturbationValides_FIELD));
            // The served time is the start plus the snapshot's lag in seconds.
            Assert.Equal(SharedDatabase.DateTimeToTimeString(new DateTime(2026, 12, 13, 8, 0, 0).AddSeconds(terminus.Lag)), terminus.GetValue(SharedDatabase.Heure_FIELD));
        }

        [Fact]
        public void EditedSnapshotIsSavedUnderItsNewNameAndLag()
        {
            string dataset = new SimulationGenerator().GenerateDataset(writeRouteCsv(TestFolder.Create()), false);
            using (FormMain form = showFormMain(dataset))
            {
                // Each item's Name holds its file path.
                string oldFile = form.listViewSnapshots.Items[0].Name;
                // The first grid row is the LigneParcourue field.
                form.dataGridViewFields.Rows[0].Cells["Value"].Value = "99";
                form.textBoxName.Text = "renamed";
                // 01:00:05 is a lag of 3605 s, so the file becomes "03605-renamed.xml" and the old
                // file is deleted.
                form.textBoxLag.Text = "01:00:05";
                form.SaveSelectedSnapshot();

                Assert.False(File.Exists(oldFile));
                string newFile = Path.Combine(dataset, "03605-renamed.xml");
                Assert.Equal("99", SharedDatabase.LoadFromXMLFile(newFile).GetValue(SharedDatabase.LigneParcourue_FIELD));
                Assert.Equal("renamed", form.SelectedSnapshot.Name);
                Assert.Equal(10, form.listViewSnapshots.Items.Count);
                // With the highest lag, the edited snapshot moves to the last of the 10 positions.
                Assert.Equal("renamed", form.listViewSnapshots.Items[9].SubItems[1].Text);
            }
        }

        [Fact]
        public void ServerServesTheSelectedSnapshotWithItsClockAndAnswers404Elsewhere()
        {
            string dataset = new SimulationGenerator().GenerateDataset(writeRouteCsv(TestFolder.Create()), false);
            using (FormMain form = showFormMain(dataset))
            {
                string prefix = freePrefix();
                form.textBoxPrefix.Text = prefix;
                // StartStopServer toggles: this call starts the server, and the call in finally
                // stops it and clears WebServer.
                form.StartStopServer();
                try
                {
                    string body;
                    // Only SAE/donnees.xml is served; any other path answers 404.
                    Assert.Equal(HttpStatusCode.NotFound, get(prefix + "other.xml", out body));
                    Assert.Equal(HttpStatusCode.OK, get(prefix + "SAE/donnees.xml", out body));
                    XmlDocument document = new XmlDocument();
                    document.LoadXml(body);
                    // Served values are wrapped in double quotes.
                    Assert.Equal("\"13/12/2026\"", document.SelectSingleNode("info/Date").InnerText);
                    // The clock runs from the snapshot's 08:00:00, so only the tens of seconds are
                    // checked.
                    Assert.StartsWith("\"08:00:0", document.SelectSingleNode("info/Heure").InnerText);
                    Assert.Equal("\"12\"", document.SelectSingleNode("info/LigneParcourue").InnerText);

                    // Another selection restarts the clock from its own date and time.
                    form.listViewSnapshots.Items[9].Selected = true;
                    Application.DoEvents();
                    Assert.Same(form.SelectedSnapshot, form.WebServer.DatabaseResponse);
                    // Selecting a snapshot resets the served clock to that snapshot's date and
                    // time.
                    Assert.Equal(form.SelectedSnapshot.GetDateTimeField(), form.WebServer.CurrentTime, TimeSpan.FromSeconds(2));

                    form.checkBoxForceComputerDateTime.Checked = true;
                    Assert.Equal(HttpStatusCode.OK, get(prefix + "SAE/donnees.xml", out body));
                    document.LoadXml(body);
                    // With this option on, the served date is today's date, not the snapshot's.
                    Assert.Equal("\"" + SharedDatabase.DateTimeToDateString(DateTime.Now) + "\"", document.SelectSingleNode("info/Date").InnerText);

                    // Waits up to 5 for the server's start message to reach the console.
                    TestFolder.WaitFor(() => form.loggedMessageConsole.Controls.OfType<RichTextBox>().Single().Text.Contains("Webserver running..."), 5);
                }
                finally
                {
                    form.StartStopServer();
                }
                Assert.Null(form.WebServer);
            }
        }

        [Fact]
        public void PlaySelectsEachSnapshotAtItsLagAndKeepsTheServedClockRunning()
        {
            string dataset = new SimulationGenerator().GenerateDataset(writeRouteCsv(TestFolder.Create()), false);
            using (FormMain form = showFormMain(dataset))
            {
                form.textBoxPrefix.Text = freePrefix();
                // Play starts from the second snapshot.
                form.listViewSnapshots.Items[1].Selected = true;
                form.StartStopServer();
                try
                {
                    SharedDatabase first = form.SelectedSnapshot;
                    SharedDatabase third = (SharedDatabase)form.listViewSnapshots.Items[3].Tag;
                    DateTime clockAtStart = form.WebServer.CurrentTime;
                    form.StartPlay();
                    Assert.True(form.timerPlay.Enabled);

                    // A tick at the time when the lag difference has passed selects the snapshot
                    // at that lag. Unlike a manual selection, this does not reset the served
                    // clock.
                    form.PlayTick(DateTime.Now.AddSeconds(third.Lag - first.Lag));
                    Assert.Same(third, form.SelectedSnapshot);
                    Assert.Same(third, form.WebServer.DatabaseResponse);
                    Assert.Equal(clockAtStart, form.WebServer.CurrentTime, TimeSpan.FromSeconds(2));
                    Assert.True(form.timerPlay.Enabled);

                    // A day later every lag has passed, so the last snapshot is selected and the
                    // timer stops.
                    form.PlayTick(DateTime.Now.AddDays(1));
                    Assert.Equal(9, form.listViewSnapshots.SelectedIndices[0]);
                    Assert.False(form.timerPlay.Enabled);
                }
                finally
                {
                    form.StartStopServer();
                }
            }
        }

        /// <summary>
        /// Marks the start of a session in the exchange logs.
        /// </summary>
        private const string INIT = "Initialization of HTTP INEO Client";

        private static string logLine(string time, string message)
        {
            return "[" + time + "] [" + message + "]";
        }

        private static string info(string date, string time, string state)
        {
            return "<info><Date>\"" + date + "\"</Date><Heure>\"" + time + "\"</Heure><EtatLocalisation>\"" + state + "\"</EtatLocalisation></info>";
        }

        /// <summary>
        /// Two sessions in rotated logs: the first from line 2 of .1 to the last line of .1, the
        /// second from line 2 of the active log to its end.
        /// </summary>
        private static string writeK10Logs()
        {
            string folder = TestFolder.Create();
            // The rotated ".1" file: a line that is not a log line, then a session start and two
            // records.
            File.WriteAllLines(Path.Combine(folder, "HttpIneoExchange.log.1"), new[] {
                "garbage line",
                logLine("2026/12/12 09:00:00.000", INIT),
                logLine("2026/12/12 09:00:01.000", info("12/12/2026", "09:00:01", "EN LIGNE")),
                logLine("2026/12/12 09:00:30.000", info("12/12/2026", "09:00:30", "HLP")) });
            File.WriteAllLines(Path.Combine(folder, "HttpIneoExchange.log"), new[] {
                logLine("2026/12/12 09:00:40.000", info("12/12/2026", "09:00:40", "EN LIGNE")),
                logLine("2026/12/12 10:00:00.000", INIT),
                logLine("2026/12/12 10:00:05.000", info("12/12/2026", "10:00:05", "HLP")) });
            return folder;
        }

        [Fact]
        public void K10PeriodsAreFoundAcrossRotatedFiles()
        {
            string folder = writeK10Logs();
            // The oldest file starts within a session, on a time-only line.
            File.WriteAllLines(Path.Combine(folder, "HttpIneoExchange.log.2"), new[] { logLine("08:59:00.000", info("12/12/2026", "08:59:00", "HLP")) });
            List<K10LogsPeriod> periods = new K10LogsExtractor().ExtractLoggedPeriod(folder);

            Assert.Equal(2, periods.Count);
            Assert.Equal(Path.Combine(folder, "HttpIneoExchange.log.1"), periods[0].Start.LogFileName);
            Assert.Equal(2, periods[0].Start.LineNumber);
            Assert.Equal(Path.Combine(folder, "HttpIneoExchange.log"), periods[0].End.LogFileName);
            Assert.Equal(1, periods[0].End.LineNumber);
            // The files are named from the start file down the rotation index to the active log,
            // including ".0" between them.
            Assert.Equal(new[] { "HttpIneoExchange.log.1", "HttpIneoExchange.log.0", "HttpIneoExchange.log" }, periods[0].GetPeriodLogFiles());
            // The second period ends at the time of the active log's last line.
            Assert.Equal(new DateTime(2026, 12, 12, 10, 0, 5), periods[1].End.LineTime);
            Assert.Equal(new[] { "HttpIneoExchange.log" }, periods[1].GetPeriodLogFiles());
        }

        [Fact]
        public void ImportK10LogsExtractsTheChosenPeriodAndOpensIt()
        {
            string logs = writeK10Logs();
            string output = Path.Combine(TestFolder.Create(), "extracted");
            using (FormMain form = showFormMain(null))
            {
                // ImportK10Logs shows the periods dialog modally and blocks. This Idle handler
                // acts once the dialog is visible: it checks the two periods, selects the first
                // and sets DialogResult, which closes the dialog.
                EventHandler choose = delegate
                {
                    FormLogsPeriods dialog = Application.OpenForms.OfType<FormLogsPeriods>().FirstOrDefault();
                    if (dialog == null || !dialog.Visible) return;
                    ListView periods = (ListView)dialog.Controls.Find("listViewPeriods", true).Single();
                    Assert.Equal(2, periods.Items.Count);
                    periods.Items[0].Selected = true;
                    dialog.DialogResult = DialogResult.OK;
                };
                Application.Idle += choose;
                try
                {
                    // The callback supplies the output folder.
                    form.ImportK10Logs(logs, () => output);
                }
                finally
                {
                    // Removed in finally so the handler cannot act in later tests.
                    Application.Idle -= choose;
                }

                // Lags count seconds from the session start at 09:00:00: 1, 30 and 40. The last
                // record comes from the active log, so extraction continues across files, and each
                // name holds the time and state.
                Assert.Equal(new[] { "00001-09:00:01_EN LIGNE_$.xml", "00030-09:00:30_HLP_$.xml", "00040-09:00:40_EN LIGNE_$.xml" },
                    Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
                Assert.Equal(3, form.listViewSnapshots.Items.Count);
                Assert.Contains("Extraction of file [", form.loggedMessageConsole.Controls.OfType<RichTextBox>().Single().Text);
            }
        }

        [Fact]
        public void ExtractLogFileStartsAtTheGivenLineAndCarriesTheLagPastMidnight()
        {
            string folder = TestFolder.Create();
            string log = Path.Combine(folder, "HttpIneoExchange.log");
            File.WriteAllLines(log, new[] {
                logLine("23:59:40.000", INIT),
                logLine("23:59:45.000", info("12/12/2026", "23:59:45", "EARLY")),
                logLine("23:59:50.000", INIT),
                logLine("23:59:52.000", "<info><Heure>\"23:59:52\"</Heure></info>"),
                logLine("23:59:55.000", info("12/12/2026", "23:59:55", "EN LIGNE")),
                logLine("00:00:10.000", info("13/12/2026", "00:00:10", "HLP")),
                "not a log line" });

            string output = Path.Combine(folder, "out");
            new K10LogsExtractor().ExtractLogFile(default(DateTime), default(DateTime), 3, -1, log, output);
            Assert.Equal(new[] { "00005-23:59:55_EN LIGNE_$.xml", "00020-00:00:10_HLP_$.xml" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));

            // Without an initialization message from the start line on, nothing is extracted.
            string none = Path.Combine(folder, "none");
            new K10LogsExtractor().ExtractLogFile(default(DateTime), default(DateTime), 4, -1, log, none);
            Assert.Empty(Directory.GetFiles(none));
        }

        [Fact]
        public void SharedDatabaseFileNamesMergeAndLagStrings()
        {
            int lag;
            string name;
            SharedDatabase.DecodeFileName("00125-depot-2.xml", out lag, out name);
            Assert.Equal(125, lag);
            // Only the digits before the first dash form the lag; the rest, dashes included, is
            // the name.
            Assert.Equal("depot-2", name);
            SharedDatabase.DecodeFileName("depot.xml", out lag, out name);
            // A name without a lag prefix gets lag 0.
            Assert.Equal(0, lag);
            Assert.Equal("depot", name);

            // 90000 s is one day (86400) plus 3600 s, written as d.hh:mm:ss.
            Assert.Equal("1.01:00:00", SharedDatabase.LagToLagString(90000));
            Assert.Equal(90000, SharedDatabase.LagStringToLag("1.01:00:00"));
            Assert.Equal(125, SharedDatabase.LagStringToLag("00:02:05"));

            string folder = TestFolder.Create();
            SharedDatabase database = SharedDatabase.CreateDefault();
            // The '/' in the name becomes '_' in the file name.
            database.Name = "a/b";
            database.Lag = 7;
            // A value with XML special characters must come back unchanged.
            database.SetValue(SharedDatabase.DestCourse_FIELD, "<Gare & \"Port\">");
            string file = database.SaveToFile(folder);
            Assert.Equal(Path.Combine(folder, "00007-a_b.xml"), file);
            SharedDatabase loaded = SharedDatabase.LoadFromXMLFile(file);
            // The loaded file is free to be written again.
            Assert.Equal(file, database.SaveToFile(folder));
            Assert.Equal("<Gare & \"Port\">", loaded.GetValue(SharedDatabase.DestCourse_FIELD));
            // Every standard field is written and read back.
            Assert.Equal(SharedDatabase.FIELDS.Length, loaded.Count);
            Assert.Equal(7, SharedDatabase.GetDatasetMaxLag(folder));

            XmlDocument document = new XmlDocument();
            document.LoadXml("<info><DestCourse>\"Stade\"</DestCourse><Extra>\"x\"</Extra></info>");
            // Merge returns a new database: values from the element override, unknown elements are
            // added, and the original is left unchanged.
            SharedDatabase merged = loaded.Merge(document.DocumentElement);
            Assert.Equal("Stade", merged.GetValue(SharedDatabase.DestCourse_FIELD));
            Assert.Equal("x", merged.GetValue("Extra"));
            Assert.Equal("<Gare & \"Port\">", loaded.GetValue(SharedDatabase.DestCourse_FIELD));
            // TryGetValue returns the given default for a field that is not present.
            Assert.Equal("none", loaded.TryGetValue("Extra", "none"));
        }
    }
}
