/*
 * Shows a list of log periods, one row each with start time, end time and the source files and
 * line numbers it spans. The caller reads SelectedPeriod once the form closes. Import starts
 * disabled and is enabled only while exactly one row is selected. Import closes the form with OK
 * and Quit closes it with Cancel.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using System.IO;

using Bravetec.PriveBex.L10n;
using Bravetec.PriveBex.Data;
using System.Drawing;

namespace Bravetec.PriveBex.View
{
	/// <summary>
	/// Formulaire
	/// </summary>
	public class FormLogsPeriods : Form
	{
		private System.ComponentModel.IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private FlowLayoutPanel flowLayoutPanel1;
		private ListView listViewPeriods;
		private ColumnHeader columnHeaderFrom;
		private ColumnHeader columnHeaderTo;
		private Button buttonQuit;
		private Button buttonImport;
		private ColumnHeader columnHeaderFiles;

		/// <summary>
		/// Périodes sélectionnée (null si aucune)
		/// </summary>		
		public K10LogsPeriod SelectedPeriod
		{
			get
			{
				// Returns null when no row is selected; MultiSelect is false, so at most one row
				// can be selected.
				if (listViewPeriods.SelectedItems.Count != 1) return null;
				// Tag holds the period object attached in the constructor.
				return (K10LogsPeriod)listViewPeriods.SelectedItems[0].Tag;
			}
		}


		

		/// <summary>
		/// Crée l'objet
		/// </summary>
		public FormLogsPeriods(List<K10LogsPeriod> logsPeriods)
		{
			// initialise les composants
			InitializeComponent();

			// initialise avec ceux passé en paramètres
			applyLocale();			
			foreach (K10LogsPeriod period in logsPeriods)
			{
				ListViewItem item = new ListViewItem();
				item.Text= period.Start.LineTime.ToString("yyyy/MM/dd HH:mm");
				item.SubItems.Add(period.End.LineTime.ToString("yyyy/MM/dd HH:mm"));
				// Joins file names and line numbers, for example "a.log#12 > b.log#40".
				item.SubItems.Add(Path.GetFileName(period.Start.LogFileName) + "#" + period.Start.LineNumber + " > " + Path.GetFileName(period.End.LogFileName) + "#" + period.End.LineNumber);

				listViewPeriods.Items.Add(item);
				// The period is attached before any selection can happen, so SelectedPeriod can
				// always cast Tag.
				item.Tag = period;
				
			}

			
		}

		private void listViewPeriods_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Tying Import to a single selection means that closing with OK normally leaves a
			// non-null SelectedPeriod.
			buttonImport.Enabled = (listViewPeriods.SelectedItems.Count == 1);
		}

		/// <summary>
		/// Applique les locales 
		/// </summary>
		private void applyLocale() 
		{
			// Runs after InitializeComponent and replaces the default English texts set there.
			buttonImport.Text = Texts.buttonImport;
			buttonQuit.Text = Texts.buttonQuit;
			columnHeaderFiles.Text = Texts.columnHeaderFiles;
			columnHeaderFrom.Text = Texts.columnHeaderFrom;
			columnHeaderTo.Text = Texts.columnHeaderTo;
			Text = Texts.formLogsPeriods;
			
		}

		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never assigns components, so it stays null and only base.Dispose
			// runs.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.flowLayoutPanel1 = new FlowLayoutPanel();
			this.buttonQuit = new Button();
			this.buttonImport = new Button();
			this.listViewPeriods = new ListView();
			this.columnHeaderFrom = new ColumnHeader();
			this.columnHeaderTo = new ColumnHeader();
			this.columnHeaderFiles = new ColumnHeader();
			this.tableLayoutPanel1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.listViewPeriods, 0, 0);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
			this.tableLayoutPanel1.Size = new Size(812, 389);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.buttonImport);
			this.flowLayoutPanel1.Controls.Add(this.buttonQuit);
			this.flowLayoutPanel1.Dock = DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new Point(3, 359);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new Size(806, 27);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// buttonQuit
			// 
			this.buttonQuit.DialogResult = DialogResult.Cancel;
			this.buttonQuit.Location = new Point(647, 3);
			this.buttonQuit.Name = "buttonQuit";
			this.buttonQuit.Size = new Size(75, 23);
			this.buttonQuit.TabIndex = 0;
			this.buttonQuit.Text = "Quit";
			this.buttonQuit.UseVisualStyleBackColor = true;
			// 
			// buttonImport
			// 
			this.buttonImport.DialogResult = DialogResult.OK;
			this.buttonImport.Enabled = false;
			this.buttonImport.Location = new Point(728, 3);
			this.buttonImport.Name = "buttonImport";
			this.buttonImport.Size = new Size(75, 23);
			this.buttonImport.TabIndex = 1;
			this.buttonImport.Text = "Import";
			this.buttonImport.UseVisualStyleBackColor = true;
			// 
			// listViewPeriods
			// 
			this.listViewPeriods.Columns.AddRange(new ColumnHeader[] {
				this.columnHeaderFrom,
				this.columnHeaderTo,
				this.columnHeaderFiles});
			this.listViewPeriods.Dock = DockStyle.Fill;
			this.listViewPeriods.Location = new Point(3, 3);
			this.listViewPeriods.MultiSelect = false;
			this.listViewPeriods.Name = "listViewPeriods";
			this.listViewPeriods.Size = new Size(806, 350);
			this.listViewPeriods.TabIndex = 1;
			this.listViewPeriods.UseCompatibleStateImageBehavior = false;
			this.listViewPeriods.View = System.Windows.Forms.View.Details;
			this.listViewPeriods.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.listViewPeriods_ItemSelectionChanged);
			// 
			// columnHeaderFrom
			// 
			this.columnHeaderFrom.Text = "From";
			this.columnHeaderFrom.Width = 200;
			// 
			// columnHeaderTo
			// 
			this.columnHeaderTo.Text = "To";
			this.columnHeaderTo.Width = 200;
			// 
			// columnHeaderFiles
			// 
			this.columnHeaderFiles.Text = "Files";
			this.columnHeaderFiles.Width = 400;
			// 
			// FormLogsPeriods
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(812, 389);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "FormLogsPeriods";
			this.Text = "Logs periods";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
