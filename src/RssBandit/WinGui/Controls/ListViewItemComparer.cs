/*
 * Sorts list view items by the text of one subitem column, using culture-sensitive string
 * comparison; column zero is the default.
 */
using System.Collections;
using System.Windows.Forms;


namespace RssBandit.WinGui.Controls {
	internal class ListViewItemComparer : IComparer
	{
		private int col;

		public ListViewItemComparer()
		{
			col = 0;
		}

		public ListViewItemComparer(int column)
		{
			col = column;
		}

		public int Compare(object x, object y)
		{
			return string.Compare(
				((ListViewItem) x).SubItems[col].Text, 
				((ListViewItem) y).SubItems[col].Text);
		}
	}
}
