/*
 * Picks a base folder, fills the lines box from the routes file found under it, and runs the tile
 * generation for the chosen views away from the UI thread. Choosing a folder through the browse
 * dialog calls SetBaseFolder, which reads the routes description file and lists each distinct line
 * id. The Generate button reads every option on the UI thread and builds an engine from the folder
 * and check box. A new thread then runs the static Generate, and BeginInvoke brings the result
 * back to close the progress form, show any error before the engine's report and re-enable the
 * button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Bravetec.Commons.View.Forms;
using Bravetec.TilesProcessor.Engine;

namespace Bravetec.TilesProcessor
{
    /// <summary>
    /// Main window: chooses the base folder, the lines and the views, runs the generation on a
    /// worker thread and shows its report.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// Internal, so other code in the assembly can set and read these controls directly.
        /// </summary>
        internal TextBox textBoxBaseFolder;
        internal TextBox textBoxLines;
        internal CheckBox checkBox3StopsView;
        internal CheckBox checkBoxLineView;
        internal CheckBox checkBoxChecks;
        internal Button buttonGenerate;
        internal TextBox textBoxReport;

        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the base folder and fills the lines with the line ids of its routes file.
        /// </summary>
        internal void SetBaseFolder(string baseFolder)
        {
            textBoxBaseFolder.Text = baseFolder;
            // GenerationPaths turns the base folder into the routes description file's path.
            GenerationPaths paths = new GenerationPaths();
            paths.BaseFolderPath = baseFolder;
            List<string> lines = new List<string>();
            // With no routes file the lines box is emptied.
            if (File.Exists(paths.RoutesDescriptionFilePath))
            {
                foreach (string routeLine in File.ReadAllLines(paths.RoutesDescriptionFilePath))
                {
                    Route route = Route.Extract(routeLine);
                    if (route != null && !lines.Contains(route.LineId))
                        lines.Add(route.LineId);
                }
            }
            textBoxLines.Text = string.Join(",", lines.ToArray());
        }

        internal string[] Lines
        {
            get
            {
                List<string> lines = new List<string>();
                // Entries are trimmed and blank ones dropped, so " 1, ,2 " gives { "1", "2" }.
                foreach (string line in textBoxLines.Text.Split(','))
                    if (line.Trim().Length > 0)
                        lines.Add(line.Trim());
                return lines.ToArray();
            }
        }

        internal EngineFilesGenerator CreateEngine()
        {
            EngineFilesGenerator engine = new EngineFilesGenerator();
            engine.BaseFolderPath = textBoxBaseFolder.Text;
            // Generated files go to a fixed subfolder of the base folder.
            engine.OutputFolderPath = Path.Combine(textBoxBaseFolder.Text, GenerationPaths.OutputSubfolder);
            engine.GenerateChecks = checkBoxChecks.Checked;
            return engine;
        }

        /// <summary>
        /// Static and given only plain values, so it touches no control and can run on the worker
        /// thread. Steps run in the order written, and an exception from any step skips all the
        /// steps after it.
        /// </summary>
        internal static void Generate(EngineFilesGenerator engine, string[] lines, bool threeStopsView, bool lineView)
        {
            if (threeStopsView)
            {
                engine.Separate3StopsViewStops();
                engine.Separate3StopsViewTerminus();
                engine.Separate3StopsViewSectionsTracks();
                engine.GenerateRouteMaps(lines);
                engine.Generate3StopsViewMapBackgrounds();
                engine.Generate3StopsViewTracks(lines);
                engine.GenerateLine3StopsFullView(lines);
            }
            if (lineView)
            {
                engine.SeparateLineViewStops();
                engine.SeparateLineViewTerminus();
                engine.SeparateLineViewSectionsTracks();
                engine.GenerateLineViewTracks(lines);
                engine.CopyLineViewMaps(lines);
            }
        }

        private void buttonGenerate_Click(object sender, EventArgs e)
        {
            // Controls are read here on the UI thread, because the worker thread must not touch
            // them.
            EngineFilesGenerator engine = CreateEngine();
            string[] lines = Lines;
            bool threeStopsView = checkBox3StopsView.Checked, lineView = checkBoxLineView.Checked;
            OperationInProgressForm progressForm = new OperationInProgressForm(false, "Generation");
            progressForm.SetPrimary(engine);
            progressForm.Show(this);
            // Stays disabled until the callback below runs, so only one generation runs at a time.
            buttonGenerate.Enabled = false;
            textBoxReport.Text = "";
            new Thread(() =>
            {
                // Stays empty on success, so only the report is shown.
                string error = "";
                try
                {
                    Generate(engine, lines, threeStopsView, lineView);
                }
                catch (Exception ex)
                {
                    // The report is still shown after the error text, covering the steps done
                    // before the failure.
                    error = "Generation stopped by an error: " + ex.Message + "\r\n\r\n";
                }
                // BeginInvoke posts the update to the UI thread without blocking the worker.
                BeginInvoke((MethodInvoker)delegate
                {
                    progressForm.Close();
                    textBoxReport.Text = error + engine.Report.GetReport();
                    buttonGenerate.Enabled = true;
                });
            }).Start();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = "Base folder";
                // The folder is applied only when the dialog is confirmed.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SetBaseFolder(dialog.SelectedPath);
            }
        }

        /// <summary>
        /// Builds the window in code. Both view boxes start checked and image checks start off, and
        /// the base folder box is read-only, so the folder can only be set through the browse
        /// dialog. The report box is added before the top-docked panel and menu so that it fills
        /// the space they leave.
        /// </summary>
        private void InitializeComponent()
        {
            MenuStrip menuStrip = new MenuStrip();
            ToolStripMenuItem helpMenu = new ToolStripMenuItem("&Help");
            helpMenu.DropDownItems.Add("&About", null, (s, e) => new FormAbout("TilesProcessor").ShowDialog(this));
            menuStrip.Items.Add(helpMenu);

            TableLayoutPanel panel = new TableLayoutPanel();
            panel.Dock = DockStyle.Top;
            panel.AutoSize = true;
            panel.ColumnCount = 3;
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            textBoxBaseFolder = new TextBox();
            textBoxBaseFolder.Dock = DockStyle.Fill;
            textBoxBaseFolder.ReadOnly = true;
            Button buttonBrowse = new Button();
            buttonBrowse.Text = "...";
            buttonBrowse.Click += buttonBrowse_Click;
            textBoxLines = new TextBox();
            textBoxLines.Dock = DockStyle.Fill;
            checkBox3StopsView = new CheckBox();
            checkBox3StopsView.Text = "3 stops view";
            checkBox3StopsView.Checked = true;
            checkBoxLineView = new CheckBox();
            checkBoxLineView.Text = "Line view";
            checkBoxLineView.Checked = true;
            checkBoxChecks = new CheckBox();
            checkBoxChecks.Text = "Check images";
            buttonGenerate = new Button();
            buttonGenerate.Text = "Generate";
            buttonGenerate.Click += buttonGenerate_Click;
            FlowLayoutPanel options = new FlowLayoutPanel();
            options.AutoSize = true;
            options.Controls.AddRange(new Control[] { checkBox3StopsView, checkBoxLineView, checkBoxChecks });
            panel.Controls.Add(new Label { Text = "Base folder", AutoSize = true }, 0, 0);
            panel.Controls.Add(textBoxBaseFolder, 1, 0);
            panel.Controls.Add(buttonBrowse, 2, 0);
            panel.Controls.Add(new Label { Text = "Lines", AutoSize = true }, 0, 1);
            panel.Controls.Add(textBoxLines, 1, 1);
            panel.Controls.Add(options, 1, 2);
            panel.Controls.Add(buttonGenerate, 2, 2);

            textBoxReport = new TextBox();
            textBoxReport.Dock = DockStyle.Fill;
            textBoxReport.Multiline = true;
            textBoxReport.ReadOnly = true;
            textBoxReport.ScrollBars = ScrollBars.Both;

            ClientSize = new System.Drawing.Size(700, 500);
            Controls.Add(textBoxReport);
            Controls.Add(panel);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;
            Text = "TilesProcessor";
        }
    }
}
