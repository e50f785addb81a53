namespace Bravetec.Commons.Reporting.View
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

    /// <summary>
    /// Classe gérant la remontée d'erreur dans une RichTextBox passée en paramètre.
    /// </summary>
    [Obsolete("Rather use the control Bravetec.Commons.View.LoggedMessageConsole")]
    public class ConsoleManager
	{

		private RichTextBox console;
		private Control form;

		private bool debug;

        /// <summary>
        /// Classe gérant la remontée d'erreur dans une RichTextBox passée en paramètre.
        /// </summary>
        /// <param name="console">RichTextBox où est logger la console</param>
		/// <param name="form">Contrôle parent de la RichTextBox, utilisé pour les appels depuis un autre thread</param>
        public ConsoleManager(RichTextBox console, Control form)
		{
			this.console = console;
			this.form = form;

            // This styling overrides whatever was set on the RichTextBox in the designer.
            this.console.BackColor = Color.Black;
            this.console.BorderStyle = BorderStyle.FixedSingle;
			this.console.Font = new System.Drawing.Font("Courier New", 8F, System.Drawing.FontStyle.Regular,
				System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            // Clears any existing content so the console starts empty.
            this.console.Text = "";
            // Without wrapping, long messages stay on one line and keep the timestamp column lined
            // up.
            this.console.WordWrap = false;
		}

        /// <summary>
        /// Défini si le niveau de message est en mode debug
        /// </summary>
		public bool Debug 
		{
			get
			{
				return this.debug;
			}
			set
			{
				this.debug = value;
			}
		}

        /// <summary>
        /// Permet d'attacher un OperationInProgress à la console
        /// </summary>
        public void  addOperationInProgress(OperationInProgress op)
		{
			op.InProgressMessage  += new InProgressMessageHandler(OnInProgressMessage);
		}

        /// <summary>
        /// Permet de retirer un OperationInProgress à la console
        /// </summary>
        public void  removeOperationInProgress(OperationInProgress op)
		{
			op.InProgressMessage  -= new InProgressMessageHandler(OnInProgressMessage);
		}

        /// <summary>
        /// Callback de mises à jours d'un OperationInProgress
        /// </summary>
        /// <param name="sender">Operation Remontant l'information</param>
        /// <param name="e">Arguements contenant les informations à remonter</param>
		private void OnInProgressMessage(object sender, InProgressMessageEventArgs e)
		{
            // Debug messages are filtered before the thread check, so they are never queued onto
            // the UI thread.
            if (e.Criticity == MessageCriticity.Debug && !debug)
            {
                return;
            }
            if (form.InvokeRequired)
            {
                // BeginInvoke queues the call without waiting, so the operation is not blocked by
                // the UI. Messages from one thread keep their order.
                form.BeginInvoke(new InProgressMessageHandler(OnInProgressMessage), new object[] { sender, e });
                return;
            }
            this.logConsoleMessageInsideThread(e.Message, e.Criticity);
		}

        /// <summary>
        /// Permet d'ajouter un message à la console
        /// </summary>
        /// <param name="message">Votre message</param>
        /// <param name="criticity">Degré de criticité</param>
		public void LogConsoleMessage(string message, MessageCriticity criticity)
        {
            // OnInProgressMessage filters Debug messages on every thread and queues the call onto
            // the UI thread when needed.
            OnInProgressMessage(this, new InProgressMessageEventArgs(message,criticity));
        }

        /// <summary>
        /// Appel pour logger un message dans le thread de la console.
        /// </summary>
        /// <param name="message">Votre message</param>
        /// <param name="criticity">Degré de criticité</param>
        private void logConsoleMessageInsideThread(string message, MessageCriticity criticity)
        {
            // The console reference is only set by the constructor, so this protects against a
            // null RichTextBox passed in.
            if (this.console == null)
            {
                return;
            }

            // The time is taken when the message is drawn, not when it is sent, so queued messages
            // show when they were displayed.
            String time = DateTime.Now.ToString("HH:mm:ss:fff");
            
            // Setting SelectedText inserts at the caret with the current selection colours. Each
            // prefix has to be styled before its text is assigned.
            switch (criticity)
            {
                case MessageCriticity.Warning:
                    this.console.SelectionBackColor = Color.LightCoral;
                    this.console.SelectionColor = Color.Black;
                    this.console.SelectedText = time + " >> WARN >> ";
                    break;
                case MessageCriticity.Error:
                    this.console.SelectionBackColor = Color.Red;
                    this.console.SelectionColor = Color.Black;
                    this.console.SelectedText = time + " !! ERROR ! ";
                    break;
                case MessageCriticity.Information:
                    this.console.SelectionBackColor = Color.Black;
                    this.console.SelectionColor = Color.LightBlue;
                    this.console.SelectedText = time + " == INFO == ";
                    break;
                case MessageCriticity.InfoOut:
                    this.console.SelectionBackColor = Color.White;
                    this.console.SelectionColor = Color.Gray;
                    // For InfoOut and InfoIn the time is drawn grey and the direction marker gets
                    // its own colour, so each field is written separately.
                    this.console.SelectedText = time;
                    this.console.SelectionColor = Color.DarkBlue;
                    this.console.SelectedText = " ->> TX ->> ";
                    break;
                case MessageCriticity.InfoIn:
                    this.console.SelectionBackColor = Color.White;
                    this.console.SelectionColor = Color.Gray;
                    this.console.SelectedText = time;
                    this.console.SelectionColor = Color.SaddleBrown;
                    this.console.SelectedText = " <<- RX <<- ";
                    break;
                case MessageCriticity.Debug:
                    this.console.SelectionBackColor = Color.Black;
                    this.console.SelectionColor = Color.LightGreen;
                    this.console.SelectedText = time + " ** DEBUG * ";
                    break;
            }
        
            // The message keeps the last colours set, since only the prefix segments change them.
            this.console.SelectedText = message + "\n";
            // Putting the caret back at 0 means the next message is inserted at the top, so the
            // newest line always appears first.
            this.console.SelectionStart = 0;
        }
	}
}
