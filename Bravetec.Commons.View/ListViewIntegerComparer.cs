/*
 * Orders ListView items by the integer in one chosen column's text, as an IComparer for sorting.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace Bravetec.Commons.View {
		/// <summary>
		/// Permet de comparer les colonnes de la ListView
		/// </summary>
		public class ListViewIntegerComparer : IComparer {
			private int columnIndex;

			public ListViewIntegerComparer(int columnIndex) {
				this.columnIndex = columnIndex;
			}

			public int Compare(object x, object y) {
				// Parses both cells as int and compares them ascending, so "9" sorts before "10",
				// unlike a text comparison.
				int returnVal = int.Parse((x as ListViewItem).SubItems[this.columnIndex].Text).CompareTo(int.Parse((y as ListViewItem).SubItems[this.columnIndex].Text));
				return returnVal;
			}
		}
}
