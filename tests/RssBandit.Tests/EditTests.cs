/*
 * Tests editing the feed tree. It covers creating and renaming categories and feeds, refusing bad
 * names, and dragging feeds, categories, discovered feeds, addresses and files onto nodes. It also
 * covers drop targets that refuse, expanding a category on hover, and right-click menus. Drag
 * tests set Pane.CurrentDragNode before raising the tree's drag events, as a real item drag would.
 * Results are checked on tree nodes, unread counts, FeedHandler's FeedsTable and Categories, and
 * the feedlist.xml written into Folder.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using RssBandit.WinGui.Controls;
using RssComponents;
using Xunit;

namespace RssBandit.Tests
{
	public class EditTests : GuiTest
	{
		/// <summary>
		/// Special Feeds nodes used as drop targets below live in this same tree as My Feeds.
		/// </summary>
		private TreeView Tree { get { return Node("My Feeds").TreeView; } }

		/// <summary>
		/// The command must first put the node into edit mode, which is asserted. The before- and
		/// after-label-edit events are then raised in that order with the new label, as when a user
		/// finishes typing.
		/// </summary>
		private void Rename(FeedTreeNode node, string command, string label)
		{
			Command(node, command);
			Assert.True(node.IsEditing);
			Raise(Tree, "OnBeforeLabelEdit", new NodeLabelEditEventArgs(node));
			Raise(Tree, "OnAfterLabelEdit", new NodeLabelEditEventArgs(node, label));
		}

		[Fact]
		public void NewCategoryIsAddedAndNamedAtOnce()
		{
			Start();
			Subscribe("Tech", Rss("kernel"), "Kernel");
			Command(Node("My Feeds", "Tech"), "cmdNewCategory");
			FeedTreeNode created = Node("My Feeds", "Tech", "New Category");
			Assert.True(created.IsEditing);
			// Categories holds full backslash-separated paths, so a new child of Tech is stored as
			// "Tech\New Category".
			Assert.Contains("Tech\\New Category", App.FeedHandler.Categories.Cast<string>());
		}

		[Fact]
		public void RenameStoresFeedTitlesAndCategoryNames()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech\\Linux", Rss("kernel", "a", "b"), "Kernel");
			// The typed label ends in a count suffix. The stored title has it stripped to "Linux
			// Kernel", while the node text keeps the suffix for its two unread items.
			Rename(kernel, "cmdRenameFeed", "Linux Kernel (2)");
			Assert.Equal("Linux Kernel (2)", kernel.Text);
			Assert.Equal("Linux Kernel", ((feedsFeed)App.FeedHandler.FeedsTable[kernel.Tag]).title);
			// Renaming a parent category rewrites the category path of feeds in its subcategories,
			// replaces the old path in the category list and is written to feedlist.xml.
			Rename(Node("My Feeds", "Tech"), "cmdRenameCategory", "Computers");
			Assert.Equal("Computers\\Linux", ((feedsFeed)App.FeedHandler.FeedsTable[kernel.Tag]).category);
			Assert.Contains("Computers\\Linux", App.FeedHandler.Categories.Cast<string>());
			Assert.DoesNotContain("Tech\\Linux", App.FeedHandler.Categories.Cast<string>());
			Assert.Contains("Computers", System.IO.File.ReadAllText(System.IO.Path.Combine(Folder, "feedlist.xml")));
		}

		[Fact]
		public void DuplicateAndEmptyNamesAreRefused()
		{
			Start();
			Subscribe("Tech", Rss("kernel"), "Kernel");
			Subscribe("News", Rss("world"), "World");
			// Renaming News to the existing name Tech raises a modal dialog, closed here, and News
			// keeps its name.
			Assert.True(Modal(() => Rename(Node("My Feeds", "News"), "cmdRenameCategory", "Tech"), dialog => dialog.Close()));
			Assert.NotNull(Node("My Feeds", "News"));
			// A name of only blanks is refused with a status bar message, and the node stays in
			// edit mode so the user can retype.
			Rename(Node("My Feeds", "News"), "cmdRenameCategory", " ");
			Assert.Equal("An empty name is not allowed.", Main.StatusBar.Text);
			Assert.True(Node("My Feeds", "News").IsEditing);
		}

		[Fact]
		public void DraggingMovesFeedsAndCategoriesWithTheirCounts()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech\\Linux", Rss("kernel", "a", "b"), "Kernel");
			Subscribe("News", Rss("world", "c"), "World");
			FeedTreeNode news = Node("My Feeds", "News"), linux = Node("My Feeds", "Tech", "Linux");
			Pane.CurrentDragNode = kernel;
			// The drag data is the feed's Tag, its address. Hovering a category answers Move and
			// highlights that category.
			DragEventArgs over = Drag(Tree, news, kernel.Tag);
			Raise(Tree, "OnDragOver", over);
			Assert.Equal(DragDropEffects.Move, over.Effect);
			Assert.Same(news, Pane.CurrentDragHighlightNode);
			Raise(Tree, "OnDragDrop", Drag(Tree, news, kernel.Tag));
			// Kernel's 2 unread plus World's 1 give News 3, while Linux and its parent Tech drop
			// to 0.
			Assert.Equal(new[] { 3, 0, 0 }, new[] { news.UnreadCount, linux.UnreadCount, linux.Parent.UnreadCount });
			Assert.Equal("News", ((feedsFeed)App.FeedHandler.FeedsTable[kernel.Tag]).category);
			linux.EnsureVisible();
			Pane.CurrentDragNode = news;
			// Dropping the News category onto Linux moves it with its feeds. The 3 unread then
			// roll up through Linux, Tech and My Feeds, and the feed's category becomes the full
			// nested path.
			Raise(Tree, "OnDragDrop", Drag(Tree, linux, news.Text));
			Assert.Equal(new[] { 3, 3, 3 }, new[] { linux.UnreadCount, linux.Parent.UnreadCount, Node("My Feeds").UnreadCount });
			Assert.Equal("Tech\\Linux\\News", ((feedsFeed)App.FeedHandler.FeedsTable[kernel.Tag]).category);
			Pane.CurrentDragNode = kernel;
			Raise(Tree, "OnDragDrop", Drag(Tree, Node("My Feeds"), kernel.Tag));
			Rename(linux.Parent, "cmdRenameCategory", "IT");
			// Tech, now IT, is dropped onto its own child Linux. Linux still sits under IT at the
			// root afterwards, so a category is never moved into its own descendant.
			Pane.CurrentDragNode = linux.Parent;
			Raise(Tree, "OnDragDrop", Drag(Tree, linux, "IT"));
			Assert.Same(Node("My Feeds", "IT"), linux.Parent);
		}

		[Fact]
		public void CategoryRenamesAndMovesAreStoredWithTheirSubcategories()
		{
			// Only categories are stored. Empty has a subcategory but no feeds, and Technology
			// shares a prefix with Tech.
			Start("<categories><category>Tech</category><category>Tech\\Linux</category><category>Technology</category>" +
				"<category>Empty</category><category>Empty\\Sub</category><category>Food</category></categories>");
			Func<string> stored = () => System.IO.File.ReadAllText(System.IO.Path.Combine(Folder, "feedlist.xml"));
			FeedTreeNode empty = Node("My Feeds", "Empty");
			Pane.CurrentDragNode = empty;
			// Moving Empty under Food must also move Empty\Sub in the stored list, although no
			// feed holds either category.
			Raise(Tree, "OnDragDrop", Drag(Tree, Node("My Feeds", "Food"), empty.Text));
			Assert.Contains("<category>Food\\Empty\\Sub</category>", stored());
			// The rename must rewrite Tech\Linux but leave Technology untouched, even though
			// Technology starts with the same letters; the sorted list after restart checks this.
			Rename(Node("My Feeds", "Tech"), "cmdRenameCategory", "IT");
			Assert.Contains("<category>IT\\Linux</category>", stored());
			// Restarting reloads from feedlist.xml, proving that the stored list alone rebuilds
			// the moved and renamed categories down to Food\Empty\Sub.
			Main.Close();
			Start();
			Assert.Equal(new[] { "Food", "Food\\Empty", "Food\\Empty\\Sub", "IT", "IT\\Linux", "Technology" }, App.FeedHandler.Categories.Cast<string>().OrderBy(c => c));
			Assert.NotNull(Node("My Feeds", "Food", "Empty", "Sub"));
		}

		[Fact]
		public void DiscoveredFeedsAreSubscribedWhereDroppedAndDeletedAlone()
		{
			Start();
			// kernel is an address that is not yet subscribed, while cooking is already subscribed
			// under Food.
			string cooking = (string)Subscribe("Food", Rss("cooking"), "Cooking").Tag, kernel = Rss("kernel", "a");
			Subscribe("News", Rss("world"), "World");
			FeedTreeNode found = Node("Special Feeds", "Discovered Feeds"), news = Node("My Feeds", "News");
			// The page announces kernel with the title K and also the already subscribed cooking
			// feed.
			Main.DiscoverFeeds(kernel, "<link rel='alternate' type='application/rss+xml' title='K' href='" + kernel +
				"'><link rel='alternate' type='application/rss+xml' href='" + cooking + "'>");
			// The nodes are copied first, since each drop takes a node off Discovered Feeds.
			foreach (FeedTreeNode discovered in found.Nodes.Cast<FeedTreeNode>().ToArray())
			{
				Pane.CurrentDragNode = discovered;
				Raise(Tree, "OnDragDrop", Drag(Tree, news, discovered.Tag));
			}
			Settle();
			// Kernel is subscribed under News with the title K and reads its one item. Cooking was
			// dropped on News as well but stays in Food, so a known feed is not moved.
			Assert.Empty(found.Nodes);
			Assert.Equal("News", ((feedsFeed)App.FeedHandler.FeedsTable[kernel]).category);
			Assert.Equal(1, Node("My Feeds", "News", "K").UnreadCount);
			Assert.Equal("Food", ((feedsFeed)App.FeedHandler.FeedsTable[cooking]).category);
			Main.DiscoverFeeds(kernel, "<link rel='alternate' type='application/rss+xml' href='" + cooking + "'>");
			// Deleting the discovered entry for the subscribed cooking feed removes only that
			// entry. All three subscriptions remain, and Cooking stays in Food.
			Command(found.FirstNode, "cmdDeleteFeed");
			Assert.Empty(found.Nodes);
			Assert.Equal(3, App.FeedHandler.FeedsTable.Count);
			Assert.NotNull(Node("My Feeds", "Food", "Cooking"));
		}

		[Fact]
		public void DropsOnDiscoveredFeedsAndSmartFoldersAreRefused()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech", Rss("kernel"), "Kernel");
			Pane.CurrentDragNode = kernel;
			// Discovered Feeds and the New Items and Sent Items folders must all answer None when
			// a feed hovers over them.
			foreach (FeedTreeNode target in new[] { Node("Special Feeds", "Discovered Feeds"), Node("Special Feeds", "New Items"), Node("Special Feeds", "Sent Items") })
			{
				DragEventArgs over = Drag(Tree, target, kernel.Tag);
				Raise(Tree, "OnDragOver", over);
				Assert.Equal(DragDropEffects.None, over.Effect);
			}
		}

		[Fact]
		public void HoveringACollapsedCategoryOpensItAfterADelay()
		{
			Start();
			Subscribe("Tech\\Linux", Rss("kernel"), "Kernel");
			FeedTreeNode tech = Node("My Feeds", "Tech");
			tech.Collapse();
			Pane.CurrentDragNode = Node("My Feeds", "Tech", "Linux");
			// Hovering the collapsed Tech starts ExpandTimer, and WaitFor polls until the timer
			// has expanded it. Clearing the highlight node then stops the timer.
			Raise(Tree, "OnDragOver", Drag(Tree, tech, "x"));
			Assert.True(Main.ExpandTimer.Enabled);
			WaitFor(() => tech.IsExpanded);
			Pane.CurrentDragHighlightNode = null;
			Assert.False(Main.ExpandTimer.Enabled);
		}

		[Fact]
		public void DroppedAddressesSubscribeAndDroppedFilesImport()
		{
			Start();
			Subscribe("Tech", Rss("kernel"), "Kernel");
			string url = Rss("world", "w");
			// A Link drop of an address subscribes it under the target category with the
			// placeholder title "[New Feed]".
			Raise(Tree, "OnDragDrop", Drag(Tree, Node("My Feeds", "Tech"), url, DragDropEffects.Link));
			Settle();
			Assert.Equal(1, Node("My Feeds", "Tech", "[New Feed]").UnreadCount);
			string opml = System.IO.Path.Combine(Folder, "l.opml");
			System.IO.File.WriteAllText(opml, "<opml><body><outline text='Gadgets' xmlUrl='" + Rss("gadgets") + "'/></body></opml>");
			// A file drop of an OPML path imports its outlines, here adding Gadgets at the root.
			DataObject files = new DataObject(DataFormats.FileDrop, new[] { opml });
			Raise(Tree, "OnDragDrop", Drag(Tree, Node("My Feeds"), files));
			Settle();
			Assert.NotNull(Node("My Feeds", "Gadgets"));
		}

		[Fact]
		public void RightClickSelectsTheNodeAndSwitchesItsCommands()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech", Rss("kernel"), "Kernel");
			FeedTreeNode flagged = Node("Special Feeds", "Flagged Items"), newItems = Node("Special Feeds", "New Items");
			// Right mouse-down a few pixels inside a node selects it and swaps the tree's
			// ContextMenu. Flagged Items gets the local-feed menu with its first entry enabled,
			// while the first entry of submenu 6 in the feed menu is disabled.
			Raise(Tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, flagged.Bounds.X + 3, flagged.Bounds.Y + 3, 0));
			Assert.Same(flagged, Pane.CurrentSelectedNode);
			Assert.Same(Pane._treeLocalFeedContextMenu, Tree.ContextMenu);
			Assert.True(Tree.ContextMenu.MenuItems[0].Enabled);
			Assert.False(Pane._treeFeedContextMenu.MenuItems[6].MenuItems[0].Enabled);
			// For New Items the local-feed menu's first entry is disabled.
			Raise(Tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, newItems.Bounds.X + 3, newItems.Bounds.Y + 3, 0));
			Assert.False(Pane._treeLocalFeedContextMenu.MenuItems[0].Enabled);
			kernel.EnsureVisible();
			// On a real feed the feed menu is shown, and submenu 6's first entry becomes enabled.
			Raise(Tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, kernel.Bounds.X + 3, kernel.Bounds.Y + 3, 0));
			Assert.Same(Pane._treeFeedContextMenu, Tree.ContextMenu);
			Assert.True(Pane._treeFeedContextMenu.MenuItems[6].MenuItems[0].Enabled);
			// A right-click near the bottom edge, where no node is, leaves the tree with no
			// context menu.
			Raise(Tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, Tree.ClientSize.Height - 3, 0));
			Assert.Null(Tree.ContextMenu);
		}

		[Fact]
		public void PaneOptionsSayNotSupported()
		{
			Start();
			// Only one pane button carries a context menu. Its third entry raises a modal dialog,
			// which is closed here.
			Button options = Pane.Controls.Find("navigationLeftBar", true)[0].Controls.OfType<Button>().Single(b => b.ContextMenu != null);
			Assert.True(Modal(() => options.ContextMenu.MenuItems[2].PerformClick(), dialog => dialog.Close()));
		}
	}
}
