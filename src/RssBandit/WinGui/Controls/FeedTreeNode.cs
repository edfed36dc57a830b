using System;
using System.Drawing;
using System.Windows.Forms;
using RssComponents;
using RssBandit.SpecialFeeds;
using RssBandit.WinGui.Interfaces;

namespace RssBandit.WinGui.Controls
{
	public enum FeedNodeType { Root, Category, Feed, SmartFolder }

	public enum RootFolderType { MyFeeds, SmartFolders, Favorite }

	/// <summary>
	/// A node of the feed or bookmark tree. Its Text is Key plus " (n)" while n items below it
	/// are unread (the Flagged folder keeps Text equal to Key: drops find it by its caption), and every node's count is the sum of
	/// the counts below it.
	/// </summary>
	public class FeedTreeNode : TreeNode
	{
		private string key;
		private int unreadCount;
		private Font normalFont;
		private FeedNodeType type;
		private bool editable;
		private ContextMenu menu;

		public FeedTreeNode(string text, FeedNodeType type, bool editable, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(text, imageIndex, selectedImageIndex)
		{
			this.key = text;
			this.type = type;
			this.editable = editable;
			this.menu = menu;
		}

		public FeedNodeType Type { get { return type; } }
		public bool Editable { get { return editable; } }
		public int UnreadCount { get { return unreadCount; } }

		public string Key
		{
			get { return key; }
			set { key = value; Refresh(); }
		}

		/// <summary>The font while nothing below is unread; unread nodes show it bold.</summary>
		public Font NormalFont
		{
			set { normalFont = value; Refresh(); }
		}

		/// <summary>The keys from the root down, without unread counters.</summary>
		public new string FullPath
		{
			get { return Parent == null ? key : Parent.FullPath + "\\" + key; }
		}

		public new FeedTreeNode Parent { get { return base.Parent as FeedTreeNode; } }
		public new FeedTreeNode FirstNode { get { return base.FirstNode as FeedTreeNode; } }
		public new FeedTreeNode NextNode { get { return base.NextNode as FeedTreeNode; } }

		/// <summary>Makes the node's own menu the menu of its tree.</summary>
		public void UpdateContextMenu()
		{
			if (TreeView != null)
				TreeView.ContextMenu = menu;
		}

		/// <summary>
		/// node == this: sets this node's count to n, and the difference reaches every ancestor.
		/// Otherwise n is added to node and each of its ancestors.
		/// </summary>
		public void UpdateReadStatus(FeedTreeNode node, int n)
		{
			if (node == this)
			{
				int delta = n - unreadCount;
				unreadCount = n;
				Refresh();
				node = Parent;
				n = delta;
			}
			for (; node != null; node = node.Parent)
			{
				node.unreadCount += n;
				node.Refresh();
			}
		}

		private void Refresh()
		{
			Text = unreadCount > 0 && !(this is FlaggedItemsNode) ? key + " (" + unreadCount + ")" : key;
			if (normalFont != null)
				NodeFont = unreadCount > 0 ? new Font(normalFont, FontStyle.Bold) : normalFont;
		}
	}

	public class RootNode : FeedTreeNode
	{
		public RootNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(text, FeedNodeType.Root, false, imageIndex, selectedImageIndex, menu) { }
	}

	public class CategoryNode : FeedTreeNode
	{
		public CategoryNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(text, FeedNodeType.Category, true, imageIndex, selectedImageIndex, menu) { }

		protected CategoryNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu, bool editable)
			: base(text, FeedNodeType.Category, editable, imageIndex, selectedImageIndex, menu) { }
	}

	public class FeedNode : FeedTreeNode
	{
		public FeedNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(text, FeedNodeType.Feed, true, imageIndex, selectedImageIndex, menu) { }
	}

	/// <summary>Only the type is used: a node that gathers the items of several feeds.</summary>
	public class AggregatedFeedNode : FeedTreeNode
	{
		public AggregatedFeedNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(text, FeedNodeType.SmartFolder, false, imageIndex, selectedImageIndex, menu) { }
	}

	/// <summary>The category of the feeds found on the last page; its image tells whether it holds any.</summary>
	public class FoundFeedsCategoryNode : CategoryNode
	{
		private int normalImage;

		public FoundFeedsCategoryNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu, bool editable, bool discovered)
			: base(text, imageIndex, selectedImageIndex, menu, editable)
		{
			normalImage = imageIndex;
			if (discovered) MoveToDiscovered();
		}

		public void MoveToDiscovered() { ImageIndex = SelectedImageIndex = normalImage + 1; }
		public void MoveToNormal() { ImageIndex = SelectedImageIndex = normalImage; }
	}

	/// <summary>A smart folder: shows the items of a local feed, counts its unread ones.</summary>
	public class SmartFolderNode : FeedTreeNode, ISmartFolder
	{
		public readonly feedsFeed Feed;

		public SmartFolderNode(feedsFeed feed, string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(text, FeedNodeType.SmartFolder, false, imageIndex, selectedImageIndex, menu)
		{
			this.Feed = feed;
		}

		public virtual void UpdateReadStatus()
		{
			int n = 0;
			foreach (NewsItem item in Feed.items)
				if (!item.read) n++;
			UpdateReadStatus(this, n);
		}
	}

	public class ExceptionReportNode : SmartFolderNode
	{
		public ExceptionReportNode(string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(ExceptionManager.GetInstance(), text, imageIndex, selectedImageIndex, menu) { }
	}

	/// <summary>Counts every flagged item: they wait for follow-up whether read or not.</summary>
	public class FlaggedItemsNode : SmartFolderNode
	{
		public FlaggedItemsNode(feedsFeed feed, string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(feed, text, imageIndex, selectedImageIndex, menu) { }

		public override void UpdateReadStatus()
		{
			UpdateReadStatus(this, Feed.items.Count);
		}
	}

	public class SentItemsNode : SmartFolderNode
	{
		public SentItemsNode(feedsFeed feed, string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(feed, text, imageIndex, selectedImageIndex, menu) { }
	}

	public class NewItemsNode : SmartFolderNode
	{
		public NewItemsNode(feedsFeed feed, string text, int imageIndex, int selectedImageIndex, ContextMenu menu)
			: base(feed, text, imageIndex, selectedImageIndex, menu) { }
	}
}
