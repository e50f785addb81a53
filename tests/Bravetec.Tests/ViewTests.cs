/*
 * Checks the WinForms helpers: HSV colors, the COM port combo box, the ListView integer comparer,
 * FormConfigurationFiles, FormAbout, OperationInProgressForm and LoggedMessageConsole. Two nested
 * subclasses expose protected members so tests can send messages, progress and key presses without
 * real operations or a keyboard. Controls are looked up by their names through find, and forms are
 * shown first where visibility or layout matters.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Bravetec.Commons.Reporting;
using Bravetec.Commons.View;
using Bravetec.Commons.View.Controls;
using Bravetec.Commons.View.Forms;
using Xunit;

namespace Bravetec.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// Turns the protected reporting calls into public ones, so a test acts as a running
        /// operation.
        /// </summary>
        private class Operation : OperationInProgress
        {
            public void Report(MessageCriticity criticity, string message) { sendInProgressMessage(criticity, message); }

            public void Progress(uint max, uint position)
            {
                // initProgression sets the maximum before progression sets the position.
                initProgression(max);
                progression(position);
            }
        }

        private class PortsComboBox : COMPortComboBox
        {
            /// <summary>
            /// Calls the key handler directly, as a key press would.
            /// </summary>
            public void PressKey(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        }

        private static T find<T>(Control parent, string name) where T : Control
        {
            // Find searches nested containers as well; Single throws unless exactly one control
            // has the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void ColorHsvConvertsAndInverts()
        {
            // Alpha 128 is kept through the conversion and back.
            ColorHSV red = new ColorHSV(Color.FromArgb(128, 255, 0, 0));
            Assert.Equal(0, red.Hue);
            Assert.Equal(1, red.Saturation);
            Assert.Equal(1, red.Value);
            Assert.Equal(Color.FromArgb(128, 255, 0, 0), red.ToColor());
            // Red inverts to cyan, with the same alpha.
            Assert.Equal(Color.FromArgb(128, 0, 255, 255), red.Invert());
            // Value 51/255 = 0.2 becomes 0.8, that is 204; alpha is 255 here.
            Assert.Equal(Color.FromArgb(255, 204, 204, 204), new ColorHSV(Color.FromArgb(51, 51, 51)).Invert());
        }

        [Fact]
        public void PortComboBoxSelectsOnlyListedPortsAndRefreshesOnF5()
        {
            using (PortsComboBox box = new PortsComboBox())
            {
                box.Items.AddRange(new object[] { "COM1", "COM2" });
                // Nothing is selected yet, so the property is null.
                Assert.Null(box.SelectedPort);
                box.SelectedPort = "COM2";
                // COM9 is not listed, so COM2 stays selected.
                box.SelectedPort = "COM9";
                Assert.Equal("COM2", box.SelectedPort);
                // F5 reloads the list from the system's port names.
                box.PressKey(Keys.F5);
                Assert.Equal(SerialPort.GetPortNames(), box.Items.Cast<string>().ToArray());
            }
        }

        [Fact]
        public void ListViewIntegerComparerSortsNumerically()
        {
            ListViewItem[] items = new[] { "10", "9", "100" }.Select(value => new ListViewItem(new[] { "x", value })).ToArray();
            // Compares column 1 as numbers; as text the order would be 10, 100, 9.
            Array.Sort(items, new ListViewIntegerComparer(1));
            Assert.Equal(new[] { "9", "10", "100" }, items.Select(i => i.SubItems[1].Text));
        }

        private enum Mode { Slow, Fast }

        [Fact]
        public void FormFieldsAreSavedToNamedFilesAndLoadedBack()
        {
            string folder = TestFolder.Create();
            TextBox name = new TextBox(), notes = new TextBox { Multiline = true };
            NumericUpDown speed = new NumericUpDown { Maximum = 1000 };
            ComboBox port = new ComboBox(), mode = new ComboBox();
            mode.Items.AddRange(new object[] { Mode.Slow, Mode.Fast });
            CheckBox active = new CheckBox();
            // Each field has a name, a control and a default.
            FormConfigurationFiles configurations = new FormConfigurationFiles(".cfg", new[] {
                new FieldProperty("Name", name, "bus"), new FieldProperty("Notes", notes, ""),
                new FieldProperty("Speed", speed, 50), new FieldProperty("Port", port, "COM1"),
                new FieldProperty("Mode", mode, Mode.Slow), new FieldProperty("Active", active, true) });

            Assert.Empty(configurations.LoadConfigurationsList(folder));
            // Loading an unsaved name returns false and leaves every field at its default.
            Assert.False(configurations.LoadConfiguration("motor"));
            Assert.Equal(new object[] { "bus", 50m, "COM1", Mode.Slow, true }, new object[] { name.Text, speed.Value, port.Text, mode.SelectedItem, active.Checked });
            Assert.NotEqual(Color.Yellow, name.BackColor);

            name.Text = "tram";
            // An edited field turns yellow until it is saved.
            Assert.Equal(Color.Yellow, name.BackColor);
            notes.Lines = new[] { "first | one", "second" };
            speed.Value = 70;
            port.Text = "COM3";
            mode.SelectedItem = Mode.Fast;
            active.Checked = false;
            Assert.True(configurations.SaveConfiguration("motor"));
            Assert.Equal(SystemColors.Window, name.BackColor);
            // Saved names are listed without their extension.
            Assert.Equal(new[] { "motor" }, configurations.LoadConfigurationsList(folder));

            name.Text = "";
            notes.Text = "";
            speed.Value = 0;
            mode.SelectedItem = Mode.Slow;
            active.Checked = true;
            Assert.True(configurations.LoadConfiguration("motor"));
            Assert.Equal(new object[] { "tram", 70m, "COM3", Mode.Fast, false }, new object[] { name.Text, speed.Value, port.Text, mode.SelectedItem, active.Checked });
            // A '|' inside a line comes back as '/'.
            Assert.Equal(new[] { "first / one", "second" }, notes.Lines);

            // A file that lacks a field loads its default and says so.
            string partial = Path.Combine(folder, "partial.txt");
            // Only two fields are given, so LoadFile returns false and Port takes its default.
            File.WriteAllLines(partial, new[] { "Name=car", "Speed=12" });
            Assert.False(configurations.LoadFile(partial));
            Assert.Equal("car", name.Text);
            Assert.Equal(12m, speed.Value);
            Assert.Equal("COM1", port.Text);
            // Saving writes every field, so the reload then returns true.
            Assert.True(configurations.SaveFile(partial));
            Assert.True(configurations.LoadFile(partial));
        }

        [Fact]
        public void AboutShowsTheCallerVersionLogoAndLibraries()
        {
            using (FormAbout about = new FormAbout("Tests"))
            {
                // The label joins the given name with the version of the calling assembly, here
                // the test assembly.
                Assert.Equal("Tests version " + typeof(ViewTests).Assembly.GetName().Version, find<Label>(about, "labelInfo").Text);
                Assert.NotNull(find<PictureBox>(about, "pictureBox1").Image);
                ListView versions = find<ListView>(about, "listViewVersions");
                Assert.Contains("Bravetec.Commons.View", versions.Items.Cast<ListViewItem>().Select(i => i.Text));
                // The list shows Bravetec.Commons.View but not the test assembly.
                Assert.DoesNotContain("Bravetec.Tests", versions.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void OperationInProgressFormFollowsItsOperationsAndLogsTheirMessages()
        {
            using (OperationInProgressForm form = new OperationInProgressForm(true, "Working"))
            {
                form.Show();
                Operation primary = new Operation(), secondary = new Operation();
                form.SetPrimary(primary);
                form.AddSecondary(secondary);
                primary.Progress(10, 4);
                primary.Report(MessageCriticity.Warning, "main step");
                secondary.Progress(5, 5);
                secondary.Report(MessageCriticity.Debug, "detail");
                // A direct call replaces the maximum 10 with 8; the position 4 stays.
                form.InitProgression(8, OperationLevel.Primary);
                // The direct message replaces "detail" on the secondary label.
                form.SendMessage("direct", MessageCriticity.Information, OperationLevel.Secondary);

                Assert.Equal("Working", form.Text);
                Assert.Equal("main step", find<Label>(form, "labelMainMessage").Text);
                Assert.Equal(new[] { 8, 4 }, new[] { find<ProgressBar>(form, "progressBarMain").Maximum, find<ProgressBar>(form, "progressBarMain").Value });
                Assert.Equal("direct", find<Label>(form, "labelSecondaryMessage").Text);
                Assert.Equal(5, find<ProgressBar>(form, "progressBarSecondary").Value);

                // The console shows Debug only while its Debug is on.
                LoggedMessageConsole console = find<LoggedMessageConsole>(form, "loggedMessageConsole");
                RichTextBox text = console.Controls.OfType<RichTextBox>().Single();
                // Debug is on when the form is built, so the detail is logged with its level
                // marker.
                Assert.Contains(" ** DEBUG * detail", text.Text);
                console.Debug = false;
                secondary.Report(MessageCriticity.Debug, "hidden");
                Assert.DoesNotContain("hidden", text.Text);

                // Once removed, an operation's messages reach neither the labels nor the console.
                form.RemoveSecondary(secondary);
                form.RemovePrimary();
                primary.Report(MessageCriticity.Error, "after removal");
                Assert.Equal("main step", find<Label>(form, "labelMainMessage").Text);
                Assert.DoesNotContain("after removal", text.Text);
            }
        }

        [Fact]
        public void LoggedMessageConsoleToolBarTogglesDebugAndHides()
        {
            using (Form form = new Form())
            {
                LoggedMessageConsole console = new LoggedMessageConsole();
                form.Controls.Add(console);
                // The console sits in a shown form, so its Visible reflects hiding it.
                form.Show();
                ToolStrip toolBar = console.Controls.OfType<ToolStrip>().Single();
                Assert.True(toolBar.Visible);
                // Hiding the debug button makes it unavailable, but PerformClick below still
                // toggles Debug.
                console.ShowDebugButton = false;
                Assert.False(toolBar.Items[0].Available);

                Operation operation = new Operation();
                console.AddOperationInProgress(operation);
                // Logged while Debug is off, and not added when Debug is turned on later.
                operation.Report(MessageCriticity.Debug, "first");
                ((ToolStripButton)toolBar.Items[0]).PerformClick();
                Assert.True(console.Debug);
                operation.Report(MessageCriticity.Debug, "second");
                string text = console.Controls.OfType<RichTextBox>().Single().Text;
                Assert.DoesNotContain("first", text);
                Assert.Contains("second", text);

                // The second button hides the console itself.
                toolBar.Items[1].PerformClick();
                Assert.False(console.Visible);
                console.ShowToolBar = false;
                Assert.False(toolBar.Visible);
            }
        }
    }
}
