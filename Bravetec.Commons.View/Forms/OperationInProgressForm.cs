/*
 * A dialog that tracks a primary operation and, optionally, secondary ones, each with a message
 * label and a progress bar. SetPrimary and AddSecondary register an operation with the message
 * console and subscribe the form's handlers to its events. InitProgression, SetProgression and
 * SendMessage call the same handlers directly. Each handler moves itself onto the UI thread,
 * updates the bar or label, pumps pending messages and, for messages, counts errors and warnings.
 * Closing the form detaches every attached operation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bravetec.Commons.Reporting;

namespace Bravetec.Commons.View.Forms
{
    public partial class OperationInProgressForm : Form
    {
        /// <summary>
        /// Sizes the form to fit only the visible rows. It adds the offsets of each control from
        /// the layout panel up to the form, then the fixed row heights: 4 × 25 = 100 pixels with
        /// secondary rows, 2 × 25 = 50 without. It then adds the title bar and borders, plus a
        /// 10-pixel margin.
        /// </summary>
        public OperationInProgressForm(bool secondaryOperations, string operationTitle)
        {
            InitializeComponent();
            HiddenTabControl.HideTabs(tabControlDisplayMode);


            //Initializes Form by default componnents are visible
            if (operationTitle != null)
            {
                Text = operationTitle;

            }
            // Inside this constructor the bool parameter hides the secondaryOperations list field
            // of the same name.
            labelSecondaryMessage.Visible = secondaryOperations;
            progressBarSecondary.Visible = secondaryOperations;

            int rowCount = 0;

            // The walk stops when it reaches the form, so the panel must be nested inside this
            // form. Each step adds the control's Top and its bottom padding and margin.
            Control control = tableLayoutPanelProgression;
            do
            {
                rowCount += control.Top + control.Padding.Bottom + control.Margin.Bottom;
                control = control.Parent;

            } while (control != this);

            // Rows 0–1 hold the main label and bar, and rows 2–3 the secondary ones. Row 4 is
            // percent-sized filler and is never counted.
            for (int rowIndice = 0; rowIndice < (secondaryOperations ? 4 : 2); rowIndice++)
            {
                rowCount += (int)this.tableLayoutPanelProgression.RowStyles[rowIndice].Height;
            }
            // Height minus the client height is the size of the title bar and borders.
            int height = (rowCount + (Height - ClientRectangle.Height) + 10);
            Height = height;

        }
        /// <summary>
        /// A previous primary is detached first, so only the new operation drives the main bar and
        /// label.
        /// </summary>
        public void SetPrimary(OperationInProgress operation)
        {
            if (primaryOperation != null)
                RemovePrimary();

            primaryOperation = operation;
            // A delegate built with new on the same target and method compares equal to one
            // already subscribed, so the -= lines in RemovePrimary remove these subscriptions.
            loggedMessageConsole.AddOperationInProgress(operation);
            operation.InitProgression += new ProgressionValueEventHandler(OnMainInitProgression);
            operation.Progression += new ProgressionValueEventHandler(OnMainProgression);
            operation.InProgressMessage += new InProgressMessageHandler(OnMainInProgressMessage);
        }
        /// <summary>
        /// Does nothing when no primary is attached, so FormClosing can call it unconditionally.
        /// </summary>
        public void RemovePrimary()
        {
            if (primaryOperation == null)
                return;

            loggedMessageConsole.RemoveOperationInProgress(primaryOperation);
            primaryOperation.InitProgression -= new ProgressionValueEventHandler(OnMainInitProgression);
            primaryOperation.Progression -= new ProgressionValueEventHandler(OnMainProgression);
            primaryOperation.InProgressMessage -= new InProgressMessageHandler(OnMainInProgressMessage);

            primaryOperation = null;

        }
        /// <summary>
        /// There is no duplicate check: adding the same operation twice stores it twice and
        /// subscribes each handler twice.
        /// </summary>
        public void AddSecondary(OperationInProgress operation)
        {
            this.secondaryOperations.Add(operation);
            this.loggedMessageConsole.AddOperationInProgress(operation);
            operation.InitProgression += new ProgressionValueEventHandler(OnSecondaryInitProgression);
            operation.Progression += new ProgressionValueEventHandler(OnSecondaryProgression);
            operation.InProgressMessage += new InProgressMessageHandler(OnSecondaryInProgressMessage);
        }
        public void RemoveSecondary(OperationInProgress operation)
        {
            // A null operation is ignored. Otherwise one list entry and one subscription per event
            // are removed.
            if (operation == null)
                return;
            secondaryOperations.Remove(operation);
            loggedMessageConsole.RemoveOperationInProgress(operation);
            operation.InitProgression -= new ProgressionValueEventHandler(OnSecondaryInitProgression);
            operation.Progression -= new ProgressionValueEventHandler(OnSecondaryProgression);
            operation.InProgressMessage -= new InProgressMessageHandler(OnSecondaryInProgressMessage);
        }

        /// <summary>
        /// Lets a caller drive the bars without an operation object. Levels other than Primary and
        /// Secondary are ignored.
        /// </summary>
        public void InitProgression(uint maxProgression, OperationLevel level)
        {
            switch (level)
            {
                case OperationLevel.Primary:
                    this.OnMainInitProgression(this, new ProgressionValueEventArgs(maxProgression));
                    break;
                case OperationLevel.Secondary:
                    this.OnSecondaryInitProgression(this, new ProgressionValueEventArgs(maxProgression));
                    break;
            }
        }
        public void SetProgression(uint position, OperationLevel level)
        {
            switch (level)
            {
                case OperationLevel.Primary:
                    this.OnMainProgression(this, new ProgressionValueEventArgs(position));
                    break;
                case OperationLevel.Secondary:
                    this.OnSecondaryProgression(this, new ProgressionValueEventArgs(position));
                    break;
            }
        }

        public void SendMessage(string message, MessageCriticity criticityLevel, OperationLevel level)
        {
            switch (level)
            {
                case OperationLevel.Primary:
                    this.OnMainInProgressMessage(this, new InProgressMessageEventArgs(message, criticityLevel));
                    break;
                case OperationLevel.Secondary:
                    this.OnSecondaryInProgressMessage(this, new InProgressMessageEventArgs(message, criticityLevel));
                    break;
            }
        }

        /// <summary>
        /// Called off the UI thread, the handler re-posts itself with BeginInvoke and returns, so
        /// the update runs later on the UI thread.
        /// </summary>
        private void OnMainInitProgression(object sender, ProgressionValueEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ProgressionValueEventHandler(OnMainInitProgression), new object[] { sender, e });
                return;
            }

            this.progressBarMain.Maximum = (int)e.ProgressionValue;
            // DoEvents pumps pending messages so the bar repaints even while the UI thread is busy
            // with the work itself.
            Application.DoEvents();
        }
        private void OnMainProgression(object sender, ProgressionValueEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ProgressionValueEventHandler(OnMainProgression), new object[] { sender, e });
                return;
            }

            // ProgressBar throws when Value lies outside Minimum..Maximum, so the init event must
            // set Maximum before positions arrive.
            this.progressBarMain.Value = (int)e.ProgressionValue;
            Application.DoEvents();
        }
        private void OnMainInProgressMessage(object sender, InProgressMessageEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new InProgressMessageHandler(OnMainInProgressMessage), new object[] { sender, e });
                return;
            }

            labelMainMessage.Text = e.Message;
            Application.DoEvents();

            // Error and warning counts accumulate for the form's lifetime. Other criticities only
            // change the label.
            switch (e.Criticity)
            {
                case MessageCriticity.Error:
                    ++mainErrorsCount;
                    break;
                case MessageCriticity.Warning:
                    ++mainWarningsCount;
                    break;
            }
        }
        /// <summary>
        /// Every secondary operation shares this one bar and label, so the most recent event from
        /// any of them wins.
        /// </summary>
        private void OnSecondaryInitProgression(object sender, ProgressionValueEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ProgressionValueEventHandler(OnSecondaryInitProgression), new object[] { sender, e });
                return;
            }

            this.progressBarSecondary.Maximum = (int)e.ProgressionValue;
            Application.DoEvents();
        }
        private void OnSecondaryProgression(object sender, ProgressionValueEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new ProgressionValueEventHandler(OnSecondaryProgression), new object[] { sender, e });
                return;
            }

            this.progressBarSecondary.Value = (int)e.ProgressionValue;
            Application.DoEvents();
        }
        private void OnSecondaryInProgressMessage(object sender, InProgressMessageEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new InProgressMessageHandler(OnSecondaryInProgressMessage), new object[] { sender, e });
                return;
            }
            this.labelSecondaryMessage.Text = e.Message;
            Application.DoEvents();

            switch (e.Criticity)
            {
                case MessageCriticity.Error:
                    ++secondaryErrorsCount;
                    break;
                case MessageCriticity.Warning:
                    ++secondaryWarningsCount;
                    break;
            }
        }


        /// <summary>
        /// ToList copies the list because RemoveSecondary removes items from it, and a List throws
        /// if changed while it is being enumerated.
        /// </summary>
        private void OperationInProgressForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            RemovePrimary();
            secondaryOperations.ToList().ForEach(delegate(OperationInProgress operation) {
                RemoveSecondary(operation);
            });
        }


        /// <summary>
        /// Holds every attached secondary operation so they can all be detached when the form
        /// closes.
        /// </summary>
        private List<OperationInProgress> secondaryOperations = new List<OperationInProgress>();
        private OperationInProgress primaryOperation;
    }
}
