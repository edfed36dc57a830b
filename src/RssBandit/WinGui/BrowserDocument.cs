/*
 * Wraps an HTML browser control as a tab document and handles its navigation events. Starting a
 * navigation or failing one changes the tab image, and a finished page sets the tab title, marks
 * the document complete and hands the page to the main window for feed discovery.
 */
using System;
using System.Windows.Forms.Html;
using RssBandit.WinGui.Forms;

namespace RssBandit.WinGui
{
	/// <summary>A tab that holds a browser and receives its events.</summary>
	public class BrowserDocument : Document, IWebBrowserEvents2
	{
		private WinGuiMain main;

		public BrowserDocument(WinGuiMain main, string url) : base(new HtmlControl(), url)
		{
			this.main = main;
			// The callbacks below only run because this object is registered as the event sink.
			Browser.EventSink = this;
		}

		public HtmlControl Browser { get { return (HtmlControl)Control; } }

		public void BeforeNavigate2(object pDisp, string url, int flags, string targetFrameName, ref object postData, string headers, ref bool cancel)
		{
			SetImage(TabImageKind.Loading);
		}

		public void NavigateComplete2(object pDisp, string url) { }

		public void DocumentComplete(object pDisp, string url)
		{
			Text = Browser.Title;
			Completed();
			main.DiscoverFeeds(url, Browser.DocumentHtml);
		}

		public void WindowClosing(bool isChildWindow, ref bool cancel)
		{
			// When the page closes its own window, its tab is removed.
			main.TabDocs.RemoveDocument(this);
		}

		public void NavigateError(object pDisp, string url, string targetFrameName, int statusCode, ref bool cancel)
		{
			Text = String.Format(Resource.Manager["RES_TabNavigateErrorCaption"], url, statusCode);
			SetImage(TabImageKind.Error);
		}
	}
}
