/*
 * Checks that a stored feed list builds the feed tree with its context menus, the special nodes
 * and the first tab, and that CommandMediator's enable state reaches cloned menu items.
 */
using System.Windows.Forms;
using RssBandit.WinGui;
using RssBandit.WinGui.Controls;
using RssBandit.WinGui.Menus;
using Xunit;

namespace RssBandit.Tests
{
	public class StartTests : GuiTest
	{
		[Fact]
		public void StartFillsTreesAndTabsFromTheStoredFeedList()
		{
			// Kernel sits two levels deep, and Empty is listed with no feeds but must still get a
			// node.
			Start("<feed><title>Kernel</title><link>file:///k.xml</link><category>Tech\\Linux</category></feed>" +
				"<feed><title>World</title><link>file:///w.xml</link><category>News</category></feed>" +
				"<categories><category>Tech</category><category>Empty</category></categories>");
			FeedTreeNode kernel = Node("My Feeds", "Tech", "Linux", "Kernel");
			Assert.IsType<FeedNode>(kernel);
			Assert.Equal("file:///k.xml", kernel.Tag);
			Assert.Equal(Pane._treeFeedContextMenu, MenuOf(kernel));
			Assert.Equal(Pane._treeCategoryContextMenu, MenuOf(Node("My Feeds", "Empty")));
			Assert.Equal(Pane._treeRootContextMenu, MenuOf(Node("My Feeds")));
			Assert.Equal("World", Node("My Feeds", "News", "World").Key);
			Assert.NotNull(Node("Special Feeds", "New Items"));
			Assert.NotNull(Node("Special Feeds", "Flagged Items"));
			Assert.NotNull(Node("Special Feeds", "Feed Errors"));
			Assert.NotNull(Node("Special Feeds", "Discovered Feeds"));
			Assert.Equal("Feed Details", ((Document)Main.TabDocs.TabPages[0].Tag).Text);
			Assert.Same(Main.ListFeedItems, Main.TabDocs.FocusedDocument.Control);
		}

		/// <summary>
		/// Lets the node set the tree's context menu, then returns whichever menu the tree now
		/// shows.
		/// </summary>
		private static ContextMenu MenuOf(FeedTreeNode node)
		{
			node.UpdateContextMenu();
			return node.TreeView.ContextMenu;
		}

		[Fact]
		public void SetEnableReachesClonedCommands()
		{
			CommandMediator mediator = new CommandMediator();
			AppContextMenuCommand command = new AppContextMenuCommand("cmdX", mediator, null, "RES_MenuNewFeedCaption", "RES_MenuNewFeedDesc");
			MenuItem clone = command.CloneMenu();
			Assert.IsType<AppContextMenuCommand>(clone);
			// A "-" prefix disables and "+" enables. An unknown name is accepted without error,
			// and the change reaches both the command and its clone.
			mediator.SetEnable("-cmdX", "+cmdUnknown");
			Assert.False(command.Enabled);
			Assert.False(clone.Enabled);
			mediator.SetEnable("+cmdX");
			Assert.True(clone.Enabled);
		}
	}
}
