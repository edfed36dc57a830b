/*
 * Tests the feed commands run from the tree: updating a feed, a category or everything, catching
 * up, subscribing through the new-feed dialog, deleting, OPML import, properties and failing
 * reads. Rss(name, items) writes a local feed file and returns its address. Calling it again
 * between commands changes what the next update reads, and Settle waits for those reads before
 * counts are compared. Counts are checked on feed nodes, their ancestors and the New Items node.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RssBandit.WinGui.Controls;
using Xunit;

namespace RssBandit.Tests
{
	public class FeedTests : GuiTest
	{
		[Fact]
		public void UpdateCommandsReadFeedsAndRollCountsUp()
		{
			Start();
			string k = Rss("kernel", "a"), g = Rss("gadgets");
			FeedTreeNode kernel = Subscribe("Tech\\Linux", k, "Kernel"), gadgets = Subscribe("Tech", g, "Gadgets");
			Assert.Equal("Kernel (1)", kernel.Text);
			// The file is rewritten with a second item, so the update finds one new item and
			// kernel shows 2 unread.
			Rss("kernel", "a", "b");
			Command(kernel, "cmdUpdateFeed");
			Settle();
			Assert.Equal(2, kernel.UnreadCount);
			Rss("kernel", "a", "b", "c");
			Rss("gadgets", "x");
			Command(Node("My Feeds", "Tech"), "cmdUpdateCategory");
			Settle();
			// Tech adds kernel's 3 and gadgets' 1, giving "Tech (4)".
			Assert.Equal("Tech (4)", Node("My Feeds", "Tech").Text);
			Rss("gadgets", "x", "y");
			Command(Node("My Feeds"), "cmdUpdateSelected");
			Settle();
			// Gadgets now has 2 unread, Linux 3, and the root 3 + 2 = 5; New Items holds the same
			// 5.
			Assert.Equal(new[] { 3, 2, 3, 5, 5 }, new[] { kernel.UnreadCount, gadgets.UnreadCount, kernel.Parent.UnreadCount,
				Node("My Feeds").UnreadCount, Pane._newItemsNode.UnreadCount });
			Assert.Equal("http://example.org/kernel", App.GetFeedInfo(k).Link);
		}

		[Fact]
		public void CatchUpReadsEverythingBelow()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech\\Linux", Rss("kernel", "a", "b"), "Kernel");
			FeedTreeNode gadgets = Subscribe("Tech", Rss("gadgets", "c"), "Gadgets");
			// Catching up Linux zeroes kernel and Linux. Tech keeps gadgets' 1, and New Items
			// drops to 1.
			Command(Node("My Feeds", "Tech", "Linux"), "cmdCatchUpCurrentSelectedNode");
			Assert.Equal(new[] { 0, 0, 1, 1 }, new[] { kernel.UnreadCount, kernel.Parent.UnreadCount, Node("My Feeds", "Tech").UnreadCount, Pane._newItemsNode.UnreadCount });
			Command(gadgets, "cmdCatchUpCurrentSelectedNode");
			// Once nothing is unread, the root text loses its count suffix.
			Assert.Equal("My Feeds", Node("My Feeds").Text);
		}

		[Fact]
		public void NewFeedAsksForTheAddressAndSubscribesInTheSelectedCategory()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech\\Linux", Rss("kernel", "a"), "Kernel");
			string url = Rss("world", "w");
			// The dialog has a single text box. Accepting it subscribes the address in the
			// selected category, with the address itself naming the node.
			Assert.True(Modal(() => Command(kernel.Parent, "cmdNewFeed"), dialog => {
				dialog.Controls.OfType<TextBox>().Single().Text = url;
				dialog.AcceptButton.PerformClick();
			}));
			Settle();
			Assert.Equal(1, Node("My Feeds", "Tech", "Linux", url).UnreadCount);
			Assert.Equal("Tech\\Linux", ((RssComponents.feedsFeed)App.FeedHandler.FeedsTable[url]).category);
			// Accepting an empty dialog, or subscribing an address already present, adds nothing,
			// so there are still two feeds.
			Modal(() => Command(Node("My Feeds"), "cmdNewFeed"), dialog => dialog.AcceptButton.PerformClick());
			App.CmdNewFeed(null, url, "again");
			Assert.Equal(2, App.FeedHandler.FeedsTable.Count);
			Assert.Equal(2, Main.FeedNodesBelow(Node("My Feeds")).Count);
			Assert.Contains(url, File.ReadAllText(Path.Combine(Folder, "feedlist.xml")));
		}

		[Fact]
		public void DeleteCommandsTakeFeedsOffTheListTheTreeAndTheCounts()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech\\Linux", Rss("kernel", "a"), "Kernel");
			Subscribe("Tech\\Linux", Rss("distro", "a", "b"), "Distro");
			Subscribe("News", Rss("world", "a"), "World");
			Command(kernel, "cmdDeleteFeed");
			Assert.Equal(new[] { 3, 3 }, new[] { Node("My Feeds").UnreadCount, Pane._newItemsNode.UnreadCount });
			Command(Node("My Feeds", "Tech"), "cmdDeleteCategory");
			Assert.Equal(new object[] { 1, 1, "News" }, new object[] { Node("My Feeds").UnreadCount, App.FeedHandler.FeedsTable.Count, string.Join(",", App.FeedHandler.Categories.Cast<string>()) });
			Command(Node("My Feeds"), "cmdDeleteAll");
			Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { Node("My Feeds").Nodes.Count, Node("My Feeds").UnreadCount, App.FeedHandler.FeedsTable.Count, Pane._newItemsNode.UnreadCount });
			// A fresh application over the same folder loads the stored list, proving that
			// delete-all was saved.
			App = new RssBanditApplication(Folder);
			Assert.Empty(App.FeedHandler.FeedsTable);
		}

		[Fact]
		public void ImportTakesCategoriesFromEnclosingOutlinesAndSkipsKnownFeeds()
		{
			Start();
			string known = Rss("known", "a");
			Subscribe(null, known, "Known");
			string opml = Path.Combine(Folder, "list.opml");
			// Outline A carries text and B carries title, and both name categories, giving Deep
			// the path A\B. Known is already subscribed and is skipped, leaving three feeds.
			File.WriteAllText(opml, "<opml><body><outline text='A'><outline title='B'><outline text='Deep' xmlUrl='" + Rss("deep", "d") +
				"'/></outline></outline><outline text='Top' xmlUrl='" + Rss("top") + "'/><outline text='Known' xmlUrl='" + known + "'/></body></opml>");
			App.CmdImportFeeds(opml);
			Settle();
			Assert.Equal(1, Node("My Feeds", "A", "B", "Deep").UnreadCount);
			Assert.Equal("A\\B", ((RssComponents.feedsFeed)App.FeedHandler.FeedsTable[Node("My Feeds", "A", "B", "Deep").Tag]).category);
			Assert.NotNull(Node("My Feeds", "Top"));
			Assert.Equal(3, App.FeedHandler.FeedsTable.Count);
		}

		[Fact]
		public void PropertiesShowTheFeed()
		{
			Start();
			FeedTreeNode kernel = Subscribe("Tech", Rss("kernel", "a"), "Kernel");
			string caption = null;
			Assert.True(Modal(() => Command(kernel, "cmdShowFeedProperties"), dialog => { caption = dialog.Text; dialog.Close(); }));
			Assert.Equal("Kernel", caption);
		}

		[Fact]
		public void FailingReadsLandInExceptionsAndRereadsAddNoItems()
		{
			string site = Serve(path => null);
			Start();
			// The baseline is taken first so that only the errors from these two subscriptions are
			// compared.
			int errors = ((FeedTreeNode)Pane.ExceptionNode).UnreadCount;
			FeedTreeNode missing = Subscribe(null, site + "missing.xml", "Missing");
			// The file holds unclosed XML, so its read fails as the missing address does.
			string bad = Rss("bad"); File.WriteAllText(new Uri(bad).LocalPath, "<rss><channel>");
			Subscribe(null, bad, "Bad");
			Assert.Equal(errors + 2, ((FeedTreeNode)Pane.ExceptionNode).UnreadCount);
			Assert.Equal(0, missing.UnreadCount);
			FeedTreeNode good = Subscribe(null, Rss("good", "a", "b"), "Good");
			// Rereading an unchanged feed adds no duplicates, so New Items still holds exactly two
			// items.
			Command(good, "cmdUpdateFeed");
			Settle();
			Assert.Equal(2, good.UnreadCount);
			Assert.Equal(2, App.NewItemsFeed.items.Count);
		}
	}
}
