// Stand-in for the Internet Explorer browser control, which does not exist here. It reads the
// address (http or a file), shows the page's text read-only and keeps its title, address and
// HTML. It draws no HTML and runs no script. Like the real control it reports to the event sink
// it is handed by calling the sink's interface methods found by their DispId.
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace System.Windows.Forms.Html
{
	public class HtmlControl : Control
	{
		private TextBox view = new TextBox();
		public object EventSink;
		public string Title = "", LocationUrl = "", DocumentHtml = "";

		public HtmlControl()
		{
			view.Multiline = true;
			view.ReadOnly = true;
			view.ScrollBars = ScrollBars.Both;
			view.Dock = DockStyle.Fill;
			Controls.Add(view);
		}

		public void Navigate(string url)
		{
			object[] args = { this, url, 0, "", null, "", false };
			if (Raise(0xfa, args) && (bool)args[6]) return;
			string html;
			LocationUrl = url;
			try
			{
				Uri uri = new Uri(url);
				if (uri.IsFile)
					html = File.ReadAllText(uri.LocalPath);
				else
					using (WebClient client = new WebClient())
						html = client.DownloadString(uri);
			}
			catch (Exception e)
			{
				WebException we = e as WebException;
				HttpWebResponse response = we == null ? null : we.Response as HttpWebResponse;
				int status = response != null ? (int)response.StatusCode : 0;
				if (response != null) response.Close();
				Raise(0x10f, new object[] { this, url, "", status, false });
				return;
			}
			DocumentHtml = html;
			Match m = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			Title = m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : url;
			view.Text = html.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
			Raise(0xfc, new object[] { this, url });
			Raise(0x103, new object[] { this, url });
		}

		/// <summary>Calls the sink's method with the given DispId; false where it has none.</summary>
		private bool Raise(int dispId, object[] args)
		{
			if (EventSink == null) return false;
			foreach (Type t in EventSink.GetType().GetInterfaces())
				foreach (MethodInfo m in t.GetMethods())
				{
					DispIdAttribute id = (DispIdAttribute)Attribute.GetCustomAttribute(m, typeof(DispIdAttribute));
					if (id != null && id.Value == dispId)
					{
						m.Invoke(EventSink, args);
						return true;
					}
				}
			return false;
		}
	}
}
