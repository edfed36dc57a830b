/*
 * Tests the item list: clicking a node fills ListFeedItems, header clicks sort it, selecting an
 * item marks it read along the chain of ancestors, dropping list items on Flagged Items flags
 * them, and clear commands empty the special folders. Click scrolls the node into view first so
 * the point a few pixels inside its bounds lands on it, then raises mouse-down and click in that
 * order.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RssBandit.WinGui.Controls;
using RssComponents;
using Xunit;

namespace RssBandit.Tests
{
	public class ItemTests : GuiTest
	{
		/// <summary>
		/// Returns the text of subitem i of each row in list order; column 0 holds titles and
		/// column 1 links.
		/// </summary>
		private string[] Column(int i)
		{
			return Main.ListFeedItems.Items.Cast<ListViewItem>().Select(r => r.SubItems[i].Text).ToArray();
		}

		private void Click(FeedTreeNode node)
		{
			node.EnsureVisible();
			Raise(node.TreeView, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 3, node.Bounds.Y + 3, 0));
			Raise(node.TreeView, "OnClick", new MouseEventArgs(MouseButtons.Left, 1, node.Bounds.X + 3, node.Bounds.Y + 3, 0));
		}

		[Fact]
		public void ClickingANodeListsItsItemsAndHeadersSortThem()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech", Rss("kernel", "b", "c", "a"), "Kernel");
			Click(kernel);
			// Before any sort the list keeps the feed's own item order.
			Assert.Equal(new[] { "b", "c", "a" }, Column(0));
			Assert.Equal("http://example.org/kernel/b", Column(1)[0]);
			Raise(Main.ListFeedItems, "OnColumnClick", new ColumnClickEventArgs(0));
			Assert.Equal(new[] { "a", "b", "c" }, Column(0));
			Subscribe("Tech", Rss("world", "w"), "World");
			Click(Node("Special Feeds", "New Items"));
			// New Items lists all four new items, while a category node lists none.
			Assert.Equal(4, Column(0).Length);
			Click(Node("My Feeds", "Tech"));
			Assert.Empty(Column(0));
		}

		[Fact]
		public void SelectingAnItemReadsItAlongTheChain()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech\\Linux", Rss("kernel", "a", "b"), "Kernel");
			Click(kernel);
			Main.ListFeedItems.Items[1].Selected = true;
			// DoEvents lets the selection change be handled before the item is checked.
			Application.DoEvents();
			Assert.True(((NewsItem)Main.ListFeedItems.Items[1].Tag).read);
			// One of the two items is read, so the feed, its ancestors and New Items each show 1.
			Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { kernel.UnreadCount, kernel.Parent.UnreadCount,
				Node("My Feeds", "Tech").UnreadCount, Node("My Feeds").UnreadCount, Pane._newItemsNode.UnreadCount });
		}

		[Fact]
		public void DroppingListItemsOnFlaggedFlagsThemOnceAndClearAllUnflags()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech", Rss("kernel", "a", "b", "c"), "Kernel");
			FeedTreeNode flagged = Node("Special Feeds", "Flagged Items");
			Click(kernel);
			Type ui = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");	// a posted Escape ends the next drag at once
			ui.GetMethods(BindingFlags.NonPublic | BindingFlags.Static).First(m => m.Name == "PostMessage" && m.GetParameters().Length == 4)
				.Invoke(null, new object[] { kernel.TreeView.Handle, Enum.ToObject(ui.Assembly.GetType("System.Windows.Forms.Msg"), 0x100), (IntPtr)27, IntPtr.Zero });
			// Kernel's drag is begun and ended before the list drops. The later check that kernel
			// is still under Tech shows the drops do not move it.
			typeof(TreeView).GetMethod("OnItemDrag", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(kernel.TreeView, new object[] { new ItemDragEventArgs(MouseButtons.Left, kernel) });
			Main.ListFeedItems.Items[0].Selected = Main.ListFeedItems.Items[2].Selected = true;
			// Dropping the same two items twice must flag them once: the count is 2, not 4.
			for (int i = 0; i < 2; i++)
			{
				DragEventArgs over = Drag(kernel.TreeView, flagged, "listview");
				Raise(kernel.TreeView, "OnDragOver", over);
				Assert.Equal(DragDropEffects.Copy, over.Effect);
				Raise(kernel.TreeView, "OnDragDrop", Drag(kernel.TreeView, flagged, "listview"));
			}
			Assert.Equal(2, flagged.UnreadCount);
			Assert.Same(Node("My Feeds", "Tech"), kernel.Parent);
			Assert.Equal(Flagged.FollowUp, ((NewsItem)Main.ListFeedItems.Items[2].Tag).flag);
			Click(flagged);
			Assert.Equal(new[] { "a", "c" }, Column(0));
			// The item is kept before clearing so its flag can be checked afterwards, since the
			// list empties.
			NewsItem item = (NewsItem)Main.ListFeedItems.Items[0].Tag;
			Command(flagged, "cmdLocalFeedClearAll");
			Assert.Equal(new object[] { 0, 0, Flagged.None }, new object[] { flagged.UnreadCount, Column(0).Length, item.flag });
		}

		[Fact]
		public void ClearEmptiesNewItems()
		{
			Start();
			Subscribe("Tech", Rss("kernel", "a"), "Kernel");
			FeedTreeNode newItems = Node("Special Feeds", "New Items");
			Click(newItems);
			Assert.Equal(1, newItems.UnreadCount);
			Command(newItems, "cmdClearNewItemsFeedItems");
			Assert.Equal(new[] { 0, 0 }, new[] { newItems.UnreadCount, Column(0).Length });
		}
	}
}
