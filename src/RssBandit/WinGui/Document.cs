/*
 * Describes the contents of a tab and lets the tab page follow them. A Document raises title,
 * image and completion events, and TabPageCtrl has handlers with matching signatures that set its
 * title and image. TabImageKind values are used directly as image indexes, so their order is the
 * order of the images in the list.
 */
using System;
using System.Windows.Forms;

namespace RssBandit.WinGui
{
	public enum TabImageKind { FeedDetail, Loading, Page, Error }

	public delegate void EventTitleChanged(string title);
	public delegate void EventImageIndexChanged(TabImageKind kind);
	public delegate void EventDocuemntComplete();

	/// <summary>The content of a tab: a control and its title.</summary>
	public class Document : IDisposable
	{
		private Control control;
		private string text;
		/// <summary>The position of the document's tab.</summary>
		public int Index;
		public event EventTitleChanged OnTitleChanged;
		public event EventImageIndexChanged OnImageIndexChanged;
		public event EventDocuemntComplete OnDocComplete;

		public Document(Control control, string text)
		{
			this.control = control;
			this.text = text;
		}

		public Control Control { get { return control; } }

		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				if (OnTitleChanged != null) OnTitleChanged(value);
			}
		}

		public void TabIndexChanged(object sender, EventArgs e)
		{
			// Copies the sender's TabIndex, so it expects to be attached to a Control's
			// TabIndexChanged event.
			Index = ((Control)sender).TabIndex;
		}

		protected void SetImage(TabImageKind kind)
		{
			if (OnImageIndexChanged != null) OnImageIndexChanged(kind);
		}

		protected void Completed()
		{
			if (OnDocComplete != null) OnDocComplete();
		}

		public virtual void Dispose()
		{
			control.Dispose();
		}
	}

	/// <summary>The tab page of a document: shows its title and its image.</summary>
	public class TabPageCtrl : Crownwood.Magic.Controls.TabPage
	{
		public TabPageCtrl(string title, ImageList imageList, TabImageKind imageIndex)
		{
			Title = title;
			ImageList = imageList;
			ImageIndex = (int)imageIndex;
		}

		public void OnTitleChanged(string title) { Title = title; }
		public void OnImageIndexChanged(TabImageKind kind) { ImageIndex = (int)kind; }
		/// <summary>
		/// Completion always shows the Page image, whatever image was set before.
		/// </summary>
		public void OnDocComplete() { ImageIndex = (int)TabImageKind.Page; }
	}
}
