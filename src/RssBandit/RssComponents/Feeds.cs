using System;
using System.Collections;
using System.Xml.Serialization;

namespace RssComponents
{
	public enum Flagged { None, FollowUp }

	/// <summary>An entry of the feed list; the list stores title, link and category as XML.</summary>
	public class feedsFeed
	{
		public string title;
		public string link;
		public string category;

		/// <summary>The items read so far; kept in memory only.</summary>
		[XmlIgnore]
		public ArrayList items = new ArrayList();
	}

	/// <summary>The stored feed list: its feeds and its categories ("A\B" names).</summary>
	[XmlRoot("feeds")]
	public class feeds
	{
		[XmlElement("feed")]
		public feedsFeed[] feed;

		[XmlArray("categories"), XmlArrayItem("category")]
		public string[] categories;
	}

	/// <summary>What the last read told of a channel.</summary>
	public class FeedDetails
	{
		public string Title;
		/// <summary>The channel's home page.</summary>
		public string Link;
	}

	public class NewsItem
	{
		public string title;
		public string link;
		public bool read;
		public Flagged flag;
		/// <summary>The address of the feed the item came from.</summary>
		public string feedLink;
	}
}
