namespace Bravetec.Commons.View.Forms
{
	partial class OperationInProgressForm
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TabControl tabControlDisplayMode;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Label labelMainMessage;
		private System.Windows.Forms.ProgressBar progressBarMain;
		private System.Windows.Forms.Label labelSecondaryMessage;
		private System.Windows.Forms.ProgressBar progressBarSecondary;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelProgression;
		private LoggedMessageConsole loggedMessageConsole;

		private int mainErrorsCount;
		private int mainWarningsCount;
		private int secondaryErrorsCount;
		private int secondaryWarningsCount;

		/// <summary>
		/// Nettoyage des ressources utilisées.
		/// </summary>
		/// <param name="disposing">true si les ressources managées doivent être supprimées ; sinon, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur Windows Form

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne pas modifier
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControlDisplayMode = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tableLayoutPanelProgression = new System.Windows.Forms.TableLayoutPanel();
			this.labelMainMessage = new System.Windows.Forms.Label();
			this.progressBarMain = new System.Windows.Forms.ProgressBar();
			this.labelSecondaryMessage = new System.Windows.Forms.Label();
			this.progressBarSecondary = new System.Windows.Forms.ProgressBar();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.loggedMessageConsole = new Bravetec.Commons.View.LoggedMessageConsole();
			this.tabControlDisplayMode.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tableLayoutPanelProgression.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControlDisplayMode
			// 
			this.tabControlDisplayMode.Controls.Add(this.tabPage1);
			this.tabControlDisplayMode.Controls.Add(this.tabPage2);
			this.tabControlDisplayMode.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControlDisplayMode.Location = new System.Drawing.Point(0, 0);
			this.tabControlDisplayMode.Name = "tabControlDisplayMode";
			this.tabControlDisplayMode.SelectedIndex = 0;
			this.tabControlDisplayMode.Size = new System.Drawing.Size(494, 246);
			this.tabControlDisplayMode.TabIndex = 1;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.tableLayoutPanelProgression);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(486, 220);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanelProgression
			// 
			this.tableLayoutPanelProgression.ColumnCount = 1;
			this.tableLayoutPanelProgression.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelProgression.Controls.Add(this.labelMainMessage, 0, 0);
			this.tableLayoutPanelProgression.Controls.Add(this.progressBarMain, 0, 1);
			this.tableLayoutPanelProgression.Controls.Add(this.labelSecondaryMessage, 0, 2);
			this.tableLayoutPanelProgression.Controls.Add(this.progressBarSecondary, 0, 3);
			this.tableLayoutPanelProgression.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelProgression.Location = new System.Drawing.Point(3, 3);
			this.tableLayoutPanelProgression.Name = "tableLayoutPanelProgression";
			this.tableLayoutPanelProgression.RowCount = 5;
			this.tableLayoutPanelProgression.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.tableLayoutPanelProgression.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.tableLayoutPanelProgression.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.tableLayoutPanelProgression.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
			this.tableLayoutPanelProgression.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelProgression.Size = new System.Drawing.Size(480, 214);
			this.tableLayoutPanelProgression.TabIndex = 4;
			// 
			// labelMainMessage
			// 
			this.labelMainMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.labelMainMessage.Location = new System.Drawing.Point(3, 1);
			this.labelMainMessage.Name = "labelMainMessage";
			this.labelMainMessage.Size = new System.Drawing.Size(474, 23);
			this.labelMainMessage.TabIndex = 0;
			this.labelMainMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressBarMain
			// 
			this.progressBarMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBarMain.Location = new System.Drawing.Point(3, 28);
			this.progressBarMain.Name = "progressBarMain";
			this.progressBarMain.Size = new System.Drawing.Size(474, 19);
			this.progressBarMain.TabIndex = 1;
			// 
			// labelSecondaryMessage
			// 
			this.labelSecondaryMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.labelSecondaryMessage.Location = new System.Drawing.Point(3, 51);
			this.labelSecondaryMessage.Name = "labelSecondaryMessage";
			this.labelSecondaryMessage.Size = new System.Drawing.Size(474, 23);
			this.labelSecondaryMessage.TabIndex = 2;
			this.labelSecondaryMessage.Text = "label2";
			this.labelSecondaryMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// progressBarSecondary
			// 
			this.progressBarSecondary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.progressBarSecondary.Location = new System.Drawing.Point(3, 78);
			this.progressBarSecondary.Name = "progressBarSecondary";
			this.progressBarSecondary.Size = new System.Drawing.Size(474, 19);
			this.progressBarSecondary.TabIndex = 3;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.loggedMessageConsole);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(486, 220);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// loggedMessageConsole
			// 
			this.loggedMessageConsole.Debug = true;
			this.loggedMessageConsole.Dock = System.Windows.Forms.DockStyle.Fill;
			this.loggedMessageConsole.Location = new System.Drawing.Point(3, 3);
			this.loggedMessageConsole.Margin = new System.Windows.Forms.Padding(0);
			this.loggedMessageConsole.Name = "loggedMessageConsole";
			this.loggedMessageConsole.ShowDebugButton = false;
			this.loggedMessageConsole.ShowHideButton = false;
			this.loggedMessageConsole.ShowToolBar = false;
			this.loggedMessageConsole.Size = new System.Drawing.Size(480, 214);
			this.loggedMessageConsole.TabIndex = 0;
			// 
			// OperationInProgressForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(494, 246);
			this.ControlBox = false;
			this.Controls.Add(this.tabControlDisplayMode);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OperationInProgressForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Operation in progress";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OperationInProgressForm_FormClosing);
			this.tabControlDisplayMode.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tableLayoutPanelProgression.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
