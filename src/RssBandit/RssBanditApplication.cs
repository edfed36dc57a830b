/*
 * Runs the feed reader. Main sets the data folder under the user's application data and builds the
 * application, which loads feedlist.xml from that folder before it creates and runs the main
 * window. The Cmd methods are the command handlers: they read the selected node of the left pane
 * through the window, change the feed handler's FeedsTable (keyed by feed link, which is also each
 * feed node's Tag) and its Categories, and then recount nodes and refill the item list. Feeds are
 * read asynchronously, and OnFeedRead moves each result onto the window's thread. Every change to
 * the subscriptions sets FeedlistModified, which saves the list at once.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic;
using RssComponents;
using RssBandit.SpecialFeeds;
using RssBandit.WinGui.Controls;
using RssBandit.WinGui.Forms;
using RssBandit.WinGui.Interfaces;
using RssBandit.WinGui.Menus;

namespace RssBandit
{
	/// <summary>
	/// The application: the feed list (kept in one data folder), the commands and the main window.
	/// </summary>
	public class RssBanditApplication
	{
		/// <summary>No organise view exists; the feed tree may always take the focus.</summary>
		public static bool IsShowOrganise = false;

		/// <summary>
		/// Holds everything kept on disk: feedlist.xml and, when no favorites folder can be found,
		/// the Favorites fallback.
		/// </summary>
		private string dataFolder;
		private bool feedlistModified;
		private CommandMediator mediator = new CommandMediator();
		private NewsHandler feedHandler = new NewsHandler();
		/// <summary>
		/// These local feeds belong to no subscription; New Items and Flagged hold the same
		/// NewsItem objects that the subscribed feeds hold.
		/// </summary>
		private feedsFeed flaggedItemsFeed, sentItemsFeed, newItemsFeed;
		private WinGuiMain guiMain;

		[STAThread]
		public static void Main()
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RssBandit");
			// Tree reads guiMain, so every command needs CreateMainForm to have run first.
			Application.Run(new RssBanditApplication(folder).CreateMainForm());
		}

		public RssBanditApplication(string dataFolder)
		{
			this.dataFolder = dataFolder;
			flaggedItemsFeed = LocalFeed("RES_FeedNodeFlaggedFeedsCaption", "local:flagged");
			sentItemsFeed = LocalFeed("RES_FeedNodeSentItemsCaption", "local:sent");
			newItemsFeed = LocalFeed("RES_FeedNodeNewItemsCaption", "local:newitems");
			// This runs before the window exists, because the window's constructor builds the tree
			// from FeedsTable and Categories.
			feedHandler.LoadFeedlist(FeedlistPath);
		}

		private static feedsFeed LocalFeed(string titleKey, string link)
		{
			feedsFeed f = new feedsFeed();
			f.title = Resource.Manager[titleKey];
			f.link = link;
			return f;
		}

		public WinGuiMain CreateMainForm()
		{
			guiMain = new WinGuiMain(this);
			return guiMain;
		}

		public CommandMediator Mediator { get { return mediator; } }
		public NewsHandler FeedHandler { get { return feedHandler; } }
		public feedsFeed FlaggedItemsFeed { get { return flaggedItemsFeed; } }
		public feedsFeed SentItemsFeed { get { return sentItemsFeed; } }
		public feedsFeed NewItemsFeed { get { return newItemsFeed; } }
		private string FeedlistPath { get { return Path.Combine(dataFolder, "feedlist.xml"); } }
		/// <summary>
		/// Every command that touches the feed or bookmark tree goes through this property.
		/// </summary>
		private DockHostLeft Tree { get { return guiMain.DockLeft; } }

		/// <summary>Setting it saves the feed list; the window saves it again on exit.</summary>
		public bool FeedlistModified
		{
			get { return feedlistModified; }
			set
			{
				// Setting the flag to false still calls SaveFeedlist, which then writes nothing.
				// SaveFeedlist never clears the flag, so once it is true, every later save,
				// including the one when the window closes, writes the file again.
				feedlistModified = value;
				SaveFeedlist();
			}
		}

		public void SaveFeedlist()
		{
			if (feedlistModified)
				feedHandler.SaveFeedlist(FeedlistPath);
		}

		/// <summary>
		/// resKey names a format string with one placeholder, which is filled with arg.
		/// </summary>
		public void MessageError(string resKey, string arg)
		{
			MessageBox.Show(guiMain, String.Format(Resource.Manager[resKey], arg), Resource.Manager["RES_MainWindowCaption"],
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public FeedDetails GetFeedInfo(string url)
		{
			return feedHandler.GetFeedDetails(url);
		}

		#region feeds

		/// <summary>
		/// Looks up the feed by the selected node's Tag. The result is null when nothing is
		/// selected or when the node is not a feed node.
		/// </summary>
		private feedsFeed SelectedFeed()
		{
			FeedTreeNode node = Tree.CurrentSelectedNode;
			return node != null && node.Type == FeedNodeType.Feed ? (feedsFeed)feedHandler.FeedsTable[node.Tag] : null;
		}

		/// <summary>
		/// Starts an asynchronous read of every feed at or below node. A null node starts nothing,
		/// because FeedNodesBelow then returns an empty list.
		/// </summary>
		private void UpdateFeeds(FeedTreeNode node)
		{
			foreach (FeedTreeNode feedNode in guiMain.FeedNodesBelow(node))
				feedHandler.AsyncGetItemsForFeed((feedsFeed)feedHandler.FeedsTable[feedNode.Tag], OnFeedRead);
		}

		/// <summary>Runs on the reading thread: hands the result to the window's thread.</summary>
		private void OnFeedRead(feedsFeed f, ArrayList newItems, Exception error)
		{
			// BeginInvoke queues the update on the window's thread and does not wait, so the item
			// lists and tree nodes are only changed on that thread.
			guiMain.BeginInvoke(new MethodInvoker(delegate {
				if (error != null)
					ExceptionManager.GetInstance().Add(f, error);
				else
					newItemsFeed.items.AddRange(newItems);
				// The recount and refresh also run after a failure, so the exceptions folder count
				// updates. If the feed was deleted during the read, FindFeedNode gives null and
				// both calls pass over the node.
				guiMain.UpdateCounts(f);
				guiMain.RefreshList(guiMain.FindFeedNode(f.link));
			}));
		}

		public void CmdUpdateFeed(ICommand sender)
		{
			// This only reads when the selection is a feed node; with a category or root selected
			// it does nothing.
			if (SelectedFeed() != null) UpdateFeeds(Tree.CurrentSelectedNode);
		}

		public void CmdUpdateCategory(ICommand sender)
		{
			// Reads every feed below whatever is selected, whether a feed, a category or a root.
			UpdateFeeds(Tree.CurrentSelectedNode);
		}

		/// <summary>Updates all feeds.</summary>
		public void CmdUpdateSelected(ICommand sender)
		{
			UpdateFeeds(Tree.GetRoot(RootFolderType.MyFeeds));
		}

		public void CmdCatchUpCurrentSelectedNode(ICommand sender)
		{
			// Each feed's items are marked read. UpdateCounts then also recounts the smart
			// folders, which share these item objects.
			foreach (FeedTreeNode node in guiMain.FeedNodesBelow(Tree.CurrentSelectedNode))
			{
				feedsFeed f = (feedsFeed)feedHandler.FeedsTable[node.Tag];
				foreach (NewsItem item in f.items)
					item.read = true;
				guiMain.UpdateCounts(f);
			}
		}

		/// <summary>Asks for an address and subscribes it in the selected category.</summary>
		public void CmdNewFeed(ICommand sender)
		{
			FeedTreeNode node = Tree.CurrentSelectedNode;
			// With no selection, the feed is filed under no category.
			string category = node == null ? null : Tree.BuildCategoryStoreName(node);
			// InputBox returns an empty string on Cancel. The overload below passes that over, and
			// the address also serves as the title.
			string url = Interaction.InputBox(Resource.Manager["RES_NewFeedDialogPrompt"], Resource.Manager["RES_MenuNewFeedCaption"], "", -1, -1).Trim();
			CmdNewFeed(category, url, url);
		}

		/// <summary>Subscribes url under category (null: none) and reads it; empty or known addresses are passed over.</summary>
		public void CmdNewFeed(string category, string url, string title)
		{
			// Duplicates are recognised only by the exact link, which is the FeedsTable key. The
			// same address with a trailing slash added counts as a new feed.
			if (url == null || url.Length == 0 || feedHandler.FeedsTable.ContainsKey(url)) return;
			feedsFeed f = new feedsFeed();
			f.link = url;
			f.title = title;
			f.category = category;
			feedHandler.FeedsTable[url] = f;
			// Only the full path is recorded. For "A\B" the entry "A\B" is added but "A" is not,
			// although GetCategoryNode still creates tree nodes for both.
			if (category != null && !feedHandler.Categories.Contains(category))
				feedHandler.Categories.Add(category);
			guiMain.AddFeedNode(f);
			// The list is saved before the first read of the feed finishes.
			FeedlistModified = true;
			feedHandler.AsyncGetItemsForFeed(f, OnFeedRead);
		}

		/// <summary>
		/// Removes every feed at or below node from FeedsTable and drops New Items entries whose
		/// feedLink no longer names a subscribed feed. It then zeroes the node's count and removes
		/// the node. The My Feeds root itself is only emptied, and all categories are cleared with
		/// it.
		/// </summary>
		private void DeleteNode(FeedTreeNode node)
		{
			if (node == null) return;
			foreach (FeedTreeNode feedNode in guiMain.FeedNodesBelow(node))
				feedHandler.FeedsTable.Remove(feedNode.Tag);
			// ToArray gives a copy to loop over, because removing items from the ArrayList while
			// enumerating it would throw.
			foreach (NewsItem item in newItemsFeed.items.ToArray())
				if (!feedHandler.FeedsTable.ContainsKey(item.feedLink))
					newItemsFeed.items.Remove(item);
			Tree.NewItemsNode.UpdateReadStatus();
			guiMain.RefreshList(Tree._newItemsNode);
			node.UpdateReadStatus(node, 0);
			if (node.Type == FeedNodeType.Root)
			{
				node.Nodes.Clear();
				feedHandler.Categories.Clear();
			}
			else
				node.Remove();
			FeedlistModified = true;
		}

		/// <summary>Unsubscribes the selected feed; a discovered feed's node is only taken away.</summary>
		public void CmdDeleteFeed(ICommand sender)
		{
			FeedTreeNode node = Tree.CurrentSelectedNode;
			// Nodes under the discovered-feeds category go to RemoveFoundFeedNode. Any other node
			// is deleted only when it is a subscribed feed.
			if (node != null && node.Parent is FoundFeedsCategoryNode) Tree.RemoveFoundFeedNode(node);
			else if (SelectedFeed() != null) DeleteNode(node);
		}

		public void CmdDeleteCategory(ICommand sender)
		{
			FeedTreeNode node = Tree.CurrentSelectedNode;
			if (node == null || node.Type != FeedNodeType.Category) return;
			string category = Tree.BuildCategoryStoreName(node);
			// This removes the category and all its sub-paths. For the category "News",
			// "News\Tech" is removed but "Newsletters" stays, because the backslash is part of the
			// prefix.
			foreach (string c in feedHandler.Categories.ToArray())
				if (c == category || c.StartsWith(category + "\\"))
					feedHandler.Categories.Remove(c);
			DeleteNode(node);
		}

		public void CmdDeleteAll(ICommand sender)
		{
			// DeleteNode's root case empties this root instead of removing it, and it also clears
			// Categories.
			DeleteNode(Tree.GetRoot(RootFolderType.MyFeeds));
		}

		/// <summary>Subscribes the feeds of an OPML file; enclosing outlines give the category.</summary>
		public void CmdImportFeeds(string fileName)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(fileName);
				// When the file has no /opml/body, this passes null, ImportOutlines throws, and
				// the catch reports that like any other load error.
				ImportOutlines(doc.SelectSingleNode("/opml/body"), null);
			}
			catch (Exception e)
			{
				MessageError("RES_ExceptionImportFeedlist", e.Message);
			}
		}

		/// <summary>
		/// An outline with xmlUrl becomes a feed; any other outline is a folder whose title extends
		/// the category path. For example, body &gt; "Tech" &gt; "Web" &gt; a feed gives the
		/// category "Tech\Web". Feeds that are already subscribed are skipped, and each new one is
		/// saved and read at once.
		/// </summary>
		private void ImportOutlines(XmlNode parent, string category)
		{
			foreach (XmlElement outline in parent.SelectNodes("outline"))
			{
				string title = outline.GetAttribute("title");
				// GetAttribute gives an empty string for a missing attribute, so the text
				// attribute is used when title is absent or empty.
				if (title.Length == 0) title = outline.GetAttribute("text");
				if (outline.HasAttribute("xmlUrl"))
					CmdNewFeed(category, outline.GetAttribute("xmlUrl"), title);
				else
					ImportOutlines(outline, category == null ? title : category + "\\" + title);
			}
		}

		public void CmdShowFeedProperties(ICommand sender)
		{
			// The format string takes the title, link, category and unread count as placeholders 0
			// to 3.
			feedsFeed f = SelectedFeed();
			if (f != null)
				MessageBox.Show(guiMain, String.Format(Resource.Manager["RES_FeedPropertiesText"], f.title, f.link, f.category,
					Tree.CurrentSelectedNode.UnreadCount), f.title);
		}

		#endregion

		#region tree editing

		/// <summary>A category under the selected category or the root (beside a selected feed), named at once.</summary>
		public void CmdNewCategory(ICommand sender)
		{
			// When a feed is selected, the category goes beside it in the feed's parent; with
			// nothing selected, it goes under the My Feeds root.
			FeedTreeNode parent = Tree.CurrentSelectedNode;
			if (parent == null || parent.Type == FeedNodeType.Feed)
				parent = parent == null ? Tree.GetRoot(RootFolderType.MyFeeds) : parent.Parent;
			string name = Resource.Manager["RES_NewCategoryDefaultName"];
			// Picks the first free name. If the default name and the default name followed by " 2"
			// both exist, the loop yields the default name followed by " 3".
			for (int i = 2; Tree.FindChild(parent, name, FeedNodeType.Category) != null; i++)
				name = Resource.Manager["RES_NewCategoryDefaultName"] + " " + i;
			CategoryNode node = new CategoryNode(name, 2, 3, Tree._treeCategoryContextMenu);
			parent.Nodes.Add(node);
			feedHandler.Categories.Add(Tree.BuildCategoryStoreName(node));
			FeedlistModified = true;
			// The new node is selected first, so BeginRename edits the new node.
			Tree.CurrentSelectedNode = node;
			BeginRename();
		}

		/// <summary>
		/// Starts in-place editing of the selected node's label; with nothing selected it does
		/// nothing.
		/// </summary>
		private void BeginRename()
		{
			if (Tree.CurrentSelectedNode == null) return;
			Tree.FeedLabelEdit = true;
			Tree.CurrentSelectedNode.BeginEdit();
		}

		public void CmdRenameFeed(ICommand sender) { BeginRename(); }
		public void CmdRenameCategory(ICommand sender) { BeginRename(); }

		#endregion

		#region web

		/// <summary>
		/// Uses the site link from the feed's details when they are known, and otherwise the feed
		/// address itself.
		/// </summary>
		private string HomePage(feedsFeed f)
		{
			FeedDetails fd = GetFeedInfo(f.link);
			return fd != null && fd.Link != null ? fd.Link : f.link;
		}

		public void CmdNavigateFeedHome(ICommand sender)
		{
			feedsFeed f = SelectedFeed();
			if (f != null) guiMain.OpenBrowser(HomePage(f));
		}

		public void CmdNavigateFeedLinkCosmos(ICommand sender)
		{
			feedsFeed f = SelectedFeed();
			// The LinkCosmosUrl app setting is a format string whose placeholder receives the
			// escaped home page address.
			if (f != null)
				guiMain.OpenBrowser(String.Format(ConfigurationManager.AppSettings["LinkCosmosUrl"], Uri.EscapeDataString(HomePage(f))));
		}

		public void CmdValidateFeed(ICommand sender)
		{
			feedsFeed f = SelectedFeed();
			// The FeedValidationUrl app setting is a format string whose placeholder receives the
			// escaped feed address.
			if (f != null)
				guiMain.OpenBrowser(String.Format(ConfigurationManager.AppSettings["FeedValidationUrl"], Uri.EscapeDataString(f.link)));
		}

		public void CmdViewSourceOfFeed(ICommand sender)
		{
			feedsFeed f = SelectedFeed();
			if (f != null) guiMain.OpenBrowser(f.link);
		}

		/// <summary>
		/// Fills the bookmark tree from folder (null: the system's favorites, else Favorites in
		/// the data folder): subfolders as folders, .url files as bookmarks.
		/// </summary>
		public void LoadBookmarks(string folder)
		{
			// A null folder means the system Favorites folder. If that folder, or a given folder,
			// is empty or does not exist, Favorites under the data folder is used instead.
			if (folder == null)
				folder = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
			if (folder.Length == 0 || !Directory.Exists(folder))
				folder = Path.Combine(dataFolder, "Favorites");
			RootNode root = new RootNode(Resource.Manager["RES_BookmarkFolderName"], 0, 0, null);
			// If the fallback folder is missing too, AddBookmarks returns at once and the root
			// stays empty.
			AddBookmarks(root, folder);
			// Replaces whatever bookmark tree was shown before.
			Tree.BookNodes.Clear();
			Tree.BookNodes.Add(root);
			root.Expand();
		}

		private void AddBookmarks(FeedTreeNode parent, string folder)
		{
			if (!Directory.Exists(folder)) return;
			foreach (string dir in Directory.GetDirectories(folder))
			{
				CategoryNode node = new CategoryNode(Path.GetFileName(dir), 2, 3, null);
				parent.Nodes.Add(node);
				AddBookmarks(node, dir);
			}
			// Each URL= line of a .url file adds one bookmark, so a file with two such lines gives
			// two nodes. The Tag holds the text after the prefix, and a left click opens that
			// address.
			foreach (string file in Directory.GetFiles(folder, "*.url"))
				foreach (string line in File.ReadAllLines(file))
					if (line.StartsWith("URL="))
					{
						FeedNode node = new FeedNode(Path.GetFileNameWithoutExtension(file), 4, 4, null);
						node.Tag = line.Substring(4).Trim();
						parent.Nodes.Add(node);
					}
		}

		#endregion

		#region local feeds and options

		/// <summary>
		/// Only smart folders are emptied; any other node is passed over.
		/// </summary>
		private void ClearFolder(FeedTreeNode node)
		{
			SmartFolderNode folder = node as SmartFolderNode;
			if (folder == null) return;
			folder.Feed.items.Clear();
			folder.UpdateReadStatus();
			guiMain.RefreshList(folder);
		}

		/// <summary>Empties the selected Flagged or Exceptions folder; flags go back to None.</summary>
		public void CmdClearAllLocalFeedItems(ICommand sender)
		{
			SmartFolderNode folder = Tree.CurrentSelectedNode as SmartFolderNode;
			if (folder == null) return;
			// The items are the same objects held elsewhere, so resetting the flag also unflags
			// them wherever else they are listed.
			foreach (NewsItem item in folder.Feed.items)
				item.flag = Flagged.None;
			ClearFolder(folder);
		}

		public void CmdClearNewItemsFeedItems(ICommand sender)
		{
			// Empties New Items without changing the items' read state.
			ClearFolder(Tree._newItemsNode);
		}

		/// <summary>The display options: the font and colour of both trees.</summary>
		public void CmdShowOptions(ICommand sender)
		{
			// The using block disposes the dialog. Cancel leaves both trees as they are.
			using (FontDialog dialog = new FontDialog())
			{
				dialog.ShowColor = true;
				if (dialog.ShowDialog(guiMain) == DialogResult.OK)
					Tree.OnLoad(dialog.Font, dialog.Color);
			}
		}

		#endregion
	}
}
