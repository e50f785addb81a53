/*
 * A user control pairing a read-only rich text box with a tool strip, and handing the display of
 * operations' messages to a ConsoleManager built over that text box. The Debug button's checked
 * state is passed to the manager each time it changes, and the Hide button hides the whole
 * control. Operations added or removed here are only forwarded to the manager.
 */
using System;
using System.Windows.Forms;
using Bravetec.Commons.Reporting;
using Bravetec.Commons.Reporting.View;

namespace Bravetec.Commons.View {
	/// <summary>
	/// Console showing the messages of the operations it is given, newest first, with a tool bar
	/// to show Debug messages or hide the console.
	/// </summary>
	public class LoggedMessageConsole : UserControl {
		private RichTextBox richTextBox = new RichTextBox();
		private ToolStrip toolStrip = new ToolStrip();
		private ToolStripButton debugButton = new ToolStripButton("Debug");
		private ToolStripButton hideButton = new ToolStripButton("Hide");
		private ConsoleManager consoleManager;

		public LoggedMessageConsole() {
			richTextBox.Dock = DockStyle.Fill;
			richTextBox.ReadOnly = true;
			debugButton.CheckOnClick = true;
			// The handler reads consoleManager only when it fires, which comes after the
			// constructor's last line has set it.
			debugButton.CheckedChanged += delegate { consoleManager.Debug = debugButton.Checked; };
			hideButton.Click += delegate { Visible = false; };
			toolStrip.Items.AddRange(new ToolStripItem[] { debugButton, hideButton });
			// The Fill-docked text box is added before the tool strip, so the strip claims its
			// edge first and the text box fills what remains.
			Controls.Add(richTextBox);
			Controls.Add(toolStrip);
			consoleManager = new ConsoleManager(richTextBox, this);
		}

		public bool Debug {
			get { return debugButton.Checked; }
			set { debugButton.Checked = value; }
		}

		public bool ShowToolBar {
			get { return toolStrip.Visible; }
			set { toolStrip.Visible = value; }
		}

		public bool ShowDebugButton {
			get { return debugButton.Available; }
			// Available, unlike Visible, also takes the button out of the strip's layout.
			set { debugButton.Available = value; }
		}

		public bool ShowHideButton {
			get { return hideButton.Available; }
			set { hideButton.Available = value; }
		}

		public void AddOperationInProgress(OperationInProgress operation) {
			consoleManager.addOperationInProgress(operation);
		}

		public void RemoveOperationInProgress(OperationInProgress operation) {
			consoleManager.removeOperationInProgress(operation);
		}
	}
}
