using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace RssComponents
{
	/// <summary>Called on the reading thread when a read ended: the items new to the feed, or the error.</summary>
	public delegate void FeedReadHandler(feedsFeed feed, ArrayList newItems, Exception error);

	/// <summary>Holds the feed list and reads feeds (RSS 0.9x, 1.0, 2.0) off the UI thread.</summary>
	public class NewsHandler
	{
		public Hashtable FeedsTable = new Hashtable();
		public ArrayList Categories = new ArrayList();
		private Hashtable details = new Hashtable();
		private int pending;

		public int AsyncRequestsPending()
		{
			return pending;
		}

		public int GetNumberOfUnreadItems(feedsFeed f)
		{
			int n = 0;
			lock (f.items)
				foreach (NewsItem item in f.items)
					if (!item.read) n++;
			return n;
		}

		/// <summary>The channel's details from the last read of url; null before.</summary>
		public FeedDetails GetFeedDetails(string url)
		{
			lock (details) return (FeedDetails)details[url];
		}

		public void LoadFeedlist(string path)
		{
			if (!File.Exists(path)) return;
			feeds list;
			using (Stream s = File.OpenRead(path))
				list = (feeds)new XmlSerializer(typeof(feeds)).Deserialize(s);
			foreach (feedsFeed f in list.feed ?? new feedsFeed[0])
				FeedsTable[f.link] = f;
			Categories.AddRange(list.categories ?? new string[0]);
		}

		public void SaveFeedlist(string path)
		{
			feeds list = new feeds();
			list.feed = new feedsFeed[FeedsTable.Count];
			FeedsTable.Values.CopyTo(list.feed, 0);
			list.categories = (string[])Categories.ToArray(typeof(string));
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (Stream s = File.Create(path))
				new XmlSerializer(typeof(feeds)).Serialize(s, list);
		}

		/// <summary>Reads the feed on a pool thread, then calls done there.</summary>
		public void AsyncGetItemsForFeed(feedsFeed f, FeedReadHandler done)
		{
			Interlocked.Increment(ref pending);
			ThreadPool.QueueUserWorkItem(delegate {
				ArrayList newItems = null;
				Exception error = null;
				try { newItems = GetItemsForFeed(f); }
				catch (Exception e) { error = e; }
				done(f, newItems, error);
				Interlocked.Decrement(ref pending);
			});
		}

		/// <summary>
		/// Reads the feed's items (title and link, by local name) and its channel, adds the items
		/// not seen before (by link, else title) to the feed unread, and returns them.
		/// </summary>
		public ArrayList GetItemsForFeed(feedsFeed f)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = new XmlUrlResolver();
			doc.Load(f.link);
			FeedDetails fd = new FeedDetails();
			XmlNode channel = First(doc, "channel");
			fd.Title = Text(channel, "title");
			fd.Link = Text(channel, "link");
			ArrayList newItems = new ArrayList();
			lock (f.items)
				foreach (XmlNode node in doc.GetElementsByTagName("*"))
				{
					if (node.LocalName != "item") continue;
					NewsItem item = new NewsItem();
					item.title = Text(node, "title");
					item.link = Text(node, "link");
					item.feedLink = f.link;
					bool known = false;
					foreach (NewsItem old in f.items)
						known |= item.link != null ? old.link == item.link : old.title == item.title;
					if (known) continue;
					f.items.Add(item);
					newItems.Add(item);
				}
			lock (details) details[f.link] = fd;
			return newItems;
		}

		private static XmlNode First(XmlNode parent, string localName)
		{
			if (parent != null)
				foreach (XmlNode n in parent.SelectNodes("descendant::*"))
					if (n.LocalName == localName) return n;
			return null;
		}

		private static string Text(XmlNode parent, string localName)
		{
			if (parent != null)
				foreach (XmlNode n in parent.ChildNodes)
					if (n.LocalName == localName) return n.InnerText.Trim();
			return null;
		}
	}
}
