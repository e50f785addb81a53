/*
 * Fills an about dialog: the info label shows the given application name with the calling
 * assembly's version, and the list shows each loaded assembly, with its version, whose name passes
 * a prefix filter.
 */
using System;
using System.Windows.Forms;

namespace Bravetec.Commons.View.Forms
{
	public partial class FormAbout : Form
	{
		public FormAbout(string appliName)
		{
			InitializeComponent();

			this.labelCopyright.Text = "© Bravetec Pelvalia 2014-2017";
			this.labelInfo.Text = appliName + " version " + System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString();

			System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (System.Reflection.Assembly assemblie in assemblies)
			{
				string name = assemblie.GetName().Name ;
				// Names starting with the calling assembly's name are skipped, since that version
				// already appears in the info label.
				if (!name.StartsWith("System") && !name.StartsWith("Microsoft") && !name.StartsWith("mscor") && !name.StartsWith("vs") && !name.StartsWith(System.Reflection.Assembly.GetCallingAssembly().GetName().Name))
				{
					ListViewItem item = new ListViewItem(name);
					item.SubItems.Add(assemblie.GetName().Version.ToString());
					this.listViewVersions.Items.Add(item);
				}
			}
		}
	}
}
