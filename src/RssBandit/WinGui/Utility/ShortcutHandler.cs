/*
 * An enum of shortcut image positions, where each name's value is its position counted from zero.
 */
namespace RssBandit.WinGui.Utility
{
	public class ShortcutHandler
	{
		public enum ShortcutImageIndex
		{
			NewFeed, NewCateogry, UpdateSelected, CatchUpSelected, CatchUpCategory, CatchUpFeed,
			DeleteAll, Delete, Properties
		}
	}
}
