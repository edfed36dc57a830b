/*
 * Keeps one shared local feed, made on first request, that gathers feed read failures as items,
 * each titled with the failing feed's title and the error message.
 */
using System;
using RssComponents;

namespace RssBandit.SpecialFeeds
{
	/// <summary>The local feed of feed errors: one item per failed read.</summary>
	public class ExceptionManager : feedsFeed
	{
		private static ExceptionManager instance;

		private ExceptionManager()
		{
			title = Resource.Manager["RES_FeedNodeFeedExceptionsCaption"];
			link = "local:exceptions";
		}

		public static ExceptionManager GetInstance()
		{
			if (instance == null)
				instance = new ExceptionManager();
			return instance;
		}

		public void Add(feedsFeed feed, Exception error)
		{
			NewsItem item = new NewsItem();
			item.title = feed.title + ": " + error.Message;
			item.link = feed.link;
			// The item belongs to this local feed, while its link still points at the feed that
			// failed.
			item.feedLink = link;
			items.Add(item);
		}
	}
}
