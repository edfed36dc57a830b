using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RssBandit;
using RssBandit.WinGui.Controls;
using RssBandit.WinGui.Forms;
using RssBandit.WinGui.Menus;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RssBandit.Tests
{
	/// <summary>Starts the application on a temporary data folder and drives its window.</summary>
	public abstract class GuiTest : IDisposable
	{
		protected readonly string Folder = Path.Combine(Path.GetTempPath(), "rbtest" + Guid.NewGuid().ToString("N"));
		protected RssBanditApplication App;
		protected WinGuiMain Main;
		protected DockHostLeft Pane { get { return Main.DockLeft; } }

		protected void Start(string feedlist = null)
		{
			Directory.CreateDirectory(Folder);
			if (feedlist != null)
				File.WriteAllText(Path.Combine(Folder, "feedlist.xml"), "<feeds>" + feedlist + "</feeds>");
			App = new RssBanditApplication(Folder);
			Main = App.CreateMainForm();
			Main.Show();
			Application.DoEvents();
		}

		/// <summary>Writes an RSS 2.0 file with one item per title; returns its address.</summary>
		protected string Rss(string name, params string[] titles)
		{
			string items = "";
			foreach (string t in titles)
				items += "<item><title>" + t + "</title><link>http://example.org/" + name + "/" + t + "</link></item>";
			string path = Path.Combine(Folder, name + ".xml");
			File.WriteAllText(path, "<rss version='2.0'><channel><title>" + name + "</title><link>http://example.org/" + name +
				"</link>" + items + "</channel></rss>");
			return new Uri(path).AbsoluteUri;
		}

		protected static void WaitFor(Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(10))
				Application.DoEvents();
			Assert.True(done());
		}

		/// <summary>Waits until no read is under way and its result reached the window.</summary>
		protected void Settle()
		{
			WaitFor(() => App.FeedHandler.AsyncRequestsPending() == 0);
			Application.DoEvents();
		}

		/// <summary>Subscribes a feed and waits until it was read.</summary>
		protected FeedTreeNode Subscribe(string category, string url, string title)
		{
			App.CmdNewFeed(category, url, title);
			Settle();
			return Main.FindFeedNode(url);
		}

		/// <summary>The node at the path of keys from a root of the feed tree.</summary>
		protected FeedTreeNode Node(params string[] keys)
		{
			TreeNodeCollection nodes = Pane.FeedNodes;
			FeedTreeNode node = null;
			foreach (string key in keys)
			{
				node = null;
				foreach (FeedTreeNode n in nodes)
					if (n.Key == key) node = n;
				Assert.NotNull(node);
				nodes = node.Nodes;
			}
			return node;
		}

		/// <summary>Selects node as a right-click does and clicks the item of its menu with that command id.</summary>
		protected void Command(FeedTreeNode node, string commandId)
		{
			Pane.CurrentSelectedNode = node;
			node.UpdateContextMenu();
			Pane.RefreshTreeFeedContextMenus(node);
			AppContextMenuCommand item = Find(node.TreeView.ContextMenu.MenuItems, commandId);
			Assert.NotNull(item);
			item.PerformClick();
			Application.DoEvents();
		}

		private static AppContextMenuCommand Find(Menu.MenuItemCollection items, string commandId)
		{
			foreach (MenuItem item in items)
			{
				AppContextMenuCommand c = item as AppContextMenuCommand;
				if (c != null && c.CommandID == commandId) return c;
				c = Find(item.MenuItems, commandId);
				if (c != null) return c;
			}
			return null;
		}

		/// <summary>Runs action, which opens a modal dialog; close sees and closes the dialog. Returns whether one opened.</summary>
		protected static bool Modal(Action action, Action<Form> close)
		{
			bool opened = false;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += delegate {
				Form dialog = Application.OpenForms[Application.OpenForms.Count - 1];
				if (dialog is WinGuiMain) return;
				timer.Stop();
				opened = true;
				close(dialog);
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); }
			return opened;
		}

		/// <summary>Raises a protected event method (OnDragDrop, OnMouseDown ...) as the control itself does.</summary>
		protected static void Raise(Control control, string method, EventArgs e)
		{
			Application.DoEvents();
			control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
		}

		/// <summary>A drag of data over node (null: below every node) in screen coordinates.</summary>
		protected static DragEventArgs Drag(TreeView tree, FeedTreeNode node, object data, DragDropEffects allowed = DragDropEffects.Copy | DragDropEffects.Move)
		{
			Point p = tree.PointToScreen(node == null ? new Point(5, tree.ClientSize.Height - 3) : new Point(node.Bounds.X + 3, node.Bounds.Y + 3));
			return new DragEventArgs(data as IDataObject ?? new DataObject(data), 0, p.X, p.Y, allowed, DragDropEffects.None);
		}

		private HttpListener server;

		/// <summary>Serves pages on 127.0.0.1 (a missing page: 404); returns the base address.</summary>
		protected string Serve(Func<string, string> pages)
		{
			int port = new Random().Next(20000, 40000);
			server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			AsyncCallback answer = null;
			answer = result => {
				try
				{
					HttpListenerContext c = server.EndGetContext(result);
					server.BeginGetContext(answer, null);
					string page = pages(c.Request.Url.AbsolutePath);
					c.Response.StatusCode = page == null ? 404 : 200;
					byte[] body = System.Text.Encoding.UTF8.GetBytes(page ?? "");
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
				catch (Exception) { }
			};
			server.BeginGetContext(answer, null);
			return "http://127.0.0.1:" + port + "/";
		}

		public void Dispose()
		{
			if (server != null) server.Close();
			if (Main != null)
			{
				Main.Close();
				Main.Dispose();
			}
			Application.DoEvents();
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}
}
