/*
 * Builds the main window and carries out its view side. The constructor wires the left pane's
 * events, builds the View menu and the feed-detail list, makes that list the first tab and fills
 * the feed tree from the application's feed handler. FeedNodesBelow, FindFeedNode, UpdateCounts
 * and FillList keep the tree and list in step, and the application's commands call them too.
 * listedNode records what the list shows, so RefreshList redraws only that node. Pages open in
 * browser tabs, and each loaded page is scanned for announced RSS or Atom feeds. The feed list is
 * saved when the window closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using RssComponents;
using RssBandit.WinGui.Controls;

namespace RssBandit.WinGui.Forms
{
	/// <summary>
	/// The main window: the feed pane on the left, the tabs (the feed-detail list first) and a
	/// status bar.
	/// </summary>
	public class WinGuiMain : Form
	{
		private RssBanditApplication owner;
		public DockHostLeft DockLeft;
		public TabDocManager TabDocs = new TabDocManager();
		public ListView ListFeedItems = new ListView();
		public StatusBar StatusBar = new StatusBar();
		public MenuItem MenuViewFeedPane;
		public Timer ExpandTimer = new Timer();
		/// <summary>The node whose items the feed-detail list shows.</summary>
		private FeedTreeNode listedNode;

		public WinGuiMain(RssBanditApplication owner)
		{
			this.owner = owner;
			Text = Resource.Manager["RES_MainWindowCaption"];
			Size = new Size(800, 560);
			DockLeft = new DockHostLeft(owner);
			DockLeft.OnFeedsTreeClick += OnFeedsTreeClick;
			// While a drag hovers over a node, the pane starts the timer, and leaving the node
			// stops it.
			DockLeft.OnTreeNodeExpandStart += ExpandTimer.Start;
			DockLeft.OnTreeNodeExpandStop += ExpandTimer.Stop;
			DockLeft.OnSetGuiStateFeedback += delegate(string text) { StatusBar.Text = text; };
			DockLeft.OnMarkFeedItemsFlagged += OnMarkFeedItemsFlagged;
			DockLeft.OnBookMouseUp += OnBookMouseUp;
			// Keeps the menu check in step when the pane is shown or hidden by other means.
			DockLeft.StyleDockChanged += delegate(bool isView) { MenuViewFeedPane.Checked = isView; };
			ExpandTimer.Interval = 800;
			// The tick stops the timer first, so it fires once per start, 800 ms after the hover
			// began, and expands the highlighted node.
			ExpandTimer.Tick += delegate {
				ExpandTimer.Stop();
				if (DockLeft.CurrentDragHighlightNode != null) DockLeft.CurrentDragHighlightNode.Expand();
			};

			// When checked, the item closes the pane and leaves the check as it is; when
			// unchecked, it shows the pane and sets the check itself.
			MenuViewFeedPane = new MenuItem(Resource.Manager["RES_MenuViewFeedPaneCaption"], delegate {
				if (MenuViewFeedPane.Checked) DockLeft.Close();
				else { DockLeft.EnsureVisible(); MenuViewFeedPane.Checked = true; }
			});
			MenuViewFeedPane.Checked = true;
			Menu = new MainMenu(new MenuItem[] { new MenuItem(Resource.Manager["RES_MenuViewCaption"], new MenuItem[] { MenuViewFeedPane }) });

			ListFeedItems.View = View.Details;
			ListFeedItems.FullRowSelect = true;
			ListFeedItems.HideSelection = false;
			ListFeedItems.Columns.Add(Resource.Manager["RES_ListColumnTitle"], 300, HorizontalAlignment.Left);
			ListFeedItems.Columns.Add(Resource.Manager["RES_ListColumnLink"], 250, HorizontalAlignment.Left);
			ListFeedItems.ColumnClick += delegate(object s, ColumnClickEventArgs e) {
				// A new comparer for the clicked column replaces the old one, so each click sorts
				// by that column.
				ListFeedItems.ListViewItemSorter = new ListViewItemComparer(e.Column);
				ListFeedItems.Sort();
			};
			ListFeedItems.SelectedIndexChanged += OnListItemsSelected;
			// Dragging rows carries the plain string "listview" rather than the items themselves.
			ListFeedItems.ItemDrag += delegate { ListFeedItems.DoDragDrop("listview", DragDropEffects.Copy); };
			TabDocs.Dock = DockStyle.Fill;
			// The feed-detail list becomes the first tab, ahead of any browser tab.
			TabDocs.AddDocument(new Document(ListFeedItems, Resource.Manager["RES_FeedDetailDocumentTabCaption"]), true, TabImageKind.FeedDetail);
			Controls.AddRange(new Control[] { TabDocs, DockLeft, StatusBar });

			Font treeFont = new Font("Tahoma", 8.25F);
			DockLeft.FntNormal = treeFont;
			DockLeft.NormalFontColor = SystemColors.ControlText;
			DockLeft.OnLoad(treeFont, SystemColors.ControlText);
			// The feed list must already be loaded here; the application loads it in its
			// constructor.
			PopulateFeedTree();
		}

		/// <summary>
		/// Category nodes are created first, so empty categories also appear. Feed nodes then
		/// attach to their paths, and any missing path is created.
		/// </summary>
		private void PopulateFeedTree()
		{
			DockLeft.FeedNodes.Add(new RootNode(Resource.Manager["RES_FeedNodeMyFeedsCaption"], 0, 0, DockLeft._treeRootContextMenu));
			DockLeft.FeedNodes.Add(new RootNode(Resource.Manager["RES_FeedNodeSpecialFeedsCaption"], 1, 1, null));
			foreach (string category in owner.FeedHandler.Categories)
				GetCategoryNode(category);
			foreach (feedsFeed f in owner.FeedHandler.FeedsTable.Values)
				AddFeedNode(f);
			DockLeft.PopulateTreeSpecialFeeds(owner.FeedHandler.Categories, owner.FeedHandler.FeedsTable, null);
			DockLeft.GetRoot(RootFolderType.MyFeeds).Expand();
		}

		/// <summary>The node of a category ("A\B"), created with its parents where missing; the root for none.</summary>
		public FeedTreeNode GetCategoryNode(string category)
		{
			// "Tech\Web" finds or creates Tech under My Feeds, then Web under Tech, and returns
			// Web. Null or "" returns the root.
			FeedTreeNode node = DockLeft.GetRoot(RootFolderType.MyFeeds);
			if (category != null && category.Length > 0)
				foreach (string name in category.Split('\\'))
				{
					FeedTreeNode child = DockLeft.FindChild(node, name, FeedNodeType.Category);
					if (child == null)
					{
						child = new CategoryNode(name, 2, 3, DockLeft._treeCategoryContextMenu);
						node.Nodes.Add(child);
					}
					node = child;
				}
			return node;
		}

		public FeedNode AddFeedNode(feedsFeed f)
		{
			FeedNode node = new FeedNode(f.title, 4, 4, DockLeft._treeFeedContextMenu);
			// The Tag holds the feed link, which is the FeedsTable key the commands use to look
			// feeds up.
			node.Tag = f.link;
			GetCategoryNode(f.category).Nodes.Add(node);
			// The node starts with the feed's current unread count.
			node.UpdateReadStatus(node, owner.FeedHandler.GetNumberOfUnreadItems(f));
			return node;
		}

		/// <summary>The feed nodes at and below node.</summary>
		public ArrayList FeedNodesBelow(FeedTreeNode node)
		{
			// Lists nodes depth-first in tree order, with node itself first. A null node gives an
			// empty list, and non-feed nodes add only their descendants.
			ArrayList list = new ArrayList();
			if (node == null) return list;
			if (node.Type == FeedNodeType.Feed) list.Add(node);
			for (FeedTreeNode child = node.FirstNode; child != null; child = child.NextNode)
				list.AddRange(FeedNodesBelow(child));
			return list;
		}

		public FeedTreeNode FindFeedNode(string url)
		{
			// Scans all feed nodes and compares each Tag with url; url must not be null, since
			// Equals is called on it.
			foreach (FeedTreeNode node in FeedNodesBelow(DockLeft.GetRoot(RootFolderType.MyFeeds)))
				if (url.Equals(node.Tag)) return node;
			return null;
		}

		/// <summary>Puts the feed's unread count on its node and recounts the smart folders.</summary>
		public void UpdateCounts(feedsFeed f)
		{
			FeedTreeNode node = FindFeedNode(f.link);
			if (node != null)
				node.UpdateReadStatus(node, owner.FeedHandler.GetNumberOfUnreadItems(f));
			// The smart folders are recounted on every call, because their items are shared with
			// the feeds.
			DockLeft.NewItemsNode.UpdateReadStatus();
			DockLeft.FlaggedFeedsNode.UpdateReadStatus();
			DockLeft.ExceptionNode.UpdateReadStatus();
		}

		/// <summary>Shows the items of node (a feed or a smart folder) in the feed-detail list.</summary>
		public void FillList(FeedTreeNode node)
		{
			listedNode = node;
			ListFeedItems.BeginUpdate();
			ListFeedItems.Items.Clear();
			// A smart folder supplies its own local feed, and a feed node is looked up by its Tag.
			// Any other node, or null, leaves the list empty but still becomes listedNode.
			feedsFeed f = node is SmartFolderNode ? ((SmartFolderNode)node).Feed
				: node != null && node.Type == FeedNodeType.Feed ? (feedsFeed)owner.FeedHandler.FeedsTable[node.Tag] : null;
			if (f != null)
				foreach (NewsItem item in f.items)
				{
					// A missing title or link shows as empty text. The row's Tag keeps the
					// NewsItem for the selection and flag handlers.
					ListViewItem row = new ListViewItem(new string[] { item.title ?? "", item.link ?? "" });
					row.Tag = item;
					ListFeedItems.Items.Add(row);
				}
			ListFeedItems.EndUpdate();
		}

		/// <summary>Fills the list again where it shows node.</summary>
		public void RefreshList(FeedTreeNode node)
		{
			// A refresh for any other node is ignored, so background reads never replace the list
			// the user is looking at.
			if (node != null && node == listedNode) FillList(node);
		}

		private void OnFeedsTreeClick(FeedTreeNode node)
		{
			if (node == null) return;
			node.UpdateContextMenu();
			DockLeft.RefreshTreeFeedContextMenus(node);
			FillList(node);
		}

		private void OnListItemsSelected(object sender, EventArgs e)
		{
			foreach (ListViewItem row in ListFeedItems.SelectedItems)
			{
				NewsItem item = (NewsItem)row.Tag;
				// An item only changes count once; rows that are already read are skipped.
				if (item.read) continue;
				item.read = true;
				// If the item's feedLink is not in FeedsTable, only the exceptions folder is
				// recounted. That is the case for items of the exceptions feed, whose feedLink is
				// its own local link.
				feedsFeed f = (feedsFeed)owner.FeedHandler.FeedsTable[item.feedLink];
				if (f != null) UpdateCounts(f);
				else DockLeft.ExceptionNode.UpdateReadStatus();
			}
		}

		private void OnMarkFeedItemsFlagged(Flagged flag)
		{
			foreach (ListViewItem row in ListFeedItems.SelectedItems)
			{
				NewsItem item = (NewsItem)row.Tag;
				item.flag = flag;
				// An item is never listed twice in Flagged. Any flag value, None included, adds
				// the item.
				if (!owner.FlaggedItemsFeed.items.Contains(item))
					owner.FlaggedItemsFeed.items.Add(item);
			}
			DockLeft.FlaggedFeedsNode.UpdateReadStatus();
		}

		private void OnBookMouseUp(object sender, MouseEventArgs e)
		{
			TreeNode node = ((TreeView)sender).GetNodeAt(e.X, e.Y);
			// Only a left click on a node whose Tag is a string opens a tab; bookmark folders
			// carry no Tag.
			if (e.Button == MouseButtons.Left && node != null && node.Tag is string)
				OpenBrowser((string)node.Tag);
		}

		/// <summary>Opens url in a new browser tab after the current one.</summary>
		public BrowserDocument OpenBrowser(string url)
		{
			BrowserDocument doc = new BrowserDocument(this, url);
			TabDocs.AddDocument(doc, true, TabImageKind.Loading);
			doc.Browser.Navigate(url);
			return doc;
		}

		/// <summary>Shows the feeds that the page announces under the discovered-feeds category.</summary>
		public void DiscoverFeeds(string pageUrl, string html)
		{
			// Each finished page replaces the feeds discovered on the previous page.
			DockLeft.DeleteFoundFeedNodes();
			// A <link> tag counts only when rel is alternate, it has an href and its type is
			// exactly application/rss+xml or application/atom+xml; all other tags are passed over.
			foreach (Match m in Regex.Matches(html, @"<link\s[^>]*>", RegexOptions.IgnoreCase))
			{
				string href = Attribute(m.Value, "href");
				if (!String.Equals(Attribute(m.Value, "rel"), "alternate", StringComparison.OrdinalIgnoreCase) || href == null ||
					!Regex.IsMatch(Attribute(m.Value, "type") ?? "", @"^application/(rss|atom)\+xml$", RegexOptions.IgnoreCase))
					continue;
				feedsFeed f = new feedsFeed();
				// A relative href such as feed.xml resolves against the page address. A page
				// address that is not absolute throws here.
				f.link = new Uri(new Uri(pageUrl), href).AbsoluteUri;
				// When the tag has no title, the absolute address is used as the title.
				f.title = Attribute(m.Value, "title") ?? f.link;
				// Feeds already shown under the discovered category are not added again.
				if (!DockLeft.GetFoundFeedUrls().Contains(f.link))
					DockLeft.AddFeedToFoundFeedCategoryNode(f);
			}
		}

		private static string Attribute(string tag, string name)
		{
			// Finds name= after whitespace, with optional spaces around the equals sign, and
			// returns the quoted text up to the next quote of either kind. An unquoted value gives
			// null, and name is used in the pattern unescaped.
			Match m = Regex.Match(tag, @"\s" + name + @"\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
			return m.Success ? m.Groups[1].Value : null;
		}

		/// <summary>Ctrl+Tab and Ctrl+Shift+Tab cycle the tabs, Ctrl+W closes the selected one.</summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Masking out Shift lets one test catch both Ctrl+Tab and Ctrl+Shift+Tab, and the
			// Shift bit then picks the direction. Returning true stops the focused control from
			// also getting the key.
			if ((keyData & ~Keys.Shift) == (Keys.Control | Keys.Tab))
				TabDocs.CtrlTabKeyMessage((keyData & Keys.Shift) == Keys.Shift);
			else if (keyData == (Keys.Control | Keys.W))
				TabDocs.RemoveDocument(TabDocs.SelectedIndex);
			else
				return base.ProcessCmdKey(ref msg, keyData);
			return true;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Saves before the base class raises Closed. The save writes only while the modified
			// flag is set.
			owner.SaveFeedlist();
			base.OnClosed(e);
		}
	}
}
