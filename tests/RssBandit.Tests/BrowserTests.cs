/*
 * Drives the browser side of the main form with xUnit facts built on GuiTest. It covers page tabs,
 * the HTML control's event sink, feeds announced by page link tags, the feed web commands, the
 * favorites pane and pane visibility. Most tests first call Serve with a handler that maps a
 * request path to page text, or to null for not found, and append paths to the returned base
 * address. They then Start the form and inspect Main's tab strip, tree nodes and each browser's
 * location. Key reaches the form's non-public shortcut handler so keyboard cycling and closing run
 * without real input.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Html;
using RssBandit.WinGui;
using RssBandit.WinGui.Controls;
using Xunit;

namespace RssBandit.Tests
{
	public class BrowserTests : GuiTest
	{
		/// <summary>
		/// Builds a minimal page whose title and body are both the given text, with optional extra
		/// head markup such as link tags. Tab captions and document Text read the title back, so
		/// Page("a") yields a tab titled "a".
		/// </summary>
		private string Page(string title, string head = "")
		{
			return "<html><head><title>" + title + "</title>" + head + "</head><body>" + title + "</body></html>";
		}

		/// <summary>
		/// Index 0 is always the fixed "Feed Details" tab, so page tabs start at 1.
		/// </summary>
		private string Title(int tab) { return Main.TabDocs.TabPages[tab].Title; }

		/// <summary>
		/// ProcessCmdKey is non-public, so it is looked up by reflection on Main's runtime type and
		/// invoked with an empty Message; its return value is ignored.
		/// </summary>
		private void Key(Keys keys)
		{
			object[] args = { new Message(), keys };
			Main.GetType().GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Main, args);
		}

		[Fact]
		public void TabsOpenAfterTheCurrentOneCycleAndClose()
		{
			// The handler drops the leading slash, so a request for "/b" serves a page titled "b".
			string site = Serve(path => Page(path.Substring(1)));
			Start();
			// A new tab lands right after the selected one and takes focus, so a ends up at 1 and
			// b, opened from a, at 2.
			BrowserDocument a = Main.OpenBrowser(site + "a"), b = Main.OpenBrowser(site + "b");
			Assert.Equal(new[] { "Feed Details", "a", "b" }, Enumerable.Range(0, 3).Select(Title));
			Assert.Equal((int)TabImageKind.Page, Main.TabDocs.TabPages[2].ImageIndex);
			// From tab 2, Ctrl+Tab wraps forward to 0 and Ctrl+Shift+Tab wraps back to 2, so
			// cycling wraps at both ends.
			Key(Keys.Control | Keys.Tab);
			Assert.Equal(0, Main.TabDocs.SelectedIndex);
			Key(Keys.Control | Keys.Shift | Keys.Tab);
			Assert.Equal(2, Main.TabDocs.SelectedIndex);
			// Selecting the details tab again before opening c shows that insertion follows the
			// selection, not the end of the strip: c goes in at 1, ahead of a.
			Main.TabDocs.SelectedIndex = 0;
			BrowserDocument c = Main.OpenBrowser(site + "c");
			Assert.Equal(new[] { "Feed Details", "c", "a", "b" }, Enumerable.Range(0, 4).Select(Title));
			Main.TabDocs.RemoveDocument(a);
			Assert.Equal(new[] { "Feed Details", "c", "b" }, Enumerable.Range(0, 3).Select(Title));
			// The page's own close request arrives through the WindowClosing callback with cancel
			// left false.
			bool cancel = false;
			((IWebBrowserEvents2)b).WindowClosing(false, ref cancel);
			// After the close request and the two Ctrl+W presses, both page tabs must be gone
			// while the details tab at 0 survives, which the final count of one checks.
			Main.TabDocs.SelectedIndex = 0;
			Key(Keys.Control | Keys.W);
			Main.TabDocs.SelectedIndex = 1;
			Key(Keys.Control | Keys.W);
			Assert.Equal("Feed Details", Title(0));
			Assert.Equal(1, Main.TabDocs.TabPages.Count);
		}

		/// <summary>
		/// Cancels any navigation whose URL ends in "stop" and records the last NavigateError
		/// status. Status starts at -1 so that a reported 0 can be told apart from no call at all.
		/// </summary>
		private class CancellingSink : IWebBrowserEvents2
		{
			public int Status = -1;
			public void BeforeNavigate2(object p, string url, int flags, string frame, ref object postData, string headers, ref bool cancel) { cancel = url.EndsWith("stop"); }
			public void NavigateComplete2(object p, string url) { }
			public void DocumentComplete(object p, string url) { }
			public void WindowClosing(bool child, ref bool cancel) { }
			public void NavigateError(object p, string url, string frame, int status, ref bool cancel) { Status = status; }
		}

		[Fact]
		public void BrowserReportsCancelAndErrorsToItsSink()
		{
			// Every path but "/ok" returns null, which the 404 asserted below shows is served as
			// not found.
			string site = Serve(path => path == "/ok" ? Page("Fine") : null);
			Start();
			CancellingSink sink = new CancellingSink();
			HtmlControl browser = new HtmlControl { EventSink = sink };
			// A cancelled navigation loads nothing, so the document stays empty.
			browser.Navigate(site + "stop");
			Assert.Equal("", browser.DocumentHtml);
			browser.Navigate(site + "missing");
			Assert.Equal(404, sink.Status);
			// Nothing answers on loopback port 1, so the failure is a connection error reported
			// with status 0 instead of an HTTP code.
			browser.Navigate("http://127.0.0.1:1/");
			Assert.Equal(0, sink.Status);
			Assert.Equal("Fine", Main.OpenBrowser(site + "ok").Text);
			// A failed open still adds a tab, at index 2 after the details and "Fine" tabs. It is
			// titled with the address and status and shows the error image.
			BrowserDocument failed = Main.OpenBrowser(site + "missing");
			Assert.Equal("Could not open " + site + "missing (404)", Title(2));
			Assert.Equal((int)TabImageKind.Error, Main.TabDocs.TabPages[2].ImageIndex);
		}

		[Fact]
		public void PagesShowTheFeedsTheyAnnounce()
		{
			// There are three alternate links and one stylesheet link. /news.xml appears twice,
			// yet the expected result lists it once, and the stylesheet is never listed. The first
			// link's title "News" becomes the node's Key.
			string links = "<link rel='alternate' type='application/rss+xml' title='News' href='/news.xml'>" +
				"<link rel='alternate' type='application/atom+xml' href='" + "http://example.org/a.xml'>" +
				"<link rel='alternate' type='application/rss+xml' href='/news.xml'><link rel='stylesheet' href='s.css'>";
			// Every other path gets a page whose relative href "o.xml" must resolve against its
			// own address, so "dir/other" announces "dir/o.xml".
			string site = Serve(path => path == "/feeds" ? Page("Feeds", links) : Page("Other", "<link rel='alternate' type='application/rss+xml' href='o.xml'>"));
			Start();
			Main.OpenBrowser(site + "feeds");
			FeedTreeNode found = Node("Special Feeds", "Discovered Feeds");
			Assert.Equal(new[] { site + "news.xml", "http://example.org/a.xml" }, found.Nodes.Cast<TreeNode>().Select(n => n.Tag));
			Assert.Equal("News", found.FirstNode.Key);
			Main.OpenBrowser(site + "dir/other");
			// Opening the second page replaces the discovered list instead of appending to it.
			Assert.Equal(new[] { site + "dir/o.xml" }, found.Nodes.Cast<TreeNode>().Select(n => n.Tag));
		}

		[Fact]
		public void FeedWebCommandsOpenBrowserTabs()
		{
			// The channel link points at a loopback port with nothing listening; only the address
			// the browser goes to is compared, not whether it loads.
			string site = Serve(path => path == "/feed.xml"
				? "<rss><channel><title>F</title><link>" + "http://127.0.0.1:1/home</link></channel></rss>" : null);
			Start();
			FeedTreeNode feed = Subscribe(null, site + "feed.xml", "F");
			// Expected addresses in command order: the channel link, the two URL templates from
			// app settings filled with the escaped home link and the escaped feed address, and the
			// feed address itself for view-source.
			string[] expected = { "http://127.0.0.1:1/home", string.Format(System.Configuration.ConfigurationManager.AppSettings["LinkCosmosUrl"],
				Uri.EscapeDataString("http://127.0.0.1:1/home")), string.Format(System.Configuration.ConfigurationManager.AppSettings["FeedValidationUrl"],
				Uri.EscapeDataString(site + "feed.xml")), site + "feed.xml" };
			string[] commands = { "cmdNavigateToFeedHome", "cmdNavigateToFeedCosmos", "cmdValidateFeed", "cmdViewSourceOfFeed" };
			for (int i = 0; i < 4; i++)
			{
				Command(feed, commands[i]);
				// Each command focuses a browser tab, and only its LocationUrl is compared.
				Assert.Equal(expected[i], ((BrowserDocument)Main.TabDocs.FocusedDocument).Browser.LocationUrl);
			}
			// The view-source tab holds the raw feed, so its XML title text appears in
			// DocumentHtml.
			Assert.Contains("<title>F</title>", ((BrowserDocument)Main.TabDocs.FocusedDocument).Browser.DocumentHtml);
		}

		[Fact]
		public void BookmarksLoadOnTheFirstSwitchAndOpenInTabs()
		{
			// Top.url sits in the Favorites folder itself and Kernel.url in its Linux subfolder.
			// The two files use different line endings, and both must be parsed.
			string favorites = Path.Combine(Folder, "Favorites", "Linux");
			Directory.CreateDirectory(favorites);
			File.WriteAllText(Path.Combine(favorites, "..", "Top.url"), "[InternetShortcut]\nURL=" + Rss("top"));
			File.WriteAllText(Path.Combine(favorites, "Kernel.url"), "[InternetShortcut]\r\nURL=http://127.0.0.1:1/k\r\n");
			Start();
			// Bookmarks load only when the pane's Favorites button is clicked, after which
			// BookNodes[0] is the Favorites root.
			Button bookmarks = Pane.Controls.Find("navigationLeftBar", true)[0].Controls.OfType<Button>().First(b => b.Text == "Favorites");
			bookmarks.PerformClick();
			FeedTreeNode root = (FeedTreeNode)Pane.BookNodes[0];
			Assert.Equal("Favorites", root.Key);
			// Folders and shortcuts appear by name without the ".url" extension, with Linux ahead
			// of Top.
			Assert.Equal(new[] { "Linux", "Top" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal("http://127.0.0.1:1/k", root.FirstNode.FirstNode.Tag);
			TreeNode top = root.Nodes[1];
			// A left mouse-up a few pixels inside the node's bounds opens its address in a new
			// focused tab.
			Raise(Pane.treeBookmarks, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, top.Bounds.X + 3, top.Bounds.Y + 3, 0));
			Assert.Equal(top.Tag, ((BrowserDocument)Main.TabDocs.FocusedDocument).Browser.LocationUrl);
		}

		[Fact]
		public void OptionsSetTheFontOfBothTrees()
		{
			Start();
			TreeView feeds = Node("My Feeds").TreeView;
			System.Drawing.Font before = feeds.Font;
			Assert.True(Modal(() => Command(Node("My Feeds"), "cmdShowMainAppOptions"),
				dialog => dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick()));
			// Accepting the options dialog gives the feed tree a new Font object, and the bookmark
			// tree must share that same instance.
			Assert.NotSame(before, feeds.Font);
			Assert.Same(feeds.Font, Pane.treeBookmarks.Font);
		}

		[Fact]
		public void ThePaneClosesAndShowsAgainWithTheViewMenu()
		{
			Start();
			// The pane's first child holds exactly one button, which hides the pane and unchecks
			// the View menu entry.
			Pane.Controls[0].Controls.OfType<Button>().Single().PerformClick();
			Assert.False(Pane.Visible);
			Assert.False(Main.MenuViewFeedPane.Checked);
			Main.MenuViewFeedPane.PerformClick();
			Assert.True(Pane.Visible && Main.MenuViewFeedPane.Checked);
			Main.MenuViewFeedPane.PerformClick();
			Assert.False(Pane.Visible || Main.MenuViewFeedPane.Checked);
		}
	}
}
