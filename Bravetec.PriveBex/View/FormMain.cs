/*
 * A window that lists a dataset folder's snapshot files sorted by lag, shows the selected one's
 * fields, name and lag for editing, and can serve it through a web server. A change of selection
 * runs showSnapshot, which refills the grid and, while the server runs, pushes that snapshot as
 * its response. Opening, saving, generating and importing all end by reloading the list from the
 * folder. Play moves the selection forward with a timer, so serving follows the selection. Menu
 * and button work goes through run, which turns exceptions into an error box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Bravetec.Commons.View;
using Bravetec.Commons.View.Forms;
using Bravetec.PriveBex.Data;
using Bravetec.PriveBex.Engine;

namespace Bravetec.PriveBex.View
{
    /// <summary>
    /// Main window: a dataset's snapshots in lag order, the selected one's fields, its edition,
    /// generation and import of datasets, and the web server that serves or plays them.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// Null until a dataset is opened; generation appends only once it is set.
        /// </summary>
        private string datasetFolder;
        /// <summary>
        /// Set while a server is started; StartStopServer reads it to choose between stopping and
        /// starting, and showSnapshot to push the shown snapshot.
        /// </summary>
        private WebServer webServer;
        /// <summary>
        /// PlayTick adds the seconds elapsed since this time to playStartLag: started at lag 30,
        /// 12.5 s later the target lag is 42.5.
        /// </summary>
        private DateTime playStartTime;
        private int playStartLag;

        internal ListView listViewSnapshots;
        internal DataGridView dataGridViewFields;
        internal TextBox textBoxName;
        internal TextBox textBoxLag;
        internal TextBox textBoxPrefix;
        internal CheckBox checkBoxForceComputerDateTime;
        internal CheckBox checkBoxAppend;
        internal NumericUpDown numericUpDownLagGap;
        internal Button buttonServer;
        internal Button buttonPlay;
        internal Timer timerPlay;
        internal LoggedMessageConsole loggedMessageConsole;

        /// <summary>
        /// A null folder opens nothing and leaves the list empty.
        /// </summary>
        public FormMain(string initialSimulationFolder)
        {
            InitializeComponent();
            if (initialSimulationFolder != null)
                OpenDataset(initialSimulationFolder);
        }

        /// <summary>
        /// The snapshot shown in the grid, null when none is selected.
        /// </summary>
        internal SharedDatabase SelectedSnapshot
        {
            // MultiSelect is false, so at most one item is selected; its Tag holds the snapshot
            // loaded for it.
            get { return listViewSnapshots.SelectedItems.Count == 1 ? (SharedDatabase)listViewSnapshots.SelectedItems[0].Tag : null; }
        }

        internal WebServer WebServer { get { return webServer; } }

        /// <summary>
        /// Loads every snapshot file of the folder and lists them in lag order; each item's Name is
        /// the file it came from.
        /// </summary>
        internal void OpenDataset(string folder)
        {
            datasetFolder = folder;
            Text = "PriveBex - " + folder;
            List<string> files = new List<string>(Directory.GetFiles(folder, "*.xml"));
            // The ordinal sort gives a fixed file order whatever Directory.GetFiles returns, which
            // the stable sort below then keeps for equal lags.
            files.Sort(StringComparer.Ordinal);
            List<ListViewItem> items = new List<ListViewItem>();
            foreach (string file in files)
            {
                SharedDatabase snapshot = SharedDatabase.LoadFromXMLFile(file);
                ListViewItem item = new ListViewItem(new string[] { snapshot.LagString, snapshot.Name });
                // The full path is the item's key: SaveSelectedSnapshot reads it as the file to
                // replace and finds the item again by it after a reload.
                item.Name = file;
                item.Tag = snapshot;
                items.Add(item);
            }
            // OrderBy is stable: snapshots of the same lag keep the order of their files.
            items = items.OrderBy(item => ((SharedDatabase)item.Tag).Lag).ToList();
            listViewSnapshots.Items.Clear();
            listViewSnapshots.Items.AddRange(items.ToArray());
            // Selecting the first item raises SelectedIndexChanged, which shows it; with no item
            // no event fires, so the grid and boxes are cleared directly.
            if (listViewSnapshots.Items.Count > 0)
                listViewSnapshots.Items[0].Selected = true;
            else
                showSnapshot(null);
        }

        /// <summary>
        /// Saves the selected snapshot with the name and lag of the window, replacing its old file.
        /// </summary>
        internal void SaveSelectedSnapshot()
        {
            SharedDatabase snapshot = SelectedSnapshot;
            if (snapshot == null) return;
            // Read before the reload below, which replaces every item.
            string oldFile = listViewSnapshots.SelectedItems[0].Name;
            snapshot.Name = textBoxName.Text;
            snapshot.LagString = textBoxLag.Text;
            string newFile = snapshot.SaveToFile(datasetFolder);
            // Full paths are compared so that two spellings of one path are not taken for two
            // files, which would delete the file just written.
            if (Path.GetFullPath(newFile) != Path.GetFullPath(oldFile))
                File.Delete(oldFile);
            // The reload puts the snapshot at its place for its new lag; it is then selected again
            // by the path it was saved to.
            OpenDataset(datasetFolder);
            listViewSnapshots.Items[newFile].Selected = true;
        }

        /// <summary>
        /// Generates a dataset from a route CSV into a new sub-folder of the folder, or appends it
        /// to the open dataset after the lag gap of the window, then opens it.
        /// </summary>
        internal void GenerateDataset(string routeFile, string folder)
        {
            // Without an open dataset the check box has no effect: the chosen folder is used with
            // append false, the lag gap being passed either way.
            bool append = checkBoxAppend.Checked && datasetFolder != null;
            SimulationGenerator generator = new SimulationGenerator();
            OpenDataset(generator.GenerateDataset(routeFile, append ? datasetFolder : folder, append, (int)numericUpDownLagGap.Value));
        }

        /// <summary>
        /// Finds the periods of the K10 logs of the folder, lets the user choose one and extracts
        /// it into the output folder given by chooseOutputFolder, then opens it.
        /// </summary>
        internal void ImportK10Logs(string logsFolder, Func<string> chooseOutputFolder)
        {
            K10LogsExtractor periodsExtractor = new K10LogsExtractor();
            List<K10LogsPeriod> periods;
            // The period scan runs on this thread while the modeless progress form shows it; the
            // using disposes the form even when the scan throws.
            using (OperationInProgressForm progressForm = new OperationInProgressForm(false, "Reading K10 logs"))
            {
                progressForm.SetPrimary(periodsExtractor);
                progressForm.Show(this);
                periods = periodsExtractor.ExtractLoggedPeriod(logsFolder);
                progressForm.Close();
            }

            K10LogsPeriod period;
            using (FormLogsPeriods formLogsPeriods = new FormLogsPeriods(periods))
            {
                // Cancelling ends the import before any output folder is asked.
                if (formLogsPeriods.ShowDialog(this) != DialogResult.OK) return;
                period = formLogsPeriods.SelectedPeriod;
            }
            // A null period also ends here without asking, as does a cancelled folder choice.
            string outputFolder = period == null ? null : chooseOutputFolder();
            if (outputFolder == null) return;

            // ExtractLogFile goes on from the state of its extractor, so each import needs a new one.
            K10LogsExtractor extractor = new K10LogsExtractor();
            // The console shows the extractor's messages while ExtractLogFiles runs.
            loggedMessageConsole.AddOperationInProgress(extractor);
            extractor.ExtractLogFiles(logsFolder, period, outputFolder);
            loggedMessageConsole.RemoveOperationInProgress(extractor);
            OpenDataset(outputFolder);
        }

        /// <summary>
        /// Starts the web server on the prefix of the window with the selected snapshot, or stops it.
        /// </summary>
        internal void StartStopServer()
        {
            if (webServer != null)
            {
                // Play is ended along with the server, and the field is reset so the next call
                // starts a new server.
                StopPlay();
                webServer.Stop();
                loggedMessageConsole.RemoveOperationInProgress(webServer);
                webServer = null;
                buttonServer.Text = "Start server";
                return;
            }
            SharedDatabase snapshot = SelectedSnapshot;
            if (snapshot == null) return;
            // The text of the prefix box is the only listener prefix.
            webServer = new WebServer(new string[] { textBoxPrefix.Text });
            loggedMessageConsole.AddOperationInProgress(webServer);
            // The clock option is set before Run; true is the value showSnapshot passes for a
            // snapshot shown outside Play.
            webServer.ForceComputerDateTime = checkBoxForceComputerDateTime.Checked;
            webServer.Run(snapshot);
            webServer.SetDatabaseResponse(snapshot, true);
            buttonServer.Text = "Stop server";
        }

        /// <summary>
        /// From the selected snapshot, selects and serves each next one when the time elapsed
        /// since Play, added to the first one's lag, reaches its lag.
        /// </summary>
        internal void StartPlay()
        {
            SharedDatabase snapshot = SelectedSnapshot;
            if (snapshot == null) return;
            // Timing starts from the selected snapshot's lag, not from the first snapshot of the
            // list.
            playStartTime = DateTime.Now;
            playStartLag = snapshot.Lag;
            timerPlay.Start();
            buttonPlay.Text = "Stop";
        }

        internal void StopPlay()
        {
            // Stopping a timer that is not running has no effect, so StartStopServer and PlayTick
            // call this whatever the timer's state.
            timerPlay.Stop();
            buttonPlay.Text = "Play";
        }

        /// <summary>
        /// Moves past each following snapshot whose lag is already reached and selects only the
        /// last of them, so ticks that come late skip snapshots; the selection change makes
        /// showSnapshot serve it. Example: index 2 selected, start lag 30, 20 s elapsed, items 3
        /// and 4 at lags 40 and 55: the target is 50, so next becomes 3. With no selection next
        /// starts at -1, so item 0 is picked once its lag is reached.
        /// </summary>
        internal void PlayTick(DateTime now)
        {
            int index = listViewSnapshots.SelectedIndices.Count == 1 ? listViewSnapshots.SelectedIndices[0] : -1;
            double lag = (now - playStartTime).TotalSeconds + playStartLag;
            int next = index;
            // This relies on OpenDataset having sorted the items by lag.
            while (next + 1 < listViewSnapshots.Items.Count && ((SharedDatabase)listViewSnapshots.Items[next + 1].Tag).Lag <= lag)
                next++;
            if (next != index)
            {
                listViewSnapshots.Items[next].Selected = true;
                listViewSnapshots.Items[next].EnsureVisible();
            }
            // Play ends once the last snapshot is reached, or when nothing is selected and no lag
            // has been reached.
            if (next < 0 || next == listViewSnapshots.Items.Count - 1)
                StopPlay();
        }

        private void showSnapshot(SharedDatabase snapshot)
        {
            // The grid is unbound first, so a null snapshot leaves it empty with blank boxes and
            // nothing is sent to the server.
            dataGridViewFields.DataSource = null;
            textBoxName.Text = snapshot == null ? "" : snapshot.Name;
            textBoxLag.Text = snapshot == null ? "" : snapshot.LagString;
            if (snapshot == null) return;
            snapshot.FillDatagrid(dataGridViewFields);
            // While playing, the served clock keeps running from the first snapshot.
            if (webServer != null)
                webServer.SetDatabaseResponse(snapshot, !timerPlay.Enabled);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, which every caller checks before going on.
        /// </summary>
        private string chooseFolder(string description)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Menu and button actions are wrapped here, so an exception shows its message in an error
        /// box and the window stays open.
        /// </summary>
        private void run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                MessageBox.Show(this, e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string folder = chooseFolder("Dataset folder");
            if (folder != null) run(() => OpenDataset(folder));
        }

        private void generateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string routeFile;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Route CSV (*.csv)|*.csv|All files|*.*";
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                routeFile = dialog.FileName;
            }
            // When appending, no folder is asked; the open dataset's folder is passed on, and
            // GenerateDataset uses that folder too.
            string folder = checkBoxAppend.Checked && datasetFolder != null ? datasetFolder : chooseFolder("Folder of the new dataset");
            if (folder != null) run(() => GenerateDataset(routeFile, folder));
        }

        private void importToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string logsFolder = chooseFolder("Folder of the K10 logs");
            // The output folder is asked through this callback only after a period has been
            // chosen.
            if (logsFolder != null) run(() => ImportK10Logs(logsFolder, () => chooseFolder("Folder of the extracted dataset")));
        }

        /// <summary>
        /// Builds the controls in code. The Fill split container is added before the console,
        /// server panel and menu, so those claim their edges first. After each binding the grid's
        /// Name column becomes read-only, the Play timer ticks every 200 ms, and closing the window
        /// stops a running server.
        /// </summary>
        private void InitializeComponent()
        {
            MenuStrip menuStrip = new MenuStrip();
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("&File");
            fileMenu.DropDownItems.Add("&Open dataset...", null, openToolStripMenuItem_Click);
            fileMenu.DropDownItems.Add("&Generate from route CSV...", null, generateToolStripMenuItem_Click);
            fileMenu.DropDownItems.Add("&Import K10 logs...", null, importToolStripMenuItem_Click);
            fileMenu.DropDownItems.Add("&Quit", null, (s, e) => Close());
            ToolStripMenuItem helpMenu = new ToolStripMenuItem("&Help");
            helpMenu.DropDownItems.Add("&About", null, (s, e) => new FormAbout("PriveBex").ShowDialog(this));
            menuStrip.Items.AddRange(new ToolStripItem[] { fileMenu, helpMenu });

            FlowLayoutPanel serverPanel = new FlowLayoutPanel();
            serverPanel.Dock = DockStyle.Top;
            serverPanel.AutoSize = true;
            textBoxPrefix = new TextBox();
            textBoxPrefix.Text = "http://localhost:8080/";
            textBoxPrefix.Width = 200;
            checkBoxForceComputerDateTime = new CheckBox();
            checkBoxForceComputerDateTime.Text = "Computer date and time";
            checkBoxForceComputerDateTime.AutoSize = true;
            checkBoxForceComputerDateTime.CheckedChanged += (s, e) => { if (webServer != null) webServer.ForceComputerDateTime = checkBoxForceComputerDateTime.Checked; };
            buttonServer = new Button();
            buttonServer.Text = "Start server";
            buttonServer.AutoSize = true;
            buttonServer.Click += (s, e) => run(StartStopServer);
            buttonPlay = new Button();
            buttonPlay.Text = "Play";
            buttonPlay.Click += (s, e) => { if (timerPlay.Enabled) StopPlay(); else StartPlay(); };
            checkBoxAppend = new CheckBox();
            checkBoxAppend.Text = "Generate into the open dataset after (s)";
            checkBoxAppend.AutoSize = true;
            numericUpDownLagGap = new NumericUpDown();
            numericUpDownLagGap.Maximum = 86400;
            numericUpDownLagGap.Value = 60;
            serverPanel.Controls.AddRange(new Control[] { new Label { Text = "Prefix", AutoSize = true }, textBoxPrefix, checkBoxForceComputerDateTime, buttonServer, buttonPlay, checkBoxAppend, numericUpDownLagGap });

            listViewSnapshots = new ListView();
            listViewSnapshots.Dock = DockStyle.Fill;
            listViewSnapshots.View = System.Windows.Forms.View.Details;
            listViewSnapshots.FullRowSelect = true;
            listViewSnapshots.HideSelection = false;
            listViewSnapshots.MultiSelect = false;
            listViewSnapshots.Columns.Add("Lag", 80);
            listViewSnapshots.Columns.Add("Name", 220);
            listViewSnapshots.SelectedIndexChanged += (s, e) => showSnapshot(SelectedSnapshot);

            FlowLayoutPanel snapshotPanel = new FlowLayoutPanel();
            snapshotPanel.Dock = DockStyle.Top;
            snapshotPanel.AutoSize = true;
            textBoxName = new TextBox();
            textBoxName.Width = 250;
            textBoxLag = new TextBox();
            Button buttonSave = new Button();
            buttonSave.Text = "Save";
            buttonSave.Click += (s, e) => run(SaveSelectedSnapshot);
            snapshotPanel.Controls.AddRange(new Control[] { new Label { Text = "Name", AutoSize = true }, textBoxName, new Label { Text = "Lag", AutoSize = true }, textBoxLag, buttonSave });

            dataGridViewFields = new DataGridView();
            dataGridViewFields.Dock = DockStyle.Fill;
            dataGridViewFields.AllowUserToAddRows = false;
            dataGridViewFields.AllowUserToDeleteRows = false;
            dataGridViewFields.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridViewFields.DataBindingComplete += (s, e) => { if (dataGridViewFields.Columns.Contains("Name")) dataGridViewFields.Columns["Name"].ReadOnly = true; };

            SplitContainer splitContainer = new SplitContainer();
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Panel1.Controls.Add(listViewSnapshots);
            splitContainer.Panel2.Controls.Add(dataGridViewFields);
            splitContainer.Panel2.Controls.Add(snapshotPanel);

            loggedMessageConsole = new LoggedMessageConsole();
            loggedMessageConsole.Dock = DockStyle.Bottom;
            loggedMessageConsole.Height = 150;

            timerPlay = new Timer();
            timerPlay.Interval = 200;
            timerPlay.Tick += (s, e) => PlayTick(DateTime.Now);

            ClientSize = new System.Drawing.Size(900, 600);
            Controls.Add(splitContainer);
            splitContainer.SplitterDistance = 320;
            Controls.Add(loggedMessageConsole);
            Controls.Add(serverPanel);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Text = "PriveBex";
            FormClosing += (s, e) => { if (webServer != null) StartStopServer(); };
        }
    }
}
