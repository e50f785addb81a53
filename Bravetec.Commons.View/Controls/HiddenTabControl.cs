using System.Drawing;
using System.Windows.Forms;

namespace Bravetec.Commons.View {
	/// <summary>
	/// Hides the tab headers of a TabControl; its pages stay and are chosen by code.
	/// </summary>
	public static class HiddenTabControl {
		public static void HideTabs(TabControl tabControl) {
			tabControl.Appearance = TabAppearance.FlatButtons;
			tabControl.ItemSize = new Size(0, 1);
			tabControl.SizeMode = TabSizeMode.Fixed;
		}
	}
}
